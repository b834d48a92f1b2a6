/*
 * Signs in, reads the current account and signs out through the shared ApiClient, which keeps the
 * bearer token. A successful LoginAsync therefore authorizes later calls from any API class built
 * on the same client.
 */
using SolroTo.Core.Models;

namespace SolroTo.Core.Api;

public sealed class AccountApi
{
    private readonly ApiClient _api;

    public AccountApi(ApiClient api)
    {
        _api = api;
    }

    /// <summary>
    /// Troca a chave por um token e o guarda quando o login dá certo.
    /// </summary>
    public async Task<LoginResponse> LoginAsync(
        string licenseKey,
        string machineId,
        string clientVersion,
        CancellationToken ct = default)
    {
        var response = await _api.PostAsync<LoginRequest, LoginResponse>(
            "api/auth/login",
            new LoginRequest(licenseKey, machineId, clientVersion),
            ct);

        // On a failed login the client keeps whatever token it already held.
        if (response.Success)
            _api.SetToken(response.Token);

        return response;
    }

    public Task<UserInfo> GetMeAsync(CancellationToken ct = default) =>
        _api.GetAsync<UserInfo>("api/account/me", ct);

    /// <summary>
    /// Clearing only drops the Authorization header locally; no request is sent.
    /// </summary>
    public void Logout() => _api.SetToken(null);
}
