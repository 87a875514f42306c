using System;
using System.Collections.Generic;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.Transformer;
using CysaRio.AgencyPortal.Logic.Processors.VehicleInformation.Interfaces;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Helpers.Extensions;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Base for program-specific raters. RateOnly runs a fixed pipeline over a copy of the quote;
    /// subclasses override individual steps and must supply ProgramId and the driver history
    /// evaluator.
    /// </summary>
    public abstract class AbstractRateProcessor : IRateProcessor
    {
        protected readonly IWatchlistProcessorFactory watchlistFactory;
        protected readonly DriverFirewallFactory driverFirewallFactory;
        protected readonly VehicleFirewallFactory vehicleFirewallFactory;
        protected readonly AgencySiteSettingsService agencySettings;
        protected readonly CatalogService CatalogServices;
        protected readonly IQuoteTransformationFactory transformerFactory;
        protected readonly AbstractValidationFactory validationFactory;
        protected readonly ValidationTriggers validationTrigger;
        protected readonly IVehicleInformationFactory vehicleInfoFactory;

        /// <summary>
        /// May be null, in which case EvaluateDrivers does nothing.
        /// </summary>
        protected abstract DriverHistoryEvaluator driverHistoryEvaluator { get; }

        protected ILogger<AbstractRateProcessor> Logger { get; }
        public abstract int ProgramId { get; }
        public int ProgramVersionId { get; set; }
        public int Term { get; set; }
        public Quote? Quote { get; set; }
        public QuoteType QuoteType { get; set; }
        public int OriginalProgramId { get; set; }
        public int OriginalProgramVersionId { get; set; }
        public int OriginalTerm { get; set; }
        public bool IsRateSuccessful { get; set; }
        /// <summary>
        /// Set only when RateOnly catches an exception; a later successful run does not clear it.
        /// </summary>
        public Exception? Exception { get; private set; }

        public AbstractRateProcessor(ILogger<AbstractRateProcessor> logger,
                                     IWatchlistProcessorFactory watchlistFactory,
                                     CatalogService catalogServices,
                                     DriverFirewallFactory driverFirewallFactory,
                                     VehicleFirewallFactory vehicleFirewallFactory,
                                     AgencySiteSettingsService settingsService,
                                     IQuoteTransformationFactory transformerFactory,
                                     AbstractValidationFactory validationFactory,
                                     IVehicleInformationFactory vehicleInfoFactory,
                                     ValidationTriggers validationTrigger = ValidationTriggers.Rating)
        {
            Logger = logger;
            this.watchlistFactory = watchlistFactory;
            this.driverFirewallFactory = driverFirewallFactory;
            this.vehicleFirewallFactory = vehicleFirewallFactory;
            this.agencySettings = settingsService;
            this.CatalogServices = catalogServices;
            this.transformerFactory = transformerFactory;
            this.validationFactory = validationFactory;
            this.validationTrigger = validationTrigger;
            this.vehicleInfoFactory = vehicleInfoFactory;
        }

        /// <summary>
        /// Works on a copy, so the caller's quote is never changed, even on failure. The Original*
        /// properties keep the incoming program, version and term for comparison.
        /// </summary>
        public virtual RateProcessorResults RateOnly(Quote originalQuote)
        {
            #region Basic I/O Valdation
            ArgumentNullException.ThrowIfNull(originalQuote, nameof(originalQuote));
            #endregion

            // Make a clean copy of the original quote
            Quote = originalQuote.Copy();

            // Capture original and default values
            QuoteType = Quote.QuoteTypeId;
            // Read from originalQuote, not the copy, so they reflect the caller's values before
            // ProgramId and version are overwritten below.
            OriginalProgramId = originalQuote.ProgramId;
            OriginalProgramVersionId = originalQuote.ProgramVersionId;
            OriginalTerm = originalQuote.Term;

            // Apply program and version to the quote
            Quote.ProgramId = ProgramId;
            // Version is chosen by the quote's effective date, so the same program can rate under
            // different versions for different dates.
            Quote.ProgramVersionId = ProgramVersionSelector.GetProgramVersionId(ProgramId, originalQuote.EffectiveDate.DateTime, CatalogServices);
            ProgramVersionId = Quote.ProgramVersionId;
            Term = Quote.Term;

            // Set is success to false
            IsRateSuccessful = false;

            // If anything happens, we're in trouble!
            try
            {
                // Check that the agency is allowed to quote here
                if (QuoteType == QuoteType.NewBusiness && !EvaluateAgency()) return RateProcessorResults.FailedAgencyEval;

                // Eval the drivers first since this may result in exclusion of violations
                EvaluateDrivers();

                // Evaluate the vehicles to see if they are acceptable
                EvaluateVehicles();

                // Vehicle Eligibility Check
                CheckVehicleFirewall();

                // Driver Eligibility Check
                CheckDriverFirewall();

                // Next we check drivers against the watchlists
                Watchlist();

                // Next we try to transform the quote
                TransformQuote();

                // Apply all the pre-rating data modifiers
                ApplyModifiersPreRating();

                // Validate the quote
                if (!ValidateQuote()) return RateProcessorResults.FailedQuoteValidation;

                // Run the underlying rate engine and calculate premiums
                if (!RateQuote(QuoteType)) return RateProcessorResults.FailedRate;

                // Safety Net
                if (Quote.PaymentPlan == null) Quote.PaymentPlan = new() { TotalPremium = 0m };

                // A zero total counts as a failed rate even though RateQuote returned true, and
                // post-rating modifiers are skipped.
                if (Quote.PaymentPlan.TotalPremium > 0m)
                {
                    // Apply all the post-rating modifiers
                    ApplyModifiersPostRating();

                    // Slap on the quote success message
                    IsRateSuccessful = true;

                    // Return success
                    return RateProcessorResults.Success;
                }
                else
                {
                    IsRateSuccessful = false;
                    return RateProcessorResults.FailedRate;
                }
            }
            catch (Exception ex)
            {
                // Every exception from the pipeline ends up here, including the ServiceException
                // from EvaluateAgency and null-argument checks, and is reported as
                // FailedWithException rather than rethrown.
                Logger.LogError(ex, ex.Message);
                IsRateSuccessful = false;
                Exception = ex;
                return RateProcessorResults.FailedWithException;
            }
        }

        /// <summary>
        /// Runs only for new business. Service errors throw; an empty settings list or no enabled
        /// entry matching this ProgramId and Term returns false.
        /// </summary>
        protected virtual bool EvaluateAgency()
        {
            // Check that the agency is acceptable
            ServiceResponse<List<AgencyProgramSettings>> agSettings = agencySettings.GetProgramSettingsByAgencyCode(new ServiceRequest<string>(Quote?.ProducerCode));

            // Check for errors.
            if (agSettings == null || agSettings.HasErrors)
            {
                // Falls back to a generic message when the response is null or has no first error
                // text.
                string? sError = agSettings?.GetFirstError();
                throw new ServiceException(sError ?? $"Undefined error getting agency settings for {Quote?.ProducerCode}");
            }

            // See if we have any list items at all.
            if (agSettings.ResponseData.IsNullOrEmpty()) return false;

            // Check that the agency is allowed to quote this version of this program
            if (agSettings.ResponseData.FirstOrDefault(A => A.ProgramId == ProgramId && A.Term == Term && A.IsEnabled) == null)
            {
                // Nope! Sorry!
                return false;
            }

            // Said yes...it is allowed
            return true;
        }
        /// <summary>
        /// Runs before the firewalls and validation because the evaluator may exclude violations
        /// that later steps would otherwise see. Drivers that are deleted or excluded are skipped,
        /// as are drivers with a DiamondId that are not marked Included.
        /// </summary>
        protected virtual void EvaluateDrivers()
        {
            ArgumentNullException.ThrowIfNull(Quote, nameof(Quote));

            // The only evaluation that needs to be done pre-rating is the Montana violation arbitration
            if (driverHistoryEvaluator == null) return;

            foreach (Driver driver in Quote.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded))
            {
                // Pay attention to Diamond List Management things
                if (driver.Metadata.Get<int>("DiamondId") > 0 && !driver.Metadata.Get<bool>("Included")) continue;

                // Check if there are any violations to evaluate
                if (!driver.Violations.IsNullOrEmpty())
                {
                    // Zero out the number of points since we're doing montana
                    foreach (Violation violation in driver.Violations.Where(X => !X.IsDeleted))
                    {
                        // Points are cleared before evaluation so the evaluator's result replaces,
                        // rather than adds to, any points already on the quote.
                        violation.Points = 0;
                    }

                    // Evaluate the incidents and convictions
                    driverHistoryEvaluator.Evaluate(driver, Quote.EffectiveDate.DateTime);
                }
            }
        }
        protected virtual void EvaluateVehicles()
        {
            // Nothing by default
        }
        /// <summary>
        /// Records "pass" or "fail" in metadata instead of stopping the run; later steps decide
        /// what a failure means. Vehicles with a DiamondId are skipped whether active or not.
        /// </summary>
        protected virtual void CheckVehicleFirewall()
        {
            // Do these only for non-deleted vehicles
            foreach (Vehicle vehicle in Quote.Vehicles.Where(X => !X.IsDeleted))
            {
                // If this vehicle is part of Diamond, skip over it
                if (vehicle.Metadata.Get<int>("DiamondId") > 0) continue; // It does not matter if they are active or not since they don't get quoted in AP anyway

                // Check the vehicle firewall
                string sPassed = this.vehicleFirewallFactory.CreateProcessor().IsVehicleAllowed(Quote.ProgramId, Quote.ProgramVersionId, vehicle) ? "pass" : "fail";

                // Store the meta data
                vehicle.Metadata.Set("Passes Vehicle Firewall Evaluation", sPassed);
            }
        }
        /// <summary>
        /// Same pass/fail metadata pattern as the vehicle check. The county comes from the first
        /// non-deleted location matching GaragingAddress, or an empty string when none matches.
        /// </summary>
        protected virtual void CheckDriverFirewall()
        {
            // Do these only for non-excluded drivers
            foreach (Driver driver in this.Quote.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded))
            {
                // Pay attention to Diamond List Management things
                if (driver.Metadata.Get<int>("DiamondId") > 0 && !driver.Metadata.Get<bool>("Included")) continue;

                // Get the county from the garaging address since we don't have the zipcode (need to add it to Quote/Driver object probably)
                string Garage = (Quote.Locations?.FirstOrDefault(X => !X.IsDeleted && X.LocationNumber == Quote.GaragingAddress)?.County) ?? String.Empty;

                // Check the driver firewall
                string sPassed = this.driverFirewallFactory.CreateProcessor().IsDriverAllowed(this.Quote, driver, Garage, this.Quote.EffectiveDate.Date) ? "pass" : "fail";

                // Store the meta data
                driver.Metadata.Set("Passes Driver Firewall Evaluation", sPassed);
            }
        }
        /// <summary>
        /// Every eligible driver without a DiamondId has WatchlistMatchResult reset to empty, then
        /// set to "Block" or "Refer" only for a non-pass match. Unlike the firewall check, Diamond
        /// drivers are skipped even when Included.
        /// </summary>
        protected virtual void Watchlist()
        {
            int garageNumber = this.Quote.GaragingAddress;
            // May be null when no location matches; it is passed to the watchlist processor as is.
            Location location = Quote.Locations.FirstOrDefault(X => !X.IsDeleted && X.LocationNumber == garageNumber);

            // On to the watchlist and driver evaluation
            foreach (Driver driver in this.Quote.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded))
            {
                // Pay attention to Diamond List Management things
                if (driver.Metadata.Get<int>("DiamondId") > 0) continue; // It does not matter if they are active or not since they don't get quoted in AP anyway

                // Make sure there is metadata
                if (driver.Metadata != null) driver.Metadata.Set("WatchlistMatchResult", "");

                // Create a watchlist processor
                WatchlistEvaluationResult matchResult = watchlistFactory.Create().EvaluateDriver(driver, this.ProgramId, location);

                // Check if there was a match that blocked the driver
                if (matchResult.HasMatches && matchResult.ResultType != WatchlistResultType.Allow)
                {
                    // Store the metadata here since that will convey the key information that was found
                    driver.Metadata ??= new(); // Should not need this....
                    // Any non-pass result other than Block is recorded as Refer.
                    driver.Metadata.Set("WatchlistMatchResult", matchResult.ResultType == WatchlistResultType.Block ? "Block" : "Refer");
                }
            }
        }
        protected virtual void TransformQuote()
        {
            ArgumentNullException.ThrowIfNull(Quote, nameof(Quote));

            // Perform data transformations
            var xform = transformerFactory.GetTransformer(this.Quote.ProgramId);
            // The transformer may return a different instance, so Quote is replaced with whatever
            // it returns.
            Quote = xform.Transform(this.Quote);
        }
        protected virtual void ApplyModifiersPreRating()
        {
            // Nothing by default
        }
        /// <summary>
        /// Returns true when there is no validator or validation passes. Otherwise each failure is
        /// merged into Quote.Validations by rule name, scope and scope identifier. The quote is
        /// valid only if no unapproved, undeleted validation remains.
        /// </summary>
        protected virtual bool ValidateQuote()
        {
            ArgumentNullException.ThrowIfNull(Quote, nameof(Quote));

            // Clean out non-approved stuff that might be leftover
            Quote.Validations.Where(v => !v.IsApproved).ToList().ForEach(v => v.IsDeleted = true); // Should not be needed

            // Get validator factory
            var validator = validationFactory.GetQuoteValidator(this.Quote.ProgramId, (int)this.validationTrigger);

            // No validation is needed and all is well...until it isn't
            if (validator == null) return true;

            // Validate the quote data for rating
            if (validator.Validate(Quote)) return true;

            // Validations approved earlier stay as they are, so an approved rule does not block
            // rating again.
            foreach (ValidationFailureDetail failure in validator.FailureDetails)
            {
                // Check if the rule is already there in the quote's validations
                Validation existing = Quote.Validations.FirstOrDefault(val => val.RuleName == failure.RuleName && val.Scope == failure.Scope && val.ScopeIdentifier == failure.ScopeIdentifier);
                if (existing == null)
                {
                    existing = Quote.Validations.FluentAdd(new() { RuleName = failure.RuleName, ErrorMessage = failure.Message, Scope = failure.Scope, ScopeIdentifier = failure.ScopeIdentifier, IsApproved = false, Uuid = Guid.NewGuid().ToString() });
                }

                // Now toggle undeleted if it isn't approved
                if (!existing.IsApproved) existing.IsDeleted = false;
            }

            // Not valid yet if something exists that is not approved
            return !(Quote.Validations?.Any(X => !X.IsApproved && !X.IsDeleted) ?? false);
        }
        /// <summary>
        /// Placeholder rating: premium = (CoverageCodeId − 1000) × CoverageLimitId × VehicleNumber
        /// × (Term / 6). For example, code 1002, limit 3, vehicle 1 and term 12 gives 2 × 3 × 1 × 2
        /// = 12.
        /// </summary>
        protected virtual bool RateQuote(QuoteType quoteType = QuoteType.NewBusiness)
        {
            ArgumentNullException.ThrowIfNull(Quote, nameof(Quote));

            // Calculate placeholder premiums for each coverage
            Quote.Vehicles.Where(X => !X.IsDeleted).ToList().ForEach(vehicle =>
            {
                // Term / 6 is integer division: a term of 6 gives 1 and a term of 3 gives 0. Codes
                // below 1000 produce negative premiums.
                vehicle.Coverages.Where(X => !X.IsDeleted).ToList().ForEach(coverage => { coverage.Premium = (coverage.CoverageCodeId - 1000) * coverage.CoverageLimitId * vehicle.VehicleNumber * (Quote.Term / 6); });
            });

            if (Quote.PaymentPlan == null) Quote.PaymentPlan = new();
            // The total sums only non-deleted coverages on non-deleted vehicles, so a total of
            // zero or less is possible and is rejected in RateOnly.
            Quote.PaymentPlan.TotalPremium = this.Quote.Vehicles.Where(X => !X.IsDeleted).Sum(v => v.Coverages.Where(X => !X.IsDeleted).Sum(c => c.Premium));

            return true;
        }
        protected virtual void ApplyModifiersPostRating()
        {
            // Nothing by default
        }
    }
}
