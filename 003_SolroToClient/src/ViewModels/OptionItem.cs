using CommunityToolkit.Mvvm.ComponentModel;
using SolroTo.Core.Models;

namespace SolroTo.Client.ViewModels;

/// <summary>
/// Uma opção do catálogo com a seleção do cliente por cima.
/// </summary>
public sealed partial class OptionItem : ObservableObject
{
    public OptionItem(SessionOption o) => Update(o);

    public string Name { get; private set; } = "";
    public string Description { get; private set; } = "";
    public bool Available { get; private set; } = true;

    // Preço e situação vêm do servidor.
    public decimal Price { get; private set; }
    public string? Note { get; private set; }

    /// <summary>
    /// Any price above zero counts as paid; zero shows "Sem custo".
    /// </summary>
    public bool IsPaid => Price > 0m;

    /// <summary>
    /// Always formatted in pt-BR currency, whatever the machine's culture.
    /// </summary>
    public string PriceText => Price > 0m
        ? Price.ToString("C", new System.Globalization.CultureInfo("pt-BR"))
        : "Sem custo";

    /// <summary>Precisa ser comprada e ainda não foi.</summary>
    public bool NeedsPurchase => Available && IsPaid && !Purchased;

    [ObservableProperty]
    private bool _purchased;

    /// <summary>
    /// NeedsPurchase is derived, so it must be raised whenever Purchased changes.
    /// </summary>
    partial void OnPurchasedChanged(bool value) => OnPropertyChanged(nameof(NeedsPurchase));

    /// <summary>Atualiza a partir da opção vinda do servidor.</summary>
    public void Update(SessionOption o)
    {
        Name = o.Name;
        Description = o.Description;
        Price = o.Price;
        // Setting Purchased raises NeedsPurchase through OnPurchasedChanged, but Price and
        // Available change too, so it is raised again below.
        Purchased = o.Purchased;
        Available = o.Available;
        Note = o.Note;

        // Opção que o servidor recusou não fica marcada para montar o pacote.
        if (!Available)
            IsSelected = false;

        // Name, Description and Price are raised here too, with the texts derived from the price.
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(Price));
        OnPropertyChanged(nameof(IsPaid));
        OnPropertyChanged(nameof(PriceText));
        OnPropertyChanged(nameof(NeedsPurchase));
        OnPropertyChanged(nameof(Available));
        OnPropertyChanged(nameof(Note));
    }

    [ObservableProperty]
    private bool _isSelected;
}
