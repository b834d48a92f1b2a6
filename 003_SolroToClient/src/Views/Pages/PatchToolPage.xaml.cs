/*
 * Only sets the patch-tool view model as the page's data context.
 */
using System.Windows.Controls;
using SolroTo.Client.ViewModels;

namespace SolroTo.Client.Views.Pages;

public partial class PatchToolPage : Page
{
    public PatchToolPage(PatchToolViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
