using System.Collections.Generic;
using SolroTo.Core.Ecu;

namespace SolroTo.Core.Import;

/// <summary>Everything an import produces: the definitions, the vehicle metadata and the report of what worked.</summary>
public sealed record ImportResult(
    IReadOnlyList<EcuDefinition> Definitions,
    IReadOnlyList<ReportRow>     Report,
    IReadOnlyList<VehicleMeta>   Vehicles);
