/*
 * Binds the catalog view model and runs its load command every time the page loads.
 */
using System.Windows.Controls;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class CatalogPage : Page
{
    public CatalogPage(CatalogViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        Loaded += (_, _) => vm.LoadCommand.Execute(null);
    }
}
