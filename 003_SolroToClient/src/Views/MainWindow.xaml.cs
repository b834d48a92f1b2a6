/*
 * Shell window. It drops the patch-tool entry from the navigation menu, wires the navigation
 * control and snackbar presenter into the shared services, opens the dashboard once loaded, and
 * shuts the application down when closed.
 */
using System.Linq;
using SolroTo.Client.Views.Pages;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views;

public partial class MainWindow : FluentWindow
{
    public MainWindow(IPageService pages, INavigationService navigation, ISnackbarService snackbar)
    {
        InitializeComponent();
        this.CaberNaTela();

        // Patch por arquivo saiu da navegação principal; a página fica disponível no código.
        var patchTool = System.Linq.Enumerable.OfType<NavigationViewItem>(RootNavigation.MenuItems)
            .FirstOrDefault(i => i.TargetPageType == typeof(PatchToolPage));
        // If no menu item targets PatchToolPage, the menu is left unchanged.
        if (patchTool is not null) RootNavigation.MenuItems.Remove(patchTool);

        RootNavigation.SetPageService(pages);
        navigation.SetNavigationControl(RootNavigation);
        snackbar.SetSnackbarPresenter(SnackbarPresenter);

        Loaded += (_, _) => RootNavigation.Navigate(typeof(DashboardPage));
        Closed += (_, _) => System.Windows.Application.Current.Shutdown();
    }
}
