/*
 * Drives the signed-in dashboard: a refresh reloads the user profile into the shared session and
 * rebuilds a price list from the payment API. Fill turns that profile into a greeting, days left,
 * an expiry line and the daily quota usage. Renewal opens a payment dialog and refreshes only if
 * it reports success. Manual and on-open update checks share OferecerAtualizacao, which asks the
 * user and, if the updater starts, shuts the application down.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolroTo.Client.Services;
using SolroTo.Client.Views.Pages;
using SolroTo.Core.Api;
using SolroTo.Core.Models;
using Wpf.Ui;

namespace SolroTo.Client.ViewModels;

public sealed partial class DashboardViewModel : ViewModelBase
{
    public sealed record PriceLine(string Name, string Value);

    private readonly AccountApi _account;
    private readonly DialogService _dialogs;
    private readonly UpdateService _updates;
    private readonly PaymentApi _payments;
    private readonly INavigationService _navigation;

    public SessionState Session { get; }
    public string AppVersion => SessionState.AppVersion;
    /// <summary>
    /// Cleared and rebuilt on each refresh, in the order of PriceLabels rather than the order the
    /// server returns.
    /// </summary>
    public ObservableCollection<PriceLine> Prices { get; } = new();

    // (campo do PriceTable, rótulo exibido)
    private static readonly (string Key, string Name)[] PriceLabels = new[]
    {
        ("Stage1", "Stage 1"),
        ("Stage2", "Stage 2"),
        ("Stage3", "Stage 3"),
        ("PopsBangs", "Pops & Bangs"),
        ("VMaxOff", "Limitador de velocidade"),
        ("StartStopOff", "Start/Stop"),
        ("RevLimit", "Corte de rotação"),
        ("HardCut", "HardCut"),
    };

    [ObservableProperty] private string _greeting = "", _expiryText = "", _quotaText = "";
    [ObservableProperty] private int _daysLeft;
    [ObservableProperty] private double _quotaPercent;
    [ObservableProperty] private string? _updateText;

    /// <summary>
    /// Set on the first call to VerificarAtualizacaoAoAbrir so the on-open check runs at most once
    /// per instance.
    /// </summary>
    private bool _verificouAoAbrir;

    public DashboardViewModel(Notifier notifier, SessionState session, AccountApi account,
        DialogService dialogs, UpdateService updates, PaymentApi payments, INavigationService navigation)
        : base(notifier)
    {
        _account = account;
        _dialogs = dialogs;
        _updates = updates;
        _payments = payments;
        _navigation = navigation;
        Session = session;
    }

    // Atualiza /me e os preços.
    [RelayCommand]
    private Task RefreshAsync() => RunAsync(async () =>
    {
        // The user must be stored before Fill, because Fill reads Session.User and does nothing
        // while it is null.
        Session.User = await _account.GetMeAsync();
        Fill();

        var tabela = await _payments.GetPricesAsync();
        Prices.Clear();
        var culture = new System.Globalization.CultureInfo("pt-BR");
        foreach (var (key, name) in PriceLabels)
        {
            // Keys that are missing or priced at zero or below are skipped, so a table without
            // HardCut yields seven lines; values are formatted as Brazilian currency.
            if (tabela.Prices.TryGetValue(key, out var preco) && preco > 0)
                Prices.Add(new PriceLine(name, preco.ToString("C", culture)));
        }
    });

    public void Fill()
    {
        var user = Session.User;
        // With no user, the bound values keep whatever they held before.
        if (user is null) return;
        var hora = DateTime.Now.Hour;
        // Uses local time: hours 0 to 11 give "Bom dia", 12 to 17 give "Boa tarde", 18 and later
        // give "Boa noite".
        Greeting = (hora < 12 ? "Bom dia" : hora < 18 ? "Boa tarde" : "Boa noite") + ", " + user.Name;
        // Partial days round up, so 1.2 days left shows 2; an expired plan gives a negative span,
        // which is clamped to 0.
        DaysLeft = Math.Max(0, (int)Math.Ceiling((user.ExpiresAt - DateTimeOffset.UtcNow).TotalDays));
        ExpiryText = $"Plano {user.Plan} · válido até {user.ExpiresAt.ToLocalTime():dd/MM/yyyy}";
        // A zero total gives 0 instead of dividing by zero; 3 of 12 files used gives 25.
        QuotaPercent = user.TotalDailyQuota == 0 ? 0 : 100.0 * user.UsedDailyQuota / user.TotalDailyQuota;
        QuotaText = $"{user.UsedDailyQuota} de {user.TotalDailyQuota} arquivos usados hoje";
    }

    [RelayCommand]
    private async Task RenewAsync()
    {
        // Renovação com o cliente já autenticado.
        if (_dialogs.ShowPayment(new PaymentContext("renew", "Renovar licença")))
            await RefreshAsync();                     // a licença provavelmente já mudou
    }

    [RelayCommand]
    private void NewTuning() => _navigation.Navigate(typeof(TuningPage));

    // Consulta o servidor de atualizações; se houver versão nova, oferece e abre o atualizador.
    [RelayCommand]
    private Task CheckUpdateAsync() => RunAsync(async () =>
    {
        var manifest = await _updates.CheckAsync();
        if (manifest is null)
        {
            UpdateText = "Você já está na versão mais recente.";
            return;
        }
        // Reuses the same prompt as the on-open check.
        OferecerAtualizacao(manifest);
    });

    private void OferecerAtualizacao(UpdateManifest manifest)
    {
        UpdateText = "Versão " + manifest.Version + " disponível.";
        var resposta = System.Windows.MessageBox.Show(
            $"A versão {manifest.Version} está disponível.\n\n{manifest.ReleaseNotes}\n\nAtualizar agora? O WelsaVia será fechado.",
            "Atualização", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
        if (resposta != System.Windows.MessageBoxResult.Yes) return;

        // The application closes only when the updater was actually launched; otherwise it stays
        // open and shows an error.
        if (_updates.LaunchUpdater())
            System.Windows.Application.Current.Shutdown();
        else
            Notifier.Error("Atualizador não encontrado na pasta de instalação.", "Ops");
    }

    // Verificação discreta ao abrir: só pergunta se houver versão nova, sem avisar quando está em dia.
    public async void VerificarAtualizacaoAoAbrir()
    {
        // The flag is set before the await, so a second call during a slow check returns at once;
        // the method is async void, so failures are caught here because no caller can observe
        // them.
        if (_verificouAoAbrir) return;
        _verificouAoAbrir = true;
        try
        {
            var manifest = await _updates.CheckAsync();
            if (manifest is not null) OferecerAtualizacao(manifest);
        }
        catch
        {
            // sem rede: o painel continua funcionando
        }
    }
}
