/*
 * Stores and reads back rated quotes, endorsement snapshots and quote workflow steps in SQL
 * through three services, each built over its own persistence and provider. NewQuote builds one
 * fixed quote that must come back unchanged, so a round trip is checked with strict Equivalent.
 * Workflow tests drive each step through claims (TryBeginStep), completions, failures and upserts,
 * keyed by a unique request id so runs do not meet. The racing test checks that only one of many
 * simultaneous claims on a new step wins. The last test fixes which bad inputs throw and which
 * come back as errors or null data.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class QuoteRecordTests
{
    private readonly RatedQuoteService rated = new(new RatedQuotePersistence(new RatedQuoteProvider(TestSettings.SqlConnection)),
        NullLogger<RatedQuoteService>.Instance);
    private readonly EndorsementSnapshotService snapshots = new(new EndorsementSnapshotPersistence(new EndorsementSnapshotProvider(TestSettings.SqlConnection)),
        NullLogger<EndorsementSnapshotService>.Instance);
    private readonly QuoteWorflowService workflow = new(new QuoteWorkflowPersistence(new NullCacheProvider(), new QuoteWorkflowProvider(TestSettings.SqlConnection)),
        NullLogger<QuoteWorflowService>.Instance);

    private static Quote NewQuote(string requestId)
    {
        // A -8 hour offset on the effective date checks that the offset itself survives the round
        // trip, not only the instant.
        var quote = new Quote
        {
            RequestId = requestId, ProgramId = 3, State = "CA", QuoteTypeId = QuoteType.NewBusiness,
            EffectiveDate = new DateTimeOffset(2025, 3, 1, 0, 0, 0, TimeSpan.FromHours(-8)), Term = 6,
            PaymentPlan = new PaymentPlan { NumberOfPayments = 5, TotalPremium = 812.34m },
            Locations = [new Location { LocationNumber = 1, Address1 = "1 Main St", PostalCode = "93701" }],
        };
        // Trace: i = 1 gives Ann1 born 1981-05-04, license D1, violation 11 on 2023-01-01, and a
        // 2016 vehicle VIN1 with premium 100.5; i = 2 gives Ann2, 1982, D2, violation 12, a 2017
        // vehicle VIN2 and premium 201.0.
        for (int i = 1; i <= 2; i++)
        {
            var driver = new Driver { DriverNumber = i, FirstName = "Ann" + i, LastName = "Lee", DateOfBirth = new DateTime(1980 + i, 5, 4) };
            driver.LicenseInfo.LicenseNumber = "D" + i;
            driver.Violations.Add(new Violation { ViolationListId = 10 + i, SeverityId = ViolationSeverity.PointValue5, IncidentDate = new DateTime(2023, 1, i) });
            // Metadata holds a string here and an int for Symbol, so both value kinds must come
            // back with their types for strict equivalence to pass.
            driver.Metadata.Set("Passes Driver Firewall Evaluation", "pass");
            quote.Drivers.Add(driver);
            var vehicle = new Vehicle { VehicleNumber = i, VIN = "VIN" + i, Year = 2015 + i, Make = "Ford", Model = "F150" };
            vehicle.Coverages.Add(new Coverage { CoverageCodeId = 1001, CoverageLimitId = 4, Premium = 100.5m * i });
            vehicle.Metadata.Set("Symbol", i);
            quote.Vehicles.Add(vehicle);
        }
        return quote;
    }

    [Fact]
    public void RatedQuoteWithTwoDriversAndTwoVehiclesIsSavedAndReadBackEqual()
    {
        string requestId = TestSettings.Unique("rq");
        var quote = NewQuote(requestId);
        // The name, producer and rate go in separately from the quote and are read back only
        // through the metadata select.
        var insert = rated.InsertRatedQuote(new ServiceRequest<InsertRatedQuoteRequest>(new InsertRatedQuoteRequest
        { RequestId = requestId, Quote = quote, FirstName = "Ann", LastName = "Lee", ProducerCode = "A100", ProgramId = 3, RateReturned = 812.34m }));
        Assert.False(insert.HasErrors, insert.GetFirstError());
        Assert.True(insert.ResponseData > 0);

        var select = new ServiceRequest<SelectRatedQuoteRequest>(new SelectRatedQuoteRequest { RequestId = requestId });
        // With strict set, every member of the read quote must match, drivers, vehicles,
        // violations and metadata included.
        Assert.Equivalent(quote, rated.SelectRatedQuoteByRequestId(select).ResponseData, strict: true);
        var result = rated.SelectRatedQuoteWithMetadataByRequestId(select).ResponseData;
        Assert.Equal((requestId, "Ann", "Lee", "A100", 3, 812.34m), (result.RequestId, result.FirstName, result.LastName, result.ProducerCode, result.ProgramId, result.RateReturned));
        // DateAdded is set on insert, and the check only requires it within one minute of now
        // either way.
        Assert.InRange(result.DateAdded, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddMinutes(1));
    }

    [Fact]
    public void SnapshotIsSavedReadBackAndRemovedOnlyOnceOlderThan48Hours()
    {
        // Two snapshots: one is left fresh, the other is backdated below to make it expired.
        string fresh = TestSettings.Unique("es"), old = TestSettings.Unique("es");
        var quote = NewQuote(fresh);
        Assert.True(snapshots.InsertEndorsementSnapshot(new ServiceRequest<(string, Quote)>((fresh, quote))).ResponseData > 0);
        Assert.True(snapshots.InsertEndorsementSnapshot(new ServiceRequest<(string, Quote)>((old, NewQuote(old)))).ResponseData > 0);
        var read = snapshots.SelectEndorsementSnapshotByRequestId(new ServiceRequest<string>(fresh)).ResponseData;
        Assert.Equal(fresh, read.RequestId);
        Assert.Equivalent(quote, read.Quote, strict: true);

        // DateAdded is backdated with raw SQL to three days (72 hours) ago.
        using (var connection = new SqlConnection(TestSettings.SqlConnection))
        using (var command = new SqlCommand("UPDATE [Portal].[EndorsementInitalState] SET DateAdded = @DateAdded WHERE RequestId = @RequestId", connection))
        {
            command.Parameters.AddWithValue("@DateAdded", DateTimeOffset.UtcNow.AddDays(-3));
            command.Parameters.AddWithValue("@RequestId", old);
            connection.Open();
            command.ExecuteNonQuery();
        }

        // DeleteExpiredSnapshots covers the whole table, so other expired rows may be removed too;
        // that is why the count is only checked to be at least 1.
        var deleted = snapshots.DeleteExpiredSnapshots();
        Assert.False(deleted.HasErrors, deleted.GetFirstError());
        Assert.True(deleted.ResponseData >= 1);
        // 72 hours is past the 48-hour limit, so the old snapshot is gone, while the fresh one
        // stays.
        Assert.Null(snapshots.SelectEndorsementSnapshotByRequestId(new ServiceRequest<string>(old)).ResponseData);
        Assert.NotNull(snapshots.SelectEndorsementSnapshotByRequestId(new ServiceRequest<string>(fresh)).ResponseData);
    }

    [Fact]
    public void StepIsClaimedOnceThenCompletedAndAFailedStepKeepsItsMessage()
    {
        string requestId = TestSettings.Unique("wf");
        var rate = new ServiceRequest<StepIdentifier>(new StepIdentifier(requestId, "Rate"));
        // The first claim on a new step returns "Started"; while it runs, later claims return
        // "Processing" and do not start it again.
        Assert.Equal("Started", workflow.TryBeginStep(rate).ResponseData);
        Assert.Equal("Processing", workflow.TryBeginStep(rate).ResponseData);
        Assert.False(workflow.MarkStepCompleted(rate).HasErrors);
        // Once the step is completed, a claim returns "Completed" and does not restart it.
        Assert.Equal("Completed", workflow.TryBeginStep(rate).ResponseData);
        Assert.Equal(["Rate"], workflow.GetCompletedSteps(new ServiceRequest<string>(requestId)).ResponseData);

        // This claim's result is not checked; it only creates the Bind step so that it can be
        // marked failed.
        workflow.TryBeginStep(new ServiceRequest<StepIdentifier>(new StepIdentifier(requestId, "Bind")));
        Assert.False(workflow.MarkStepFailed(new ServiceRequest<StepFailureInfo>(new StepFailureInfo(requestId, "Bind", "carrier down"))).HasErrors);

        var steps = workflow.GetAllSteps(new ServiceRequest<string>(requestId)).ResponseData;
        // Steps come back in the order they were first claimed: Rate, then Bind.
        Assert.Equal(["Rate", "Bind"], steps.Select(X => X.StepId));
        // Completion sets CompletedAt and leaves ErrorMessage null; one claim means AttemptCount
        // 1.
        Assert.Equal(("Completed", null, 1), (steps[0].Status, steps[0].ErrorMessage, steps[0].AttemptCount));
        Assert.NotNull(steps[0].CompletedAt);
        Assert.Equal(("Failed", "carrier down", 1), (steps[1].Status, steps[1].ErrorMessage, steps[1].AttemptCount));

        // A failed step can be claimed again: the claim returns "Started", the step is Processing,
        // and AttemptCount goes up to 2.
        Assert.Equal("Started", workflow.TryBeginStep(new ServiceRequest<StepIdentifier>(new StepIdentifier(requestId, "Bind"))).ResponseData);
        var retried = workflow.GetAllSteps(new ServiceRequest<string>(requestId)).ResponseData[1];
        Assert.Equal(("Processing", 2), (retried.Status, retried.AttemptCount));
    }

    [Fact]
    public async Task ClaimsRacingForANewStepGiveOneStartedAndTheRestProcessing()
    {
        // Five rounds, each on a new request id, give the race several chances to show a double
        // start.
        for (int round = 0; round < 5; round++)
        {
            var step = new ServiceRequest<StepIdentifier>(new StepIdentifier(TestSettings.Unique("wf"), "Rate"));
            // The barrier holds all 8 tasks until every one is ready, so the claims hit the
            // database together.
            using var start = new Barrier(8);
            var responses = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                return workflow.TryBeginStep(step);
            }, TaskCreationOptions.LongRunning)));
            Assert.All(responses, X => Assert.False(X.HasErrors, X.GetFirstError()));
            // Distinct and Order make both outcomes required: at least one claim starts the step
            // and at least one sees it running.
            Assert.Equal(["Processing", "Started"], responses.Select(X => X.ResponseData).Distinct().Order());
            Assert.Single(responses, X => X.ResponseData == "Started");
        }
    }

    [Fact]
    public void UpsertedStatusIsWhatAClaimReturnsAndAnUpsertWithoutStartKeepsTheFirst()
    {
        string requestId = TestSettings.Unique("wf");
        var started = DateTimeOffset.UtcNow.AddHours(-1);
        workflow.UpsertStep(new ServiceRequest<QuoteWorkflowStep>(new QuoteWorkflowStep { RequestId = requestId, StepId = "Sign", Status = "Queued", StartedAt = started, AttemptCount = 2 }));
        // A claim on a step with a status the code sets itself, here "Queued", returns that status
        // as it stands.
        Assert.Equal("Queued", workflow.TryBeginStep(new ServiceRequest<StepIdentifier>(new StepIdentifier(requestId, "Sign"))).ResponseData);

        // This upsert gives no StartedAt, so the one set by the first upsert must be kept.
        var response = workflow.UpsertStep(new ServiceRequest<QuoteWorkflowStep>(new QuoteWorkflowStep { RequestId = requestId, StepId = "Sign", Status = "Sent", ErrorMessage = "retry", AttemptCount = 3 }));
        Assert.False(response.HasErrors, response.GetFirstError());
        var step = Assert.Single(workflow.GetAllSteps(new ServiceRequest<string>(requestId)).ResponseData);
        Assert.Equal(("Sent", "retry", 3), (step.Status, step.ErrorMessage, step.AttemptCount));
        // Only whole seconds are compared, so sub-second differences after storage cannot fail the
        // check.
        Assert.Equal(started.ToUnixTimeSeconds(), step.StartedAt!.Value.ToUnixTimeSeconds());
    }

#pragma warning disable CS0618
    /// <summary>
    /// The obsolete calls are used on purpose, with the CS0618 warning turned off around this test
    /// only.
    /// </summary>
    [Fact]
    public void ObsoleteStartCountsAttemptsAndTheChecksFollowTheStatus()
    {
        var step = new ServiceRequest<StepIdentifier>(new StepIdentifier(TestSettings.Unique("wf"), "Rate"));
        Assert.False(workflow.IsStepProcessing(step).ResponseData);
        workflow.MarkStepStarted(step);
        // Each MarkStepStarted adds one attempt, so two calls give AttemptCount 2.
        workflow.MarkStepStarted(step);
        Assert.True(workflow.IsStepProcessing(step).ResponseData);
        Assert.Equal(2, workflow.GetAllSteps(new ServiceRequest<string>(step.RequestData.RequestId)).ResponseData[0].AttemptCount);
        workflow.MarkStepCompleted(step);
        Assert.True(workflow.IsStepCompleted(step).ResponseData);
        Assert.False(workflow.IsStepProcessing(step).ResponseData);
    }
#pragma warning restore CS0618

    [Fact]
    public void BlankIdsThrowAndMissingOrInvalidInputComesBackInTheResponse()
    {
        // A blank step id throws ArgumentException instead of coming back as an error in the
        // response, and so does an empty request id.
        Assert.Throws<ArgumentException>(() => workflow.TryBeginStep(new ServiceRequest<StepIdentifier>(new StepIdentifier("r", " "))));
        Assert.Throws<ArgumentException>(() => workflow.GetAllSteps(new ServiceRequest<string>("")));
        // A request id that has no steps gives an empty list, not an error.
        Assert.Empty(workflow.GetCompletedSteps(new ServiceRequest<string>(TestSettings.Unique("wf"))).ResponseData);

        // A missing quote is reported as an error in the response, not thrown.
        Assert.Equal("Quote cannot be null", rated.InsertRatedQuote(new ServiceRequest<InsertRatedQuoteRequest>(new InsertRatedQuoteRequest { RequestId = "r" })).GetFirstError());
        var missing = rated.SelectRatedQuoteWithMetadataByRequestId(new ServiceRequest<SelectRatedQuoteRequest>(new SelectRatedQuoteRequest { RequestId = TestSettings.Unique("rq") }));
        // A rated quote that is not found is not an error; ResponseData is just null.
        Assert.False(missing.HasErrors);
        Assert.Null(missing.ResponseData);

        // A blank request id on a snapshot insert is an error in the response, unlike the workflow
        // calls, which throw.
        Assert.True(snapshots.InsertEndorsementSnapshot(new ServiceRequest<(string, Quote)>((" ", new Quote()))).HasErrors);
        Assert.Null(snapshots.SelectEndorsementSnapshotByRequestId(new ServiceRequest<string>(TestSettings.Unique("es"))).ResponseData);
    }
}
