/*
 * Carries a producer code and a period type, both starting as empty strings rather than null.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class DashboardRequest
    {
        public string ProducerCode { get; set; } = string.Empty;

        public string PeriodType { get; set; } = string.Empty;
    }
}
