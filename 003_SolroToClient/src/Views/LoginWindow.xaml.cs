/*
 * Gives the login view model this window through vm.Window. Closing the window shuts the
 * application down only while it is still the application's main window.
 */
using SolroTo.Client.ViewModels;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views;

public partial class LoginWindow : FluentWindow
{
    public LoginWindow(LoginViewModel vm)
    {
        InitializeComponent();
        this.CaberNaTela();
        vm.Window = this;
        DataContext = vm;
        Closed += (_, _) =>
        {
            if (System.Windows.Application.Current.MainWindow == this)
                System.Windows.Application.Current.Shutdown();
        };
    }
}
