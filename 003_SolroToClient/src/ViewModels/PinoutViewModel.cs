using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolroTo.Client.Services;
using SolroTo.Core.Api;
using SolroTo.Core.Pinouts;

namespace SolroTo.Client.ViewModels;

/// <summary>Uma linha de pino já preparada para a tabela (a cor do sinal é resolvida no
/// ViewModel, aqui só SignalBrush).</summary>
public sealed record PinRow(
    string Number,
    string Function,
    string WireColor,
    string Signal,
    string Notes,
    Brush SignalBrush);

public sealed partial class PinoutViewModel : ViewModelBase
{
    // Cores semânticas por tipo de sinal.
    private static readonly Dictionary<string, Brush> Brushes = new()
    {
        ["+12V"] = Frozen(229, 57, 53),
        ["IGN"] = Frozen(251, 140, 0),
        ["GND"] = Frozen(97, 97, 97),
        ["CAN-H"] = Frozen(253, 216, 53),
        ["CAN-L"] = Frozen(67, 160, 71),
        ["K-LINE"] = Frozen(142, 36, 170),
        ["BOOT"] = Frozen(216, 27, 96),
        ["SENSOR"] = Frozen(30, 136, 229),
        ["ATUADOR"] = Frozen(0, 137, 123),
    };

    private readonly PinoutApi _api;
    private bool _loaded;

    // Seleção pedida antes da lista carregar (abrir o catálogo a partir da ficha do cliente).
    private string? _pendingSelectId;

