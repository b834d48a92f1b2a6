using System.Text.RegularExpressions;
using SolroTo.Core.Security;

namespace SolroTo.Core.Import;

/// <summary>One candidate image found in a vehicle folder, identified and hashed.</summary>
/// <param name="Path">Absolute path on disk.</param>
/// <param name="Folder">The vehicle folder it was found in.</param>
/// <param name="Size">Image length.</param>
/// <param name="Sha256">Hash, so a renamed file is still recognised.</param>
/// <param name="Software">VW SW number when the image carries one.</param>
/// <param name="EcuFamily">ECU family name when recognised (EDC17C64, SID301, MEVD1718...).</param>
/// <param name="PartNumber">VAG part number when present.</param>
/// <param name="Role">Original / Modified / Unknown, from the name.</param>
/// <param name="BlockedByName">Term in the name that implies a delete (EGR/DPF/immo...), or null.</param>
/// <param name="NamedOri">Declared original — the name or the extension says so.</param>
public sealed record FlashFile(
    string Path,
    string Folder,
    long Size,
    string Sha256,
    string? Software,
    string? EcuFamily,
    string? PartNumber,
    FileRole Role,
    string? BlockedByName,
    bool NamedOri = false);

/// <summary>Folder and file filtering for vehicle folders, plus role detection.</summary>
/// <remarks>
/// <para>Neither role nor name problems ever delete a file.</para>
/// </remarks>
public static partial class FlashScanner
{
    /// <summary>These folders belong to other systems; nothing in them is scanned.</summary>
    [GeneratedRegex(
        @"airbag|crash|\bsrs\b|eeprom|eprom|immo|imobil|\bbcm\b|painel|cluster|kombi",
        RegexOptions.IgnoreCase)]
    private static partial Regex ExcludedFolder();

    /// <summary>File-name version of <see cref="ExcludedFolder"/>.</summary>
    [GeneratedRegex(
        @"eeprom|eprom|\beep\b|dflash|93c\d|95\d{3}|24c\d",
        RegexOptions.IgnoreCase)]
    private static partial Regex ExcludedFile();

    /// <summary>Names that announce a non-factory image.</summary>
    [GeneratedRegex(
        @"stage|stg|\bst[123]\b|\bmod\b|mod[_\- ]|tun|remap|perf|pop|crackle|vmax|\brev\b|corte|start.?stop|\boff\b|dpf|egr|fap|lambda|decat|adblue|davinci|sostage",
        RegexOptions.IgnoreCase)]
    private static partial Regex ModHint();

    /// <summary>
    /// Subset of ModHint whose terms outweigh an original hint in GuessRole; weaker terms such as
    /// "tun" or "off" do not.
    /// </summary>
    [GeneratedRegex(
        @"stage|stg|\bst[123]\b|pop|crackle|vmax|dpf|egr|fap|decat|davinci",
        RegexOptions.IgnoreCase)]
    private static partial Regex StrongModHint();

