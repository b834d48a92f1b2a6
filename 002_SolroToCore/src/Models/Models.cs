/*
 * Immutable records that carry ECU listings, identification rules, session options, build requests
 * and message summaries between layers; being records, instances with equal field values compare
 * equal.
 */
namespace SolroTo.Core.Models;

public sealed record EcuEntry(string Id, string Manufacturer, string Model, string Engine, string EcuModel, string Year, long FileSize);
public sealed record IdentifyRule(long Address, string HexBytes);
public sealed record SessionOption(string Name, string Description, decimal Price, bool Purchased, bool Available, string? Note = null);
/// <summary>
/// Match defaults to "Exata" and Similarity to 100 when not given, while Warnings defaults to null
/// rather than an empty list, so callers must check for null before reading it.
/// </summary>
public sealed record TuningSession(string SessionId, DateTimeOffset ExpiresAt, EcuEntry Ecu, IReadOnlyList<SessionOption> Options, bool QuotaConsumed, string Match = "Exata", double Similarity = 100, IReadOnlyList<string>? Warnings = null);
public sealed record BuildRequest(IReadOnlyList<string> Options);
public sealed record TicketSummary(string Id, string Subject, TicketType Type, TicketStatus Status, DateTimeOffset UpdatedAt, int UnreadCount);
