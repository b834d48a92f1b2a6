using System.Windows;
using SolroTo.Core.Ui;

namespace SolroTo.Client.Views;

/// <summary>Acomoda uma janela à resolução atual — em telas pequenas as janelas ficam
/// menores para não sair da área útil.</summary>
public static class JanelaNaTela
{
    /// <summary>Dimensiona a janela a caber na área útil do monitor (regra em
    /// <see cref="Tela.Caber"/>).</summary>
    public static void CaberNaTela(this Window janela)
    {
        var area = SystemParameters.WorkArea; // já desconta a barra de tarefas
        // The current size and minimum size both go into the rule, along with the work area.
        var caber = Tela.Caber(janela.Width, janela.Height, janela.MinWidth, janela.MinHeight,
                               area.Width, area.Height);
        // The minimums are set before the size so that a minimum larger than the new size cannot
        // override it.
        janela.MinWidth = caber.LarguraMinima;
        janela.MinHeight = caber.AlturaMinima;
        janela.Width = caber.Largura;
        janela.Height = caber.Altura;
    }
}
