using System.Buffers.Binary;
using SolroTo.Core.Receitas;

namespace SolroTo.Core.Tests;

public class ReceitaTests
{
    private static readonly int[] Xs = [1000, 2000, 3000, 4000], Ys = [10, 20, 30];

    /// <summary>A 4x3 map with header (nx, ny), axes and data, all little-endian u16.</summary>
    private static byte[] File(int at, double factor = 1.0)
    {
        var b = new byte[2048];
        void W(int i, int v) => BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(at + 2 * i), (ushort)v);
        W(0, 4); W(1, 3);
        for (var i = 0; i < 4; i++) W(2 + i, Xs[i]);
        for (var i = 0; i < 3; i++) W(6 + i, Ys[i]);
        for (var i = 0; i < 12; i++) W(9 + i, (int)Math.Round((500 + 10 * i) * factor));
        return b;
    }

    private static int Cell(byte[] b, int at, int i) => BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(at + 18 + 2 * i));

    [Fact]
    public void A_recipe_from_an_ori_mod_pair_applies_to_a_file_whose_maps_moved()
    {
        var receita = ReceitaMotor.Extrair(File(0x100), File(0x100, 1.1), "Stage1");
        var alvo = File(0x300);

        var resultado = ReceitaMotor.Aplicar(receita, alvo);

        Assert.Equal("000100", Assert.Single(receita.Mapas).Addr);
        Assert.True(resultado.Sucesso, resultado.Mensagem);
        Assert.Equal(1.0, resultado.Cobertura);
        Assert.Equal(550, Cell(resultado.Saida!, 0x300, 0));
        Assert.Equal(500, Cell(alvo, 0x300, 0));
    }

    [Fact]
    public void A_file_without_the_recipes_maps_is_refused()
    {
        var receita = ReceitaMotor.Extrair(File(0x100), File(0x100, 1.1), "Stage1");

        var resultado = ReceitaMotor.Aplicar(receita, new byte[2048]);

        Assert.False(resultado.Sucesso);
        Assert.Null(resultado.Saida);
        Assert.StartsWith("RECUSADO", resultado.Mensagem);
    }

    [Fact]
    public void Ler_reads_back_ParaJson_and_rejects_inconsistent_sizes()
    {
        var receita = ReceitaMotor.Extrair(File(0x100), File(0x100, 1.1), "Stage1 álcool", new Dictionary<int, int> { [0x100] = 600 });

        var json = receita.ParaJson();
        var lida = Receita.Ler(json);

        Assert.Contains("álcool", json);
        Assert.Equal((600, 0x100), (lida.Mapas[0].LimiteMax, lida.Mapas[0].Endereco));
        Assert.Equal(receita.Mapas[0].Proporcao, lida.Mapas[0].Proporcao);
        Assert.Throws<FormatException>(() => Receita.Ler(json.Replace("\"nx\": 4", "\"nx\": 5")));
    }
}
