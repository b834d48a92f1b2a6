using System.Collections.Generic;

namespace SolroTo.Core.Models;

/// <summary>Raw card fields as typed by the user.</summary>
public sealed record CardData(
	string HolderName,
	string Number,
	int ExpiryMonth,
	int ExpiryYear,
	string Cvv);

/// <summary>
/// Purchase request. Covers plan purchases, add-on purchases and existing-license renewals (<c>Purpose</c> + <c>LicenseKey</c>).
/// </summary>
/// <param name="Purpose">What is being bought, e.g. a plan, an add-on or a renewal.</param>
/// <param name="Method">Charge method.</param>
/// <param name="CpfCnpj">Buyer's tax document.</param>
/// <param name="Plan">Plan being bought, if any.</param>
/// <param name="LicenseKey">License being renewed, if any.</param>
public sealed record PaymentRequest(
	string Purpose,
	PaymentMethod Method,
	string CpfCnpj,
	string? Plan = null,
	string? SessionId = null,
	string? OptionName = null,
	string? CardToken = null,
	int Installments = 1,
	string? LicenseKey = null,
	IReadOnlyList<string>? Options = null);
