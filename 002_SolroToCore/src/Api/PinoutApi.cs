/*
 * Lists ECU pinouts, fetches one by id, and downloads its named images as raw bytes.
 */
using SolroTo.Core.Pinouts;

namespace SolroTo.Core.Api;

public sealed class PinoutApi
{
    private readonly ApiClient _api;

    public PinoutApi(ApiClient api)
    {
        _api = api;
    }

    /// <summary>Dados das ECUs da aba "ECU Pinout", lidos do servidor.</summary>
    public Task<List<PinoutSummary>> ListAsync(CancellationToken ct = default) =>
        _api.GetAsync<List<PinoutSummary>>("api/pinouts", ct);

    public Task<PinoutDetail> GetAsync(string id, CancellationToken ct = default) =>
        _api.GetAsync<PinoutDetail>($"api/pinouts/{Uri.EscapeDataString(id)}", ct);

    /// <summary>
    /// Both id and name are escaped, so a name like "a b/c.png" stays one path segment as
    /// "a%20b%2Fc.png"; no progress is reported.
    /// </summary>
    public Task<byte[]> GetImageAsync(string id, string name, CancellationToken ct = default) =>
        _api.GetBytesAsync($"api/pinouts/{Uri.EscapeDataString(id)}/imagens/{Uri.EscapeDataString(name)}", ct: ct);
}
