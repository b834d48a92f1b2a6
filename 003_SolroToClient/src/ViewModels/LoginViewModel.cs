/*
 * Handles sign-in by license key alone: the key must be at least 8 characters after trimming and
 * is sent upper-cased along with this machine's hardware id and the app version. On success the
 * key is saved or cleared per RememberKey, the shared session gets the key and user, and
 * WindowFlow opens the main window from Window. Failures show the server's message, and a message
 * mentioning "vencida" reveals the renew option. Renewing before sign-in opens the payment dialog
 * for the typed key and, if it succeeds, runs the login command again.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolroTo.Client.Services;
using SolroTo.Core.Api;
using SolroTo.Core.Security;
using WpfWindow = System.Windows.Window;

namespace SolroTo.Client.ViewModels;

/// <summary>
/// Tela de login. Sem senha: o cliente só digita a chave de licença.
/// A mensagem de erro do servidor é mostrada de forma explícita.
/// </summary>
public sealed partial class LoginViewModel : ObservableObject
{
    private readonly AccountApi _account;
    private readonly AppSettings _settings;
    private readonly SessionState _session;
    private readonly WindowFlow _flow;
    private readonly DialogService _dialogs;

    /// <summary>
    /// Each keystroke re-evaluates CanLogin, enabling or disabling the login command.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _licenseKey;

    [ObservableProperty] private bool _rememberKey;

    [ObservableProperty] private string? _error;

    /// <summary>
    /// Busy also disables login, so a second attempt cannot start while one is in flight.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private bool _isBusy;

    [ObservableProperty] private bool _showRenew;

    public LoginViewModel(AccountApi account, AppSettings settings, SessionState session,
        WindowFlow flow, DialogService dialogs)
    {
        _account = account;
        _settings = settings;
        _session = session;
        _flow = flow;
        _dialogs = dialogs;
        // Prefilled from the saved key; the remember box starts checked only when a key was saved.
        _licenseKey = settings.LicenseKey ?? "";
        _rememberKey = settings.LicenseKey is not null;
        MachineId = HardwareId.Get();
    }

    public string MachineId { get; }
    public string Version => "v" + SessionState.AppVersion;
    public WpfWindow? Window { get; set; }

    /// <summary>
    /// Length counts after trimming, so "  ABCD1234 " (8 characters) is accepted and "ABC1234" is
    /// not.
    /// </summary>
    private bool CanLogin() => !IsBusy && LicenseKey.Trim().Length >= 8;

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task LoginAsync()
    {
        Error = null;
        ShowRenew = false;
        IsBusy = true;
        try
        {
            // Normalised so that "abcd-1234" and "ABCD-1234" are sent and stored the same way.
            var key = LicenseKey.Trim().ToUpperInvariant();
            var result = await _account.LoginAsync(key, MachineId, SessionState.AppVersion);
            if (!result.Success)
            {
                Error = result.Message ?? "Não foi possível entrar.";
                // The renew button appears only when the server message contains "vencida",
                // compared case-insensitively.
                ShowRenew = Error.Contains("vencida", StringComparison.OrdinalIgnoreCase);
                return;
            }
            // Unchecking RememberKey erases any previously saved key on this successful login.
            _settings.LicenseKey = RememberKey ? key : null;
            _settings.Save();
            _session.LicenseKey = key;
            _session.User = result.User;
            _flow.ShowMain(Window);
        }
        catch (System.Net.Http.HttpRequestException)
        {
            // A connection failure names the configured API address so the user can tell what was
            // unreachable.
            Error = $"Servidor indisponível em {_settings.ApiUri}. Verifique sua conexão.";
        }
        catch (ApiException ex)
        {
            Error = ex.Message;
        }
        finally
        {
            // Runs on success, on failure and on the early return, so the login button always
            // becomes usable again.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        System.Windows.Clipboard.SetText(MachineId);
        Error = null;
    }

    [RelayCommand]
    private void Renew()
    {
        // Renovação antes do login (o cliente ainda não entrou).
        var key = LicenseKey.Trim().ToUpperInvariant();
        if (_dialogs.ShowPayment(new PaymentContext("renew", "Renovar licença", LicenseKey: key)))
        {
            Error = null;
            ShowRenew = false;
            // LoginAsync rereads the key from LicenseKey, so it signs in with the same key that
            // was just renewed.
            LoginCommand.Execute(null);   // já com a nova licença paga
        }
    }
}
