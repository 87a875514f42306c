/*
 * Immutable positional record pairing a request and step with its failure message.
 */
namespace CysaRio.AgencyPortal.Logic.Services;

public record StepFailureInfo(string RequestId, string StepId, string ErrorMessage);
