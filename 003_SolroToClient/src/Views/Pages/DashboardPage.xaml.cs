/*
 * On every load, fills and refreshes the dashboard view model, checks for updates, and starts the
 * analysis ready-notice without awaiting it.
 */
using System.Windows;
using System.Windows.Controls;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class DashboardPage : Page
{
    public DashboardPage(DashboardViewModel vm, AnaliseViewModel analise)
    {
        InitializeComponent();
        DataContext = vm;
        Loaded += (_, _) =>
        {
            vm.Fill();
            vm.RefreshCommand.Execute(null);
            vm.VerificarAtualizacaoAoAbrir();
            _ = analise.AvisarProntosAsync();
        };
    }
}
