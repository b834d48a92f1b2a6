/*
 * Lists available and served ECUs, uploads an original file to open a tuning session, reads that
 * session back, and requests a built file for a list of option names. The session id from the
 * created session is the key for the later GetSessionAsync and BuildFileAsync calls.
 */
using System.Net.Http.Headers;
using SolroTo.Core.Models;

namespace SolroTo.Core.Api;

public sealed class TuningApi
{
    private readonly ApiClient _api;

    public TuningApi(ApiClient api)
    {
        _api = api;
    }

    /// <summary>ECUs disponíveis.</summary>
    public Task<List<EcuEntry>> GetEcuListAsync(CancellationToken ct = default) =>
        _api.GetAsync<List<EcuEntry>>("api/tuning/ecus", ct);

    /// <summary>ECUs que constam como atendidas para o cliente.</summary>
    public Task<SiteEcusResposta> GetEcusAtendidasAsync(CancellationToken ct = default) =>
        _api.GetAsync<SiteEcusResposta>("api/site/ecus", ct);

    public Task<TuningSession> CreateSessionAsync(
        byte[] originalFile, string fileName, CancellationToken ct = default)
    {
        // The upload is multipart, not JSON, so it goes through SendAsync with a hand-built
        // request; the part is named "file" and carries fileName.
        var form = new MultipartFormDataContent();
        var content = new ByteArrayContent(originalFile);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(content, "file", fileName);

        return _api.SendAsync<TuningSession>(
            new HttpRequestMessage(HttpMethod.Post, "api/tuning/sessions") { Content = form }, ct);
    }

    public Task<TuningSession> GetSessionAsync(string sessionId, CancellationToken ct = default) =>
        _api.GetAsync<TuningSession>($"api/tuning/sessions/{Uri.EscapeDataString(sessionId)}", ct);

    /// <summary>
    /// The result is the raw response body, read in one piece without progress.
    /// </summary>
    public Task<byte[]> BuildFileAsync(string sessionId, IReadOnlyList<string> options, CancellationToken ct = default) =>
        _api.PostForBytesAsync(
            $"api/tuning/sessions/{Uri.EscapeDataString(sessionId)}/build",
            new BuildRequest(options),
            ct);
}
