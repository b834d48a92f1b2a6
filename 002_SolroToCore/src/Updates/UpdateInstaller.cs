/*
 * Checks a downloaded update package against its manifest and copies staged files into the install
 * folder. Verify compares the package's SHA-256 hex with the manifest first and only then checks
 * the signature against a PEM public key. Either mismatch throws UpdateVerificationException.
 * InstallAsync copies every file from a staging tree into the target folder, skips one top-level
 * folder, and retries copies that fail with IOException.
 */
using SolroTo.Core.Models;
using SolroTo.Core.Security;

namespace SolroTo.Core.Updates;

public sealed class UpdateVerificationException : Exception
{
    public UpdateVerificationException(string message) : base(message) { }
}

public static class UpdateInstaller
{
    /// <summary>Verifies SHA-256 integrity first and digital signature authenticity second.</summary>
    public static void Verify(byte[] package, UpdateManifest manifest, string publicKeyPem = "-----BEGIN PUBLIC KEY-----\nMIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAwJ5wtS0ZR+U2VpxjZb6r\nwZ7w5SSpgM5Yo+jStlozIdkKkztdSJYe+rVMhui+RzHZUTva2ZqLTqdbqWJA9L9g\n5FuCgdmWLjzVEcZ/2k8TpGoT0jUz0RopDBAl+LjAqXPmC8NS0jJr5OFTw1xfp4Wc\nKuvXdi6E+EalcU8TnScryqAQO39rM5hqwpsoeA5tujvPHmfhpam3fNyPQYN69nCf\nTrsezECsNsj5SX+LHqm2CQsuaRVVzDzotDHENOJ5vFZ1jXnPYm6r4/ZM+kK/6E8p\nfFCMBb0z1jYPx/KuZJIY7sLSKiIMcQmTQ6AM3XXgLqo4q3JBrmOFBk2eCasaHgw4\nDQ5APqKa9xYOF14He7AIM3oNK476svfZ2sVqfwguCrk+yQ8K8RpBR74zAgDSuTNr\nyASHds63HrA+yAdtWtjd0iLadE+0yjz/JVKKBL1ylJENCawL5CrbaGsIw5M3dx9T\nlamvVbqUIhBM1MJLf7M1l5tFMuabzjL07Be5vLuztQONAgMBAAE=\n-----END PUBLIC KEY-----")
    {
        var hash = UpdateSignature.Sha256Hex(package);
        if (!string.Equals(hash, manifest.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new UpdateVerificationException("O pacote baixado está corrompido (SHA-256 não confere).");
        // This runs only after the hash matches, so a damaged download is reported as corruption
        // rather than as a bad signature.
        if (!UpdateSignature.Verify(package, manifest.Signature, publicKeyPem))
            throw new UpdateVerificationException("Assinatura digital inválida. A atualização foi bloqueada por segurança.");
    }

    public static async Task<IReadOnlyList<string>> InstallAsync(string stagingDir, string targetDir, string skipFolder = "Updater", int retries = 10, TimeSpan? retryDelay = null, IProgress<string>? log = null)
    {
        var delay = retryDelay ?? TimeSpan.FromMilliseconds(500);
        var installed = new List<string>();
        foreach (var source in Directory.EnumerateFiles(stagingDir, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(stagingDir, source);
            // Only files inside skipFolder at the top of the staging tree are skipped, such as
            // Updater\x.dll. A root file named Updater.dll is still copied.
            if (skipFolder is not null && relative.StartsWith(skipFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                log?.Report("Ignorado (atualizador em uso): " + relative);
                continue;
            }
            var dest = Path.Combine(targetDir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            // Each file gets up to retries attempts. The filter lets the IOException from the last
            // attempt, and any other exception, propagate, which ends the install with earlier
            // files already copied. With the defaults of 10 attempts and 500 ms, a locked file is
            // waited on for about 4.5 seconds.
            for (var attempt = 1; ; attempt++)
            {
                try { File.Copy(source, dest, overwrite: true); installed.Add(relative); break; }
                catch (IOException) when (attempt < retries)
                {
                    log?.Report("Arquivo em uso, tentando de novo: " + relative);
                    await Task.Delay(delay).ConfigureAwait(false);
                }
            }
        }
        // The list holds paths relative to the staging directory, not full paths.
        return installed;
    }
}
