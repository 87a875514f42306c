/*
 * EvaluateVehicle's result; RuleName is set only when a matched rule rejects coverage.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Responses;

public class EvaluateVehicleResponse
{
    public bool IsAcceptable
    {
        get; set;
    }
    public string? RuleName
    {
        get; set;
    }
}
