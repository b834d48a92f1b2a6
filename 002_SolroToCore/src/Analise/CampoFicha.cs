namespace SolroTo.Core.Analise;

/// <summary>
/// Campo lido de uma ficha, com o valor e a origem de onde veio.
/// </summary>
public sealed record CampoFicha(string Valor, string Origem);
