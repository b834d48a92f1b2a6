using System.IO.Compression;
using System.Security.Cryptography;
using SolroTo.Core.Models;
using SolroTo.Core.Security;
using SolroTo.Core.Updates;

namespace SolroTo.Core.Tests;

public class UpdateTests
{
    private static UpdateManifest Manifest(byte[] package, string signature) =>
        new("2.0.0", "pkg.zip", UpdateSignature.Sha256Hex(package), signature, "");

    [Fact]
    public void Verify_accepts_only_the_right_hash_and_a_signature_of_the_given_key()
    {
        using var rsa = RSA.Create(2048);
        var publicKey = rsa.ExportSubjectPublicKeyInfoPem();
        var package = new byte[] { 1, 2, 3 };
        var signature = UpdateSignature.Sign(package, rsa.ExportPkcs8PrivateKeyPem());

        UpdateInstaller.Verify(package, Manifest(package, signature), publicKey);

        var corrupt = Manifest(package, signature) with { Sha256 = new string('0', 64) };
        Assert.Contains("SHA-256", Assert.Throws<UpdateVerificationException>(() => UpdateInstaller.Verify(package, corrupt, publicKey)).Message);
        var tampered = Manifest(package, UpdateSignature.Sign([9], rsa.ExportPkcs8PrivateKeyPem()));
        Assert.Throws<UpdateVerificationException>(() => UpdateInstaller.Verify(package, tampered, publicKey));
        // The embedded key refuses a package that its own private key did not sign.
        Assert.Throws<UpdateVerificationException>(() => UpdateInstaller.Verify(package, Manifest(package, signature)));
    }

    [Fact]
    public void SafeZip_refuses_an_entry_that_leaves_the_folder()
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            zip.CreateEntry("../fora.txt");

        Assert.Throws<InvalidDataException>(() => SafeZip.ExtractTo(ms.ToArray(), Temp()));
    }

    [Fact]
    public async Task Install_extracts_and_copies_the_package_except_the_updater_folder()
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var name in new[] { "WelsaVia.exe", "lib/core.dll", "Updater/WelsaVia.Updater.exe" })
                using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                    w.Write(name);
        var staging = Temp();
        var target = Temp();
        var log = new Recorder<string>();

        SafeZip.ExtractTo(ms.ToArray(), staging);
        var installed = await UpdateInstaller.InstallAsync(staging, target, log: log);

        Assert.Equal(2, installed.Count);
        Assert.Equal("lib/core.dll", File.ReadAllText(Path.Combine(target, "lib", "core.dll")));
        Assert.False(Directory.Exists(Path.Combine(target, "Updater")));
        Assert.Contains(log.Values, m => m.Contains("Updater"));
    }

    internal static string Temp()
    {
        var dir = Path.Combine(Path.GetTempPath(), "solroto-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
