/*
 * Immutable records describing ECU wiring: pins belong to connectors, connectors belong to a
 * detail record, and a detail can be reduced to a summary. A separate exception type carries only
 * a message.
 */
using System;
using System.Collections.Generic;

namespace SolroTo.Core.Pinouts;

public sealed record PinoutPin(
    string Number,
    string Function,
    string WireColor,
    string Signal,
    string Notes);

public sealed record PinoutConnector(
    string Name,
    string Image,
    IReadOnlyList<PinoutPin> Pins);

/// <summary>
/// Category defaults to "Outro" when the caller leaves it out.
/// </summary>
public sealed record PinoutSummary(
    string Id,
    string EcuManufacturer,
    string EcuName,
    IReadOnlyList<string> Aliases,
    IReadOnlyList<string> Vehicles,
    bool Verified,
    string Category = "Outro");

public sealed record PinoutDetail(
    string Id,
    string EcuManufacturer,
    string EcuName,
    IReadOnlyList<string> Aliases,
    IReadOnlyList<string> Vehicles,
    string Notes,
    string Source,
    bool Verified,
    IReadOnlyList<PinoutConnector> Connectors,
    IReadOnlyList<string> BenchSteps,
    IReadOnlyList<string> Warnings,
    IReadOnlyList<string> Images,
    string Category = "Outro")
{
    /// <summary>
    /// The summary reuses the detail's Aliases and Vehicles list instances rather than copying
    /// them, and keeps its Category.
    /// </summary>
    public PinoutSummary ToSummary() => new(Id, EcuManufacturer, EcuName, Aliases, Vehicles, Verified, Category);
}

public sealed class PinoutException : Exception
{
    public PinoutException(string message) : base(message) { }
}
