using CommunityToolkit.Mvvm.ComponentModel;
using SolroTo.Core.Models;

namespace SolroTo.Client.Services;

/// <summary>Quem está logado nesta execução do app.</summary>
public sealed partial class SessionState : ObservableObject
{
    /// <summary>Versão do assembly ("1.2.0"), comparada com a do servidor de atualizações.</summary>
    public static string AppVersion { get; } = typeof(SessionState).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public static bool IsAdminEdition => !Edition.IsCommercial;

    public string? LicenseKey { get; set; }

    [ObservableProperty]
    private UserInfo? _user;
}
