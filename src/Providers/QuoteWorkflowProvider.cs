using System;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers

{
    /// <summary>
    /// Data access for the per-request workflow step rows. Each (RequestId, StepId) pair is treated
    /// as one row by every statement here, so callers identify a step by both values together.
    /// </summary>
    public class QuoteWorkflowProvider : SqlDataHelper

    {
        public QuoteWorkflowProvider(string connectionString)

        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Replaces the stored connection string before building the connection, so later commands
        /// from this provider use the new string too.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Select all completed steps for a given request
        /// </summary>
        public DataTable SelectCompletedSteps(string requestId)
        {
            // Only rows with status 'Completed' come back, oldest completion first. Steps in
            // 'Processing' or 'Failed' are left out.
            const string TEXT = @"
                SELECT RequestId, StepId, Status, StartedAt, CompletedAt, ErrorMessage, AttemptCount, Id
                FROM [Portal].[QuoteWorkflowSteps]
                WHERE RequestId = @RequestId 
                AND Status = 'Completed'
                ORDER BY CompletedAt";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select a specific workflow step for a request
        /// </summary>
        public DataTable SelectStep(string requestId, string stepId)
        {
            const string TEXT = @"
                SELECT Id, RequestId, StepId, Status, StartedAt, CompletedAt, ErrorMessage, AttemptCount
                FROM [Portal].[QuoteWorkflowSteps]
                WHERE RequestId = @RequestId 
                AND StepId = @StepId";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select all steps for a request (completed and in-progress)
        /// </summary>
        public DataTable SelectAllSteps(string requestId)
        {
            const string TEXT = @"
                SELECT Id, RequestId, StepId, Status, StartedAt, CompletedAt, ErrorMessage, AttemptCount
                FROM [Portal].[QuoteWorkflowSteps]
                WHERE RequestId = @RequestId
                ORDER BY StartedAt";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Insert or update a workflow step
        /// </summary>
        public void UpsertStep(string requestId, string stepId, string status, DateTimeOffset? startedAt,
            DateTimeOffset? completedAt, string errorMessage, int attemptCount)
        {
            // Updates the matching row, or inserts a new one. A null startedAt keeps the existing
            // StartedAt on update, but completedAt and errorMessage overwrite unconditionally, so
            // passing null clears them.
            const string TEXT = @"
                MERGE [Portal].[QuoteWorkflowSteps] AS target
                USING (SELECT @RequestId AS RequestId, @StepId AS StepId) AS source
                ON (target.RequestId = source.RequestId AND target.StepId = source.StepId)
                WHEN MATCHED THEN
                    UPDATE SET 
                        Status = @Status,
                        StartedAt = COALESCE(@StartedAt, target.StartedAt),
                        CompletedAt = @CompletedAt,
                        ErrorMessage = @ErrorMessage,
                        AttemptCount = @AttemptCount
                WHEN NOT MATCHED THEN
                    INSERT (RequestId, StepId, Status, StartedAt, CompletedAt, ErrorMessage, AttemptCount)
                    VALUES (@RequestId, @StepId, @Status, @StartedAt, @CompletedAt, @ErrorMessage, @AttemptCount);";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                AddParameter(command, "@Status", SqlDbType.NVarChar, status);
                // Nullable values are sent as DBNull so that the COALESCE in the update sees SQL
                // NULL.
                AddParameter(command, "@StartedAt", SqlDbType.DateTimeOffset, startedAt ?? (object)DBNull.Value);
                AddParameter(command, "@CompletedAt", SqlDbType.DateTimeOffset, completedAt ?? (object)DBNull.Value);
                AddParameter(command, "@ErrorMessage", SqlDbType.NVarChar, errorMessage ?? (object)DBNull.Value);
                AddParameter(command, "@AttemptCount", SqlDbType.Int, attemptCount);

                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Mark a step as attempted (started). Uses MERGE so it works
        /// regardless of whether a row already exists.
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public void MarkStepStarted(string requestId, string stepId)
        {
            // On repeat calls AttemptCount goes up by one and the first StartedAt is kept. A first
            // call inserts a row with AttemptCount 1.
            const string TEXT = @"
                MERGE [Portal].[QuoteWorkflowSteps] AS target
                USING (SELECT @RequestId AS RequestId, @StepId AS StepId) AS source
                ON (target.RequestId = source.RequestId AND target.StepId = source.StepId)
                WHEN MATCHED THEN
                    UPDATE SET 
                        Status = 'Processing',
                        StartedAt = COALESCE(target.StartedAt, @StartedAt),
                        AttemptCount = target.AttemptCount + 1
                WHEN NOT MATCHED THEN
                    INSERT (RequestId, StepId, Status, StartedAt, AttemptCount)
                    VALUES (@RequestId, @StepId, 'Processing', @StartedAt, 1);";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                AddParameter(command, "@StartedAt", SqlDbType.DateTimeOffset, DateTimeOffset.UtcNow);

                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Mark a step as completed
        /// </summary>
        public void MarkStepCompleted(string requestId, string stepId)
        {
            // Clears ErrorMessage so a step that failed earlier and then succeeded carries no
            // stale error. If no row exists yet, nothing is updated and nothing is inserted.
            const string TEXT = @"
                UPDATE [Portal].[QuoteWorkflowSteps]
                SET Status = 'Completed',
                    CompletedAt = @CompletedAt,
                    ErrorMessage = NULL
                WHERE RequestId = @RequestId 
                AND StepId = @StepId";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                AddParameter(command, "@CompletedAt", SqlDbType.DateTimeOffset, DateTimeOffset.UtcNow);

                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Mark a step as failed with error message
        /// </summary>
        public void MarkStepFailed(string requestId, string stepId, string errorMessage)
        {
            // CompletedAt and AttemptCount are left untouched. As with completion, a missing row
            // is not created.
            const string TEXT = @"
                UPDATE [Portal].[QuoteWorkflowSteps]
                SET Status = 'Failed',
                    ErrorMessage = @ErrorMessage
                WHERE RequestId = @RequestId 
                AND StepId = @StepId";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                AddParameter(command, "@ErrorMessage", SqlDbType.NVarChar, errorMessage);

                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Atomically attempt to claim a workflow step for execution.
        /// Returns "Completed" if the step is already done (caller should skip/use cached result),
        /// "Processing" if another live execution is in flight (caller should fail fast with Conflict),
        /// or "Started" if this caller now owns the step (caller should proceed).
        ///
        /// Replaces the previous IsStepCompleted → IsStepProcessing → MarkStepStarted sequence,
        /// which had a window where two concurrent calls could both observe "not started" and both
        /// proceed to execute the step simultaneously.
        /// </summary>
        public string TryBeginStep(string requestId, string stepId)
        {
            // Atomic test-and-insert using a single INSERT-SELECT guarded by a NOT EXISTS predicate.
            // The WITH (UPDLOCK, HOLDLOCK) on the NOT EXISTS subquery ensures no two callers can both
            // observe the row as absent simultaneously. SQL Server evaluates the statement atomically:
            // only zero or one INSERT row is produced per execution.
            //
            // Three cases:
            //   inserted=1         → no prior row existed → "Started"
            //   inserted=0, Failed → the failed row is claimed again (AttemptCount + 1) → "Started"
            //   inserted=0, Status → prior row existed → SELECT returns its status ("Completed" or "Processing")
            const string TEXT = @"
                INSERT INTO [Portal].[QuoteWorkflowSteps]
                    (RequestId, StepId, Status, StartedAt, AttemptCount)
                SELECT @RequestId, @StepId, 'Processing', @StartedAt, 1
                WHERE NOT EXISTS (
                    SELECT 1 FROM [Portal].[QuoteWorkflowSteps] WITH (UPDLOCK, HOLDLOCK)
                    WHERE RequestId = @RequestId AND StepId = @StepId
                );

                DECLARE @inserted INT = @@ROWCOUNT;

                IF @inserted = 0
                BEGIN
                    UPDATE [Portal].[QuoteWorkflowSteps]
                    SET Status = 'Processing', AttemptCount = AttemptCount + 1
                    WHERE RequestId = @RequestId AND StepId = @StepId AND Status = 'Failed';

                    IF @@ROWCOUNT = 1
                        SELECT 'Started' AS Status;
                    ELSE
                        SELECT Status FROM [Portal].[QuoteWorkflowSteps]
                        WHERE RequestId = @RequestId AND StepId = @StepId;
                END
                ELSE
                BEGIN
                    SELECT 'Started' AS Status;
                END";

            // Exactly one branch in the batch selects a single value, and ExecuteScalar reads that
            // value. Other existing rows return their stored status as-is.
            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                AddParameter(command, "@StartedAt", SqlDbType.DateTimeOffset, DateTimeOffset.UtcNow);

                // If no row is returned, the result is null and is reported as "Failed", so
                // callers never receive null.
                return ExecuteScalar<string>(command) ?? "Failed";
            }
        }

        /// <summary>
        /// Check if a step is completed
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public bool IsStepCompleted(string requestId, string stepId)
        {
            const string TEXT = @"
                SELECT COUNT(1)
                FROM [Portal].[QuoteWorkflowSteps]
                WHERE RequestId = @RequestId 
                AND StepId = @StepId
                AND Status = 'Completed'";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                // COUNT(1) always returns one row, so a missing step yields false rather than
                // null.
                return ExecuteScalar<int>(command) > 0;
            }
        }

        /// <summary>
        /// Check if a step is currently processing
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public bool IsStepProcessing(string requestId, string stepId)
        {
            const string TEXT = @"
                SELECT COUNT(1)
                FROM [Portal].[QuoteWorkflowSteps]
                WHERE RequestId = @RequestId 
                AND StepId = @StepId
                AND Status = 'Processing'";

            using (var command = NewCommand(TEXT))
            {
                AddParameter(command, "@RequestId", SqlDbType.NVarChar, requestId);
                AddParameter(command, "@StepId", SqlDbType.NVarChar, stepId);
                return ExecuteScalar<int>(command) > 0;
            }
        }
    }
}
