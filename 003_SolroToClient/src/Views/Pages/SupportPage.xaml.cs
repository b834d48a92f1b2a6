using System.Windows;
using System.Windows.Controls;
using SolroTo.Client.ViewModels;
using SolroTo.Core;

namespace SolroTo.Client.Views.Pages;

public partial class SupportPage : Page
{
    public SupportPage(SupportViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // Reloads on each visit, so support data can be newer than what was shown before.
        Loaded += (_, _) => vm.LoadCommand.Execute(null);
    }
}
