/*
 * Reads and writes recipes as JSON. Each Receita holds descriptive fields plus a list of
 * ReceitaMapa grids. Ler deserializes the text and rejects any map whose address or sizes don't
 * match, and ParaJson writes the recipe back using the same shared options.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolroTo.Core.Receitas;

/// <summary>Mapa de uma receita.</summary>
public sealed class ReceitaMapa
{
    /// <summary>
    /// Hex text with no prefix. Endereco parses it on every access, so "1A2" gives 418, and invalid
    /// or oversized text throws.
    /// </summary>
    [JsonPropertyName("addr")] public string Addr { get; set; } = "0";

    [JsonPropertyName("nx")] public int Nx { get; set; }
    [JsonPropertyName("ny")] public int Ny { get; set; }
    [JsonPropertyName("max_ori")] public int MaxOri { get; set; }
    [JsonPropertyName("max_mod")] public int MaxMod { get; set; }

    [JsonPropertyName("xs")] public int[] Xs { get; set; } = Array.Empty<int>();
    [JsonPropertyName("ys")] public int[] Ys { get; set; } = Array.Empty<int>();

    /// <summary>
    /// Flat grid of Nx*Ny values, a length that Ler enforces.
    /// </summary>
    [JsonPropertyName("proporcao")] public double[] Proporcao { get; set; } = Array.Empty<double>();

    [JsonPropertyName("limite_max")] public int? LimiteMax { get; set; }

    [JsonIgnore] public int Endereco
        => int.Parse(Addr, System.Globalization.NumberStyles.HexNumber,
                     System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>Receita = ponto de partida (proporções por célula) + origem + exigências.</summary>
public sealed class Receita
{
    [JsonPropertyName("nome")] public string Nome { get; set; } = "";

    [JsonPropertyName("opcao")] public string? Opcao { get; set; }

    /// <summary>Textos das exigências da receita.</summary>
    [JsonPropertyName("exige_texto")] public List<string>? ExigeTexto { get; set; }

    [JsonPropertyName("origem_ori")] public string OrigemOri { get; set; } = "";
    [JsonPropertyName("origem_mod")] public string OrigemMod { get; set; } = "";
    [JsonPropertyName("tamanho_arquivo")] public long TamanhoArquivo { get; set; }

    [JsonPropertyName("fabricante")] public string? Fabricante { get; set; }
    [JsonPropertyName("modelo")] public string? Modelo { get; set; }
    [JsonPropertyName("motor")] public string? Motor { get; set; }
    [JsonPropertyName("ecu")] public string? Ecu { get; set; }

    [JsonPropertyName("mapas")] public List<ReceitaMapa> Mapas { get; set; } = new();

    /// <summary>
    /// Shared by Ler and ParaJson. Null optional fields such as Opcao or Motor are left out of the
    /// exported JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        // Não escapar acentos (pt-BR) na receita exportada.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static Receita Ler(string json)
    {
        // A JSON document that is just the literal null deserializes to null, which becomes a
        // FormatException here.
        var r = JsonSerializer.Deserialize<Receita>(json, Json)
            ?? throw new FormatException("Receita vazia.");

        foreach (var mp in r.Mapas)
        {
            // Reading the property forces the hex parse, so a bad address fails when the recipe is
            // loaded rather than later.
            _ = mp.Endereco;
            // For example, Nx=3 and Ny=4 need 3 xs, 4 ys and 12 proportions. Grids smaller than
            // 2×2 are rejected.
            if (mp.Nx < 2 || mp.Ny < 2
                || mp.Xs.Length != mp.Nx || mp.Ys.Length != mp.Ny
                || mp.Proporcao.Length != mp.Nx * mp.Ny)
                throw new FormatException(
                    $"Receita '{r.Nome}': mapa {mp.Addr} com tamanhos inconsistentes.");
        }

        return r;
    }

    public string ParaJson() => JsonSerializer.Serialize(this, Json);
}
