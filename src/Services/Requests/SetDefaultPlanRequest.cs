namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    /// <summary>
    /// Sets the default payment plan for a program version and term.
    /// </summary>
    public class SetDefaultPlanRequest
    {
        public int ProgramId { get; set; }

        public int ProgramVersionId { get; set; }

        /// <summary>
        /// The term (in months) that defines the set of plans.
        /// </summary>
        public int Term { get; set; }

        public int PaymentPlanListId { get; set; }
    }
}
