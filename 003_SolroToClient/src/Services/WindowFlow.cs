/*
 * Switches between the login and main windows, reassigning Application.MainWindow each time, and
 * sends the user back to login when the API reports that the session expired.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using SolroTo.Client.Views;
using SolroTo.Core.Api;
namespace SolroTo.Client.Services;
public sealed class WindowFlow(IServiceProvider services, ApiClient api) {
  /// <summary>
  /// Keeps the SessionExpired handler from being attached again on later ShowLogin calls.
  /// </summary>
  private bool _subscribed;
  public void ShowLogin() {
    var login=services.GetRequiredService<LoginWindow>(); Application.Current.MainWindow=login; login.Show();
    // Main windows are hidden, not closed; ToList snapshots the collection before it is walked.
    foreach(var main in Application.Current.Windows.OfType<MainWindow>().ToList()) main.Hide();
    if(_subscribed) return;
    _subscribed=true;
    // BeginInvoke runs the handler on the UI thread. The MainWindow check skips a repeat expiry
    // while login is already showing.
    api.SessionExpired+=(_,_)=>Application.Current.Dispatcher.BeginInvoke(()=>{if(Application.Current.MainWindow is MainWindow) ShowLogin();});
  }
  /// <summary>
  /// The new window becomes MainWindow before toClose is closed; a null toClose is allowed.
  /// </summary>
  public void ShowMain(Window toClose) { var main=services.GetRequiredService<MainWindow>(); Application.Current.MainWindow=main; main.Show(); main.Activate(); toClose?.Close(); }
}
