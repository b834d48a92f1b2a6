/*
 * Starts the WPF client. It loads the saved settings and applies the dark or light theme from
 * them. It then builds and starts a generic host whose container holds the API clients, shared
 * services, windows, pages and view models, and asks WindowFlow to show the login window. The
 * static Services property reaches that container through the running App. On exit the host is
 * stopped and disposed, and unhandled UI-thread exceptions are shown in a message box.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SolroTo.Client.Services;
using SolroTo.Client.ViewModels;
using SolroTo.Client.Views;
using SolroTo.Client.Views.Pages;
using SolroTo.Core.Api;
using Wpf.Ui;
using Wpf.Ui.Appearance;

namespace SolroTo.Client;

public partial class App : Application
{
    private IHost? _host;

    /// <summary>
    /// Throws NullReferenceException if read before OnStartup assigns _host; the ! only silences
    /// the compiler.
    /// </summary>
    public static IServiceProvider Services => ((App)Current)._host!.Services;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnUnhandledException;

        // Settings are loaded before the host exists so the theme is applied first and this same
        // instance is registered as the singleton.
        var settings = AppSettings.Load();
        ApplicationThemeManager.Apply(settings.DarkTheme ? ApplicationTheme.Dark : ApplicationTheme.Light);

        _host = Host.CreateDefaultBuilder()
            .ConfigureServices(s =>
            {
                s.AddSingleton(settings);
                // One HttpClient is shared by every API singleton and points at the configured
                // server; the two-minute timeout applies to each request.
                s.AddSingleton(_ => new System.Net.Http.HttpClient
                {
                    BaseAddress = settings.ApiUri,
                    Timeout = TimeSpan.FromMinutes(2),
                });
                s.AddSingleton<ApiClient>();
                s.AddSingleton<AccountApi>();
                s.AddSingleton<TuningApi>();
                s.AddSingleton<SupportApi>();
                s.AddSingleton<PaymentApi>();
                s.AddSingleton<UpdateApi>();
                s.AddSingleton<PinoutApi>();
                s.AddSingleton<AnaliseApi>();

                s.AddSingleton<SessionState>();
                s.AddSingleton<ISnackbarService, SnackbarService>();
                s.AddSingleton<INavigationService, NavigationService>();
                s.AddSingleton<IPageService, PageService>();
                s.AddSingleton<Notifier>();
                s.AddSingleton<DialogService>();
                s.AddSingleton<UpdateService>();
                s.AddSingleton<WindowFlow>();

                // Login and payment windows are transient, so each resolve creates a fresh window
                // and view model. The main window and every page are singletons and keep their
                // state across navigation.
                s.AddTransient<LoginViewModel>();
                s.AddTransient<LoginWindow>();
                s.AddTransient<PaymentViewModel>();
                s.AddTransient<PaymentWindow>();
                s.AddSingleton<MainWindow>();

                s.AddSingleton<DashboardViewModel>();
                s.AddSingleton<DashboardPage>();
                s.AddSingleton<TuningViewModel>();
                s.AddSingleton<TuningPage>();
                s.AddSingleton<CatalogViewModel>();
                s.AddSingleton<CatalogPage>();
                s.AddSingleton<PatchToolViewModel>();
                s.AddSingleton<PatchToolPage>();
                s.AddSingleton<SupportViewModel>();
                s.AddSingleton<SupportPage>();
                s.AddSingleton<SettingsViewModel>();
                s.AddSingleton<SettingsPage>();
                s.AddSingleton<PinoutViewModel>();
                s.AddSingleton<PinoutPage>();
                s.AddSingleton<AnaliseViewModel>();
                s.AddSingleton<AnaliseEcuPage>();
            })
            .Build();

        _host.Start();
        // Must come after the host is assigned and started, because Services dereferences _host.
        Services.GetRequiredService<WindowFlow>().ShowLogin();
    }

    /// <summary>
    /// Waits for the host stop (at most two seconds) before base.OnExit, since the dispatcher
    /// shuts down once this returns and would drop an awaited continuation.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        if (_host is not null)
        {
            _host.StopAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
            _host.Dispose();
        }
        base.OnExit(e);
    }

    private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show(e.Exception.Message, "WelsaVia - erro inesperado",
            MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking the exception handled keeps the application running after the message instead of
        // letting it terminate.
        e.Handled = true;
    }
}
