namespace SolroTo.Core.Models;

/// <summary>Payload for opening a new ticket.</summary>
public sealed record NewTicketRequest(string Subject, TicketType Type, string Message);
