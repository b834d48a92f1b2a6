using System.Windows.Controls;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class SettingsPage : Page
{
    /// <summary>
    /// Settings page only binds the injected view model; no lifecycle hooks.
    /// </summary>
    public SettingsPage(SettingsViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
