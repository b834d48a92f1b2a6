using System;

namespace SolroTo.Core.Models;

/// <summary>A single message inside a <see cref="TicketDetail"/> thread. <c>FromStaff</c> flags replies coming from staff.</summary>
public sealed record TicketMessage(string Author, bool FromStaff, string Text, DateTimeOffset SentAt);
