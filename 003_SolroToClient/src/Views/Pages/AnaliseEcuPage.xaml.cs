/*
 * Binds the page to its analysis view model and calls Activate each time the page loads.
 */
using System.Windows;
using System.Windows.Controls;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class AnaliseEcuPage : Page
{
    public AnaliseEcuPage(AnaliseViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        Loaded += (_, _) => vm.Activate();
    }
}
