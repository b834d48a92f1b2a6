using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace SolroTo.Core.Security;

/// <summary>
/// Identificador de hardware da máquina (Hwid).
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><c>SHA-256( BaseBoard.SerialNumber + "|" + Processor.ProcessorId
/// + "|" + DiskDrive(0).SerialNumber + "|" + MachineGuid )</c>;</item>
/// <item>os 8 primeiros bytes do hash em hex maiúsculo, em quatro grupos de
/// quatro → <c>5EAF-87AB-8CCB-6777</c>.</item>
/// </list>
/// </remarks>
public static class HardwareId
{
    /// <summary>
    /// Shared by every call and filled once; nothing ever clears it, so hardware changes show up
    /// only in a new process.
    /// </summary>
    private static string? _cached;

    /// <summary>
    /// Hwid grupado (<c>"5EAF-87AB-8CCB-6777"</c>), calculado uma vez por
    /// processo. Lança em SO que não for Windows (uso de WMI).
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static string Get()
    {
        // Hardware is queried only on the first call; later calls return the same string.
        if (_cached is not null)
        {
            return _cached;
        }

        // Ordem: placa-mãe, CPU, disco 0 e, por fim, o GUID da máquina no
        // Registro. Adicionar peça nova aqui muda o Hwid.
        var raw = string.Concat(
            Wmi("Win32_BaseBoard", "SerialNumber"), "|",
            Wmi("Win32_Processor", "ProcessorId"), "|",
            Wmi("Win32_DiskDrive WHERE Index=0", "SerialNumber"), "|",
            MachineGuid());

        // A source that fails still adds an empty string, and the "|" separators stay, so each
        // field keeps its position in the hashed text.
        _cached = Format(raw);
        return _cached;
    }

    /// <summary>Hash em bruto → texto 4×4.</summary>
    public static string Format(string raw)
    {
        // UTF-8 bytes are hashed, so the same serials give the same Hwid on any machine culture.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // Convert.ToHexString gives uppercase hex, two chars per byte; the first 16 chars are the
        // first 8 of the 32 hash bytes.
        var hex = Convert.ToHexString(hash)[..16];
        // Four 4-char slices at offsets 0, 4, 8, 12, e.g. "5EAF87AB8CCB6777" →
        // "5EAF-87AB-8CCB-6777".
        return string.Join('-', Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
    }

    [SupportedOSPlatform("windows")]
    private static string Wmi(string classAndFilter, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                "SELECT " + property + " FROM " + classAndFilter);
            // The first instance with a non-empty trimmed value wins; later ones, such as a second
            // CPU, are ignored.
            foreach (ManagementBaseObject obj in searcher.Get())
            {
                var v = obj[property]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    return v;
                }
            }
        }
        catch (ManagementException)
        {
            // Classe indisponível na plataforma atual: vida segue sem o campo.
        }
        catch (UnauthorizedAccessException)
        {
            // WMI sem permissão neste usuário: vida segue sem o campo.
        }
        // Reached on no rows, only blank values, or a caught WMI error; other exceptions
        // propagate.
        return "";
    }

    [SupportedOSPlatform("windows")]
    private static string MachineGuid()
    {
        // Chave: HKLM\SOFTWARE\Microsoft\Cryptography.
        using var key = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine,
                RegistryView.Registry64)
            .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        // The 64-bit view reads the same key even from a 32-bit process; a missing key or value
        // gives "".
        return key?.GetValue("MachineGuid") as string ?? "";
    }
}
