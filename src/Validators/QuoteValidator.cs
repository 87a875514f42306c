/*
 * Defines the whole-quote validator: its constructor registers 43 quote rules, and each rule is
 * given a reference to this validator. LoadValidationRules later removes any rule whose key is
 * missing from the rule configuration or is marked disabled there. Registering a rule here
 * therefore does not by itself make it run.
 */
using CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Validators
{
    public class QuoteValidator : AbstractPortalValidator<Quote>
    { 
        public QuoteValidator(CatalogService catalogService) : base(catalogService)
        {
            // Each rule receives this validator, which exposes catalogService, ProgramId,
            // TriggerId and RecordFailure. RecordFailure ignores a failure whose message, scope,
            // identifier and rule name all match one already recorded.
            this.rules.Add(new AdditionalInterestMinimumRequirements(this));
            this.rules.Add(new ApplicantNotRated(this));
            this.rules.Add(new ComprehensiveRequiresCollision(this));
            this.rules.Add(new CoveragesMinimumRequirements(this));
            this.rules.Add(new DriverMinimumRequirements(this));
            this.rules.Add(new DriversLicenseFormat(this));
            this.rules.Add(new DuplicateDriversLicense(this));
            this.rules.Add(new EffectiveDateInPast(this));
            this.rules.Add(new FutureEffectiveDateOfBirth(this));
            this.rules.Add(new FutureEffectiveDateTenDays(this));
            this.rules.Add(new GaragingState(this));
            this.rules.Add(new InsuredEmailFormat(this));
            this.rules.Add(new InsuredPhoneNumberFormat(this));
            this.rules.Add(new LocationMinimumRequirements(this));
            this.rules.Add(new LossPayeeRequiresComp(this));
            this.rules.Add(new MarriedApplicantRequiresSpouse(this));
            this.rules.Add(new MatureDriverDiscount(this));
            this.rules.Add(new MEDPMRequiresBI(this));
            this.rules.Add(new MinimumViableAutoQuote(this));
            this.rules.Add(new NoDriversUnderFifteen(this));
            this.rules.Add(new NoLiabilityOnly(this));
            this.rules.Add(new NoPhysicalDamageOnly(this));
            this.rules.Add(new NoSalvageVehicle(this));
            this.rules.Add(new OnlyOneGaragingAddressAllowed(this));
            this.rules.Add(new PropertyDamageRequiresBodilyInjury(this));
            this.rules.Add(new QuoteInfoMinimumRequirements(this));
            this.rules.Add(new SR22RequiesLiability(this));
            this.rules.Add(new SingleApplicantNoSpouse(this));
            this.rules.Add(new SingleLossPayeePerVehicle(this));
            this.rules.Add(new SingleSpouseConflict(this));
            this.rules.Add(new TransactionEffectiveDateInPast(this));
            this.rules.Add(new UMPDAndCDWExclusivity(this));
            this.rules.Add(new UnderwritingQuestionsComplete(this));
            this.rules.Add(new UninsuredMotoristRequiresBodilyInjury(this)); 
            this.rules.Add(new ValidSR22(this));
            this.rules.Add(new ValidVIN(this));
            this.rules.Add(new VehicleACV100(this));
            this.rules.Add(new VehicleFirewallValidation(this));
            this.rules.Add(new VehicleMinimumRequirements(this));
            this.rules.Add(new ViolationLogicalDateRule(this)); 
            this.rules.Add(new ViolationMinimumRequirements(this));
            this.rules.Add(new DriverFirewallValidation(this));
            // A newly added rule also needs an enabled configuration entry whose RuleCode equals
            // the rule's Key; otherwise LoadValidationRules removes it.
            this.rules.Add(new WatchlistValidation(this));

        }

        /// <summary>
        /// Quote scope matches the scope that the two-argument RecordFailure overload stamps on
        /// failures, along with an empty scope identifier.
        /// </summary>
        public override QuoteScope Scope => QuoteScope.Quote;
    }
}
