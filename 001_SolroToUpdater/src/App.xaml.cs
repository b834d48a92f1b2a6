using System.Windows;

namespace SolroTo.Updater
{
    /// <summary>Lógica de interação para App.xaml</summary>
    public partial class App : Application
    {
    }
}
