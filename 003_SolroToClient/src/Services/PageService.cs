using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Wpf.Ui;

namespace SolroTo.Client.Services;

/// <summary>Entrega à navegação a página registrada no host (App) para cada tipo.</summary>
public sealed class PageService(IServiceProvider services) : IPageService
{
    public FrameworkElement? GetPage(Type pageType) => services.GetService(pageType) as FrameworkElement;
}
