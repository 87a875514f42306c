/*
 * Tracks per-step progress of a quote request by reading and writing step rows through the
 * injected provider. The two list reads cache their results under keys built from the request id,
 * and each read returns a new empty list without caching when the provider table is empty or null.
 * Each method that changes step state calls InvalidateCacheForRequest before and after its
 * provider call, so cached step lists are dropped around the write. The obsolete check and start
 * methods talk to the provider directly, and only MarkStepStarted among them touches the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence;

public class QuoteWorkflowPersistence : AbstractPersistence
{   
    private readonly QuoteWorkflowProvider _provider;

    public QuoteWorkflowPersistence(ICacheProvider cache, QuoteWorkflowProvider provider)
        : base(cache)
    {
        _provider = provider;
    }

    protected override string CacheRegion => "QuoteWorkflowPersistence";


    /// <summary>
    /// Copies one step row into a new entity, reading each column only when IsNullOrMissing reports
    /// false; the string columns fall back to string.Empty while ErrorMessage and the two
    /// timestamps can stay null.
    /// </summary>
    private QuoteWorkflowStep BuildQuoteWorkflowStep(DataRow row)
    {
        QuoteWorkflowStep entity = new();
        if (!row.IsNullOrMissing("Id"))
        {
            entity.Id = row.Field<Int32>("Id");
        }
        if (!row.IsNullOrMissing("RequestId"))
        {
            entity.RequestId = row.Field<String>("RequestId") ?? string.Empty;
        }
        if (!row.IsNullOrMissing("StepId"))
        {
            entity.StepId = row.Field<String>("StepId") ?? string.Empty;
        }
        if (!row.IsNullOrMissing("Status"))
        {
            entity.Status = row.Field<String>("Status") ?? string.Empty;
        }
        if (!row.IsNullOrMissing("StartedAt"))
        {
            entity.StartedAt = row.Field<DateTimeOffset?>("StartedAt");
        }
        if (!row.IsNullOrMissing("CompletedAt"))
        {
            entity.CompletedAt = row.Field<DateTimeOffset?>("CompletedAt");
        }
        if (!row.IsNullOrMissing("ErrorMessage"))
        {
            entity.ErrorMessage = row.Field<String>("ErrorMessage");
        }
        if (!row.IsNullOrMissing("AttemptCount"))
        {
            entity.AttemptCount = row.Field<Int32>("AttemptCount");
        }
        return entity;
    }


    /// <summary>
    /// Returns only the StepId values of completed steps, not whole step entities.
    /// </summary>
    public List<string> GetCompletedSteps(string requestId)
    {
        string keySuffix = $"GetCompletedSteps({requestId})";
        List<string>? result = FromCache<List<string>>(keySuffix);        //Get from cache
        if (result != null)
        {
            return result;  //Found in cache return from cache
        }

        var dataTable = _provider.SelectCompletedSteps(requestId);
        if (dataTable.IsNullOrEmpty())
        {
            return new List<string>();
        }

        // Null, empty and whitespace step ids are dropped, so StepId values "a", "" and "b" give
        // ["a", "b"]; if every id is dropped, the empty list is still cached and later returned
        // from the cache.
        result = dataTable.AsEnumerable()
            .Select(row => row.Field<string>("StepId")!)
            .Where(stepId => !string.IsNullOrWhiteSpace(stepId))
            .ToList();

        // The extra argument 300 differs from the 60 used for the full step list.
        ToCache(keySuffix, result, 300);

        return result;
    }

    /// <summary>
    /// Returns every step of the request as full entities built by BuildQuoteWorkflowStep.
    /// </summary>
    public List<QuoteWorkflowStep> GetAllSteps(string requestId)
    {
        string keySuffix = $"GetAllSteps({requestId})";
        List<QuoteWorkflowStep>? result = FromCache<List<QuoteWorkflowStep>>(keySuffix);        //Get from cache
        if (result != null)
        {
            return result;  //Found in cache return from cache
        }

        var dataTable = _provider.SelectAllSteps(requestId);
        if (dataTable.IsNullOrEmpty())
        {
            return new List<QuoteWorkflowStep>();
        }

        result = dataTable.AsEnumerable().Select(row => BuildQuoteWorkflowStep(row)).ToList();
        ToCache(keySuffix, result, 60);
        return result;
    }

    /// <summary>
    /// Atomically checks if a step can begin execution and marks it as started if possible.
    /// </summary>
    public string TryBeginStep(string requestId, string stepId)
    {
        // Invalidate cache since we're about to modify state, and again once it is modified
        InvalidateCacheForRequest(requestId);

        // The provider returns a state string, which is passed back to the caller unchanged.
        string state = _provider.TryBeginStep(requestId, stepId);
        InvalidateCacheForRequest(requestId);
        return state;
    }

    /// <summary>
    /// Reads straight from the provider with no cache lookup or invalidation.
    /// </summary>
    [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
    public bool IsStepCompleted(string requestId, string stepId)
    {
        return _provider.IsStepCompleted(requestId, stepId);
    }

    [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
    public bool IsStepProcessing(string requestId, string stepId)
    {
        return _provider.IsStepProcessing(requestId, stepId);
    }

    [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
    public void MarkStepStarted(string requestId, string stepId)
    {
        // Invalidate cache since we're about to modify state
        InvalidateCacheForRequest(requestId);

        _provider.MarkStepStarted(requestId, stepId);
        InvalidateCacheForRequest(requestId);
    }

    /// <summary>
    /// Records completion through the provider between two cache invalidations, like the other step
    /// writes.
    /// </summary>
    public void MarkStepCompleted(string requestId, string stepId)
    {
        // Invalidate cache since we're modifying state
        InvalidateCacheForRequest(requestId);

        _provider.MarkStepCompleted(requestId, stepId);
        InvalidateCacheForRequest(requestId);
    }

    public void MarkStepFailed(string requestId, string stepId, string? errorMessage)
    {
        // Invalidate cache since we're modifying state
        InvalidateCacheForRequest(requestId);

        _provider.MarkStepFailed(requestId, stepId, errorMessage);
        InvalidateCacheForRequest(requestId);
    }

    /// <summary>
    /// Every field of the step entity, including status, timestamps and attempt count, is passed to
    /// the provider as given.
    /// </summary>
    public void UpsertStep(QuoteWorkflowStep step)
    {
        // Invalidate cache since we're modifying state
        InvalidateCacheForRequest(step.RequestId);

        _provider.UpsertStep(
            requestId: step.RequestId,
            stepId: step.StepId,
            status: step.Status,
            startedAt: step.StartedAt,
            completedAt: step.CompletedAt,
            errorMessage: step.ErrorMessage,
            attemptCount: step.AttemptCount);
        InvalidateCacheForRequest(step.RequestId);
    }

    /// <summary>
    /// The requestId argument is not read inside this method.
    /// </summary>
    private void InvalidateCacheForRequest(string requestId)
    {
        // Clear all cached entries since we don't track per-request keys
        RemoveAll();
    }
}
