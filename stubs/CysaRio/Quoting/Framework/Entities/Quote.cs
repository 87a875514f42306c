// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using System.Collections.Generic;
using System.Text.Json;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.Quoting.Framework.Entities
{
    /// <summary>
    /// A personal auto quote. Plain get/set properties without cycles, so it round-trips through
    /// System.Text.Json with default options.
    /// </summary>
    public class Quote
    {
        public string Uuid { get; set; }
        /// <summary>
        /// Shared by rated quotes, endorsement snapshots and workflow steps of one request.
        /// </summary>
        public string RequestId { get; set; }
        public int ProgramId { get; set; }
        public int ProgramVersionId { get; set; }
        public string State { get; set; }
        public string ProducerCode { get; set; }
        public string BinderNumber { get; set; }
        public QuoteType QuoteTypeId { get; set; }
        public QuoteStatusType QuoteStatusId { get; set; }
        public int QuoteSourceId { get; set; }
        public DateTime? DateBridged { get; set; }
        public DateTimeOffset EffectiveDate { get; set; }
        public DateTimeOffset TransactionEffectiveDate { get; set; }
        /// <summary>
        /// Term in months.
        /// </summary>
        public int Term { get; set; }
        public bool IsRated { get; set; }
        public bool NamedOperatorPolicy { get; set; }
        /// <summary>
        /// LocationNumber of the mailing location; 0 when none.
        /// </summary>
        public int MailingAddress { get; set; }
        /// <summary>
        /// LocationNumber of the garaging location; 0 when none.
        /// </summary>
        public int GaragingAddress { get; set; }
        public PaymentPlan PaymentPlan { get; set; }
        public List<Driver> Drivers { get; set; }
        public List<Vehicle> Vehicles { get; set; }
        public List<Location> Locations { get; set; }
        public List<Insured> Insureds { get; set; }
        public List<AdditionalInterest> AdditionalInterests { get; set; }
        public List<UnderwritingQuestion> UnderwritingQuestions { get; set; }
        public List<Validation> Validations { get; set; }

        public Quote()
        {
            Drivers = new List<Driver>();
            Vehicles = new List<Vehicle>();
            Locations = new List<Location>();
            Insureds = new List<Insured>();
            AdditionalInterests = new List<AdditionalInterest>();
            UnderwritingQuestions = new List<UnderwritingQuestion>();
            Validations = new List<Validation>();
        }

        /// <summary>
        /// Deep copy made by a JSON round trip: nothing in the copy is shared with this quote.
        /// </summary>
        public Quote Copy()
        {
            return JsonSerializer.Deserialize<Quote>(JsonSerializer.Serialize(this));
        }
    }

    public class PaymentPlan
    {
        public string Uuid { get; set; }
        public int PaymentPlanListId { get; set; }
        public string PlanDescription { get; set; }
        public int NumberOfPayments { get; set; }
        public bool AgencyBill { get; set; }
        public decimal TotalPremium { get; set; }
        public decimal TotalFees { get; set; }
        public decimal DownPaymentAmount { get; set; }
        public decimal MonthlyPayment { get; set; }
    }

    /// <summary>
    /// One installment of a payment schedule.
    /// </summary>
    public class Installment
    {
    }

    /// <summary>
    /// A validation failure recorded on the quote, which an underwriter may approve.
    /// </summary>
    public class Validation
    {
        public string Uuid { get; set; }
        public string RuleName { get; set; }
        public string ErrorMessage { get; set; }
        public QuoteScope Scope { get; set; }
        /// <summary>
        /// Uuid of the driver, vehicle or other item the failure refers to.
        /// </summary>
        public string ScopeIdentifier { get; set; }
        public bool IsApproved { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class UnderwritingQuestion
    {
        public string Uuid { get; set; }
        /// <summary>
        /// UnderwritingQuestionListId of the catalog question.
        /// </summary>
        public int QuestionListId { get; set; }
        /// <summary>
        /// Yes/no answer; null when not answered.
        /// </summary>
        public bool? Answer { get; set; }
        public string Comments { get; set; }
    }
}
