/*
 * Immutable positional records carrying payment results, plan details, update manifests and a
 * brand-grouped ECU listing, with no validation of their values.
 */
using System;
using System.Collections.Generic;

namespace SolroTo.Core.Models;

public sealed record PaymentResponse(string PaymentId, PaymentStatus Status, decimal Amount, string PixPayload, string Message);

public sealed record PlanInfo(string Id, string Name, decimal Price, int Days, int DailyQuota);

public sealed record UpdateManifest(string Version, string PackageUrl, string Sha256, string Signature, string ReleaseNotes);

/// <summary>
/// The Marcas and Ecus counts are separate values, so nothing here ties them to what Lista holds.
/// </summary>
public sealed record SiteEcusResposta(int Marcas, int Ecus, List<SiteEcuMarca> Lista);

public sealed record SiteEcuMarca(string Marca, List<SiteEcu> Ecus);

public sealed record SiteEcu(string Nome, bool Cambio);
