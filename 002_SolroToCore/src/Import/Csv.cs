/*
 * Writes and reads two semicolon-separated, UTF-8 tables with a BOM, using pt-BR number formats.
 * One is the import report of ReportRow items, and the other is the vehicle table keyed by
 * variant. Each reader takes columns by fixed index, so column order in the writers must stay in
 * step with the readers. Clean strips semicolons and line breaks so every row keeps its column
 * count on one line.
 */
using System.Globalization;
using System.Text;

namespace SolroTo.Core.Import;

/// <summary>Leitura e escrita do relatório e da tabela de veículos (pt-BR, ‘;’).</summary>
public static class Csv {
    /// <summary>
    /// This header has ten columns. The reader needs only the first nine.
    /// </summary>
    private const string VehicleHeader = "Variante;Software;ECU;Pastas;Fabricante;Modelo;Motor;Ano;Precos;Opcoes no app";
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    public static void WriteReport(string path, IEnumerable<ReportRow> rows) {
        var sb = new StringBuilder();
        sb.AppendLine("Status;Software;Variante;ECU;Papel;Opção;Motivo;% alterado;Mediana mapas %;Tamanho;Arquivo;Pasta");
        foreach (var row in rows.OrderBy(r => r.Software).ThenBy(r => r.Variant).ThenBy(r => r.Role)) {
            // The columns land at indexes 0 to 11, and ReadReport takes them back by those same
            // indexes. ChangedPercent 12.5 is written as "12,5". The median uses an explicit sign,
            // so 3.14, -0.5 and 0 are written as "+3,1", "-0,5" and "0".
            sb.AppendLine(string.Join(';', new[] {
                row.Status, row.Software, row.Variant, row.Ecu, row.Role, row.Option, row.Reason,
                row.ChangedPercent.ToString("0.###", PtBr), row.MedianChange.ToString("+0.0;-0.0;0", PtBr),
                row.Size.ToString(), row.File, row.Folder }.Select(Clean)));
        }
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
    }

    public static List<ReportRow> ReadReport(string path) {
        var rows = new List<ReportRow>();
        foreach (var line in File.ReadAllLines(path, Encoding.UTF8).Skip(1)) {
            var p = line.Split(';');
            // The header is skipped, and so is any line with fewer than 12 fields.
            if (p.Length < 12) continue;
            rows.Add(new ReportRow(p[1], p[2], p[3],
                long.TryParse(p[9], out var size) ? size : 0, p[10], p[11], p[4], p[0], p[6],
                string.IsNullOrEmpty(p[5]) ? null : p[5],
                D(p[7]), D(p[8])));
        }
        return rows;

        // Strips the '+' written by the median format before parsing, so "+3,1" becomes 3.1.
        // Unparseable text gives 0.
        double D(string value) => double.TryParse(value.Replace("+", ""), NumberStyles.Float, PtBr, out double v) ? v : 0;
    }

    /// <summary>Tabela de veículos: a variante é a chave. "Opcoes no app" só sai no
    /// gerado — a leitura ignora essa coluna.</summary>
    public static void WriteVehicles(string path, IEnumerable<VehicleMeta> list) {
        var sb = new StringBuilder(VehicleHeader + Environment.NewLine);
        // Rows with options come first, since false sorts before true.
        foreach (var v in list.OrderBy(v => v.Options.Length == 0).ThenBy(v => v.Manufacturer).ThenBy(v => v.Model)) {
            sb.AppendLine(string.Join(';', new[] { v.Variant, v.Software, v.Ecu, v.Folders, v.Manufacturer, v.Model, v.Engine,
                v.Year, v.Prices, v.Options.Length == 0 ? "(só ORI - não aparece)" : v.Options }.Select(Clean)));
        }
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
    }

    public static Dictionary<string, VehicleMeta> ReadVehicles(string path) {
        var result = new Dictionary<string, VehicleMeta>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(path)) return result;
        foreach (var line in File.ReadAllLines(path, Encoding.UTF8).Skip(1)) {
            var p = line.Split(';');
            // Rows with fewer than nine fields or a blank variant are skipped. Keys compare
            // case-insensitively, and a repeated variant keeps its last row.
            if (p.Length < 9 || string.IsNullOrWhiteSpace(p[0])) continue; // a coluna "Opcoes no app" é ignorada
            result[p[0].Trim()] = new VehicleMeta {
                Variant = p[0].Trim(), Software = p[1].Trim(), Ecu = p[2].Trim(), Folders = p[3].Trim(),
                Manufacturer = p[4].Trim(), Model = p[5].Trim(), Engine = p[6].Trim(), Year = p[7].Trim(),
                Prices = p[8].Trim(),
            };
        }
        return result;
    }

    /// <summary>
    /// Semicolons become commas and CR or LF become spaces, so no field can add columns or lines.
    /// </summary>
    private static string Clean(string? s) => (s ?? "").Replace(';', ',').Replace("\r", " ").Replace("\n", " ");
}
