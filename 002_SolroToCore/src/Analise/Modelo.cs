using System.Text.Json.Serialization;

namespace SolroTo.Core.Analise;

/// <summary>Opção de compra detectada no bloco "Opcoes de compra da ECU".</summary>
public sealed record OpcaoFicha(string Nome, string Descricao, decimal Preco);

/// <summary>Uma linha da seção "Fontes de consulta" da ficha (título + link).</summary>
public sealed record FonteFicha(string Titulo, string Url);

/// <summary>
/// Ficha que se monta quando atendemos a ECU: campos extraídos do texto colado + metadados
/// opcionais preenchidos depois pelo dono do catálogo (família, motor, ano, combustível) para
/// ampliar o reconhecimento futuro.
/// </summary>
public sealed record FichaEcu(
    bool Atendemos,
    string? EcuId,
    CampoFicha Fabricante,
    CampoFicha Familia,
    CampoFicha Hardware,
    CampoFicha Software,
    CampoFicha Marca,
    CampoFicha Modelo,
    CampoFicha Motor,
    CampoFicha Ano,
    CampoFicha Combustivel,
    IReadOnlyList<OpcaoFicha> Opcoes,
    string? PinoutId,
    bool TemFoto,
    IReadOnlyList<FonteFicha> Fontes,
    IReadOnlyList<string> Avisos);

/// <summary>Pedido de análise: o bloco de texto exatamente como veio da tabela de preços.</summary>
public sealed record AnaliseRequest(string Texto);

/// <summary>Resposta da análise: os dados lidos do texto + a ficha pronta para o dono preencher.</summary>
public sealed record AnaliseResposta(DadosColados Dados, FichaEcu Ficha);

/// <summary>
/// Uma solicitação (SC) de leitura de ECU que a gente ainda não atende. Toda ECU nova nasce da conversa com
/// o dono do catálogo — esta é a unidade dessa conversa.
/// </summary>
public sealed record NovaSolicitacao(string Texto, string? Email, string? Observacao, FichaEcu? Ficha);

/// <summary>Estados de uma solicitação no acompanhamento.</summary>
public static class StatusSolicitacao
{
    /// <summary>
    /// Statuses are plain strings rather than an enum, so the stored text is the value itself;
    /// renaming a constant, including the accent in "Em análise", changes what existing requests
    /// must match.
    /// </summary>
    public const string Novo = "Novo";
    public const string EmAnalise = "Em análise";
    public const string Pronto = "Pronto";
    public const string Recusado = "Recusado";

    public static readonly string[] Todos = { Novo, EmAnalise, Pronto, Recusado };
}
