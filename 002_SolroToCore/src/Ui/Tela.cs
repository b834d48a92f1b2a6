namespace SolroTo.Core.Ui;

/// <summary>Cálculo puro do tamanho de uma janela para caber na tela.</summary>
/// <param name="Largura">Largura desejada em pixels de tela.</param>
/// <param name="Altura">Altura desejada em pixels de tela.</param>
/// <param name="LarguraMinima">Largura mínima em pixels de tela.</param>
/// <param name="AlturaMinima">Altura mínima em pixels de tela.</param>
public readonly record struct TamanhoJanela(
    double Largura, double Altura, double LarguraMinima, double AlturaMinima);

/// <summary>
/// Função pura que descobre o tamanho de uma janela para caber na tela.
/// </summary>
public static class Tela
{
    /// <summary>Folga mantida entre a janela e a borda útil da tela.</summary>
    public const double Folga = 16;

    /// <summary>
    /// Encolhe largura, altura e mínimos para caberem em uma área útil.
    /// O tamanho máximo nunca fica abaixo de 200, para proteger telas minúsculas.
    /// O mínimo nunca supera o tamanho encaixado.
    /// </summary>
    /// <param name="largura">Largura desejada.</param>
    /// <param name="altura">Altura desejada.</param>
    /// <param name="larguraMinima">Largura mínima desejada.</param>
    /// <param name="alturaMinima">Altura mínima desejada.</param>
    /// <param name="larguraUtil">Largura útil disponível.</param>
    /// <param name="alturaUtil">Altura útil disponível.</param>
    public static TamanhoJanela Caber(double largura, double altura, double larguraMinima, double alturaMinima, double larguraUtil, double alturaUtil)
    {
        var maxLargura = Math.Max(200, larguraUtil - Folga);
        var maxAltura = Math.Max(200, alturaUtil - Folga);
        var larguraEncaixada = Math.Min(largura, maxLargura);
        var alturaEncaixada = Math.Min(altura, maxAltura);
        return new(
            larguraEncaixada,
            alturaEncaixada,
            Math.Min(larguraMinima, larguraEncaixada),
            Math.Min(alturaMinima, alturaEncaixada));
    }
}
