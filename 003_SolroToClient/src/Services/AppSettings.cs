using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolroTo.Client.Services;

/// <summary>Preferências do usuário, em JSON na pasta do WelsaVia em AppData.</summary>
public sealed class AppSettings
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WelsaVia", "settings.json");

    public string ApiUrl { get; set; } = Edition.DefaultApiUrl;
    public bool DarkTheme { get; set; }

    /// <summary>A chave do próprio usuário, guardada só quando ele pede para lembrar.</summary>
    public string? LicenseKey { get; set; }

    [JsonIgnore]
    public Uri ApiUri => new(ApiUrl);

    /// <summary>A missing or unreadable file gives the defaults.</summary>
    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
        }
        return new();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
