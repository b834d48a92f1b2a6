/*
 * Opens the payment dialog modally. The window comes from the service container and is owned by
 * the active window. Its view model gets the context and a callback that closes the dialog with
 * success.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using SolroTo.Client.ViewModels;
using SolroTo.Client.Views;
namespace SolroTo.Client.Services;
public sealed record PaymentContext(string Purpose, string Title, string? SessionId = null, string? OptionName = null, decimal? Price = null, string? LicenseKey = null, IReadOnlyList<string>? Options = null);
public sealed class DialogService(IServiceProvider services)
{
 public bool ShowPayment(PaymentContext context)
 {
  var window=services.GetRequiredService<PaymentWindow>();
  // Falls back to the main window when no window is active, for example when the app has lost
  // focus.
  window.Owner=Application.Current.Windows.OfType<Window>().FirstOrDefault(w=>w.IsActive)??Application.Current.MainWindow;
  ((PaymentViewModel)window.DataContext).Initialize(context,()=>window.DialogResult=true);
  // A dialog closed without a result gives null, so only the view model's callback setting true
  // counts as success.
  return window.ShowDialog()==true;
 }
}
