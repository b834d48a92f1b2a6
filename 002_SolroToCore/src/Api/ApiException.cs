using System.Net;

namespace SolroTo.Core.Api;

/// <summary>
/// Typed errors the API returns, so callers can branch on "needs login" vs
/// "needs option X" vs "no credits" instead of string-matching a message.
/// </summary>
public class ApiException : System.Exception
{
    public ApiException(string message, HttpStatusCode? status = null) : base(message)
    {
        Status = status;
    }

    public HttpStatusCode? Status { get; }
}

/// <summary>
/// Carries 401 so callers can tell an expired session apart from other failures without reading the
/// message.
/// </summary>
public sealed class SessionExpiredException(string message)
    : ApiException(message, HttpStatusCode.Unauthorized);

/// <summary>
/// No status code is set here; callers identify this case by its type and OptionName.
/// </summary>
public sealed class PaidOptionNotPurchasedException : ApiException
{
    public PaidOptionNotPurchasedException(string message, string optionName) : base(message)
    {
        OptionName = optionName;
    }

    public string OptionName { get; }
}

/// <summary>
/// Carries 429 for the out-of-credits case.
/// </summary>
public sealed class QuotaExceededException(string message)
    : ApiException(message, HttpStatusCode.TooManyRequests);
