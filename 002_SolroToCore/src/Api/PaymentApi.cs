/*
 * Reads plans and prices, exchanges card data for a token string, and creates payments and fetches
 * their status by id. All of it goes through the shared ApiClient and its error mapping.
 */
using SolroTo.Core.Models;

namespace SolroTo.Core.Api;

public sealed class PaymentApi
{
    private readonly ApiClient _api;

    public PaymentApi(ApiClient api)
    {
        _api = api;
    }

    /// <summary>Planos oferecidos pelo servidor.</summary>
    public Task<List<PlanInfo>> GetPlansAsync(CancellationToken ct = default) =>
        _api.GetAsync<List<PlanInfo>>("api/payments/plans", ct);

    public Task<PriceTable> GetPricesAsync(CancellationToken ct = default) =>
        _api.GetAsync<PriceTable>("api/payments/prices", ct);

    /// <summary>Troca os dados do cartão por um token.</summary>
    public async Task<string> TokenizeCardAsync(CardData card, CancellationToken ct = default)
    {
        // The path has no api/ prefix, but it still resolves against the same base address and
        // carries the same bearer header.
        var response = await _api.PostAsync<CardData, TokenResponse>("gateway/tokenize", card, ct);
        return response.Token;
    }

    public Task<PaymentResponse> CreateAsync(PaymentRequest request, CancellationToken ct = default) =>
        _api.PostAsync<PaymentRequest, PaymentResponse>("api/payments", request, ct);

    public Task<PaymentResponse> GetStatusAsync(string paymentId, CancellationToken ct = default) =>
        _api.GetAsync<PaymentResponse>($"api/payments/{Uri.EscapeDataString(paymentId)}", ct);

    /// <summary>
    /// Prices maps server-chosen string keys to decimal amounts, and PerFile comes alongside as a
    /// single flag.
    /// </summary>
    public sealed record PriceTable(bool PerFile, Dictionary<string, decimal> Prices);

    private sealed record TokenResponse(string Token);
}
