/*
 * Only sets the settings view model as data context; nothing runs on load.
 */
using System.Windows.Controls;
using SolroTo.Client.ViewModels;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views.Pages;

public partial class SettingsPage : Page
{
    public SettingsPage(SettingsViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
