// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
namespace CysaRio.Quoting.Framework.Enums
{
    /// <summary>
    /// How a quote came into the system (Quote.QuoteTypeId).
    /// </summary>
    public enum QuoteType
    {
        NewBusiness = 1,
        Bridged = 2
    }

    /// <summary>
    /// Quote.QuoteStatusId.
    /// </summary>
    public enum QuoteStatusType
    {
        New = 1
    }

    /// <summary>
    /// Insured.GenderId.
    /// </summary>
    public enum GenderType
    {
        Unknown = 0,
        Male = 1,
        Female = 2,
        Undisclosed = 3
    }

    /// <summary>
    /// Severity of a catalog violation (ViolationListItem.Severity, Violation.SeverityId). The
    /// numbers are the ones the violation catalog stores.
    /// </summary>
    public enum ViolationSeverity
    {
        PointValue5 = 5,
        PointValue5_NotInSB614 = 6
    }

    /// <summary>
    /// Coverage codes; each value is the catalog CoverageCodeId (Coverage.CoverageCodeId).
    /// </summary>
    public enum CoverageCodeType
    {
        BodilyInjury = 1001,
        PropertyDamage = 1002,
        MedicalPayments = 1003,
        UninsuredMotoristBodilyInjury = 1004,
        UninsuredMotoristPropertyDamage = 1005,
        Comprehensive = 1006,
        Collision = 1007,
        CollisionDeductibleWaiver = 1008
    }

    /// <summary>
    /// The part of a quote a validation refers to.
    /// </summary>
    public enum QuoteScope
    {
        Quote = 1,
        Driver = 2,
        Vehicle = 3,
        Location = 4,
        Insured = 5,
        AdditionalInterest = 6,
        Violation = 7
    }
}
