using System.Text.RegularExpressions;

namespace SolroTo.Core.Analise;

/// <summary>Resumo de uma solicitação (lista do operador). Sem dados cadastrais da marca.</summary>
public sealed record SolicitacaoResumo(
    string Id,
    DateTimeOffset Criada,
    string Status,
    string Ecu,
    string Motivo,
    string NomeArquivo,
    long TamanhoArquivo);

/// <summary>Tudo o que o extrator reconhece no texto da ferrari do cliente.</summary>
public sealed record DadosColados(
    IReadOnlyList<string> Ecus,
    IReadOnlyList<string> Hardwares,
    IReadOnlyList<string> Softwares,
    IReadOnlyList<string> PecasVag,
    string? Vin,
    string? VinMarca,
    int? VinAno)
{
    public bool TemDados => Ecus.Count + Hardwares.Count + Softwares.Count + PecasVag.Count > 0 || Vin != null;
}

/// <summary>
/// Separa códigos de ECU/HW/SW/peça e o VIN do texto colado pelo cliente. Tolera hífens,
/// pontos e espaços entre os grupos, e uma peça nunca repete um código já classificado
/// como HW ou SW.
/// </summary>
public static partial class EcuTextParser
{
    /// <summary>
    /// Input longer than this is cut before matching, so a code that straddles the cut is lost or
    /// shortened.
    /// </summary>
    public const int MaxCaracteres = 5000;
    /// <summary>
    /// Allows at most one space, dot or hyphen between groups, so "0281-012 345" matches but "0281
    /// - 012" does not.
    /// </summary>
    private const string Sep = @"[\s.\-]?";

    [GeneratedRegex(@"(?<![0-9A-Z])(10SW" + Sep + @"\d{3}" + Sep + @"\d{3}|1037" + Sep + @"\d{3}" + Sep + @"\d{3})(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    private static partial Regex Software();

    [GeneratedRegex(@"(?<![0-9A-Z])(02[68]1" + Sep + @"[0-9A-Z]{3}" + Sep + @"[0-9A-Z]{3})(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    private static partial Regex Hardware();

    /// <summary>
    /// The lookarounds stop a 17-character window from being taken out of a longer alphanumeric
    /// run.
    /// </summary>
    [GeneratedRegex(@"(?<![0-9A-Z])([A-HJ-NPR-Z0-9]{17})(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    private static partial Regex Vin();

    [GeneratedRegex(@"(?<![0-9A-Z])(\d[0-9A-Z]{2}[\s.]?9\d{2}[\s.]?\d{3}(?:[\s.]?[A-Z]{1,3})?)(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    private static partial Regex PecaVag();

    /// <summary>
    /// This has no leading lookbehind, because the digits follow the EV_ prefix directly, and the
    /// lazy prefix lets the number start as early as possible.
    /// </summary>
    [GeneratedRegex(@"EV_[A-Z0-9_]*?(\d[0-9A-Z]{2}9\d{5}[A-Z]{0,3})(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    internal static partial Regex PecaNoAsam();

    [GeneratedRegex(@"(?<![0-9A-Z])(EDC1[567][A-Z0-9_.]*|MEDC?1[67][A-Z0-9_.]*|MEVD1[67][A-Z0-9_.]*|ME1[67][A-Z0-9_.]*|ME7[A-Z0-9_.]*|MG1[A-Z0-9_.]*|MD1[A-Z0-9_.]*|MJD\s?\d[A-Z0-9_.]*|IAW\s?\d[A-Z0-9]*|SIM2K[\-A-Z0-9]*|SID\d{3}[A-Z0-9]*|SIMOS\s?\d[A-Z0-9_.]*|PCR\d[A-Z0-9_.]*|DCM\d[A-Z0-9_.]*|EMS\d{4}|MT\d{2}[A-Z0-9_.]*)(?![0-9A-Z])", RegexOptions.IgnoreCase)]
    private static partial Regex Ecu();

    [GeneratedRegex(@"[\s.\-]")]
    private static partial Regex Separadores();

    /// <summary>Classifica o texto: SW e HW primeiro; peça VAG é só o que não for um deles.</summary>
    public static DadosColados Parse(string texto)
    {
        texto ??= "";
        if (texto.Length > MaxCaracteres) texto = texto[..MaxCaracteres];

        // SW and HW come first because the part filter below compares against them. Both sides go
        // through Limpar, so spaced and unspaced forms compare equal.
        var softwares = ExtractMatches(Software(), texto);
        var hardwares = ExtractMatches(Hardware(), texto);

        // Peça VAG: não pode ser um HW/SW já coletado. Duas fontes: o número solto no
        // texto (com ou sem separadores) e o que vem embutido num identificador EV_.
        var pecas = ExtractMatches(PecaVag(), texto)
            .Concat(ExtractMatches(PecaNoAsam(), texto))
            .Distinct()
            .Where(p => !softwares.Contains(p) && !hardwares.Contains(p))
            .ToList();

        // "MJD 6" and "mjd6." both become "MJD6". Hyphens are kept, unlike Limpar.
        var ecus = ExtractMatches(Ecu(), texto, e => e.Trim().TrimEnd('.', '_').ToUpperInvariant().Replace(" ", ""));

        // Only the first candidate with a letter, at least five digits and a known WMI is kept. A
        // run of 17 digits is skipped.
        var vin = Vin().Matches(texto)
            .Select(m => m.Groups[1].Value.ToUpperInvariant())
            .FirstOrDefault(v => v.Any(char.IsLetter) && v.Count(char.IsDigit) >= 5 && Vins.Marca(v) != null);

        return new DadosColados(ecus, hardwares, softwares, pecas, vin,
                                vin != null ? Vins.Marca(vin) : null,
                                vin != null ? Vins.Ano(vin) : null);
    }

    private static string Limpar(string s) => Separadores().Replace(s, "").ToUpperInvariant();

    /// <summary>
    /// Distinct runs after normalization and keeps first-appearance order.
    /// </summary>
    internal static List<string> ExtractMatches(Regex r, string t, Func<string, string>? norm = null)
        => r.Matches(t).Select(m => (norm ?? Limpar)(m.Groups[1].Value)).Distinct().ToList();
}
