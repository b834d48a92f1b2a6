using System.Collections.Generic;

namespace SolroTo.Core.Models;

/// <summary>Full ticket with its conversation thread.</summary>
public sealed record TicketDetail(
	string Id,
	string Subject,
	TicketType Type,
	TicketStatus Status,
	IReadOnlyList<TicketMessage> Messages);
