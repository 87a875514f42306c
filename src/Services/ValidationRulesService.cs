/*
 * Reads triggers, validators and per-program rule configurations, and adds, removes, enables or
 * disables rules for a program and trigger. Each method forwards to the validation rule
 * persistence object in a single call and wraps the outcome in a ServiceResponse. Exceptions from
 * persistence are logged and recorded as response errors rather than thrown. The write methods
 * return a ServiceResponse with no data, so success shows only as the absence of errors. Null
 * checks on the request happen before the try and throw directly.
 */
using Microsoft.Extensions.Logging;

using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;

using System;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Services;

public class ValidationRulesService
{
    private readonly ValidationRulePersistence persistence;
    private readonly ILogger<ValidationRulesService> logger;

    public ValidationRulesService(
        ValidationRulePersistence persistence,
        ILogger<ValidationRulesService> logger)
    {
        this.persistence = persistence;
        this.logger = logger;
    }

    /// <summary>
    /// Takes no request and returns whatever list persistence yields, or errors instead of data on
    /// failure.
    /// </summary>
    public ServiceResponse<List<TriggerDefinition>> GetAllTriggers()
    {
        var response = new ServiceResponse<List<TriggerDefinition>>();
        try
        {
            var results = this.persistence.SelectAllTriggers();

            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// RequestData here is a plain int passed straight to persistence as the key. Because it is a
    /// value type it cannot be null, so only the request itself is checked.
    /// </summary>
    public ServiceResponse<List<ValidatorDefinition>> GetTriggerValidators(ServiceRequest<int> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var response = new ServiceResponse<List<ValidatorDefinition>>();
        try
        {
            var results = this.persistence.SelectTriggerValidators(request.RequestData);

            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<List<ValidatorDefinition>> GetValidators()
    {
        var response = new ServiceResponse<List<ValidatorDefinition>>();
        try
        {
            var results = this.persistence.SelectAllValidators();
            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Both rule-configuration reads take the same ProgramId and TriggerId request. This one calls
    /// persistence's program-trigger configuration query, while SelectAllRulesWithConfiguration
    /// calls a different persistence query with the same pair.
    /// </summary>
    public ServiceResponse<List<RuleConfiguration>> SelectTriggerRuleConfiguration(ServiceRequest<SelectTriggerRulesRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<List<RuleConfiguration>>();

        try
        {
            var programId = request.RequestData.ProgramId;
            var triggerId = request.RequestData.TriggerId;

            response.ResponseData = this.persistence.SelectProgramTriggerRuleConfigurations(programId, triggerId);

        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<List<RuleConfiguration>> SelectAllRulesWithConfiguration(ServiceRequest<SelectTriggerRulesRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<List<RuleConfiguration>>();

        try
        {
            var programId = request.RequestData.ProgramId;
            var triggerId = request.RequestData.TriggerId;

            response.ResponseData = this.persistence.SelectAllRulesWithConfiguration(programId, triggerId);

        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Adds the rule identified by RuleId under the given program and trigger. Persistence decides
    /// what happens for a duplicate or unknown id, and any exception it raises becomes a response
    /// error.
    /// </summary>
    public ServiceResponse AddValidationRule(ServiceRequest<AddValidatorRuleRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
        
        var response = new ServiceResponse();
        try
        {
            var programId = request.RequestData.ProgramId;
            var triggerId = request.RequestData.TriggerId;
            var ruleId = request.RequestData.RuleId;

            this.persistence.AddRule(programId, triggerId, ruleId);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Takes the same AddValidatorRuleRequest shape as AddValidationRule, so a caller removes a
    /// rule by passing the same ProgramId, TriggerId and RuleId values it used to add it.
    /// </summary>
    public ServiceResponse RemoveValidationRule(ServiceRequest<AddValidatorRuleRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse();
        try
        {
            var programId = request.RequestData.ProgramId;
            var triggerId = request.RequestData.TriggerId;
            var ruleId = request.RequestData.RuleId;

            this.persistence.RemoveRule(programId, triggerId, ruleId);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Passes IsEnabled through as given, so this one method both enables and disables the rule for
    /// that program and trigger. No response data is set in either case.
    /// </summary>
    public ServiceResponse SetEnableRule(ServiceRequest<SetEnabledRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse();
        try
        {
            var programId = request.RequestData.ProgramId;
            var triggerId = request.RequestData.TriggerId;
            var ruleId = request.RequestData.RuleId;
            var isEnabled = request.RequestData.IsEnabled;

            this.persistence.SetEnabled(programId, triggerId, ruleId, isEnabled);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }
}
