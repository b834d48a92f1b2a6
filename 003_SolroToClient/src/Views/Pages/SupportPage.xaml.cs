using System;
using System.Windows;
using System.Windows.Controls;
using SolroTo.Client.ViewModels;
using SolroTo.Core;

namespace SolroTo.Client.Views.Pages;

public partial class SupportPage : Page
{
    /// <summary>
    /// Scrolls to the newest message whenever one is added or the list is reset; deferring via
    /// BeginInvoke lets layout include the new item before scrolling.
    /// </summary>
    public SupportPage(SupportViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // Reloads on each visit, so support data can be newer than what was shown before:
        // Activate loads the list and starts the chat polling. Activate and Deactivate follow
        // page navigation, so they may run more than once per instance.
        Loaded += (_, _) => vm.Activate();
        Unloaded += (_, _) => vm.Deactivate();
        vm.Messages.CollectionChanged += (_, e) =>
        {
            // Rola até a última mensagem (nova ou inicial).
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                Dispatcher.BeginInvoke(new Action(() => MessagesScroll.ScrollToEnd()));
        };
    }
}
