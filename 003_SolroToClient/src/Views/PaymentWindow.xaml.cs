using SolroTo.Client.ViewModels;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views;

/// <summary>
/// Janela de pagamento; ao fechar, interrompe o view model.
/// </summary>
public partial class PaymentWindow : FluentWindow
{
    public PaymentWindow(PaymentViewModel vm)
    {
        InitializeComponent();
        this.CaberNaTela();
        DataContext = vm;
        // Stop runs on every close, however the window was closed.
        Closed += (_, _) => vm.Stop();
    }
}