    public PinoutViewModel(Notifier notifier, PinoutApi api) : base(notifier)
    {
        _api = api;

        // The default view is shared by every binding to Items, so the filter, grouping and sort
        // set here apply wherever the list is shown.
        View = CollectionViewSource.GetDefaultView(Items);
        View.Filter = o => o is PinoutSummary p && Matches(p);
        View.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PinoutSummary.Category)));
        View.SortDescriptions.Add(new SortDescription(nameof(PinoutSummary.Category), ListSortDirection.Ascending));
        View.SortDescriptions.Add(new SortDescription(nameof(PinoutSummary.EcuManufacturer), ListSortDirection.Ascending));
        View.SortDescriptions.Add(new SortDescription(nameof(PinoutSummary.EcuName), ListSortDirection.Ascending));
    }

    public ObservableCollection<PinoutSummary> Items { get; } = [];
    public ObservableCollection<PinoutConnector> Connectors { get; } = [];
    public ObservableCollection<PinRow> Pins { get; } = [];
    public ObservableCollection<string> BenchSteps { get; } = [];
    public ICollectionView View { get; }

    [ObservableProperty]
    private string _search = "";

    [ObservableProperty]
    private PinoutSummary? _selected;

    [ObservableProperty]
    private PinoutDetail? _detail;

    [ObservableProperty]
    private PinoutConnector? _selectedConnector;

    [ObservableProperty]
    private BitmapImage? _connectorImage;

    [ObservableProperty]
    private BitmapImage? _benchImage;

    public string? WarningsText =>
        Detail?.Warnings is { Count: > 0 } w ? string.Join("\n", w) : null;

    public bool HasDetail => Detail is not null;
    public bool IsEmpty => _loaded && Items.Count == 0;

    private bool Matches(PinoutSummary p)
    {
        if (string.IsNullOrWhiteSpace(Search))
            return true;

        // Apelidos e veículos inclusos: a busca casa com todos os nomes que o catálogo conhece.
        string haystack = $"{p.Category} {p.EcuManufacturer} {p.EcuName} {string.Join(' ', p.Aliases)} {string.Join(' ', p.Vehicles)}";
        // Every space-separated term must appear somewhere in the combined text, in any order and
        // case; "bosch  edc17" splits into two terms, and empty entries are dropped.
        return Search.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(t => haystack.Contains(t, StringComparison.OrdinalIgnoreCase));
    }

    [RelayCommand]
    private Task LoadAsync() => _loaded ? Task.CompletedTask : RunAsync(FetchAsync);

    [RelayCommand]
    private Task RefreshAsync() => RunAsync(FetchAsync);

    private async Task FetchAsync()
    {
        var all = await _api.ListAsync();
        Items.Clear();
        foreach (var p in all.OrderBy(p => p.EcuManufacturer).ThenBy(p => p.EcuName))
            Items.Add(p);
        _loaded = true;
        OnPropertyChanged(nameof(IsEmpty));

        // A selection requested by SelectById before the first load is applied once here, then
        // cleared so a later refresh does not reselect it.
        if (_pendingSelectId is { } id)
        {
            _pendingSelectId = null;
            Selected = Items.FirstOrDefault(p => p.Id == id);
        }
    }

    /// <summary>
    /// O pinout do modelo de uma ECU, ou null — a ficha do cliente usa para oferecer o
    /// catálogo. Não mexe na seleção do catálogo.
    /// </summary>
    public async Task<PinoutSummary?> FindForEcuAsync(string ecuText)
    {
        try
        {
            // Only the first call fetches; a failed fetch leaves _loaded false, so the next call
            // tries again.
            if (!_loaded)
                await FetchAsync();
        }
        catch (ApiException) { return null; }
        catch (HttpRequestException) { return null; }

        // Match runs against whatever Items holds, which may be empty when the first fetch failed.
        return PinoutLoader.Match(Items, ecuText);
    }

    /// <summary>Todos os modelos do catálogo. Falha de rede cai para o que já foi carregado,
    /// para a ficha do cliente não travar no campo de modelo.</summary>
    public async Task<IReadOnlyList<PinoutSummary>> ListarAsync(bool atualizar = false)
    {
        try
        {
            // Errors are swallowed so the caller always gets a list, possibly empty or from an
            // earlier load.
            if (!_loaded || atualizar)
                await FetchAsync();
        }
        catch (ApiException) { }
        catch (HttpRequestException) { }

        // A copy is returned, so later Clear and Add calls on Items do not change the caller's
        // list.
        return Items.ToList();
    }

    /// <summary>Abre o catálogo já posicionado num modelo — do botão "Ver pinout da ECU" da
    /// ficha do cliente. Se a lista ainda não carregou, a seleção aplica ao final do FetchAsync.</summary>
    public void SelectById(string id)
    {
        // Before the first load there is nothing to select; FetchAsync applies the stored id when
        // it finishes.
        if (!_loaded)
        {
            _pendingSelectId = id;
            return;
        }

        // A busca pode estar filtrando o alvo pra fora da lista; sem isto nada é selecionado
        // e o painel de detalhe segue mostrando o modelo anterior.
        Search = "";
        Selected = Items.FirstOrDefault(p => p.Id == id);
    }

    private async Task<BitmapImage> LoadImageAsync(string id, string name)
    {
        byte[] bytes = await _api.GetImageAsync(id, name);
        var img = new BitmapImage();
        img.BeginInit();
        // OnLoad decodes the whole stream during EndInit, so the bitmap does not keep reading the
        // MemoryStream afterwards.
        img.CacheOption = BitmapCacheOption.OnLoad;
        img.StreamSource = new MemoryStream(bytes);
        img.EndInit();
        // Frozen so the bitmap built in this async continuation can be bound by the UI.
        img.Freeze();
        return img;
    }

    partial void OnSearchChanged(string value) => View.Refresh();

    partial void OnSelectedChanged(PinoutSummary? value)
    {
        // Clearing the selection keeps the previous detail, connectors and images on screen.
        if (value is null)
            return;

        _ = RunAsync(async () =>
        {
            // The detail replaces the previous one before the connectors and steps are rebuilt, so
            // HasDetail and WarningsText are raised only after all of it is in place.
            var detail = await _api.GetAsync(value.Id);
            // A reply that comes back after another model was chosen is dropped, so it cannot
            // replace that model's detail, connectors or images.
            if (Selected is { } atual && atual.Id != value.Id)
                return;
            Detail = detail;

            Connectors.Clear();
            foreach (var c in Detail.Connectors)
                Connectors.Add(c);

            BenchSteps.Clear();
            // Steps are numbered from 1 for display: the first stored step becomes "1. ...".
            for (int i = 0; i < Detail.BenchSteps.Count; i++)
                BenchSteps.Add($"{i + 1}. {Detail.BenchSteps[i]}");

            OnPropertyChanged(nameof(WarningsText));
            OnPropertyChanged(nameof(HasDetail));

            // Setting the first connector fills Pins and ConnectorImage through
            // OnSelectedConnectorChanged; with no connectors it clears them.
            SelectedConnector = Connectors.FirstOrDefault();

            // Imagem de bancada: a primeira que não é de um conector (esses já caem na aba deles).
            var conectorImages = Detail.Connectors.Select(c => c.Image).Where(i => i is not null).ToHashSet();
            string? bench = Detail.Images.FirstOrDefault(i => !conectorImages.Contains(i));
            var imagem = bench is null ? null : await LoadImageAsync(Detail.Id, bench);
            if (ReferenceEquals(Detail, detail))
                BenchImage = imagem;
        });
    }

    partial void OnSelectedConnectorChanged(PinoutConnector? value)
    {
        Pins.Clear();
        // The old image is cleared right away so a connector without an image never shows the
        // previous connector's picture.
        ConnectorImage = null;
        if (value is null || Detail is null)
            return;

        foreach (var p in value.Pins)
            Pins.Add(new PinRow(p.Number, p.Function, p.WireColor, p.Signal, p.Notes, SignalBrush(p.Signal)));

        if (value.Image is { } img)
            _ = RunAsync(async () =>
            {
                var imagem = await LoadImageAsync(Detail.Id, img);
                // A download that ends after another connector was chosen is dropped.
                if (SelectedConnector == value)
                    ConnectorImage = imagem;
            });
    }

    /// <summary>
    /// Signals outside the table, including differences in case, get a neutral grey.
    /// </summary>
    private static Brush SignalBrush(string signal)
        => Brushes.GetValueOrDefault(signal, Frozen(144, 144, 144));

    private static Brush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Frozen brushes are shared by every row and can be used across threads.
        brush.Freeze();
        return brush;
    }
}
