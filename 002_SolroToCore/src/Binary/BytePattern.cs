using System.Globalization;

namespace SolroTo.Core.Binary;

/// <summary>Padrão de bytes em hex ("7C 0A ?? 01"); "??" casa com qualquer byte.</summary>
public sealed class BytePattern
{
    /// <summary>Null marks a wildcard position.</summary>
    private readonly byte?[] _bytes;

    private BytePattern(byte?[] bytes)
    {
        _bytes = bytes;
    }

    public static BytePattern Parse(string text)
    {
        var hex = string.Concat((text ?? "").Where(c => !char.IsWhiteSpace(c)));
        if (hex.Length == 0 || hex.Length % 2 != 0)
            throw new FormatException($"Padrão hex inválido: '{text}'.");

        var bytes = new byte?[hex.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
        {
            var pair = hex.Substring(i * 2, 2);
            if (pair == "??") continue;
            if (!byte.TryParse(pair, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var b))
                throw new FormatException($"Padrão hex inválido: '{text}' ('{pair}').");
            bytes[i] = b;
        }
        return new BytePattern(bytes);
    }

    /// <summary>Bytes de um padrão sem curingas, como os de write e expect.</summary>
    public static byte[] ParseExact(string text)
    {
        var pattern = Parse(text);
        if (pattern._bytes.Any(b => b is null))
            throw new FormatException($"Curinga '??' não é permitido aqui: '{text}'.");
        return pattern._bytes.Select(b => b!.Value).ToArray();
    }

    /// <summary>Posições onde o padrão começa, em ordem, no máximo <paramref name="max"/>.</summary>
    public IReadOnlyList<int> FindAll(byte[] data, int max)
    {
        var hits = new List<int>();
        for (var at = 0; at + _bytes.Length <= data.Length && hits.Count < max; at++)
            if (MatchesAt(data, at)) hits.Add(at);
        return hits;
    }

    private bool MatchesAt(byte[] data, int at)
    {
        for (var i = 0; i < _bytes.Length; i++)
            if (_bytes[i] is { } b && data[at + i] != b) return false;
        return true;
    }
}
