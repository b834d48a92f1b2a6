/*
 * Extracts a zip held in memory into a destination folder and returns the full paths of the files
 * written. Any entry whose resolved path falls outside that folder stops the extraction with an
 * exception.
 */
using System.IO.Compression;

namespace SolroTo.Core.Updates;

public static class SafeZip
{
    public static IReadOnlyList<string> ExtractTo(byte[] zipBytes, string destination)
    {
        var root = Path.GetFullPath(destination);
        // The trailing separator keeps the prefix check below from accepting a sibling folder,
        // such as "dest2" for root "dest".
        if (!root.EndsWith(Path.DirectorySeparatorChar)) root += Path.DirectorySeparatorChar;
        Directory.CreateDirectory(root);

        using var stream = new MemoryStream(zipBytes);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
        var extracted = new List<string>();
        foreach (var entry in zip.Entries)
        {
            var target = Path.GetFullPath(Path.Combine(root, entry.FullName));
            // Throwing here ends the loop, and files extracted before this entry stay on disk.
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Entrada insegura no pacote: " + entry.FullName);
            // An entry with an empty Name is a directory entry, so only the folder is created.
            if (string.IsNullOrEmpty(entry.Name)) { Directory.CreateDirectory(target); continue; }
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, overwrite: true);
            extracted.Add(target);
        }
        return extracted;
    }
}
