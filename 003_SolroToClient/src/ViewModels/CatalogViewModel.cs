/*
 * Loads the list of supported ECUs from the site and shows it grouped by brand, with a search box
 * that refilters as the user types. LoadAsync fetches only the first time and RefreshAsync always
 * fetches again. Each fetch also gets the pinout list from PinoutViewModel and clears the
 * ECU-to-pinout cache, so every ECU is matched again against the new list. Clicking an ECU that
 * has a pinout selects it in PinoutViewModel and then navigates to the pinout page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolroTo.Client.Services;
using SolroTo.Client.Views.Pages;
using SolroTo.Core.Api;
using SolroTo.Core.Models;
using SolroTo.Core.Pinouts;

namespace SolroTo.Client.ViewModels;

/// <summary>Uma ECU atendida. PinoutId vem preenchido quando há um pinout correspondente.</summary>
public sealed record EcuAtendida(string Nome, bool Cambio, string? PinoutId)
{
    /// <summary>
    /// True when the pinout match found an id, which is what makes the entry clickable.
    /// </summary>
    public bool TemPinout => PinoutId is not null;
}

/// <summary>Marca do grupo expansível (Módulos): abre já expandida quando a busca filtrou.</summary>
public sealed record MarcaAtendida(
    string Marca,
    IReadOnlyList<EcuAtendida> Ecus,
    bool Aberta)
{
    /// <summary>
    /// Singular text only for exactly one ECU, so a count of 0 or 2 reads "0 ECUs" or "2 ECUs".
    /// </summary>
    public string Contagem => Ecus.Count == 1 ? "1 ECU" : $"{Ecus.Count} ECUs";
}

/// <summary>Catálogo de software: ECUs cadastradas no site (lista em tempo real) e sua exibição na tela.</summary>
public sealed partial class CatalogViewModel : ViewModelBase
{
    private readonly TuningApi _tuning;
    private readonly PinoutViewModel _pinouts;
    private readonly Wpf.Ui.INavigationService _navigation;
    private List<SiteEcuMarca> _atendidas = [];
    private IReadOnlyList<PinoutSummary> _listaPinouts = [];
    /// <summary>
    /// Memoizes PinoutLoader.Match per ECU name, including misses stored as null, so filtering on
    /// each keystroke does not repeat the match; keys ignore case.
    /// </summary>
    private readonly Dictionary<string, string?> _pinoutDaEcu = new(StringComparer.OrdinalIgnoreCase);
    private bool _loaded;

    public ObservableCollection<MarcaAtendida> Atendidas { get; } = [];

    [ObservableProperty] private string _buscaAtendidas = "";
    [ObservableProperty] private string _resumoAtendidas = "Carregando…";

    public CatalogViewModel(Notifier notifier, TuningApi tuning, PinoutViewModel pinouts,
        Wpf.Ui.INavigationService navigation)
        : base(notifier)
    {
        _tuning = tuning;
        _pinouts = pinouts;
        _navigation = navigation;
    }

    partial void OnBuscaAtendidasChanged(string value) => FiltrarAtendidas();

    [RelayCommand]
    private Task LoadAsync() => _loaded ? Task.CompletedTask : FetchAsync();

    [RelayCommand]
    private Task RefreshAsync() => FetchAsync();

    // O catálogo de ECUs vem do site. Erros de rede não notificam: o resumo mostra a falha.
    private Task FetchAsync() => RunAsync(async () =>
    {
        // The first fetch passes false and every later one passes true, so only a refresh asks
        // ListarAsync to update the pinouts.
        var atualizarPinouts = _loaded;
        _loaded = true;
        await CarregarAtendidasAsync(atualizarPinouts);
    });

    private async Task CarregarAtendidasAsync(bool atualizarPinouts = false)
    {
        try
        {
            var resposta = await _tuning.GetEcusAtendidasAsync();
            _atendidas = resposta.Lista;
            _listaPinouts = await _pinouts.ListarAsync(atualizarPinouts);
            // Cleared after the new pinout list arrives so that no cached id comes from the
            // previous list.
            _pinoutDaEcu.Clear();
            FiltrarAtendidas();
        }
        catch (Exception)
        {
            // A lista de ECUs depende do site; sem rede, fica discreta em vez de alarmar.
            ResumoAtendidas = "Não foi possível carregar a lista agora. Clique em atualizar para tentar de novo.";
        }
    }

    private void FiltrarAtendidas()
    {
        var busca = BuscaAtendidas.Trim();
        Atendidas.Clear();
        var total = 0;

        foreach (var marca in _atendidas)
        {
            // A brand whose name contains the search keeps all of its ECUs; otherwise only ECUs
            // whose names contain it are kept, e.g. "bosch" matching a brand shows that brand in
            // full.
            var ecus = busca.Length == 0 || marca.Marca.Contains(busca, StringComparison.OrdinalIgnoreCase)
                ? marca.Ecus
                : marca.Ecus.Where(e => e.Nome.Contains(busca, StringComparison.OrdinalIgnoreCase)).ToList();
            if (ecus.Count == 0)
            {
                continue;
            }

            total += ecus.Count;
            var itens = ecus.Select(e => new EcuAtendida(e.Nome, e.Cambio, PinoutDe(e.Nome))).ToList();
            // Groups start expanded only while a search is active.
            Atendidas.Add(new MarcaAtendida(marca.Marca, itens, busca.Length > 0));
        }

        // With no search and 10 ECUs in 3 brands the text is "10 ECUs em 3 marcas." plus the
        // support hint.
        ResumoAtendidas = busca.Length == 0
            ? $"{total} ECUs em {Atendidas.Count} marcas. Confirme a disponibilidade do arquivo da sua ECU em Suporte."
            : Atendidas.Count == 0
                ? "Nenhuma ECU encontrada. Abra um ticket em Suporte com a leitura original."
                : $"{total} ECU(s) em {Atendidas.Count} marca(s)";

        // Counted over every ECU, not just the filtered ones, so this figure does not change with
        // the search.
        var comPinout = _atendidas.SelectMany(m => m.Ecus).Count(e => PinoutDe(e.Nome) is not null);
        if (comPinout > 0)
        {
            ResumoAtendidas += $" · {comPinout} com pinout (clique para abrir)";
        }
    }

    private string? PinoutDe(string ecu)
        => _pinoutDaEcu.TryGetValue(ecu, out var id)
            ? id
            : _pinoutDaEcu[ecu] = PinoutLoader.Match(_listaPinouts, ecu)?.Id;

    [RelayCommand]
    private void AbrirPinout(EcuAtendida? ecu)
    {
        // Ignores a null entry and one without a pinout id.
        if (ecu?.PinoutId is not { } id)
        {
            return;
        }

        _pinouts.SelectById(id);
        _navigation.Navigate(typeof(PinoutPage));
    }
}
