namespace SolroTo.Core.Ecu;

/// <summary>Tipos de checksum suportados e a faixa que cada definição cobre.</summary>
public static class Checksums
{
    /// <summary>Bytes que o valor gravado ocupa, por tipo.</summary>
    private static readonly Dictionary<string, int> Widths = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sum8"] = 1, ["sum16"] = 2, ["sum32"] = 4, ["crc16"] = 2, ["crc32"] = 4,
    };

    public static bool IsSupported(string? type) => type is not null && Widths.ContainsKey(type);

    public static int Width(string type) => Widths[type];

    /// <summary>
    /// Start, End (exclusivo) e StoreAt negativos contam a partir do fim do arquivo: -4 num
    /// arquivo de 0x8000 é 0x7FFC.
    /// </summary>
    public static (long Start, long End, long Address) Resolve(ChecksumSpec spec, long fileSize)
    {
        long At(long value) => value < 0 ? fileSize + value : value;
        return (At(spec.Start), At(spec.End), At(spec.StoreAt));
    }
}
