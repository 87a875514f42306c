/*
 * Scores a driver against the watchlist matches returned by WatchlistService and turns the score
 * into an Allow, Refer or Block decision. EvaluateDriver builds a match request from the driver
 * and location. It converts each returned match row into a WatchlistFieldMatch worth fixed points
 * for its field, and adds a bonus row for each watchlist entry hit on several fields. It then sums
 * every row into TotalScore, picks the result type from the thresholds, and picks the message from
 * the result type. The scoring steps are virtual, so a derived processor can change points,
 * thresholds or bonus rules while keeping this call order.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Evaluation
{
    /// <summary>
    /// Outcome of one EvaluateDriver call; TotalScore is the sum of every FieldMatches row, bonus
    /// rows included.
    /// </summary>
    public class WatchlistEvaluationResult
    {
        public WatchlistResultType ResultType { get; set; }
        public decimal TotalScore { get; set; }
        public List<WatchlistFieldMatch> FieldMatches { get; set; } = new();
        /// <summary>
        /// Distinct watchlist IDs in first-seen order; an entry matched on several fields appears
        /// once here but several times in FieldMatches.
        /// </summary>
        public List<int> MatchedEntries { get; set; } = new(); // Watchlist IDs
        public string? Message { get; set; }

        /// <summary>
        /// True even when every row scores zero points, such as rows for field names
        /// GetPointsForField does not recognise.
        /// </summary>
        public bool HasMatches => FieldMatches.Any();

        /// <summary>
        /// The field match count includes MultipleMatchBonus rows, so two real matches on one entry
        /// are reported as three.
        /// </summary>
        public string GetSummary()
        {
            return $"{ResultType}: Score {TotalScore:F1} from {FieldMatches.Count} field matches across {MatchedEntries.Count} watchlist entries";
        }
    }

    /// <summary>
    /// One scored row: either a single field hit from the service or a synthetic MultipleMatchBonus
    /// row.
    /// </summary>
    public class WatchlistFieldMatch
    {
        public int WatchlistId { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public WatchListMatchType MatchType { get; set; }
        public decimal Points { get; set; }
        /// <summary>
        /// Set to 100 on rows built from service matches and left null on bonus rows.
        /// </summary>
        public decimal? Confidence { get; set; }
        public string? Details { get; set; }
    }

    public class WatchlistProcessor : IWatchlistProcessor
    {
        protected readonly WatchlistService _watchlistService;

        public const string METADATA_KEY = "WatchlistMatchResult";

        public WatchlistProcessor(WatchlistService watchlistService)
        {
            _watchlistService = watchlistService;
        }

        /// <summary>
        /// The check is inclusive, so a score of exactly 80 blocks and exactly 40 refers.
        /// </summary>
        protected virtual decimal BlockThreshold { get { return 80; } }      // Default score for blocking
        protected virtual decimal ReferThreshold { get { return 40; } }      // Default score for referral
        protected virtual decimal DriverLicenseExactPoints { get { return 30; } }  // Exact license match
        protected virtual decimal DateOfBirthExactPoints { get { return 15; } }    // Exact DOB match
        protected virtual decimal FullNameExactPoints { get { return 25; } }       // Exact full name match
        protected virtual decimal LastNameExactPoints { get { return 10; } }       // Exact last name match
        protected virtual decimal FirstNameExactPoints { get { return 8; } }       // Exact first name match
        protected virtual decimal AddressExactPoints { get { return 12; } }        // Exact address match
        /// <summary>
        /// A multiplier of 1.5 adds half of an entry's summed points as an extra row rather than
        /// replacing the original points.
        /// </summary>
        protected virtual decimal MultipleMatchMultiplier { get { return 1.5m; } } // Multiplier when multiple fields match
        protected virtual int MultipleMatchThreshold { get { return 2; } }         // Minimum field matches for multiplier
        public virtual decimal MiddleNameExactPoints { get { return 4; } }

        /// <summary>
        /// Maps a field name to its points by exact, case-sensitive string comparison; the match
        /// type does not change the value, and any unknown name scores 0.
        /// </summary>
        protected virtual decimal GetPointsForField(string fieldName, string matchType)
        {
            return fieldName switch
            {
                "DriverLicenseNumber" => DriverLicenseExactPoints,
                "DateOfBirth" => DateOfBirthExactPoints,
                "FullName" => FullNameExactPoints,
                "LastName" => LastNameExactPoints,
                "FirstName" => FirstNameExactPoints,
                "MiddleName" => MiddleNameExactPoints,
                "Address" => AddressExactPoints,
                _ => 0m
            };
        }

        /// <summary>
        /// Unrecognised or differently cased strings fall back to Exact, so an unexpected stored
        /// match type never throws here.
        /// </summary>
        protected virtual WatchListMatchType ConvertMatchType(string matchType)
        {
            return matchType switch
            {
                "Exact" => WatchListMatchType.Exact,
                "Fuzzy" => WatchListMatchType.Fuzzy,
                "Partial" => WatchListMatchType.Partial,
                _ => WatchListMatchType.Exact
            };
        }

        /// <summary>
        /// Adds one bonus row per watchlist entry with at least MultipleMatchThreshold rows,
        /// counting rows regardless of field name or points. Example: a license match worth 30 plus
        /// a date of birth match worth 15 on entry 7 gives 45, then 45 × 0.5 adds a 22.5 bonus row,
        /// so that entry totals 67.5.
        /// </summary>
        protected virtual void ApplyMultipleMatchBonus(WatchlistEvaluationResult result)
        {
            // Group by watchlist ID and check if any have multiple field matches
            var groupedMatches = result.FieldMatches.GroupBy(m => m.WatchlistId);

            foreach (var group in groupedMatches)
            {
                var fieldCount = group.Count();
                if (fieldCount >= MultipleMatchThreshold)
                {
                    // Apply bonus to the total score
                    var bonus = group.Sum(m => m.Points) * (MultipleMatchMultiplier - 1.0m);
                    result.FieldMatches.Add(new WatchlistFieldMatch
                    {
                        WatchlistId = group.Key,
                        FieldName = "MultipleMatchBonus",
                        MatchType = WatchListMatchType.Exact,
                        Points = bonus,
                        Details = $"Bonus for {fieldCount} field matches"
                    });
                }
            }
        }

        /// <summary>
        /// Checked from the highest threshold down; 67.5 lands in Refer because it is at least 40
        /// and under 80, while 39.9 is Allow.
        /// </summary>
        protected virtual WatchlistResultType DetermineResultType(decimal totalScore)
        {
            if (totalScore >= BlockThreshold)
                return WatchlistResultType.Block;

            if (totalScore >= ReferThreshold)
                return WatchlistResultType.Refer;

            return WatchlistResultType.Allow;
        }

        /// <summary>
        /// Allow splits on HasMatches so low-scoring matches and no matches get different text; the
        /// fallback covers any other enum value.
        /// </summary>
        protected virtual string GenerateResultMessage(WatchlistEvaluationResult result)
        {
            return result.ResultType switch
            {
                WatchlistResultType.Block => $"Driver matches watchlist entry with high confidence (Score: {result.TotalScore:F1}). Quote blocked.",
                WatchlistResultType.Refer => $"Driver may match watchlist entry (Score: {result.TotalScore:F1}). Underwriter review required.",
                WatchlistResultType.Allow when result.HasMatches => $"Driver has low confidence matches (Score: {result.TotalScore:F1}). Proceeding normally.",
                WatchlistResultType.Allow => "No watchlist matches found. Proceeding normally.",
                _ => "Unknown result type"
            };
        }

        /// <summary>
        /// Throws ArgumentNullException for a null driver and ServiceException when the service
        /// returns null or errors; a null location or license info only leaves that request field
        /// null. The bonus is added before summing and the message chosen after the result type,
        /// because each step reads the previous step's output.
        /// </summary>
        public WatchlistEvaluationResult EvaluateDriver(Quoting.Framework.Entities.Driver driver, int programId, Quoting.Framework.Entities.Location location)
        {
            ArgumentNullException.ThrowIfNull(driver);

            var evaluationResult = new WatchlistEvaluationResult();

            // Create driver match request
            var driverMatchRequest = new DriverMatchRequest
            {
                DriverLicenseNumber = driver.LicenseInfo?.LicenseNumber,
                FirstName = driver.FirstName,
                LastName = driver.LastName,
                DateOfBirth = driver.DateOfBirth,
                Address = location?.Address1
            };

            // Call the watchlist service to find matches
            var matchesResponse = _watchlistService.FindDriverMatches(new ServiceRequest<DriverMatchRequest>(driverMatchRequest));

            // The null-conditional lets a null response reach the fallback message instead of
            // throwing a NullReferenceException.
            if (matchesResponse == null || matchesResponse.HasErrors)
                throw new ServiceException(matchesResponse?.GetFirstError() ?? "Undefined error finding watchlist matches");

            var matches = matchesResponse.ResponseData;

            // Process matches if any found
            if (matches.IsNullOrEmpty())
            {
                // Returns early with a zero TotalScore and no field matches, skipping the bonus
                // and threshold logic.
                evaluationResult.ResultType = WatchlistResultType.Allow;
                evaluationResult.Message = "No watchlist matches found. Proceeding normally.";
                return evaluationResult;
            }

            // Convert watchlist matches to field matches and calculate scores
            foreach (var match in matches)
            {
                // Every service row becomes its own scored row, so repeated rows for the same
                // field and entry each add points and each count toward the bonus.
                var fieldMatch = new WatchlistFieldMatch
                {
                    WatchlistId = match.WatchlistId,
                    FieldName = match.FieldName,
                    MatchType = ConvertMatchType(match.MatchType),
                    Points = GetPointsForField(match.FieldName, match.MatchType),
                    Confidence = 100 // Every match is given 100% confidence
                };

                // FieldMatches keeps every row, while MatchedEntries below is kept distinct by the
                // Contains check.
                evaluationResult.FieldMatches.Add(fieldMatch);

                // Track matched entries
                if (!evaluationResult.MatchedEntries.Contains(match.WatchlistId))
                    evaluationResult.MatchedEntries.Add(match.WatchlistId);
            }

            // Apply multiple match bonus
            ApplyMultipleMatchBonus(evaluationResult);

            // Calculate total score
            evaluationResult.TotalScore = evaluationResult.FieldMatches.Sum(m => m.Points);

            // Determine result type
            evaluationResult.ResultType = DetermineResultType(evaluationResult.TotalScore);

            // Generate result message
            evaluationResult.Message = GenerateResultMessage(evaluationResult);

            return evaluationResult;
        }
    }
}
