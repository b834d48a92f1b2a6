/*
 * Binds the pinout view model, runs its load command on each page load, and opens an image viewer
 * when the connector or bench image is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolroTo.Client;
using SolroTo.Client.ViewModels;
using SolroTo.Core.Analise;
using SolroTo.Core.Pinouts;

namespace SolroTo.Client.Views.Pages;

public partial class PinoutPage : Page
{
    private readonly PinoutViewModel _vm;

    public PinoutPage(PinoutViewModel vm)
    {
        InitializeComponent();
        DataContext = _vm = vm;
        Loaded += (_, _) => vm.LoadCommand.Execute(null);
    }

    private void AmpliarConector(object sender, MouseButtonEventArgs e) =>
        Ampliar(_vm.ConnectorImage, _vm.SelectedConnector?.Name ?? "Conector");

    private void AmpliarBancada(object sender, MouseButtonEventArgs e) =>
        Ampliar(_vm.BenchImage, "Ligação em bancada");

    private void Ampliar(System.Windows.Media.ImageSource? imagem, string parte)
    {
        // Nothing opens without an image and a loaded detail. The subtitle joins the part name,
        // the vehicle list, and a multimeter warning for unverified pinouts.
        if (imagem is null || _vm.Detail is not { } d) return;
        var ecu = (d.EcuManufacturer + " " + d.EcuName).Trim();
        var sub = parte
                + (d.Vehicles.Count > 0 ? " · " + string.Join(", ", d.Vehicles) : "")
                + (d.Verified ? "" : " · pinagem não verificada: confira com o multímetro");
        // The viewer is owned by the page's window, so it closes and minimizes with it. Show
        // leaves the page usable meanwhile.
        var janela = new ImageViewerWindow(imagem, ecu, sub) { Owner = System.Windows.Window.GetWindow(this) };
        janela.Show();
    }
}
