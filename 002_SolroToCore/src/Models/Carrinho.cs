/*
 * Enumerations for the state and kind of a ticket and for payment status and method.
 */
namespace SolroTo.Core.Models;

public enum TicketStatus { Pending, InProgress, Resolved, Archived }
public enum PaymentStatus { Pending, Paid, Failed, Expired }
public enum PaymentMethod { Pix, CreditCard }
public enum TicketType { General, EcuRequest }
