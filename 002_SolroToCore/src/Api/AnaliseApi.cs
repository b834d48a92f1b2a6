using SolroTo.Core.Analise;

namespace SolroTo.Core.Api;

/// <summary>Análise do arquivo da ECU e o pedido de arquivo original/desbloqueado no servidor.</summary>
public sealed class AnaliseApi
{
    private readonly ApiClient _api;

    public AnaliseApi(ApiClient api)
    {
        _api = api;
    }

    /// <summary>
    /// Envia o texto do arquivo da ECU para ser analisado no servidor.
    /// </summary>
    public Task<AnaliseResposta> AnalisarAsync(string texto, CancellationToken ct = default) =>
        _api.PostAsync<AnaliseRequest, AnaliseResposta>(
            "api/ecu/analise",
            new AnaliseRequest(texto),
            ct);

    /// <summary>Abre o pedido.</summary>
    public Task<SolicitacaoResumo> SolicitarAsync(NovaSolicitacao pedido, CancellationToken ct = default) =>
        _api.PostAsync<NovaSolicitacao, SolicitacaoResumo>("api/arquivos/solicitacoes", pedido, ct);

    /// <summary>Seus pedidos.</summary>
    public Task<List<SolicitacaoResumo>> ListarAsync(CancellationToken ct = default) =>
        _api.GetAsync<List<SolicitacaoResumo>>("api/arquivos/solicitacoes", ct);

    /// <summary>Pega o arquivo de um pedido.</summary>
    public Task<byte[]> BaixarAsync(string id, IProgress<double>? progresso = null, CancellationToken ct = default) =>
        _api.GetBytesAsync($"api/arquivos/solicitacoes/{Uri.EscapeDataString(id)}/arquivo", progresso, ct);

    /// <summary>
    /// Downloaded with no progress reporting, unlike BaixarAsync.
    /// </summary>
    public Task<byte[]> FotoAsync(string id, CancellationToken ct = default) =>
        _api.GetBytesAsync($"api/ecu/fotos/{Uri.EscapeDataString(id)}", ct: ct);
}
