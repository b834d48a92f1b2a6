/*
 * Records for a license login: the request, the server reply with an optional token, and the
 * user's plan, expiry and daily quota.
 */
namespace SolroTo.Core.Models;

public sealed record LoginRequest(string LicenseKey, string MachineId, string ClientVersion);

public sealed record LoginResponse(bool Success, string Message, string? Token, UserInfo? User);

public sealed record UserInfo(
    string Name,
    string Plan,
    DateTimeOffset ExpiresAt,
    int UsedDailyQuota,
    int TotalDailyQuota,
    bool HasTuningAccess)
{
    /// <summary>
    /// Never negative: 12 used out of 10 gives 0, not -2.
    /// </summary>
    public int RemainingQuota => Math.Max(0, TotalDailyQuota - UsedDailyQuota);
    public bool IsExpired => ExpiresAt < DateTimeOffset.UtcNow;
}
