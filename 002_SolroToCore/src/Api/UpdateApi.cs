/*
 * Fetches the latest update manifest and downloads the package it names, with progress. An
 * absolute URL in the manifest replaces the base address, because HttpClient applies BaseAddress
 * only to relative paths.
 */
using SolroTo.Core.Models;

namespace SolroTo.Core.Api;

public sealed class UpdateApi
{
    private readonly ApiClient _api;

    public UpdateApi(ApiClient api)
    {
        _api = api;
    }

    public Task<UpdateManifest> GetLatestAsync(CancellationToken ct = default) =>
        _api.GetAsync<UpdateManifest>("api/updates/latest", ct);

    /// <summary>Baixa o pacote indicado pelo manifesto.</summary>
    public Task<byte[]> DownloadPackageAsync(string url, IProgress<double>? progress, CancellationToken ct = default) =>
        _api.GetBytesAsync(url, progress, ct);
}
