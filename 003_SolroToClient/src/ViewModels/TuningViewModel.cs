/*
 * Drives the tuning screen: OpenFile uploads the chosen ECU file to create a server session and
 * fills Options from it, and Build collects the selected, available options, takes payment for any
 * still unpaid, fetches the built file from the server and saves it. Session gates the Build
 * command through HasSession, and ReloadSessionAsync refreshes each option's state after a
 * payment. API and network errors raised inside RunAsync are shown as notices rather than thrown.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SolroTo.Client.Services;
using SolroTo.Core.Api;
using SolroTo.Core.Models;

namespace SolroTo.Client.ViewModels;

/// <summary>
/// Tuning: envia o arquivo original, mostra a ECU e as opções e monta o arquivo escolhido.
/// Só o pagamento e a sessão do servidor dizem o que foi pago.
/// </summary>
public sealed partial class TuningViewModel : ViewModelBase
{
    private readonly TuningApi _tuning;
    private readonly DialogService _dialogs;

    public TuningViewModel(Notifier notifier, TuningApi tuning, DialogService dialogs)
        : base(notifier)
    {
        _tuning = tuning;
        _dialogs = dialogs;
    }

    public ObservableCollection<OptionItem> Options { get; } = [];

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(BuildCommand))]
    private TuningSession? _session;

    [ObservableProperty]
    private string? _fileName;

    [RelayCommand]
    private Task OpenFileAsync()
    {
        var dialog = new OpenFileDialog { Filter = "Arquivos de ECU (*.bin;*.ori)|*.bin;*.ori|Todos|*.*" };
        // Cancelling the dialog returns at once, without setting IsBusy or touching the current
        // session.
        if (dialog.ShowDialog() != true)
            return Task.CompletedTask;

        return RunAsync(async () =>
        {
            var name = Path.GetFileName(dialog.FileName);
            var session = await _tuning.CreateSessionAsync(await File.ReadAllBytesAsync(dialog.FileName), name);
            // FileName and Session are set only after the server accepts the file, so a failed
            // upload leaves the previous session and options in place.
            FileName = name;
            Session = session;
            Options.Clear();
            foreach (var option in session.Options)
                Options.Add(new OptionItem(option));
        });
    }

    private bool HasSession() => Session is not null;

    [RelayCommand(CanExecute = nameof(HasSession))]
    private Task BuildAsync() => RunAsync(async () =>
    {
        var sessionId = Session!.SessionId;
        // An option marked unavailable is dropped even when it is checked.
        var chosen = Options.Where(o => o.IsSelected && o.Available).ToList();
        if (chosen.Count == 0)
        {
            Notifier.Info("Escolha ao menos uma opção.", "Aviso");
            return;
        }

        // Paid options not bought yet go in one Pix payment before the build.
        var unpaid = chosen.Where(o => o.NeedsPurchase).ToList();
        if (unpaid.Count > 0)
        {
            // A false result from the payment dialog ends the build with nothing downloaded.
            if (!_dialogs.ShowPayment(new PaymentContext("build", "Pagar opções do arquivo", sessionId,
                    Price: unpaid.Sum(o => o.Price), Options: unpaid.Select(o => o.Name).ToList())))
                return;
            await ReloadSessionAsync(sessionId);
        }

        var names = chosen.Select(o => o.Name).ToList();
        byte[] file;
        try
        {
            file = await _tuning.BuildFileAsync(sessionId, names);
        }
        catch (PaidOptionNotPurchasedException ex)
        {
            // The price comes from the local list; a name the server reports that is not in the
            // list gives a null price.
            var price = Options.FirstOrDefault(o => o.Name == ex.OptionName)?.Price;
            if (!_dialogs.ShowPayment(new PaymentContext("build", "Pagar " + ex.OptionName, sessionId,
                    OptionName: ex.OptionName, Price: price)))
                return;
            await ReloadSessionAsync(sessionId);
            // There is only one retry: a further failure from this call goes on to RunAsync.
            file = await _tuning.BuildFileAsync(sessionId, names);
        }

        // For example, FileName "ecu.ori" with Stage1 and PopsBangs chosen suggests
        // "ecu_Stage1_PopsBangs.bin".
        var dialog = new SaveFileDialog
        {
            FileName = Path.GetFileNameWithoutExtension(FileName) + "_" + string.Join("_", names) + ".bin",
            Filter = "Arquivo binário (*.bin)|*.bin",
        };
        if (dialog.ShowDialog() != true)
            return;
        await File.WriteAllBytesAsync(dialog.FileName, file);
        Notifier.Success("Arquivo salvo. Lembre-se de corrigir o checksum se a ECU exigir.", "Pronto");
    });

    /// <summary>Depois de pagar, a situação de cada opção vem de novo do servidor.</summary>
    private async Task ReloadSessionAsync(string sessionId)
    {
        // Items are matched by name; an item missing from the reloaded session keeps its old
        // state.
        Session = await _tuning.GetSessionAsync(sessionId);
        foreach (var item in Options)
            if (Session.Options.FirstOrDefault(o => o.Name == item.Name) is { } option)
                item.Update(option);
    }
}
