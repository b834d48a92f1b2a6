/*
 * Only sets the tuning view model as data context; no load action runs here.
 */
using System.Windows.Controls;
using SolroTo.Client.ViewModels;
using SolroTo.Core.Api;

namespace SolroTo.Client.Views.Pages;

public partial class TuningPage : Page
{
    public TuningPage(TuningViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