    /// <summary>Names that announce a factory image — the hyphen often sits before the ECU number.</summary>
    [GeneratedRegex(
        @"ori\b|ori[_\-\. ]|oriflash|orifile|orig|stock|leitura|virgem|\bread\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex OriHint();

    /// <summary>A tool prefix in an <em>original</em> file name carries no meaning.</summary>
    [GeneratedRegex(@"brasil\s*remap|winols|ktag|kess|remofer", RegexOptions.IgnoreCase)]
    private static partial Regex ToolPrefix();

    /// <summary>
    /// True when the name labels the file an original and carries no strong modification hint.
    /// </summary>
    public static bool IsNamedOri(string fileStem)
    {
        // Drop a tool prefix before classifying, as GuessRole does.
        var s = ToolPrefix().Replace(fileStem, " ");
        // Original hints are checked against the prefix-stripped name, so "winols_ori" counts as
        // original because the tool name is removed first.
        return OriHint().IsMatch(s) && !StrongModHint().IsMatch(s);
    }

    /// <summary>Guesses the role from the file name.</summary>
    public static FileRole GuessRole(string fileStem)
    {
        // The prefix is replaced with a space rather than removed, so word boundaries on either
        // side still hold for \b patterns.
        var s = ToolPrefix().Replace(fileStem, " ");
        // Order matters: a strong hint wins over an original hint, so "ori_stage1" is Modified,
        // but an original hint wins over a weak one, so "ori_lambda" stays Original. A name with
        // no hint at all defaults to Original.
        if (StrongModHint().IsMatch(s)) { return FileRole.Modified; }
        if (OriHint().IsMatch(s)) { return FileRole.Original; }
        if (ModHint().IsMatch(s)) { return FileRole.Modified; }
        return FileRole.Original;
    }

    /// <summary>A name carrying these terms implies a delete that this reflash does not perform.</summary>
    [GeneratedRegex(
        @"(?<![a-z])(?:dpf|egr|fap|decat|adblue|davinci|immo|imobil|dtc|sond|catalis|evap|p0[1-4]\d\d)|(?<![a-z])(?:cat|scr|nox|imo|o2|lambda)(?![a-z])",
        RegexOptions.IgnoreCase)]
    public static partial Regex BlockedName();

    /// <summary>
    /// Only the first match in the image is kept; later occurrences are ignored.
    /// </summary>
    [GeneratedRegex(@"10SW\d{6}|1037\d{6}|5WS\d{5}[A-Z]?")]
    private static partial Regex SoftwareNumber();

    /// <summary>
    /// Case-sensitive; family names must appear in upper case in the image.
    /// </summary>
    [GeneratedRegex(@"EDC1[567][_ ]?[A-Z]{1,2}\d{1,3}|MED1[57][._]?\d[._]?\d?|ME1[57][._]\d[._]?\d?|MEVD1[57]\d{2}|MD1C[ES]\d{2,3}|MG1C[ES]\d{2,3}|SID\d{3}[A-Z]?|SIMOS\d{1,2}[._]\d|MJD\d{3}|IAW[ _]?\d[A-Z0-9]{2,3}")]
    private static partial Regex EcuFamily();

    /// <summary>
    /// Case-sensitive and word-bounded, so a part number glued to other letters or digits does not
    /// match.
    /// </summary>
    [GeneratedRegex(@"\b0\d[A-Z]906\d{3}[A-Z]{0,2}\b|\b\d[A-Z]\d90[67]\d{3}[A-Z]{0,2}\b")]
    private static partial Regex VagPart();

    /// <summary>Files with these extensions are skipped by the scan.</summary>
    private static readonly HashSet<string> SkipExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".txt", ".jpg", ".jpeg", ".png", ".pdf", ".zip", ".rar", ".7z", ".info",
        ".clear", ".ident", ".eep", ".hex", ".s19", ".srec", ".xml", ".csv", ".exe",
        ".dll", ".lnk", ".ini", ".log", ".doc", ".docx", ".xls", ".xlsx",
    };

    /// <summary>True when a path segment belongs to another module.</summary>
    public static bool IsExcludedFolder(string relativeDir) => ExcludedFolder().IsMatch(relativeDir);

    /// <summary>Candidate images are 256&#x202F;KiB to 16&#x202F;MiB in 16&#x202F;KiB steps; everything else is noise.</summary>
    public static bool IsCandidateSize(long size) =>
        size is >= 256 * 1024 and <= 16 * 1024 * 1024 && size % (16 * 1024) == 0;

    /// <summary>
    /// Walks a vehicle folder and yields every candidate image. Nothing is renamed here.
    /// </summary>
    public static IEnumerable<FlashFile> Scan(string root, Action<string>? progress = null)
    {
        // Inaccessible directories are skipped instead of aborting the enumeration.
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        foreach (var path in Directory.EnumerateFiles(root, "*", options))
        {
            var rel = Path.GetRelativePath(root, path);
            var folder = Path.GetDirectoryName(path)!;
            // Only the directory part of the relative path is tested, so a root folder whose own
            // name matches the exclusion list is still scanned. Files directly in the root have no
            // directory part and are always checked.
            if (ExcludedFolder().IsMatch(Path.GetDirectoryName(rel) ?? ""))
            { continue; }

            if (SkipExtensions.Contains(Path.GetExtension(path)))
            { continue; }

            var name = Path.GetFileName(path);
            if (ExcludedFile().IsMatch(name))
            { continue; }

            long size;
            // Size is checked before reading so oversized files are never loaded; a file that
            // vanishes between enumeration and stat is skipped.
            try { size = new FileInfo(path).Length; }
            catch (IOException) { continue; }
            if (!IsCandidateSize(size))
            { continue; }

            byte[] bytes;
            // The whole file is held in memory; the size filter limits this to at most 16 MiB per
            // file.
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { continue; }
            // Progress is reported only for files that passed every filter and were read.
            progress?.Invoke(rel);

            // Latin1 maps every byte to one char, so any image decodes without loss or exceptions
            // and ASCII identifiers inside binary data stay matchable by the regexes.
            var text = System.Text.Encoding.Latin1.GetString(bytes);
            // The image content is searched first; the file name is only a fallback for the
            // software number. Family and part number come from the content alone.
            var software = SoftwareNumber().Match(text) is { Success: true } sw ? sw.Value
                         : SoftwareNumber().Match(name) is { Success: true } sw2 ? sw2.Value
                         : null;
            // Trailing underscores are trimmed because the optional [._] separators in the family
            // pattern can end a match on "_".
            var family = EcuFamily().Match(text) is { Success: true } f ? f.Value.TrimEnd('_') : null;
            var part = VagPart().Match(text) is { Success: true } p ? p.Value : null;

            var stem = Path.GetFileNameWithoutExtension(name);
            var role = GuessRole(stem);
            var clean = ToolPrefix().Replace(stem, " ");
            // The blocked-term check runs on the prefix-stripped stem, so tool names never trigger
            // it; the extension is not included.
            var blocked = BlockedName().Match(clean) is { Success: true } b ? b.Value : null;
            var namedOri = IsNamedOri(stem);
            if (!namedOri)
            {
                var ext = Path.GetExtension(name).ToLowerInvariant();
                namedOri = ext is ".ori" or ".orig";
            }

            // Re-checks the strong hint because namedOri may have come from the extension alone,
            // so a file named like a stage image with a .ori extension keeps its Modified role.
            if (namedOri && !StrongModHint().IsMatch(ToolPrefix().Replace(stem, " ")))
            { role = FileRole.Original; }

            yield return new FlashFile(
                path, folder, size, UpdateSignature.Sha256Hex(bytes),
                software, family, part, role, blocked, namedOri);
        }
    }
}

/// <summary>One row of the scan report.</summary>
/// <param name="Ecu">ECU family.</param>
/// <param name="Size">Image length.</param>
/// <param name="File">File path.</param>
/// <param name="Folder">Folder path.</param>
/// <param name="Role">Original, modified, or unknown.</param>
/// <param name="Status">Assessment status.</param>
/// <param name="Reason">Why the status was given.</param>
/// <param name="Option">Option the file carries.</param>
/// <param name="ChangedPercent">Share of changed bytes.</param>
/// <param name="MedianChange">Median change.</param>
public sealed record ReportRow(
    string Software,
    string Variant,
    string Ecu,
    long Size,
    string File,
    string Folder,
    string Role,
    string Status,
    string Reason,
    string Option,
    double ChangedPercent,
    double MedianChange);
