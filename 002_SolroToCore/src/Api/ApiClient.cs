/*
 * Wraps one HttpClient for every server call. JSON requests and responses go through the shared
 * Json options, and byte downloads stream in with optional progress. Each response passes EnsureOk
 * before its body is read, and EnsureOk turns HTTP failures into typed exceptions, using the
 * server's error body when it parses. SetToken writes the bearer header into the HttpClient's
 * default headers, so it applies to every later request until it is cleared.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolroTo.Core.Api;

/// <summary>
/// Cliente HTTP da API do servidor.
/// </summary>
public sealed class ApiClient
{
    private readonly HttpClient _http;

    public ApiClient(HttpClient http)
    {
        _http = http;
    }

    public Uri BaseAddress
    {
        get => _http.BaseAddress!;
        set => _http.BaseAddress = value;
    }

    public string? Token { get; private set; }

    /// <summary>Disparado quando o servidor recusa a sessão; a Suite deve sair do modo autenticado.</summary>
    public event EventHandler? SessionExpired;

    public void SetToken(string? token)
    {
        Token = token;
        // Passing null removes the header, so later requests go out without credentials.
        _http.DefaultRequestHeaders.Authorization = token is null
            ? null
            : new AuthenticationHeaderValue("Bearer", token);
    }

    public async Task<T> GetAsync<T>(string path, CancellationToken ct = default)
    {
        using var resp = await _http.GetAsync(path, ct).ConfigureAwait(false);
        await EnsureOk(resp, ct).ConfigureAwait(false);
        return (await resp.Content.ReadFromJsonAsync<T>(Json, ct).ConfigureAwait(false))!;
    }

    public async Task<TResp> PostAsync<TReq, TResp>(string path, TReq body, CancellationToken ct = default)
    {
        using var resp = await _http.PostAsJsonAsync(path, body, Json, ct).ConfigureAwait(false);
        await EnsureOk(resp, ct).ConfigureAwait(false);
        return (await resp.Content.ReadFromJsonAsync<TResp>(Json, ct).ConfigureAwait(false))!;
    }

    /// <summary>Para enviar o arquivo da ECU (multipart), em vez de JSON.</summary>
    public async Task<TResp> SendAsync<TResp>(HttpRequestMessage request, CancellationToken ct = default)
    {
        using var resp = await _http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureOk(resp, ct).ConfigureAwait(false);
        return (await resp.Content.ReadFromJsonAsync<TResp>(Json, ct).ConfigureAwait(false))!;
    }

    public async Task<byte[]> GetBytesAsync(string path, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body streams through
        // ReadWithProgress instead of being buffered first; the response is disposed only after
        // that read completes.
        using var resp = await _http.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        await EnsureOk(resp, ct).ConfigureAwait(false);
        return await ReadWithProgress(resp, progress, ct).ConfigureAwait(false);
    }

    public async Task<byte[]> PostForBytesAsync<TReq>(string path, TReq body, CancellationToken ct = default)
    {
        using var resp = await _http.PostAsJsonAsync(path, body, Json, ct).ConfigureAwait(false);
        await EnsureOk(resp, ct).ConfigureAwait(false);
        // Reads the whole body in one piece, with no progress reporting.
        return await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
    }

    internal static async Task<byte[]> ReadWithProgress(
        HttpResponseMessage resp, IProgress<double>? progress, CancellationToken ct)
    {
        // Content-Length may be absent, and then the memory stream grows on demand and only the
        // final 1.0 is reported. For example, with a length of 163840, one full 81920-byte read
        // reports 0.5.
        var total = resp.Content.Headers.ContentLength;
        await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var ms = total is > 0 ? new MemoryStream((int)total.Value) : new MemoryStream();
        var buffer = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            ms.Write(buffer, 0, read);
            if (total is > 0)
                progress?.Report((double)ms.Length / total.Value);
        }
        // Reported even when the length was unknown, so callers always see completion.
        progress?.Report(1.0);
        return ms.ToArray();
    }

    private async Task EnsureOk(HttpResponseMessage resp, CancellationToken ct)
    {
        if (resp.IsSuccessStatusCode)
            return;

        // The error body is read first so every branch can use the server's Message; when it is
        // missing, each branch falls back to its own text.
        var error = await TryReadError(resp, ct).ConfigureAwait(false);
        switch (resp.StatusCode)
        {
            case HttpStatusCode.Unauthorized:
                // Listeners are told before the exception is thrown, and this happens for any 401,
                // including one returned to a login request.
                SessionExpired?.Invoke(this, EventArgs.Empty);
                throw new SessionExpiredException(error?.Message ?? "Sessão expirada. Faça login novamente.");
            case HttpStatusCode.PaymentRequired:
                // The server's Message is the exception's message and its Detail names the option;
                // "?" stands in when it is absent.
                throw new PaidOptionNotPurchasedException(
                    error?.Message ?? "Opção paga ainda não comprada.", error?.Detail ?? "?");
            case HttpStatusCode.TooManyRequests:
                throw new QuotaExceededException(error?.Message ?? "Cota diária esgotada.");
            default:
                // Other statuses keep their code on ApiException; a 500 with no readable body
                // gives "Erro 500 ao falar com o servidor."
                throw new ApiException(
                    error?.Message ?? $"Erro {(int)resp.StatusCode} ao falar com o servidor.",
                    resp.StatusCode);
        }
    }

    private static async Task<ErrorBody?> TryReadError(HttpResponseMessage resp, CancellationToken ct)
    {
        // Any failure to parse, such as an empty or non-JSON body, yields null, so the caller
        // still throws based on the status code.
        try
        {
            return await resp.Content.ReadFromJsonAsync<ErrorBody>(Json, ct).ConfigureAwait(false);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and enums travel as their
    /// names rather than as numbers.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    public sealed record ErrorBody(string Message, string? Detail = null);
}
