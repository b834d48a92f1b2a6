/*
 * Applies a JSON-described list of byte patches to a copy of an input buffer and stops at the
 * first step that fails. PatchFile.Load deserializes the description with ApiClient's JSON
 * options. Apply checks the optional expected file size, then runs the steps in order through
 * ApplyStep against one shared cloned buffer. Each step works out its target addresses and checks
 * bounds and expected bytes at all of them before writing any. On failure the result carries the
 * unmodified input, not the partly patched buffer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SolroTo.Core.Api;

namespace SolroTo.Core.Binary;

public sealed record PatchFile(
    string Name,
    string Description,
    long? ExpectedFileSize,
    IReadOnlyList<PatchStep> Steps)
{
    public static PatchFile Load(string json) =>
        JsonSerializer.Deserialize<PatchFile>(json, ApiClient.Json)
        ?? throw new System.FormatException("Arquivo de patch inválido.");
}

public sealed record PatchStep(
    string? Find,
    /// <summary>
    /// Absolute file offset, used when no <c>find</c> pattern is given.
    /// </summary>
    long? Address,
    /// <summary>
    /// Bytes added to each found occurrence (or to <see cref="Address"/>).
    /// </summary>
    int Offset,
    string? Expect,
    string Write,
    int Occurrence = 0);

public sealed record PatchStepResult(
    int StepIndex,
    IReadOnlyList<long> Addresses,
    bool Ok,
    string Message);

public sealed record PatchResult(
    bool Success,
    byte[] Output,
    IReadOnlyList<PatchStepResult> Steps);

/// <summary>
/// JSON-driven byte-level patcher: feed it a binary + a patch description and
/// it produces a new binary.
///
/// The host supplies the bytes; this engine never touches the filesystem.
/// </summary>
public static class PatchEngine
{
    public static PatchResult Apply(byte[] input, PatchFile patch)
    {
        // Cloning leaves the caller's array unchanged, so writes from steps that ran before a
        // failure exist only in this discarded buffer.
        var buffer = (byte[])input.Clone();
        var results = new List<PatchStepResult>();

        // A size mismatch is reported with step index -1 and stops the patch before any step runs.
        if (patch.ExpectedFileSize is { } expected && expected != input.Length)
        {
            results.Add(new PatchStepResult(-1, System.Array.Empty<long>(), false,
                $"Tamanho do arquivo {input.Length} difere do esperado {expected}."));
            return new PatchResult(false, input, results);
        }

        for (var i = 0; i < patch.Steps.Count; i++)
        {
            var step = patch.Steps[i];
            // Steps share the buffer, so a step's Find or Expect sees the bytes written by earlier
            // steps.
            var step_result = ApplyStep(buffer, step, i);
            results.Add(step_result);
            if (!step_result.Ok) return new PatchResult(false, input, results);
        }

        return new PatchResult(true, buffer, results);
    }

    private static PatchStepResult ApplyStep(byte[] data, PatchStep step, int index)
    {
        byte[] write;
        byte[]? expect;
        try
        {
            // Parse errors in Write or Expect become a failed step result instead of escaping to
            // the caller.
            write = BytePattern.ParseExact(step.Write);
            expect = step.Expect == null ? null : BytePattern.ParseExact(step.Expect);
        }
        catch (System.FormatException ex)
        {
            return new PatchStepResult(index, System.Array.Empty<long>(), false, ex.Message);
        }

        // Expect is compared against the same span that Write replaces, so the two must be the
        // same length.
        if (expect != null && expect.Length != write.Length)
            return new PatchStepResult(index, System.Array.Empty<long>(), false,
                "Expect e Write precisam ter o mesmo tamanho.");

        IReadOnlyList<long> candidates;
        if (step.Find != null)
        {
            var pattern = BytePattern.Parse(step.Find);
            // Collect all matches up-front so `Occurrence` is a global index.
            var all = pattern.FindAll(data, int.MaxValue).ToList();
            if (all.Count == 0)
                return new PatchStepResult(index, System.Array.Empty<long>(), false,
                    "Padrão não encontrado.");

            IEnumerable<int> hits = all;
            // A negative Occurrence patches every match. Zero or more picks one match by its
            // global index: with matches at 10, 40 and 90, Occurrence 2 picks 90.
            if (step.Occurrence >= 0)
            {
                if (step.Occurrence >= all.Count)
                    return new PatchStepResult(index, System.Array.Empty<long>(), false,
                        $"Só existem {all.Count} ocorrências do padrão.");
                hits = new[] { all[step.Occurrence] };
            }

            // Offset shifts each match, so a hit at 0x100 with Offset 4 writes at 0x104.
            candidates = hits.Select(h => (long)h + step.Offset).ToList();
        }
        else if (step.Address is { } address)
        {
            candidates = new[] { address + step.Offset };
        }
        else
        {
            return new PatchStepResult(index, System.Array.Empty<long>(), false,
                "Passo sem Find nem Address.");
        }

        foreach (var at in candidates)
        {
            // With 16 bytes of data and a 4-byte write, an address of 13 fails because 13 + 4 >
            // 16.
            if (at < 0 || at + write.Length > data.Length)
                return new PatchStepResult(index, candidates, false,
                    $"Endereço 0x{at:X} fora do arquivo.");

            if (expect != null &&
                !data.AsSpan((int)at, expect.Length).SequenceEqual(expect))
                return new PatchStepResult(index, candidates, false,
                    $"Bytes em 0x{at:X} não conferem com o esperado.");
        }

        // Writing happens only after every candidate has passed, so a step writes to all of its
        // addresses or to none of them.
        foreach (var at in candidates) write.CopyTo(data, at);
        return new PatchStepResult(index, candidates, true,
            "Gravado em " + string.Join(", ", candidates.Select(c => $"0x{c:X}")) + ".");
    }
}
