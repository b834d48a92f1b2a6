/*
 * Builds an organized bank of folders (manufacturer, model, software) from an import report. For
 * each ECU definition that has an ORI row in the report, Organize copies that original as ori.bin
 * and copies each accepted option as its own .bin file. It then writes an info.txt whose "Key:
 * value" lines ReadInfo later parses back, so the key names written and read must stay in step. A
 * template folder and a readme are written at the bank root on every run.
 */
using System.Text;
using System.Text.RegularExpressions;
using SolroTo.Core.Ecu;

namespace SolroTo.Core.Import;

/// <summary>Monta o banco organizado (Fabricante/Modelo/Software) a partir do relatório.</summary>
public static partial class BancoOrganizer {
    public sealed record OrganizeResult(int Vehicles, int Files, IReadOnlyList<string> Folders);

    /// <summary>info.txt — arquivo com os dados de cada modelo.</summary>
    public const string InfoFileName = "info.txt";

    public sealed record Info(string? Manufacturer, string? Model, string? Engine, string? Year, string? Prices,
        string? Hardware = null, string? Peca = null);

    /// <summary>
    /// Returns null when info.txt is absent. Lines starting with '#' and lines whose colon is at
    /// position 0 or missing are ignored, so the template's commented lines that contain a colon
    /// are skipped. A repeated key keeps its last value.
    /// </summary>
    public static Info? ReadInfo(string folder) {
        var file = Path.Combine(folder, InfoFileName);
        if (!File.Exists(file)) return null;
        var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in File.ReadAllLines(file, Encoding.UTF8)) {
            var idx = raw.IndexOf(':');
            if (idx > 0 && !raw.TrimStart().StartsWith('#')) kv[raw[..idx].Trim()] = raw[(idx + 1)..].Trim();
        }
        var parent = Directory.GetParent(folder); // pasta do modelo
        var root = parent?.Parent;                // fabricante
        // Keeps only keys that LibraryImporter.IsOptionName accepts. If it accepts both, the
        // template's "Stage1: 0" and "Stage2: 149,90" become "Stage1=0|Stage2=149,90".
        var prices = string.Join('|', kv.Where(p => LibraryImporter.IsOptionName(p.Key)).Select(p => $"{p.Key}={p.Value}"));
        var hardware = kv.GetValueOrDefault("Hardware");
        var peca = kv.GetValueOrDefault("Peca") ?? kv.GetValueOrDefault("Peça");
        // Manufacturer and model fall back to the grandparent and parent folder names. For
        // ".../Brand/Model/1037" they are "Brand" and "Model".
        return new Info(kv.GetValueOrDefault("Fabricante") ?? root?.Name,
            kv.GetValueOrDefault("Modelo") ?? parent?.Name,
            kv.GetValueOrDefault("Motor"), kv.GetValueOrDefault("Ano"), prices,
            hardware != null && hardware.Length > 0 ? hardware.Replace(" ", "").ToUpperInvariant() : null,
            peca != null && peca.Length > 0 ? peca.Replace(" ", "").Replace(".", "").ToUpperInvariant() : null);
    }

    public static OrganizeResult Organize(IReadOnlyList<ReportRow> report, IReadOnlyList<EcuDefinition> definitions,
        IReadOnlyDictionary<string, VehicleMeta> vehicles, string destination) {
        var folders = new List<string>();
        var files = 0;

        foreach (var def in definitions) {
            // Status matching is case-sensitive, and only the first ORI row per variant is used. A
            // definition without one gets no folder.
            var ori = report.FirstOrDefault(r => r.Variant == def.Id && r.Status == "ORI");
            if (ori == null) continue;
            var meta = vehicles.GetValueOrDefault(def.Id);
            var brand = Safe(meta?.Manufacturer, "A definir");
            var model = Safe(meta?.Model, "Modelo a definir");
            var engine = meta?.Engine ?? "";
            // The engine is appended unless it is blank or already contained (case-sensitive). For
            // example, "Amarok" with "3.0 TDI" gives "Amarok 3.0 TDI", which Safe then cleans and
            // caps, falling back to the bare model.
            model = Safe(string.IsNullOrWhiteSpace(engine) || model.Contains(engine) ? model : $"{model} {engine}", model);
            // With no software number, the upper-cased definition id names the version folder.
            var version = Safe(string.IsNullOrEmpty(meta?.Software) ? def.Id.ToUpperInvariant() : meta!.Software, def.Id);
            var modelDir = Path.Combine(destination, brand, model, version);
            Directory.CreateDirectory(modelDir);

            // Overwrite is false, so the copy throws if ori.bin already exists, whether from an
            // earlier run or from another definition that maps to the same folder.
            File.Copy(Path.Combine(ori.Folder, ori.File), Path.Combine(modelDir, "ori.bin"), false);
            files++;
            foreach (var opt in def.Options ?? []) {
                // Only a row with status "aceito" whose option equals the option name exactly is
                // copied. The target file is the lower-cased option name plus ".bin".
                var report2 = report.FirstOrDefault(r => r.Variant == def.Id && r.Status == "aceito" && r.Option == opt.Name);
                if (report2 == null) continue;
                File.Copy(Path.Combine(report2.Folder, report2.File), Path.Combine(modelDir, opt.Name.ToLowerInvariant() + ".bin"), false);
                files++;
            }
            // Prices from the vehicle metadata override the definition's own price per option.
            var prices = LibraryImporter.ParsePrices(meta?.Prices ?? "");
            var info = new StringBuilder();
            info.AppendLine("# Dados do veículo — edite à vontade e rode o importador de novo.");
            info.AppendLine($"Fabricante: {brand}");
            // The model is written without the appended engine, because the engine has its own
            // "Motor" line.
            info.AppendLine($"Modelo: {Safe(meta?.Model, "Modelo a definir")}");
            info.AppendLine($"Motor: {engine}");
            info.AppendLine($"Ano: {meta?.Year}");
            info.AppendLine($"ECU: {meta?.Ecu}");
            info.AppendLine($"Software: {meta?.Software}");
            info.AppendLine("# Preço de cada opção (0 = incluso no plano)");
            foreach (var opt in def.Options ?? [])
                info.AppendLine($"{opt.Name}: {prices.GetValueOrDefault(opt.Name, opt.Price).ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("pt-BR"))}");
            File.WriteAllText(Path.Combine(modelDir, InfoFileName), info.ToString(), new UTF8Encoding(true));
            folders.Add(modelDir);
        }
        // Runs even when no definition produced a folder.
        WriteTemplate(destination);
        return new OrganizeResult(folders.Count, files, folders);
    }

    private static void WriteTemplate(string destination) {
        // The template is nested so that its "Fabricante" folder can be copied up to the bank
        // level and renamed.
        var template = Path.Combine(destination, "_MODELO (copie esta pasta)", "Fabricante", "Modelo", "NUMERO-DO-SOFTWARE");
        Directory.CreateDirectory(template);
        File.WriteAllText(Path.Combine(template, InfoFileName),
            "# Copie a pasta \"Fabricante\" para o nível do banco e renomeie as pastas.\r\n" +
            "# Coloque aqui: ori.bin (original lido) e um arquivo por opção, todos feitos a partir do ori:\r\n" +
            "#   stage1.bin  stage2.bin  stage3.bin  popsbangs.bin  vmaxoff.bin  startstopoff.bin  revlimit.bin  hardcut.bin\r\n" +
            "#   (variações: stage1-b.bin, stage1-c.bin…)\r\n" +
            "# MODs com DPF, EGR, lambda, catalisador, imobilizador ou DTC são recusados pelo importador.\r\n" +
            "Fabricante: Volkswagen\r\nModelo: Amarok V6 3.0 TDI\r\nMotor: 3.0 V6 TDI 224cv\r\nAno: 2017-2023\r\n" +
            "Stage1: 0\r\nStage2: 149,90",
            new UTF8Encoding(true));
        // The readme is overwritten on each run.
        File.WriteAllText(Path.Combine(destination, "LEIA-ME.txt"),
            "BANCO NORTEVIA MOTORS\r\n=======================\r\n" +
            "Estrutura:  Fabricante \\ Modelo \\ Software \\ ori.bin + stage1.bin + … + info.txt\r\n\r\n" +
            "Para adicionar um carro:\r\n" +
            "  1. Crie as pastas Fabricante\\Modelo\\Software (use a pasta _MODELO como exemplo).\r\n" +
            "  2. Coloque ori.bin e um arquivo por opção (stage1.bin, stage2.bin…), todos feitos a partir do ori.\r\n" +
            "  3. Preencha info.txt (motor, ano, preços).\r\n" +
            "  4. Rode o importador apontando para esta pasta.\r\n\r\n" +
            "O importador confere: número de software dentro do arquivo, se o MOD foi feito a partir do ori,\r\n" +
            "e recusa alterações de emissões/imobilizador/diagnósticos.",
            new UTF8Encoding(true));
    }

    /// <summary>
    /// A null or blank name takes the fallback. Invalid path characters become spaces, and trailing
    /// dots are removed. The result is capped at 60 characters, so "A/B: C." becomes "A B  C".
    /// </summary>
    private static string Safe(string? name, string fallback) {
        var s = string.IsNullOrWhiteSpace(name) ? fallback : name.Trim();
        s = InvalidChars().Replace(s, " ").Trim().TrimEnd('.');
        return s.Length > 60 ? s[..60].Trim() : s;
    }

    /// <summary>
    /// Matches characters that Windows forbids in file names, plus control characters 0 to 31.
    /// </summary>
    [GeneratedRegex(@"[<>:""/\\|?*\x00-\x1F]")]
    private static partial Regex InvalidChars();
}
