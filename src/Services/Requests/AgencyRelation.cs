/*
 * Pairs two string codes, a requesting code and an owner code, with no defaults or checks.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class AgencyRelation
{
    public string RequestingCode { get; set; }
    public string OwnerCode { get; set; }
}
