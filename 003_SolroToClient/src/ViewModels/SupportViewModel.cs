/*
 * Drives a support chat screen made of a ticket list, the selected ticket's messages, a reply box
 * and a new-ticket form. Choosing a ticket fetches its detail and fills Messages. Activate starts
 * an 8-second poll and runs the load command, and Deactivate stops the poll, so the two calls must
 * be paired. Each poll tick refreshes the open ticket and reloads the list. The
 * _restoringSelection flag lets a list reload re-select the same ticket without triggering another
 * detail fetch.
 */
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolroTo.Client.Services;
using System.Collections.ObjectModel;
using SolroTo.Core.Api;
using SolroTo.Core.Models;

namespace SolroTo.Client.ViewModels;

public sealed partial class SupportViewModel : ViewModelBase
{
    private readonly SupportApi _support;
    private readonly DispatcherTimer _poll;

    public ObservableCollection<TicketSummary> Tickets { get; } = new();
    public ObservableCollection<TicketMessage> Messages { get; } = new();
    public IReadOnlyList<TicketType> TicketTypes { get; } = [TicketType.General, TicketType.EcuRequest];

    [ObservableProperty]
    private TicketSummary? _selected;
    [ObservableProperty]
    private TicketDetail? _detail;
    [ObservableProperty]
    private string _reply = "";
    [ObservableProperty]
    private bool _isCreating;
    [ObservableProperty]
    private string _newSubject = "";
    [ObservableProperty]
    private TicketType _newType;
    [ObservableProperty]
    private string _newMessage = "";

    private bool _restoringSelection;

    public SupportViewModel(Notifier notifier, SupportApi support)
        : base(notifier)
    {
        _support = support;
        // Atualiza o chat em tempo real enquanto a tela está aberta.
        _poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(8) };
        // DispatcherTimer raises Tick on the UI thread, so PollAsync can touch the bound
        // collections. PollAsync catches its own errors, which keeps exceptions out of this async
        // lambda.
        _poll.Tick += async (_, _) => await PollAsync();
    }

    public void Activate()
    {
        _poll.Start();
        // The timer's first tick comes one interval after Start, so the list is also loaded
        // immediately through the command.
        LoadCommand.Execute(null);
    }

    public void Deactivate() => _poll.Stop();

    partial void OnSelectedChanged(TicketSummary? value)
    {
        // Selected becomes null when StartNew clears it or when a reload no longer finds the
        // ticket, and neither case should fetch anything.
        if (value is null || _restoringSelection)
            return;
        IsCreating = false;
        RunAsync(() => OpenAsync(value.Id));
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(LoadTicketsAsync);

    private async Task LoadTicketsAsync()
    {
        var list = await _support.ListTicketsAsync();
        // The id is captured before clearing. If ticket "42" is selected and still listed, it is
        // selected again. If it is gone, Selected becomes null.
        var keepId = Selected?.Id;
        Tickets.Clear();
        foreach (var t in list)
            Tickets.Add(t);

        if (keepId is not null)
        {
            // While the flag is set, OnSelectedChanged returns early, so a reload every 8 seconds
            // does not refetch the open ticket.
            _restoringSelection = true;
            Selected = Tickets.FirstOrDefault(t => t.Id == keepId);
            _restoringSelection = false;
        }
    }

    private async Task OpenAsync(string id)
    {
        var detail = await _support.GetTicketAsync(id);
        // A reply for a ticket that is no longer selected is dropped, so it cannot replace the
        // one chosen since.
        if (Selected?.Id != id)
            return;
        Detail = detail;
        Messages.Clear();
        foreach (var m in Detail.Messages)
            Messages.Add(m);
    }

    /// <summary>Consulta novidades do chat em segundo plano.</summary>
    private async Task PollAsync()
    {
        // A tick is skipped while IsBusy is set, so polling does not overlap a user-started
        // operation.
        if (IsBusy)
            return;
        try
        {
            if (Detail is { } shown)
            {
                var detail = await _support.GetTicketAsync(shown.Id);
                // Only the message count is compared, so a change that keeps the count is not
                // redrawn until the ticket is reopened. A reply that comes back after another
                // ticket was opened or a reply was sent is dropped, as it is older than Detail.
                if (ReferenceEquals(Detail, shown) && detail.Messages.Count != Messages.Count)
                {
                    Detail = detail;
                    Messages.Clear();
                    foreach (var m in detail.Messages)
                        Messages.Add(m);
                }
            }

            // The list reloads on every tick, even when no ticket is open.
            await LoadTicketsAsync();
        }
        catch
        {
            // Falhas em background não interrompem o usuário.
        }
    }

    [RelayCommand]
    private Task SendReplyAsync() => RunAsync(async () =>
    {
        if (Detail is null || string.IsNullOrWhiteSpace(Reply))
            return;
        // The server's updated detail replaces Detail. A poll that started with the old Detail
        // then fails its reference check and drops its result.
        var detail = await _support.ReplyAsync(Detail.Id, Reply);
        Detail = detail;
        Reply = "";
        Messages.Clear();
        foreach (var m in Detail.Messages)
            Messages.Add(m);
        await LoadTicketsAsync();
    });

    [RelayCommand]
    private void StartNew()
    {
        IsCreating = true;
        // Selected is cleared first, and OnSelectedChanged returns on null, so no detail fetch is
        // started.
        Selected = null;
        Detail = null;
        Messages.Clear();
        NewSubject = "";
        NewMessage = "";
        NewType = TicketType.General;
    }

    [RelayCommand]
    private Task CreateAsync() => RunAsync(async () =>
    {
        if (string.IsNullOrWhiteSpace(NewSubject) || string.IsNullOrWhiteSpace(NewMessage))
        {
            Notifier.Info("Preencha assunto e mensagem.", "Aviso");
            return;
        }

        var detail = await _support.CreateTicketAsync(new NewTicketRequest(NewSubject, NewType, NewMessage));
        IsCreating = false;
        await LoadTicketsAsync();
        // Setting Selected with the flag off runs OnSelectedChanged, which opens the new ticket's
        // messages. If the new ticket is missing from the reloaded list, Selected stays null.
        Selected = Tickets.FirstOrDefault(t => t.Id == detail.Id);
        Notifier.Success($"Ticket {detail.Id} aberto.", "Pronto");
    });
}
