/*
 * Selects a rated quote by request id, which starts as an empty string.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class SelectRatedQuoteRequest
{
    public string RequestId { get; set; } = string.Empty;
}
