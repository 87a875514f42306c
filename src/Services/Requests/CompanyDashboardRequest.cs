/*
 * Carries one period type string, which starts empty rather than null.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class CompanyDashboardRequest
{
    public string PeriodType { get; set; } = string.Empty;

}
