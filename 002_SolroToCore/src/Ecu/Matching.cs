using SolroTo.Core.Models;

namespace SolroTo.Core.Ecu;

/// <summary>Nível de acerto entre a assinatura do arquivo e um modelo do banco.</summary>
public enum MatchLevel
{
    /// <summary>
    /// Values rise with match strength, so levels can be ordered numerically.
    /// </summary>
    None = 0,
    Medium = 1,
    High = 2,
    Exact = 3,
}

/// <summary>
/// Situação de uma opção do catálogo frente ao arquivo do cliente.
/// </summary>
public enum OptionStatus
{
    Applicable,
    Relocated,
    AlreadyApplied,
    NotApplicable,
}
