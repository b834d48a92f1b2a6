// Stand-in for the WPF-UI package, which the registry here does not serve: it holds only the
// members this project calls, each doing its work in plain WPF.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls;

/// <summary>
/// Imitates the WPF-UI controls this client uses with plain WPF parts. NavigationView pairs a
/// ListBox menu with a Frame fed by an IPageService, SnackbarPresenter shows one timed message, and
/// InfoBar repaints itself whenever one of its dependency properties changes. The two enums hold
/// fewer members than WPF-UI's do.
/// </summary>
public enum ControlAppearance { Info, Success, Danger }

public enum InfoBarSeverity { Informational, Success }

/// <summary>
/// This class is empty here, so it behaves as a plain Window, unlike the WPF-UI FluentWindow, which
/// adds backdrop and title-bar options.
/// </summary>
public class FluentWindow : Window
{
}

public class Button : System.Windows.Controls.Button
{
}

/// <summary>A menu item; choosing it shows the page of <see cref="TargetPageType"/>.</summary>
public class NavigationViewItem : ListBoxItem
{
    public Type? TargetPageType { get; set; }
}

/// <summary>A menu of <see cref="MenuItems"/> beside the content area that shows the chosen page.</summary>
public class NavigationView : DockPanel
{
    private readonly ListBox _menu = new() { MinWidth = 200, BorderThickness = new Thickness(0) };
    private readonly Frame _content = new() { NavigationUIVisibility = NavigationUIVisibility.Hidden };
    private IPageService? _pages;
    private bool _selecting;

    public NavigationView()
    {
        _menu.ItemsSource = MenuItems;
        _menu.SelectionChanged += (_, _) =>
        {
            if (!_selecting && _menu.SelectedItem is NavigationViewItem { TargetPageType: { } type }) Navigate(type);
        };
        SetDock(_menu, Dock.Left);
        Children.Add(_menu);
        Children.Add(_content);
    }

    public ObservableCollection<object> MenuItems { get; } = [];

    public void SetPageService(IPageService pages) => _pages = pages;

    public bool Navigate(Type pageType)
    {
        if (_pages?.GetPage(pageType) is not { } page) return false;
        // A Frame does not pass inherited values on to its page, so the theme's text colour is bound.
        if (page is Page shown)
            shown.SetBinding(Page.ForegroundProperty, new Binding { Path = new PropertyPath(TextElement.ForegroundProperty), Source = this });
        _content.Navigate(page);
        // Marking the page's item must not navigate a second time.
        _selecting = true;
        _menu.SelectedItem = MenuItems.OfType<NavigationViewItem>().FirstOrDefault(i => i.TargetPageType == pageType);
        _selecting = false;
        return true;
    }
}

/// <summary>Where the current snackbar message shows, until its timeout hides it.</summary>
public class SnackbarPresenter : Border
{
    private readonly TextBlock _title = new() { FontWeight = FontWeights.SemiBold, Foreground = Brushes.White };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White };
    private readonly DispatcherTimer _timer = new();

    public SnackbarPresenter()
    {
        Visibility = Visibility.Collapsed;
        Padding = new Thickness(16, 10, 16, 10);
        CornerRadius = new CornerRadius(6);
        Child = new StackPanel { Children = { _title, _message } };
        _timer.Tick += (_, _) => { _timer.Stop(); Visibility = Visibility.Collapsed; };
    }

    internal void Show(string title, string message, ControlAppearance appearance, TimeSpan timeout)
    {
        _title.Text = title;
        _message.Text = message;
        Background = new SolidColorBrush(appearance switch
        {
            ControlAppearance.Danger => Color.FromRgb(196, 43, 28),
            ControlAppearance.Success => Color.FromRgb(16, 124, 16),
            _ => Color.FromRgb(0, 95, 184),
        });
        Visibility = Visibility.Visible;
        _timer.Stop();
        _timer.Interval = timeout;
        _timer.Start();
    }
}

/// <summary>A message bar coloured by its severity, shown while <see cref="IsOpen"/>.</summary>
public class InfoBar : Border
{
    public static readonly DependencyProperty TitleProperty = Register(nameof(Title), "");
    public static readonly DependencyProperty MessageProperty = Register(nameof(Message), "");
    public static readonly DependencyProperty SeverityProperty = Register(nameof(Severity), InfoBarSeverity.Informational);
    public static readonly DependencyProperty IsOpenProperty = Register(nameof(IsOpen), false);

    private readonly TextBlock _title = new() { FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap };

    public InfoBar()
    {
        Padding = new Thickness(12);
        CornerRadius = new CornerRadius(4);
        Child = new StackPanel { Children = { _title, _message } };
        TextElement.SetForeground(this, Brushes.Black);
        Refresh();
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
    public InfoBarSeverity Severity { get => (InfoBarSeverity)GetValue(SeverityProperty); set => SetValue(SeverityProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

    private static DependencyProperty Register<T>(string name, T value) =>
        DependencyProperty.Register(name, typeof(T), typeof(InfoBar),
            new PropertyMetadata(value, (d, _) => ((InfoBar)d).Refresh()));

    private void Refresh()
    {
        _title.Text = Title;
        _message.Text = Message;
        Background = new SolidColorBrush(Severity == InfoBarSeverity.Success
            ? Color.FromRgb(223, 246, 221) : Color.FromRgb(220, 234, 250));
        Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
    }
}
