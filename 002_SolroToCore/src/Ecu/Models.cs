/*
 * Turns JSON text into validated ECU definitions and declares the records that matching produces.
 * Parse deserializes with the shared ApiClient.Json options and then runs Validate. LoadFolder
 * calls Parse on each *.json file in name order, passes each failure's message to the optional
 * warn callback, and skips that file. Once all files are loaded, it rejects the whole folder if
 * two ids are equal ignoring case. MatchResult holds one OptionMatch per option, and each
 * OptionMatch lists a StepPlan per step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using SolroTo.Core.Binary;

namespace SolroTo.Core.Ecu;

/// <summary>
/// The properties re-declare the positional parameters as init-only properties initialised from
/// them, and BigEndian defaults to false.
/// </summary>
public sealed record ChecksumSpec(string Type, long Start, long End, long StoreAt, bool BigEndian = false)
{
    public string Type { get; init; } = Type;
    public long Start { get; init; } = Start;
    public long End { get; init; } = End;
    public long StoreAt { get; init; } = StoreAt;
    public bool BigEndian { get; init; } = BigEndian;

}
public sealed class EcuDefinitionException : Exception
{
    // Erro de carga/validação.

    public EcuDefinitionException(string message) : base(message)
    {
    }
}

public static class EcuDefinitionLoader
{
    /// <summary>
    /// Malformed JSON becomes an EcuDefinitionException prefixed with source; JSON that
    /// deserializes to null, such as the literal null, is reported as an empty file.
    /// </summary>
    public static EcuDefinition Parse(string json, string source = "definição")
    {
        EcuDefinition? def;
        try
        {
            def = JsonSerializer.Deserialize<EcuDefinition>(json, SolroTo.Core.Api.ApiClient.Json);
        }
        catch (JsonException ex)
        {
            throw new EcuDefinitionException($"{source}: JSON inválido ({ex.Message}).");
        }

        if (def is null)
            throw new EcuDefinitionException($"{source}: arquivo vazio.");

        Validate(def, source);
        return def;
    }

    /// <summary>
    /// A missing folder gives an empty list rather than an error.
    /// </summary>
    public static IReadOnlyList<EcuDefinition> LoadFolder(string folder, Action<string>? warn = null)
    {
        var list = new List<EcuDefinition>();
        if (!Directory.Exists(folder))
            return list;

        foreach (var file in Directory.EnumerateFiles(folder, "*.json").OrderBy(f => f))
        {
            try { list.Add(Parse(File.ReadAllText(file), Path.GetFileName(file))); }
            catch (EcuDefinitionException ex) { warn?.Invoke(ex.Message); }
        }

        // Only the first duplicated id is reported; for example, "ABC" and "abc" collide.
        var dup = list.GroupBy(d => d.Id, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (dup is not null)
            throw new EcuDefinitionException($"Id de ECU repetido: {dup.Key}.");

        return list;
    }

    // Termos que indicam alteração de emissões/imobilizador/airbag.
    private static readonly string[] BlockedTerms =
    {
        "dpf", "fap", "egr", "catalis", "catalyst", "cat off", "decat", "p0420", "p0421",
        "adblue", "scr off", "nox", "lambda off", "o2 off", "evap off",
        "immo", "imobiliz", "airbag", "crash data"
    };

    /// <summary>
    /// Fail always throws, so validation stops at the first broken rule, and later steps can rely
    /// on the earlier checks, as the null-forgiving Identify does.
    /// </summary>
    public static void Validate(EcuDefinition d, string source)
    {
        void Fail(string msg) => throw new EcuDefinitionException($"{source}: {msg}");

        if (string.IsNullOrWhiteSpace(d.Id)) Fail("campo 'id' obrigatório.");
        if (d.FileSize <= 0) Fail("'fileSize' deve ser positivo.");
        if (d.Identify is null || d.Identify.Count == 0) Fail("informe ao menos uma regra em 'identify'.");

        foreach (var rule in d.Identify!)
        {
            try { BytePattern.Parse(rule.HexBytes); }
            catch (FormatException ex) { Fail($"regra de identificação inválida: {ex.Message}"); }

            // Each identification rule must start inside the image, in the range 0 to FileSize
            // minus one.
            if (rule.Address < 0 || rule.Address >= d.FileSize)
                Fail($"regra em 0x{rule.Address:X} fora do arquivo.");
        }

        if (d.Checksum is { } ck)
        {
            if (!Checksums.IsSupported(ck.Type))
                Fail($"checksum '{ck.Type}' não suportado.");
            var (start, end, addr) = Checksums.Resolve(ck, d.FileSize);
            // The checksum range must satisfy 0 <= start < end <= FileSize. For example, with
            // FileSize 0x1000, start 0 and end 0x1000 pass.
            if (start < 0 || end > d.FileSize || start >= end)
                Fail("faixa de checksum inválida.");
            // All Width bytes of the stored checksum must fit, so addr + width may equal FileSize
            // but not exceed it.
            if (addr < 0 || addr + Checksums.Width(ck.Type) > d.FileSize)
                Fail("endereço de gravação do checksum inválido.");
        }

        // Option names are compared ignoring case, both for duplicates and for the later conflict
        // lookup.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var opt in d.Options ?? Array.Empty<OptionDefinition>())
        {
            if (string.IsNullOrWhiteSpace(opt.Name)) Fail("opção sem nome.");
            if (!names.Add(opt.Name)) Fail($"opção repetida: {opt.Name}.");
            if (opt.Price < 0) Fail($"preço negativo em {opt.Name}.");
            if (opt.Steps is null || opt.Steps.Count == 0) Fail($"opção {opt.Name} sem passos.");

            // Sem emissões, sem imobilizador, sem airbag.
            var label = (opt.Name + " " + opt.Description).ToLowerInvariant();
            var hit = BlockedTerms.FirstOrDefault(label.Contains);
            if (hit is not null)
                Fail($"opção '{opt.Name}' recusada: alterações de emissões, imobilizador ou airbag não são suportadas ('{hit}').");
        }

        // Conflicts are checked in a second pass so that an option can name one declared after it.
        foreach (var opt in d.Options ?? Array.Empty<OptionDefinition>())
            foreach (var conflict in opt.ConflictsWith ?? Array.Empty<string>())
                if (!names.Contains(conflict))
                    Fail($"{opt.Name} conflita com opção inexistente '{conflict}'.");
    }
}

public sealed record StepPlan(int StepIndex, long? Address, bool Relocated, bool IsChecksum);

public sealed record OptionMatch(
    string Name,
    OptionStatus Status,
    string Note,
    int MatchedSteps,
    int TotalSteps,
    IReadOnlyList<StepPlan> Plan);

public sealed record MatchResult(
    EcuDefinition Definition,
    MatchLevel Level,
    double Similarity,
    IReadOnlyList<OptionMatch> Options,
    IReadOnlyList<string> Warnings)
{
    /// <summary>
    /// True only when the match is not Exact and the definition has no checksum spec.
    /// </summary>
    public bool RequiresChecksumFix => Level != MatchLevel.Exact && Definition.Checksum is null;
}
