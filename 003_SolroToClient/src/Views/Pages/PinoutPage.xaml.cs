using System.Windows;
using System.Windows.Controls;
using SolroTo.Client;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class PinoutPage
{
    public PinoutPage(PinoutViewModel vm)
    {
        // The shared view model keeps the pinout state across navigations.
        InitializeComponent();
        DataContext = vm;
    }
}
