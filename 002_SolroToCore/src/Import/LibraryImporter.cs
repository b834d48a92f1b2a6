using System.Globalization;

namespace SolroTo.Core.Import;

/// <summary>Nomes das opções da biblioteca e os preços que o info.txt carrega.</summary>
public static class LibraryImporter
{
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>As chaves da tabela de preços do painel e do modelo de info.txt.</summary>
    private static readonly HashSet<string> OptionNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Stage1", "Stage2", "Stage3", "PopsBangs", "VMaxOff", "StartStopOff", "RevLimit", "HardCut",
    };

    public static bool IsOptionName(string key) => OptionNames.Contains(key);

    /// <summary>
    /// Lê "Stage1=0|Stage2=149,90" (valores em pt-BR); um par que não se lê fica de fora.
    /// </summary>
    public static IReadOnlyDictionary<string, decimal> ParsePrices(string text)
    {
        var prices = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in text.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var idx = pair.IndexOf('=');
            if (idx > 0 && decimal.TryParse(pair[(idx + 1)..].Trim(), NumberStyles.Number, PtBr, out var value))
                prices[pair[..idx].Trim()] = value;
        }
        return prices;
    }
}
