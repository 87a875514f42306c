/*
 * Holds an acceptability flag and an optional rule name for a driver evaluation.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Responses;

public class EvaluateDriverResponse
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
