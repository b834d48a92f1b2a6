using SolroTo.Core.Binary;
using SolroTo.Core.Models;

namespace SolroTo.Core.Ecu;

/// <summary>Definição de uma ECU: tamanho do arquivo, regras de identificação, checksum e opções.</summary>
public sealed record EcuDefinition
{
    public string Id { get; init; } = "";
    public long FileSize { get; init; }
    public IReadOnlyList<IdentifyRule> Identify { get; init; } = [];

    /// <summary>Ausente quando a ECU não precisa de correção de checksum.</summary>
    public ChecksumSpec? Checksum { get; init; }

    public IReadOnlyList<OptionDefinition> Options { get; init; } = [];
}

/// <summary>Opção vendida para uma ECU; os passos são os patches que ela grava.</summary>
public sealed record OptionDefinition
{
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public decimal Price { get; init; }
    public IReadOnlyList<PatchStep> Steps { get; init; } = [];

    /// <summary>Nomes de outras opções que não podem ir no mesmo arquivo.</summary>
    public IReadOnlyList<string>? ConflictsWith { get; init; }
}
