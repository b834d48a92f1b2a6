/*
 * Builds pinout entries from a folder tree in which each subfolder not starting with an underscore
 * describes one ECU. Each subfolder holds an info.txt of "key: value" lines, one or more connector
 * CSVs with optional images of the same name, and an optional ligacao.txt. LoadFolder visits the
 * subfolders in path order and hands each one to LoadOne. LoadOne throws PinoutException for
 * missing or malformed data, and LoadFolder reports that through the warn callback and skips the
 * folder. Header and alias comparisons use Normalize, so accents, case and punctuation are
 * ignored. Match then picks the entry whose longest alias appears inside a reader's ECU text.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SolroTo.Core.Pinouts;

/// <summary>Carrega pinagens de uma pasta (uma subpasta por ECU)</summary>
public static partial class PinoutLoader
{
    /// <summary>
    /// ReadPins replaces any signal outside this list with "OUTRO".
    /// </summary>
    public static readonly string[] Signals =
    {
        "+12V", "IGN", "GND", "CAN-H", "CAN-L", "K-LINE", "BOOT", "SENSOR", "ATUADOR", "OUTRO"
    };

    public static readonly string[] Categories = { "Motor diesel", "Motor gasolina", "Câmbio", "Outro" };

    /// <summary>Texto livre -> categoria padrão (com ou sem acento, tolera variantes)</summary>
    public static string NormalizeCategory(string? value)
    {
        // Tests run in order, so "Flex diesel" yields "Motor diesel". Null or empty input yields
        // "Outro", and "TCU automático" yields "Câmbio".
        var t = RemoveAccents((value ?? "").Trim()).ToLowerInvariant();
        if (t.Contains("diesel")) return "Motor diesel";
        if (t.Contains("gasol") || t.Contains("flex") || t.Contains("etanol") || t.Contains("otto")) return "Motor gasolina";
        if (t.Contains("cambio") || t.Contains("transm") || t.Contains("tcu")) return "Câmbio";
        return "Outro";
    }

    /// <summary>
    /// This order is the lookup order for a connector's image.
    /// </summary>
    private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

    public static IReadOnlyList<PinoutDetail> LoadFolder(string root, Action<string>? warn = null)
    {
        var list = new List<PinoutDetail>();
        if (!Directory.Exists(root)) return list;
        // Sorting by full path keeps the output order stable between runs.
        foreach (var dir in Directory.EnumerateDirectories(root).OrderBy(p => p))
        {
            if (Path.GetFileName(dir).StartsWith('_')) continue; // _modelo, _lixo...
            try
            {
                list.Add(LoadOne(dir));
            }
            catch (PinoutException ex)
            {
                // Only PinoutException is caught here, so any other exception from LoadOne aborts
                // the whole load. Without a warn callback, a bad folder is dropped silently.
                warn?.Invoke($"{Path.GetFileName(dir)}: {ex.Message}");
            }
        }

        return list;
    }

    public static PinoutDetail LoadOne(string dir)
    {
        var infoFile = Path.Combine(dir, "info.txt");
        if (!File.Exists(infoFile)) throw new PinoutException("falta o info.txt.");
        var info = ReadKeyValues(infoFile);
        // Both the ECU and Fonte keys are required, and Fonte must also contain more than
        // whitespace.
        var ecu = info.GetValueOrDefault("ECU") ?? throw new PinoutException("info.txt sem 'ECU:'.");
        var source = info.GetValueOrDefault("Fonte");
        if (string.IsNullOrWhiteSpace(source))
            throw new PinoutException("info.txt sem 'Fonte:' — informe de onde veio a pinagem (ex.: medição própria em bancada, documentação X).");

        var connectors = new List<PinoutConnector>();
        foreach (var csv in Directory.EnumerateFiles(dir, "*.csv").OrderBy(f => f))
        {
            var stem = Path.GetFileNameWithoutExtension(csv);
            // Tenta estritamente jpg > jpeg > png. Se nenhuma existir, imageFile ficará null.
            var imageFile = ImageExtensions.Select(e => stem + e).FirstOrDefault(n => File.Exists(Path.Combine(dir, n)));
            var pins = ReadPins(csv);
            // For example, "conector-a_1" becomes the title "Conector A 1".
            connectors.Add(new PinoutConnector(Pretty(stem), imageFile, pins));
        }

        if (connectors.Count == 0) throw new PinoutException("nenhuma planilha de conector (.csv).");

        var notes = new List<string>();
        var mistakes = new List<string>();
        var lig = Path.Combine(dir, "ligacao.txt");
        if (File.Exists(lig))
            foreach (var raw in File.ReadAllLines(lig, System.Text.Encoding.UTF8))
            {
                var t = raw.Trim();
                // Blank lines and lines starting with # are skipped. A line starting with "!" goes
                // to mistakes with the "!" removed, and every other line goes to notes.
                if (t.Length == 0 || t.StartsWith('#')) continue;
                if (t.StartsWith('!')) mistakes.Add(t[1..].Trim());
                else notes.Add(t);
            }

        // The extension is lowercased first, so ".PNG" files are listed here, although the
        // per-connector lookup only tries lowercase names.
        var images = Directory.EnumerateFiles(dir)
            .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .Select(Path.GetFileName).Order().ToList();

        // The ECU name always comes first, followed by the Apelidos entries. Case-insensitive
        // duplicates are removed, keeping the first occurrence.
        var aliases = new[] { ecu }.Concat(SplitCsvList(info.GetValueOrDefault("Apelidos"))).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // A missing key or any other word counts as not verified.
        var verified = (info.GetValueOrDefault("Verificado") ?? "").Trim().ToLowerInvariant()
            is "sim" or "s" or "yes" or "true";
        return new PinoutDetail(
            Slug(Path.GetFileName(dir)),
            info.GetValueOrDefault("Fabricante") ?? "",
            ecu,
            aliases,
            SplitCsvList(info.GetValueOrDefault("Veiculos")),
            info.GetValueOrDefault("Observacoes"),
            source.Trim(),
            verified,
            connectors,
            notes,
            mistakes,
            images!,
            NormalizeCategory(info.GetValueOrDefault("Categoria")));
    }

    private static List<PinoutPin> ReadPins(string csv)
    {
        // Blank lines are dropped first, so a header plus at least one non-blank row is needed.
        var lines = File.ReadAllLines(csv, System.Text.Encoding.UTF8).Where(l => l.Trim().Length > 0).ToList();
        if (lines.Count < 2) throw new PinoutException($"{Path.GetFileName(csv)}: planilha vazia.");
        // The separator is a semicolon if the header contains one, otherwise a comma. There is no
        // quoting, so a separator inside a field splits that field.
        var sep = lines[0].Contains(';') ? ';' : ',';
        // For example, "Função" becomes "funcao" and "Cor do fio" becomes "cordofio".
        var header = lines[0].Split(sep).Select(h => Normalize(h)).ToList();

        // Returns the first matching column, or -1. A missing optional column then reads as null
        // through Get.
        int Col(string[] names) => header.FindIndex(t => names.Contains(t));
        var cPino = Col(new[] { "pino", "pin" });
        var cFuncao = Col(new[] { "funcao", "function" });
        var cCor = Col(new[] { "cor", "cordofio", "color" });
        var cSinal = Col(new[] { "sinal", "tipo", "signal" });
        var cObs = Col(new[] { "obs", "observacao", "observacoes", "notes" });
        if (cPino < 0 || cFuncao < 0)
            throw new PinoutException($"{Path.GetFileName(csv)}: cabeçalho precisa ter ao menos 'Pino' e 'Função'.");

        var pins = new List<PinoutPin>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in lines.Skip(1))
        {
            var c = raw.Split(sep);
            string? Get(int i) => i >= 0 && i < c.Length && c[i].Trim().Length > 0 ? c[i].Trim() : null;
            var pino = Get(cPino);
            if (pino is null) continue;
            // Pin numbers are compared case-insensitively, and one repeated pin rejects the whole
            // ECU folder.
            if (!seen.Add(pino)) throw new PinoutException($"{Path.GetFileName(csv)}: pino {pino} repetido.");
            // For example, "can h" becomes "CAN-H", "kline" becomes "K-LINE", and a blank value
            // becomes "OUTRO".
            var signal = (Get(cSinal) ?? "OUTRO").ToUpperInvariant().Replace(" ", "-");
            if (signal == "KLINE") signal = "K-LINE";
            if (signal == "CANH") signal = "CAN-H";
            if (signal == "CANL") signal = "CAN-L";
            if (!Signals.Contains(signal)) signal = "OUTRO";
            pins.Add(new PinoutPin(pino, Get(cFuncao) ?? "", Get(cCor), signal, Get(cObs)));
        }

        return pins;
    }

    /// <summary>Dado o texto da ECU do leitor, acha a melhor entrada da base</summary>
    public static PinoutSummary? Match(IEnumerable<PinoutSummary> pinouts, string ecuText)
    {
        // Each entry scores the length of its longest normalized alias of at least 4 characters
        // contained in the normalized text. Shorter aliases never count, and entries scoring 0 are
        // dropped. For text "ME 17.9.7" → "me1797", alias "ME17" scores 4. Ties keep the earlier
        // entry because the sort is stable.
        var text = Normalize(ecuText);
        return pinouts
            .Select(p => (p, score: p.Aliases.Select(Normalize)
                .Where(a => a.Length >= 4 && text.Contains(a))
                .DefaultIfEmpty("")
                .Max(a => a.Length)))
            .Where(x => x.score > 0)
            .OrderByDescending(x => x.score)
            .Select(x => x.p)
            .FirstOrDefault();
    }

    /// <summary>
    /// Null gives an empty list, and "Gol, Polo,," gives ["Gol", "Polo"].
    /// </summary>
    internal static IReadOnlyList<string> SplitCsvList(string? s) =>
        (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static Dictionary<string, string> ReadKeyValues(string path)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in File.ReadAllLines(path, System.Text.Encoding.UTF8))
        {
            // Splits at the first colon. Lines without a key or starting with # are skipped, a
            // later duplicate key overwrites an earlier one, and keys are accent-stripped so
            // "Observações:" is read as Observacoes.
            var i = raw.IndexOf(':');
            if (i <= 0 || raw.TrimStart().StartsWith('#')) continue;
            d[RemoveAccents(raw[..i].Trim())] = raw[(i + 1)..].Trim();
        }

        return d;
    }

    private static string Normalize(string s) => NonAlnum().Replace(RemoveAccents(s).ToLowerInvariant(), "");
    /// <summary>
    /// Decomposes each character and drops the combining marks, so "Câmbio" becomes "Cambio".
    /// </summary>
    private static string RemoveAccents(string s) => new(
        s.Normalize(NormalizationForm.FormD)
            .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            .ToArray());

    private static string Pretty(string stem) =>
        CultureInfo.GetCultureInfo("pt-BR").TextInfo.ToTitleCase(stem.Replace('-', ' ').Replace('_', ' '));

    /// <summary>
    /// Runs of other characters collapse into one dash and edge dashes are trimmed, so "_Bosch
    /// EDC17 " becomes "bosch-edc17".
    /// </summary>
    private static string Slug(string s) => NonAlnumDash().Replace(RemoveAccents(s).ToLowerInvariant(), "-").Trim('-');

    /// <summary>
    /// These patterns run after lowercasing, so they only need lowercase letters. NonAlnum deletes
    /// each unmatched character, while NonAlnumDash replaces whole runs.
    /// </summary>
    [GeneratedRegex("[^a-z0-9]")]
    private static partial Regex NonAlnum();
    [GeneratedRegex("[^a-z0-9]+")]
    private static partial Regex NonAlnumDash();
}
