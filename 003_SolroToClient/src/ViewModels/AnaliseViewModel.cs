/*
 * Backs the ECU analysis page: the pasted text goes to the API, and Mostrar turns the returned
 * FichaEcu into row collections, a header title and subtitle, and flags for the view. The photo is
 * fetched in a second call once the sheet is shown. From the same sheet the user can send a
 * request, which reloads the request list; Activate and Atualizar also reload it. Downloaded
 * request ids are appended to a per-user text file, which AvisarProntosAsync reads to count ready
 * requests not yet downloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui;
using SolroTo.Client.Services;
using SolroTo.Client.Views.Pages;
using SolroTo.Core.Analise;
using SolroTo.Core.Api;
using WpfMedia = System.Windows.Media;

namespace SolroTo.Client.ViewModels;

public sealed partial class AnaliseViewModel : ViewModelBase
{
    /// <summary>
    /// One API client serves analysis, photo, sending requests, listing and downloading.
    /// </summary>
    private readonly AnaliseApi _api;
    private readonly PinoutViewModel _pinouts;
    private readonly INavigationService _navigation;

    /// <summary>
    /// Holds one request id per line under the user's application data folder; MarcarBaixado
    /// appends to it and Baixados reads it.
    /// </summary>
    private static readonly string ArquivoBaixados = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WelsaVia", "solicitacoes-baixadas.txt");

    public AnaliseViewModel(Notifier notifier, AnaliseApi api, PinoutViewModel pinouts,
        INavigationService navigation)
        : base(notifier)
    {
        _api = api;
        _pinouts = pinouts;
        _navigation = navigation;
    }

    [ObservableProperty]
    private FichaEcu? ficha;

    [ObservableProperty]
    private WpfMedia.Imaging.BitmapImage? foto;

    [ObservableProperty]
    private bool temResultado;

    [ObservableProperty]
    private bool pedindo;

    /// <summary>
    /// Depends on Ficha, so the view learns of a new value only when Mostrar raises its name.
    /// </summary>
    public bool Atendemos => Ficha?.Atendemos ?? false;

    public ObservableCollection<LinhaFicha> LinhasEcu { get; } = new();
    public ObservableCollection<LinhaFicha> LinhasVeiculo { get; } = new();
    public ObservableCollection<OpcaoFicha> Opcoes { get; } = new();
    public ObservableCollection<FonteFicha> Fontes { get; } = new();
    public ObservableCollection<string> Avisos { get; } = new();
    public ObservableCollection<SolicitacaoView> Solicitacoes { get; } = new();

    [ObservableProperty]
    private string texto = "";

    [ObservableProperty]
    private string titulo = "";

    [ObservableProperty]
    private string subtitulo = "";

    [ObservableProperty]
    private string email = "";

    [ObservableProperty]
    private string observacao = "";

    [ObservableProperty]
    private bool semSolicitacoes = true;

    /// <summary>
    /// These computed flags have no generated notification; Mostrar raises them after refilling the
    /// collections.
    /// </summary>
    public bool TemOpcoes => Opcoes.Count > 0;
    public bool TemPinout => Ficha?.PinoutId != null;
    public bool TemFontes => Fontes.Count > 0;
    public bool TemAvisos => Avisos.Count > 0;
    public bool SemFoto => Foto == null;
    public bool SemVeiculo => LinhasVeiculo.Count == 0;

    /// <summary>
    /// SemFoto is derived from Foto, so each change of Foto must notify it as well; Mostrar's Foto
    /// = null makes SemFoto true until a photo loads.
    /// </summary>
    partial void OnFotoChanged(WpfMedia.Imaging.BitmapImage? value) => OnPropertyChanged(nameof(SemFoto));

    /// <summary>De onde o valor veio — escrito para o cliente, não para quem instala.</summary>
    private static (string texto, string cor) Selo(string origem) => origem switch
    {
        "banco" => ("banco Lordalio", "#FF00897B"),
        "confirmado" => ("conferido pela Lordalio", "#FF2E7D32"),
        "chassi" => ("pelo chassi", "#FF1565C0"),
        "formato" => ("pelo número", "#FF546E7A"),
        "internet" => ("internet · confirme", "#FFEF6C00"),
        _ => ("colado", "#FF6D4C41"),
    };

    /// <summary>
    /// A null field adds no row, so SemVeiculo becomes true when all five vehicle fields come back
    /// null.
    /// </summary>
    private static void Add(ObservableCollection<LinhaFicha> lista, string rotulo, CampoFicha? c)
    {
        if (c == null) return;
        var (texto, cor) = Selo(c.Origem);
        lista.Add(new LinhaFicha(rotulo, c.Valor, texto, cor));
    }

    [RelayCommand]
    private Task Analisar() => RunAsync(async () =>
    {
        // The check runs on the trimmed text: " ab " trims to 2 characters, so it shows a notice
        // and never calls the API.
        if (Texto.Trim().Length < 3)
        {
            Notifier.Info("Cole os dados que o seu equipamento mostrou sobre a ECU.", "Aviso");
            return;
        }

        var resposta = await _api.AnalisarAsync(Texto.Trim());
        // The sheet is shown before the photo request, so the data appears even if the photo is
        // slow or fails.
        Mostrar(resposta.Ficha);

        if (resposta.Ficha.TemFoto)
        {
            // The photo key falls back from the software value to EcuId to the hardware value;
            // when all three are null, no photo request is made.
            var id = resposta.Ficha.Software?.Valor ?? resposta.Ficha.EcuId
                     ?? resposta.Ficha.Hardware?.Valor;
            try
            {
                // Only ApiException is caught here; any other exception leaves the lambda and goes
                // to RunAsync.
                if (id != null) Foto = Imagem(await _api.FotoAsync(id));
            }
            catch (ApiException)
            {
                // O app mostra tudo menos a foto.
            }
        }
    });

    private void Mostrar(FichaEcu f)
    {
        Ficha = f;
        Foto = null;
        Pedindo = false;
        // Clearing first keeps rows from a previous analysis from mixing with the new one.
        LinhasEcu.Clear(); LinhasVeiculo.Clear(); Opcoes.Clear(); Fontes.Clear(); Avisos.Clear();

        Add(LinhasEcu, "Fabricante", f.Fabricante);
        Add(LinhasEcu, "ECU", f.Familia);
        Add(LinhasEcu, "Hardware", f.Hardware);
        Add(LinhasEcu, "Software", f.Software);

        Add(LinhasVeiculo, "Marca", f.Marca);
        Add(LinhasVeiculo, "Modelo", f.Modelo);
        Add(LinhasVeiculo, "Motor", f.Motor);
        Add(LinhasVeiculo, "Ano", f.Ano);
        Add(LinhasVeiculo, "Combustível", f.Combustivel);

        foreach (var o in f.Opcoes) Opcoes.Add(o);
        foreach (var fonte in f.Fontes) Fontes.Add(fonte);
        foreach (var a in f.Avisos) Avisos.Add(a);

        // Título do cabeçalho: fabricante e família da ECU; "ECU não identificada" quando nem isso.
        var ecu = string.Join(" ", new[] { f.Fabricante?.Valor, f.Familia?.Valor }.Where(v => v != null));
        // With only the manufacturer present, the title is that value alone, since nulls are
        // dropped before joining.
        Titulo = ecu.Length > 0 ? ecu : "ECU não identificada";
        // Example: brand X, model null, engine 1.6 gives "X · 1.6"; when brand and model are both
        // null, the inner join yields "", which the whitespace filter drops.
        Subtitulo = string.Join(" · ", new[]
        {
            string.Join(" ", new[] { f.Marca?.Valor, f.Modelo?.Valor }.Where(v => v != null)),
            f.Motor?.Valor,
        }.Where(v => !string.IsNullOrWhiteSpace(v)));

        TemResultado = true;

        foreach (var p in new[] { nameof(Atendemos), nameof(SemVeiculo), nameof(TemOpcoes), nameof(TemPinout), nameof(TemFontes), nameof(TemAvisos), })
        {
            OnPropertyChanged(p);
        }
    }

    private static WpfMedia.Imaging.BitmapImage Imagem(byte[] bytes)
    {
        var img = new WpfMedia.Imaging.BitmapImage();
        img.BeginInit();
        // OnLoad reads the whole stream during EndInit, and Freeze makes the image usable from
        // threads other than the one that built it.
        img.CacheOption = WpfMedia.Imaging.BitmapCacheOption.OnLoad;
        img.StreamSource = new MemoryStream(bytes);
        img.EndInit();
        img.Freeze();
        return img;
    }

    [RelayCommand]
    private void Limpar()
    {
        // The collections and Foto are not cleared here; setting TemResultado to false is what
        // stops the result being shown.
        Texto = "";
        TemResultado = false;
        Ficha = null;
        Pedindo = false;
    }

    [RelayCommand]
    private void AbrirPinout()
    {
        // Selecting the id in the shared PinoutViewModel before navigating makes the pinout page
        // open on that entry.
        var id = Ficha?.PinoutId;
        if (id == null) return;

        _pinouts.SelectById(id);
        _navigation.Navigate(typeof(PinoutPage));
    }

    /// <summary>
    /// A fonte precisa ser um endereço http(s): o navegador do sistema abre o que vier,
    /// e a ficha chega do servidor — não se passa o primeiro texto que aparece por válido.
    /// </summary>
    [RelayCommand]
    private static void AbrirFonte(FonteFicha? f)
    {
        if (f == null || !Uri.TryCreate(f.Url, UriKind.Absolute, out var uri)
            || (uri.Scheme != "https" && uri.Scheme != "http")) return;

        // UseShellExecute hands the URL to the system's default handler instead of trying to run
        // it as a program.
        Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
    }

    [RelayCommand]
    private void MostrarPedido() => Pedindo = true;

    [RelayCommand]
    private void CancelarPedido() => Pedindo = false;

    [RelayCommand]
    private Task EnviarPedido() => RunAsync(async () =>
    {
        var mail = Email.Trim();
        if (mail.Length > 0 && !Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            Notifier.Error("Confira o e-mail (ou deixe em branco).", "Ops");
            return;
        }

        // Ficha is sent as it stands and is null if no analysis has run.
        await _api.SolicitarAsync(new NovaSolicitacao(
            Texto: Texto.Trim(),
            Email: mail.Length > 0 ? mail : null,
            Observacao: Observacao.Trim().Length > 0 ? Observacao.Trim() : null,
            Ficha: Ficha));

        // These resets run only after a successful send; if SolicitarAsync throws, the form keeps
        // its values.
        Pedindo = false;
        Observacao = "";
        Notifier.Success("Pedido enviado. A Lordalio recebe na hora e você acompanha em Minhas solicitações.", "Pronto");
        await CarregarSolicitacoes();
    });

    [RelayCommand]
    private Task Atualizar() => RunAsync(CarregarSolicitacoes);

    private async Task CarregarSolicitacoes()
    {
        var lista = await _api.ListarAsync();
        // Clearing after the await means a failed call leaves the previous list in place.
        Solicitacoes.Clear();
        foreach (var s in lista) Solicitacoes.Add(new SolicitacaoView(s));
        SemSolicitacoes = Solicitacoes.Count == 0;
    }

    /// <summary>Carrega a lista ao entrar na página — sem apertar Atualizar.</summary>
    public void Activate() => RunAsync(CarregarSolicitacoes);

    /// <summary>Pergunta onde salvar, baixa o arquivo pronto e o marca como baixado.</summary>
    [RelayCommand]
    private Task Baixar(SolicitacaoView? s) => RunAsync(async () =>
    {
        // Only requests marked Pronto can be downloaded.
        if (s == null || !s.Pronto) return;

        var dlg = new SaveFileDialog
        {
            FileName = s.Dados.NomeArquivo ?? "arquivo.bin",
            Filter = "Todos os arquivos (*.*)|*.*",
        };
        // ShowDialog returns bool?, so both null and false count as cancel, and nothing is
        // downloaded.
        if (dlg.ShowDialog() != true) return;

        var bytes = await _api.BaixarAsync(s.Dados.Id, null);
        await File.WriteAllBytesAsync(dlg.FileName, bytes);

        // The id is recorded only after the file was written, so a failed write leaves the request
        // counted as not downloaded.
        MarcarBaixado(s.Dados.Id);
        Notifier.Success("Arquivo salvo em " + dlg.FileName, "Pronto");
    });

    /// <summary>
    /// A missing or unreadable file gives an empty set, so every ready request counts as new;
    /// ToHashSet also collapses repeated ids.
    /// </summary>
    private static HashSet<string> Baixados()
    {
        try
        { 
            return File.Exists(ArquivoBaixados) 
                ? File.ReadAllLines(ArquivoBaixados).ToHashSet() 
                : new(); 
        }
        catch (IOException) { return new(); }
    }

    /// <summary>
    /// If recording fails with IOException, the only effect is that the ready notice repeats for
    /// that request.
    /// </summary>
    private static void MarcarBaixado(string id)
    {
        try
        {
            // Criar diretório se não existir
            var dir = Path.GetDirectoryName(ArquivoBaixados);
            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            
            // Downloading the same request twice appends its id again, which Baixados collapses.
            File.AppendAllLines(ArquivoBaixados, [id]);
        }
        catch (IOException) { /* por-pedido: mais aviso repetido, nunca crash */ }
    }

    /// <summary>Avisa sobre pedidos prontos que o usuário ainda não baixou — pedido por pedido.</summary>
    public async Task AvisarProntosAsync()
    {
        // The bare catch covers API failures and file errors other than IOException, so a failed
        // check shows nothing.
        try
        {
            var baixados = Baixados();
            var lista = await _api.ListarAsync();
            // The status must equal "Pronto" exactly; with 3 ready and 1 already recorded, prontos
            // is 2 and the plural message is used.
            var prontos = lista.Count(s => s.Status == "Pronto" && !baixados.Contains(s.Id));
            
            if (prontos > 0)
            {
                Notifier.Info(prontos == 1
                    ? "Um arquivo que você pediu está pronto. Baixe em Análise de ECU."
                    : $"{prontos} arquivos que você pediu estão prontos. Baixe em Análise de ECU.",
                    "Arquivo pronto");
            }
        }
        catch
        {
            // Pasta isolada ou API caiu → não é fatal
        }
    }
}
