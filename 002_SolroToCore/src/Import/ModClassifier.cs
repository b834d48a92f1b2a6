using System;
using System.Buffers.Binary;
using System.Linq;

namespace SolroTo.Core.Import
{
    /// <summary>Resultado da classificação de integridade de um MOD frente ao ORI.</summary>
    public sealed record ModVerdict(
        bool Accepted, string Reason, int ChangedBytes, double ChangedPercent, double MedianChangePercent);

    /// <summary>
    /// Classificador heurístico de um MOD derivado de um ORI conhecido por descritor
    /// (DELTAS.md §2 — sem MAP, sem DFI/symdesc depurado dentro do .ecu).
    /// Arquitetura: diferenciar DESATIVAÇÃO de AJUSTE — desativação já vista em ECUs
    /// fechados da Nissan é byte único 01→00 (ou campo-vizinho com pad a 00), ao
    /// contrário de ajuste de calibração, que é valor de sensor (RPM/EGT/BOOST).
    /// </summary>
    public static class ModClassifier
    {
        /// <summary>% máx de bytes alterados aceitável (MOD de verdade alcança 0,3–2,5%).</summary>
        public const double MaxChangedPercent = 5.0;

        public static ModVerdict Classify(byte[] ori, byte[] mod)
        {
            if (ori.Length != mod.Length)
                return new ModVerdict(false, "tamanho diferente do ORI", 0, 0, 0);

            // 1) diffs em runs (bytes a ≤16 de distância viram o mesmo run)
            var runs = new System.Collections.Generic.List<(int start, int end)>();
            int changed = 0;
            for (int i = 0; i < ori.Length; i++)
            {
                if (ori[i] == mod[i]) continue;
                changed++;
                // Runs merge when the gap from the last changed byte is at most 16. For example,
                // changes at 10, 26 and 42 all form one run (10,42), because each gap is exactly
                // 16.
                if (runs.Count > 0 && i - runs[^1].end <= 16)
                    runs[^1] = (runs[^1].start, i);
                else
                    runs.Add((i, i));
            }
            // A zero-length file gives NaN here without throwing, and the identical-file check
            // below returns first.
            double pct = 100.0 * changed / ori.Length;
            if (changed == 0)
                return new ModVerdict(false, "idêntico ao ORI", 0, 0, 0);
            if (pct > MaxChangedPercent)
                return new ModVerdict(false,
                    $"{pct:0.#}% do arquivo alterado: não parece derivado deste ORI (outra calibração?)",
                    changed, pct, 0);

            int deactRuns = 0, zeroedTables = 0;
            var changedRatios = new System.Collections.Generic.List<double>();

            foreach (var (s, e) in runs)
            {
                // This length spans unchanged bytes inside the run too, so a run of two changes 16
                // apart has len 17.
                int len = e - s + 1;
                int p01 = 0, toZero = 0, nonzero = 0;
                for (int i = s; i <= e; i++)
                {
                    // Unchanged bytes inside the run are skipped, so nonzero counts only the
                    // changed bytes.
                    if (ori[i] == mod[i]) continue;
                    nonzero++;
                    if (ori[i] == 0x01) p01++;
                    if (mod[i] == 0x00) toZero++;
                }
                // Padrão de desativação #1: byte único 01→00 (diagnóstico/função via NVLD)
                if (len < 64 && p01 > 0 && p01 == nonzero && toZero == nonzero)
                    deactRuns++;

                // Padrão #2: tabela zerada — run ≥8 bytes com TODOS os u16 novos == 0 e o
                // bloco ORI não-nulo em alguma parte (função desligada): threshold/limiter/nocode
                int blockStart = s & ~1;
                // The block starts on an even offset so u16 words stay aligned. For example, s=5
                // and e=9 give blockStart 4 and (9-4+2)/2 = 3 words, covering bytes 4..9.
                int wordCount = Math.Max(1, (e - blockStart + 2) / 2);
                // This keeps the u16 reads inside the buffer when the last word would run past the
                // end of an odd-length file.
                if (blockStart + wordCount * 2 <= ori.Length)
                {
                    double sumO = 0, sumM = 0;
                    bool allZeroMod = true, anyNonZeroOri = false;
                    for (int w = 0; w < wordCount; w++)
                    {
                        ushort wo = BinaryPrimitives.ReadUInt16LittleEndian(ori.AsSpan(blockStart + w * 2));
                        ushort wm = BinaryPrimitives.ReadUInt16LittleEndian(mod.AsSpan(blockStart + w * 2));
                        sumO += wo; sumM += wm;
                        if (wm != 0) allZeroMod = false;
                        if (wo != 0) anyNonZeroOri = true;
                    }
                    if (wordCount >= 4 && allZeroMod && anyNonZeroOri) zeroedTables++; // ≥4 = excluir campo 2 bytes (não-nulo por acaso)
                    // An all-zero ORI block gives no ratio, which avoids dividing by zero.
                    if (sumO > 0)
                        changedRatios.Add((sumM - sumO) / sumO * 100.0);
                }
            }

            // This takes the upper middle element for an even count. With 4 ratios it picks index
            // 2, and with none the median is 0.
            double median = changedRatios.Count == 0 ? 0 :
                changedRatios.OrderBy(x => x).ElementAt(changedRatios.Count / 2);

            // Deactivation is checked before zeroed tables, so when both patterns are present only
            // this reason is reported.
            if (deactRuns > 0)
                return new ModVerdict(false,
                    $"{deactRuns} bloco(s) com padrão de desativação 01→00 (diagnósticos/funções desligadas)",
                    changed, pct, median);
            if (zeroedTables > 0)
                return new ModVerdict(false,
                    $"{zeroedTables} tabela(s) zerada(s) (padrão de função desligada)",
                    changed, pct, median);

            return new ModVerdict(true, "ok", changed, pct, median);
        }
    }
}
