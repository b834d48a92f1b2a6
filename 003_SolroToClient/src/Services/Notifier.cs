/*
 * Turns error, info and success notices into snackbar messages through the injected
 * ISnackbarService, each shown for five seconds with no icon and coloured by its kind; these
 * methods take the message first, while Show takes the title first.
 */
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Services;

/// <summary>Avisos para o usuário, pela barra de mensagens da janela principal.</summary>
public sealed class Notifier(ISnackbarService snackbar)
{
    private static readonly TimeSpan Duration = TimeSpan.FromSeconds(5);

    public void Error(string message, string title) =>
        snackbar.Show(title, message, ControlAppearance.Danger, null, Duration);

    public void Info(string message, string title) =>
        snackbar.Show(title, message, ControlAppearance.Info, null, Duration);

    public void Success(string message, string title) =>
        snackbar.Show(title, message, ControlAppearance.Success, null, Duration);
}
