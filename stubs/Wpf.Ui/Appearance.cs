// Stand-in for the WPF-UI package, which the registry here does not serve: it holds only the
// members this project calls, each doing its work in plain WPF.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme { Light, Dark }

/// <summary>Paints the application's windows light or dark, also those opened later.</summary>
public static class ApplicationThemeManager
{
    private static ApplicationTheme? _theme;

    public static void Apply(ApplicationTheme theme)
    {
        // Windows opened later are painted when they load.
        if (_theme is null)
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
                new RoutedEventHandler((sender, _) => Paint((Window)sender)));
        _theme = theme;
        foreach (Window window in Application.Current.Windows)
            Paint(window);
    }

    private static void Paint(Window window)
    {
        var dark = _theme == ApplicationTheme.Dark;
        window.Background = new SolidColorBrush(dark ? Color.FromRgb(32, 32, 32) : Color.FromRgb(243, 243, 243));
        window.Foreground = dark ? Brushes.WhiteSmoke : Brushes.Black;
    }
}
