using SolroTo.Client.ViewModels;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views.Pages;

public partial class SettingsPage
{
    public SettingsPage(SettingsViewModel vm)
    {
        // The view model is shared, so its settings state persists between visits.
        InitializeComponent();
        DataContext = vm;
    }
}
