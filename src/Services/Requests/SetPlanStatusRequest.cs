namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    /// <summary>
    /// Enables or disables a payment plan list for a program version and term.
    /// </summary>
    public class SetPlanStatusRequest
    {
        public int ProgramPaymentPlanListId { get; set; }
        public bool IsEnabled { get; set; }

        public int ProgramId { get; set; }
        public int ProgramVersionId { get; set; }

        /// <summary>
        /// Term (in months) for plan definition.
        /// </summary>
        public int Term { get; set; }
    }
}
