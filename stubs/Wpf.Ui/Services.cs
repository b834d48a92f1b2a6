// Stand-in for the WPF-UI package, which the registry here does not serve: it holds only the
// members this project calls, each doing its work in plain WPF.
using System.Windows;
using Wpf.Ui.Controls;

namespace Wpf.Ui;

/// <summary>Gives the page shown for a page type; the client implements it.</summary>
public interface IPageService
{
    FrameworkElement? GetPage(Type pageType);
}

public interface INavigationService
{
    void SetNavigationControl(NavigationView navigation);
    bool Navigate(Type pageType);
}

public sealed class NavigationService : INavigationService
{
    private NavigationView? _navigation;

    public void SetNavigationControl(NavigationView navigation) => _navigation = navigation;

    public bool Navigate(Type pageType) => _navigation?.Navigate(pageType) ?? false;
}

public interface ISnackbarService
{
    void SetSnackbarPresenter(SnackbarPresenter presenter);
    void Show(string title, string message, ControlAppearance appearance, object? icon, TimeSpan timeout);
}

public sealed class SnackbarService : ISnackbarService
{
    private SnackbarPresenter? _presenter;

    public void SetSnackbarPresenter(SnackbarPresenter presenter) => _presenter = presenter;

    /// <summary>Before a presenter is set (no main window yet) the message shows in a message box.</summary>
    public void Show(string title, string message, ControlAppearance appearance, object? icon, TimeSpan timeout)
    {
        if (_presenter is not null)
        {
            _presenter.Show(title, message, appearance, timeout);
            return;
        }
        MessageBox.Show(message, title, MessageBoxButton.OK, appearance switch
        {
            ControlAppearance.Danger => MessageBoxImage.Error,
            _ => MessageBoxImage.Information,
        });
    }
}
