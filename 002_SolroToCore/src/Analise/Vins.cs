namespace SolroTo.Core.Analise;

/// <summary>
/// Apresenta o VIN: marca (WMI) e ano (código 10 do chassi).
/// </summary>
public static class Vins
{
    private static readonly Dictionary<string, string> Wmi = new(StringComparer.OrdinalIgnoreCase)
    {
        // Grupo VW AG
        ["WVW"] = "Volkswagen", ["WV1"] = "Volkswagen", ["WV2"] = "Volkswagen", ["WV3"] = "Volkswagen",
        ["9BW"] = "Volkswagen", ["8AW"] = "Volkswagen", ["3VW"] = "Volkswagen", ["WAU"] = "Audi",
        ["WUA"] = "Audi", ["93U"] = "Audi",
        // Alemanhas / premium
        ["WBA"] = "BMW", ["WBS"] = "BMW", ["WBX"] = "BMW", ["WBY"] = "BMW",
        ["WDB"] = "Mercedes-Benz", ["WDC"] = "Mercedes-Benz", ["WDD"] = "Mercedes-Benz", ["WDF"] = "Mercedes-Benz",
        ["W1K"] = "Mercedes-Benz", ["W1N"] = "Mercedes-Benz", ["W1V"] = "Mercedes-Benz",
        ["8AC"] = "Mercedes-Benz", ["9BM"] = "Mercedes-Benz",
        // GM
        ["9BG"] = "Chevrolet", ["8AG"] = "Chevrolet", ["1GC"] = "Chevrolet", ["KL1"] = "Chevrolet",
        // Stellantis e américanas
        ["9BD"] = "Fiat", ["ZFA"] = "Fiat", ["8AP"] = "Fiat", ["988"] = "Jeep", ["1C4"] = "Jeep",
        ["1C6"] = "Ram", ["3C6"] = "Ram", ["9BF"] = "Ford", ["WF0"] = "Ford", ["1FT"] = "Ford", ["8AF"] = "Ford",
        // Asiáticas e francesas
        ["KMH"] = "Hyundai", ["9BH"] = "Hyundai", ["95P"] = "Hyundai", ["KNA"] = "Kia", ["KND"] = "Kia",
        ["VF3"] = "Peugeot", ["8AD"] = "Peugeot", ["936"] = "Peugeot", ["VF7"] = "Citroën", ["935"] = "Citroën",
        ["VF1"] = "Renault", ["93Y"] = "Renault", ["8A1"] = "Renault", ["VF6"] = "Renault",
        ["JMB"] = "Mitsubishi", ["MMB"] = "Mitsubishi", ["93X"] = "Mitsubishi", ["ML3"] = "Mitsubishi",
        ["JTD"] = "Toyota", ["JTE"] = "Toyota", ["9BR"] = "Toyota", ["8AJ"] = "Toyota", ["MR0"] = "Toyota",
        ["93H"] = "Honda", ["JHM"] = "Honda", ["94D"] = "Nissan", ["JN1"] = "Nissan", ["3N1"] = "Nissan",
        ["SAL"] = "Land Rover", ["SAJ"] = "Jaguar",
        // Pesados
        ["ZCF"] = "Iveco", ["93Z"] = "Iveco", ["YV1"] = "Volvo", ["9BV"] = "Volvo",
        ["9BS"] = "Scania", ["XLR"] = "DAF", ["WMA"] = "MAN", ["953"] = "Volkswagen Caminhões",
    };

    /// <summary>
    /// Compares the first three characters regardless of case. Null if the VIN is shorter or the
    /// prefix is unknown.
    /// </summary>
    public static string? Marca(string vin)
        => vin.Length >= 3 && Wmi.TryGetValue(vin[..3], out var m) ? m : null;

    /// <summary>
    /// Ano a partir do código 10, no ciclo de 30 anos mais recente que não passe do
    /// ano seguinte ao corrente.
    /// </summary>
    public static int? Ano(string vin, int? anoAtual = null)
    {
        // There are 30 codes, and index i gives the base year 1980 + i.
        const string codigos = "ABCDEFGHJKLMNPRSTVWXY123456789"; // sem I, O, Q, U, Z (regra VIN)
        if (vin.Length != 17) return null;
        var i = codigos.IndexOf(char.ToUpperInvariant(vin[9]));
        // Characters outside the list, including '0', give null.
        if (i < 0) return null;
        // With anoAtual 2025, teto is 2026. 'R' (index 14) starts at 1994 and moves to 2024. 'Y'
        // (index 20) stays at 2000 because 2030 is over teto.
        var teto = (anoAtual ?? DateTime.UtcNow.Year) + 1;
        var ano = 1980 + i;
        while (ano + 30 <= teto) ano += 30; // no ciclo MAIS RECENTE que não passe do teto
        return ano;
    }
}

/// <summary>Origem de cada código extraído.</summary>
public static class Origens
{
    public const string Banco = "banco";
    public const string Confirmado = "confirmado";
    public const string Chassi = "chassi";
    public const string Formato = "formato";
    public const string Internet = "internet";
    public const string Colado = "colado";
}
