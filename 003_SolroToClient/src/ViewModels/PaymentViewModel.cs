/*
 * Drives a checkout screen that either renews a license, with a chosen plan and up to 12
 * installments, or pays for a build by Pix only. Initialize sets the purpose, and the pay command
 * validates the input, tokenizes the card when one is used and sends a single payment request. A
 * pending Pix answer shows a QR code and starts a three-second timer that asks for the status.
 * Handle processes both the first answer and every poll, stops the timer on paid, failed or
 * expired, and runs the paid callback after a short pause. Stop halts the timer from outside.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QRCoder;
using SolroTo.Client.Services;
using SolroTo.Core.Api;
using SolroTo.Core.Models;
using SolroTo.Core.Validation;

namespace SolroTo.Client.ViewModels;

/// <summary>
/// Checkout for renewing a license or paying for a single item build.
/// This screen only talks to our backend (<see cref="PaymentApi"/>).
/// </summary>
public sealed partial class PaymentViewModel : ViewModelBase
{
    /// <summary>
    /// Formats the amount as Brazilian currency, so 49.9 becomes "R$ 49,90".
    /// </summary>
    private static readonly CultureInfo PtBr = new("pt-BR");

    private readonly PaymentApi _payments;
    private readonly DispatcherTimer _poll;
    /// <summary>
    /// Placeholder until Initialize runs: purpose "renew" with every optional field null, so Amount
    /// reads 0.
    /// </summary>
    private PaymentContext _context = new("renew", "Pagamento", null, null, null, null, null);
    private Action? _onPaid;
    /// <summary>
    /// Set from the create response; PollAsync does nothing while it is null.
    /// </summary>
    private string? _paymentId;

    public PaymentViewModel(Notifier notifier, PaymentApi payments) : base(notifier)
    {
        _payments = payments;
        _poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        // Each tick asks for the status; PollAsync swallows API and HTTP errors so one failed
        // request does not end the polling.
        _poll.Tick += async (_, _) => await PollAsync();
    }

    public ObservableCollection<PlanInfo> Plans { get; } = new();
    public IReadOnlyList<int> InstallmentOptions { get; private set; } = new[] { 1 };

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private bool _isRenew;
    [ObservableProperty] private bool _pixOnly;
    [ObservableProperty] private string? _itemsText;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AmountText))] private PlanInfo? _selectedPlan;
    [ObservableProperty] private int _methodIndex;

    [ObservableProperty] private string _cpfCnpj = "";
    [ObservableProperty] private string _cardNumber = "";
    [ObservableProperty] private string _cardHolder = "";
    [ObservableProperty] private string _cardExpiry = "";
    [ObservableProperty] private string _cardCvv = "";
    [ObservableProperty] private int _installments = 1;

    [ObservableProperty] private BitmapImage? _pixQrCode;
    [ObservableProperty] private string? _pixPayload;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _isWaiting;
    [ObservableProperty] private bool _isPaid;

    /// <summary>
    /// A renewal takes the selected plan's price and a build takes the context price; a missing
    /// value gives 0.
    /// </summary>
    public decimal Amount => IsRenew
        ? SelectedPlan?.Price ?? 0m
        : _context.Price ?? 0m;

    public string AmountText => Amount.ToString("C", PtBr);
    public string PayButtonText => PixOnly ? "Gerar QR Code Pix" : "Pagar";

    /// <summary>
    /// PayButtonText is computed, so its change must be announced by hand.
    /// </summary>
    partial void OnPixOnlyChanged(bool value) => OnPropertyChanged(nameof(PayButtonText));

    public void Initialize(PaymentContext context, Action onPaid)
    {
        _context = context;
        _onPaid = onPaid;
        Title = context.Title;
        IsRenew = context.Purpose == "renew";
        PixOnly = context.Purpose == "build";

        // Index 0 maps to Pix in PayAsync.
        if (PixOnly) MethodIndex = 0; // force Pix

        ItemsText = context.Options is { Count: > 0 } options
            ? "Arquivo com: " + string.Join(" + ", options)
            : null;

        // The list is replaced rather than changed, so the notification below is raised
        // explicitly.
        InstallmentOptions = IsRenew
            ? Enumerable.Range(1, 12).ToList()
            : new[] { 1 };
        OnPropertyChanged(nameof(InstallmentOptions));
        // AmountText depends on the new context price, which raises no notification by itself.
        OnPropertyChanged(nameof(AmountText));

        // Picking the first loaded plan refreshes AmountText through NotifyPropertyChangedFor.
        if (IsRenew) RunAsync(LoadPlansAsync);
    }

    private async Task LoadPlansAsync()
    {
        // Clearing first stops repeated Initialize calls from duplicating plans.
        Plans.Clear();
        foreach (var plan in await _payments.GetPlansAsync())
            Plans.Add(plan);
        SelectedPlan = Plans.FirstOrDefault();
    }

    public void Stop()
    {
        _poll.Stop();
    }

    [RelayCommand]
    private Task PayAsync() => RunAsync(async () =>
    {
        StatusMessage = null;
        // Checks run in order (document, plan, then expiry), and the first failure sets a message
        // and returns before any backend call.
        if (!BrDocuments.IsValidCpfOrCnpj(CpfCnpj))
        {
            StatusMessage = "Informe um CPF ou CNPJ válido.";
            return;
        }
        if (IsRenew && SelectedPlan is null)
        {
            StatusMessage = "Escolha um plano.";
            return;
        }

        // Any index other than 0 means credit card.
        var method = MethodIndex == 0 ? PaymentMethod.Pix : PaymentMethod.CreditCard;
        string? cardToken = null;
        if (method == PaymentMethod.CreditCard)
        {
            if (!TryParseExpiry(CardExpiry, out var month, out var year))
            {
                StatusMessage = "Validade no formato MM/AA.";
                return;
            }

            // The backend charges using the returned token.
            cardToken = await _payments.TokenizeCardAsync(
                new CardData(CardHolder.Trim(), CardNumber, month, year, CardCvv.Trim()));

            // Clear the PAN from memory as soon as we no longer need it.
            CardNumber = "";
            // These fields are cleared only after tokenization succeeds; if it throws, they keep
            // their values.
            CardCvv = "";
        }

        // The CPF/CNPJ is sent as digits only, and Installments is sent whatever the method.
        var resp = await _payments.CreateAsync(new PaymentRequest(
            Purpose: _context.Purpose,
            Method: method,
            CpfCnpj: BrDocuments.Digits(CpfCnpj),
            Plan: SelectedPlan?.Id,
            SessionId: _context.SessionId,
            OptionName: _context.OptionName,
            CardToken: cardToken,
            Installments: Installments,
            LicenseKey: _context.LicenseKey,
            Options: _context.Options));

        _paymentId = resp.PaymentId;
        // The first answer goes through Handle too, so a card charge that is already paid or
        // failed ends here without polling.
        Handle(resp);

        // Polling starts only for a pending answer that carries a Pix payload.
        if (resp.Status == PaymentStatus.Pending && resp.PixPayload is not null)
        {
            PixPayload = resp.PixPayload;
            PixQrCode = RenderQr(resp.PixPayload);
            IsWaiting = true;
            StatusMessage = "Aguardando confirmação do Pix…";
            _poll.Start();
        }
    });

    private async Task PollAsync()
    {
        if (_paymentId is null) return;
        try
        {
            var resp = await _payments.GetStatusAsync(_paymentId);
            Handle(resp);
        }
        catch (ApiException) { }
        catch (HttpRequestException) { }
    }

    private void Handle(PaymentResponse resp)
    {
        // Other statuses change nothing here, so the timer keeps running until the payment is
        // paid, failed or expired.
        switch (resp.Status)
        {
            case PaymentStatus.Paid:
                _poll.Stop();
                IsWaiting = false;
                IsPaid = true;
                StatusMessage = resp.Message ?? "Pagamento aprovado!";
                // Brief pause so "approved" is readable.
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    await Task.Delay(1200);
                    _onPaid?.Invoke();
                });
                break;
            case PaymentStatus.Failed:
            case PaymentStatus.Expired:
                _poll.Stop();
                IsWaiting = false;
                StatusMessage = resp.Message ?? "Pagamento não aprovado.";
                break;
        }
    }

    [RelayCommand]
    private void CopyPix()
    {
        if (PixPayload is null) return;
        Clipboard.SetText(PixPayload);
        StatusMessage = "Código Pix copiado. Aguardando confirmação…";
    }

    private static bool TryParseExpiry(string text, out int month, out int year)
    {
        month = year = 0;
        // "03/27" gives month 3 and year 27, which becomes 2027; "3 / 2027" is trimmed and keeps
        // 2027; "03/27/1" has three parts and fails.
        var parts = text.Split('/', StringSplitOptions.TrimEntries);
        if (parts.Length != 2 ||
            !int.TryParse(parts[0], out month) ||
            !int.TryParse(parts[1], out year))
            return false;
        // Only two-digit years are expanded; the year is not range-checked.
        if (year < 100) year += 2000;
        // The month must be between 1 and 12; the year alone never rejects the input.
        return month is >= 1 and <= 12;
    }

    private static BitmapImage RenderQr(string payload)
    {
        using var generator = new QRCodeGenerator();
        // ECC level M, drawn by GetGraphic at 8 pixels per module.
        using var data = generator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.M);
        var pngBytes = new PngByteQRCode(data).GetGraphic(8);

        var bmp = new BitmapImage();
        bmp.BeginInit();
        // OnLoad reads the whole stream during EndInit, and Freeze makes the bitmap immutable so
        // it can be used across threads.
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.StreamSource = new MemoryStream(pngBytes);
        bmp.EndInit();
        bmp.Freeze();
        return bmp;
    }
}
