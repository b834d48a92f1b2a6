/*
 * Backs a settings screen. The constructor seeds the theme switch and the API address from the
 * stored AppSettings. Every accepted change is written back through Save. A theme change applies
 * at once through the generated change hook, while a saved API address only takes effect after a
 * restart. Signing out clears the stored license key and the session user, then hands control to
 * the login window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using SolroTo.Client.Services;
using SolroTo.Core.Api;
using Wpf.Ui.Controls;
using Wpf.Ui.Appearance;

namespace SolroTo.Client.ViewModels;

public sealed partial class SettingsViewModel : ViewModelBase
{
    private readonly AppSettings _settings;
    private readonly AccountApi _account;
    private readonly ApiClient _api;
    private readonly WindowFlow _flow;

    public SettingsViewModel(Notifier notifier, AppSettings settings, AccountApi account, SessionState session, ApiClient api, WindowFlow flow)
        : base(notifier)
    {
        _settings = settings;
        _account = account;
        _api = api;
        _flow = flow;
        MachineId = Core.Security.HardwareId.Get();
        Session = session;
        // Assigning the backing fields rather than the properties skips OnDarkThemeChanged, so
        // building the view model neither re-applies the theme nor saves settings.
        _darkTheme = _settings.DarkTheme;
        _apiUrl = _settings.ApiUrl;
    }

    /// <summary>ID estável desta máquina (entregue ao suporte).</summary>
    public string MachineId { get; }
    public string AppVersion => SessionState.AppVersion;
    public SessionState Session { get; }
    public bool IsAdminEdition => SessionState.IsAdminEdition;
    public string EditionText => IsAdminEdition ? "Edição administrativa" : "Edição comercial";

    [ObservableProperty]
    private bool _darkTheme;
    [ObservableProperty]
    private string _apiUrl;

    partial void OnDarkThemeChanged(bool value)
    {
        ApplicationThemeManager.Apply(value ? ApplicationTheme.Dark : ApplicationTheme.Light);
        _settings.DarkTheme = value;
        _settings.Save();
    }

    [RelayCommand]
    private void SaveApiUrl()
    {
        if (!Uri.TryCreate(ApiUrl, UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https"))
        {
            Notifier.Error("Endereço inválido.", "Ops");
            return;
        }

        if (uri.Scheme == "http" && !uri.IsLoopback)
        {
            Notifier.Info("Use HTTPS em produção: em HTTP o token trafega sem criptografia.", "Aviso");
        }

        _settings.ApiUrl = uri.ToString();
        _settings.Save();
        Notifier.Success("Endereço salvo. Reinicie o WelsaVia para aplicar.", "Pronto");
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        Clipboard.SetText(MachineId);
        Notifier.Info("ID da máquina copiado.", "Aviso");
    }

    [RelayCommand]
    private void Logout()
    {
        _account.Logout();
        // The key is cleared and saved before the session user is dropped and the login window is
        // shown, so the settings no longer hold it afterwards.
        _settings.LicenseKey = null;
        _settings.Save();
        Session.User = null;
        _flow.ShowLogin();
    }

    /// <summary>Baixa um ECU de teste para validar o uso sem dados reais.</summary>
    [RelayCommand]
    private Task DownloadSampleAsync() => RunAsync(async () =>
    {
        // The download happens before the dialog opens, so cancelling the dialog discards bytes
        // that were already fetched.
        var bytes = await _api.GetBytesAsync("dev/sample-ecu");
        var dlg = new SaveFileDialog { FileName = "demo-ecu.bin", Filter = "Arquivo binário (*.bin)|*.bin" };
        if (dlg.ShowDialog() != true)
            return;
        await File.WriteAllBytesAsync(dlg.FileName, bytes);
        Notifier.Success("Arquivo de teste salvo. Use-o na tela Tuning.", "Pronto");
    });
}
