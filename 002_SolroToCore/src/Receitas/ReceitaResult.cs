namespace SolroTo.Core.Receitas;

/// <summary>Faixa da imagem modificada.</summary>
public sealed record FaixaAlterada(int Endereco, int Tamanho);

/// <summary>Resultado de aplicar uma receita num binário.</summary>
public sealed record ReceitaResultado(
    bool Sucesso,
    byte[]? Saida,
    int Aplicados,
    int Aplicaveis,
    int Total,
    int NaoEncontrados,
    int Celulas,
    double Cobertura,
    IReadOnlyList<FaixaAlterada> Faixas,
    IReadOnlyList<string> Linhas,
    string Mensagem);
