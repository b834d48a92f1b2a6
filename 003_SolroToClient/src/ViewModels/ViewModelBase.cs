using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using SolroTo.Client.Services;
using SolroTo.Core.Api;

namespace SolroTo.Client.ViewModels;

/// <summary>Base das telas: avisos pelo Notifier e IsBusy enquanto uma chamada roda.</summary>
public abstract partial class ViewModelBase : ObservableObject
{
    protected ViewModelBase(Notifier notifier)
    {
        Notifier = notifier;
    }

    public Notifier Notifier { get; }

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Runs the action with IsBusy set; server errors and an unreachable server are shown
    /// instead of thrown.
    /// </summary>
    protected async Task RunAsync(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action();
        }
        catch (ApiException ex)
        {
            Notifier.Error(ex.Message, "Ops");
        }
        catch (HttpRequestException)
        {
            Notifier.Error("Servidor indisponível. Verifique sua conexão.", "Sem conexão");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
