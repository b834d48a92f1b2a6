using System.Text.RegularExpressions;

/// <summary>
/// Regex de deteção de palavras-chave de tuning, de marcadores de leitura original, de marcas de
/// ferramentas de remap e de termos de emissões/OBD. Sem diferenciar maiúsculas de minúsculas.
/// </summary>
public static partial class TuningToolDetector
{
    /// <summary>Palavras-chave de tuning (stage/stg/st1–st3, pop &amp; crackle, vmax, DPF/EGR/FAP, decat, davinci).</summary>
    [GeneratedRegex(@"stage|stg|\bst[123]\b|pop|crackle|vmax|dpf|egr|fap|decat|davinci", RegexOptions.IgnoreCase)]
    public static partial Regex StageKeywordRegex();

    /// <summary>Marcadores de stock / leitura original.</summary>
    [GeneratedRegex(@"ori\b|ori[_\-\. ]|oriflash|orifile|orig|stock|leitura|virgem|\bread\b", RegexOptions.IgnoreCase)]
    public static partial Regex OriginalFileRegex();

    /// <summary>Marcas de ferramentas de remap conhecidas.</summary>
    [GeneratedRegex(@"brasil\s*remap|winols|ktag|kess|remofer", RegexOptions.IgnoreCase)]
    public static partial Regex BrandKeywordRegex();

    /// <summary>
    /// Termos de emissões e imobilizador (DPF/EGR/FAP/SCR/NOx/Evap/O2/lambda, …) e códigos OBD
    /// P01xx–P04xx; os termos curtos só casam como palavra isolada.
    /// </summary>
    [GeneratedRegex(@"(?<![a-z])(?:dpf|egr|fap|decat|adblue|davinci|immo|imobil|dtc|sond|catalis|evap|p0[1-4]\d\d)"
        + @"|(?<![a-z])(?:cat|scr|nox|imo|o2|lambda)(?![a-z])", RegexOptions.IgnoreCase)]
    public static partial Regex EmissionKeywordRegex();
}
