/*
 * Lists, reads, opens and replies to support tickets. Creating a ticket and replying to one both
 * return the ticket's full detail, so a caller can update its view from the response without
 * fetching again.
 */
using SolroTo.Core.Models;

namespace SolroTo.Core.Api;

public sealed class SupportApi
{
    private readonly ApiClient _api;

    public SupportApi(ApiClient api)
    {
        _api = api;
    }

    public Task<List<TicketSummary>> ListTicketsAsync(CancellationToken ct = default) =>
        _api.GetAsync<List<TicketSummary>>("api/support/tickets", ct);

    public Task<TicketDetail> GetTicketAsync(string id, CancellationToken ct = default) =>
        _api.GetAsync<TicketDetail>($"api/support/tickets/{Uri.EscapeDataString(id)}", ct);

    public Task<TicketDetail> CreateTicketAsync(NewTicketRequest request, CancellationToken ct = default) =>
        _api.PostAsync<NewTicketRequest, TicketDetail>("api/support/tickets", request, ct);

    /// <summary>
    /// The plain message is wrapped in a ReplyRequest body before it is posted.
    /// </summary>
    public Task<TicketDetail> ReplyAsync(string id, string message, CancellationToken ct = default) =>
        _api.PostAsync<ReplyRequest, TicketDetail>(
            $"api/support/tickets/{Uri.EscapeDataString(id)}/reply", new ReplyRequest(message), ct);
}
