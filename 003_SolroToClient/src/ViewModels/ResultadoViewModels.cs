using SolroTo.Core.Analise;

namespace SolroTo.Client.ViewModels;

/// <summary>Uma linha de ficha técnica: rótulo, valor e (opcional) selo de destaque.</summary>
public sealed record LinhaFicha(string Rotulo, string Valor, string? Selo = null, string CorSelo = "#FF546E7A");

/// <summary>Linha do histórico de solicitações, já com a apresentação pronta pro XAML.</summary>
public sealed record SolicitacaoView(SolicitacaoResumo Dados)
{
    /// <summary>
    /// Converts the stored time to local time before formatting.
    /// </summary>
    public string Quando => Dados.Criada.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
    public bool Pronto => Dados.Status == "Pronto";
    public bool Recusado => Dados.Status == "Recusado";
    /// <summary>
    /// Status match is exact and case-sensitive; any unknown value falls back to the same grey used
    /// as the default badge colour.
    /// </summary>
    public string CorStatus => Dados.Status switch
    {
        "Pronto" => "#FF2E7D32",
        "Recusado" => "#FFC62828",
        "Em análise" => "#FF00897B",
        _ => "#FF546E7A"
    };
}
