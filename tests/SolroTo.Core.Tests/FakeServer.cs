using System.Net;
using System.Net.Http.Headers;
using SolroTo.Core.Api;

namespace SolroTo.Core.Tests;

/// <summary>
/// Stands in for the product's server (not part of this project) under the real ApiClient:
/// records every request and answers with the next queued response.
/// </summary>
internal sealed class FakeServer : HttpMessageHandler
{
    public sealed record Seen(HttpMethod Method, string Path, string Body, string? Authorization);

    public List<Seen> Requests { get; } = [];
    private readonly Queue<HttpResponseMessage> _answers = new();

    public FakeServer Json(string json, HttpStatusCode status = HttpStatusCode.OK)
    {
        _answers.Enqueue(new HttpResponseMessage(status)
        {
            Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"),
        });
        return this;
    }

    public FakeServer Bytes(byte[] data)
    {
        var content = new ByteArrayContent(data);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        _answers.Enqueue(new HttpResponseMessage(HttpStatusCode.OK) { Content = content });
        return this;
    }

    public ApiClient Client() => new(new HttpClient(this) { BaseAddress = new Uri("http://localhost/") });

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
        Requests.Add(new Seen(request.Method, request.RequestUri!.PathAndQuery, body,
            request.Headers.Authorization?.ToString()));
        return _answers.Dequeue();
    }
}

/// <summary>Collects reports synchronously, unlike Progress&lt;T&gt;.</summary>
internal sealed class Recorder<T> : IProgress<T>
{
    public List<T> Values { get; } = [];
    public void Report(T value) => Values.Add(value);
}
