namespace SolroTo.Core.Models;

/// <summary>Payload for replying to a ticket.</summary>
public sealed record ReplyRequest(string Message);
