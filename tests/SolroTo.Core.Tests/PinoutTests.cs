using SolroTo.Core.Pinouts;

namespace SolroTo.Core.Tests;

public class PinoutTests
{
    [Fact]
    public void LoadFolder_reads_each_unit_and_Match_finds_it_by_alias()
    {
        var root = UpdateTests.Temp();
        var me75 = Directory.CreateDirectory(Path.Combine(root, "Bosch ME7.5")).FullName;
        File.WriteAllText(Path.Combine(me75, "info.txt"),
            "ECU: ME7.5\nFabricante: Bosch\nFonte: bancada própria\nApelidos: ME 7.5.10\nVeículos: Gol, Polo\nVerificado: sim\nCategoria: flex\n");
        File.WriteAllText(Path.Combine(me75, "conector-a.csv"), "Pino;Função;Cor;Sinal\n1;Alimentação;vermelho;+12V\n2;CAN alto;;can h\n3;Livre;;xyz\n");
        File.WriteAllBytes(Path.Combine(me75, "conector-a.png"), [1]);
        File.WriteAllBytes(Path.Combine(me75, "bancada.jpg"), [1]);
        File.WriteAllText(Path.Combine(me75, "ligacao.txt"), "# comentário\nLigue o 12V no pino 1\n! Não inverta o GND\n");
        Directory.CreateDirectory(Path.Combine(root, "_modelo"));
        Directory.CreateDirectory(Path.Combine(root, "sem-info"));
        var warnings = new List<string>();

        var unit = Assert.Single(PinoutLoader.LoadFolder(root, warnings.Add));

        Assert.Equal("sem-info: falta o info.txt.", Assert.Single(warnings));
        Assert.Equal(("bosch-me7-5", "Motor gasolina", true), (unit.Id, unit.Category, unit.Verified));
        Assert.Equal(["ME7.5", "ME 7.5.10"], unit.Aliases);
        Assert.Equal(["Gol", "Polo"], unit.Vehicles);
        var connector = Assert.Single(unit.Connectors);
        Assert.Equal(("Conector A", "conector-a.png"), (connector.Name, connector.Image));
        Assert.Equal(["+12V", "CAN-H", "OUTRO"], connector.Pins.Select(p => p.Signal));
        Assert.Equal(["Ligue o 12V no pino 1"], unit.BenchSteps);
        Assert.Equal(["Não inverta o GND"], unit.Warnings);
        Assert.Equal(["bancada.jpg", "conector-a.png"], unit.Images);
        Assert.Same(unit.Id, PinoutLoader.Match([unit.ToSummary()], "Bosch ME 7.5.10 VW")!.Id);
        Assert.Null(PinoutLoader.Match([unit.ToSummary()], "EDC17"));
    }

    [Fact]
    public void A_unit_without_a_source_or_with_repeated_pins_is_refused()
    {
        var dir = UpdateTests.Temp();
        File.WriteAllText(Path.Combine(dir, "info.txt"), "ECU: EDC17\n");
        Assert.Contains("Fonte", Assert.Throws<PinoutException>(() => PinoutLoader.LoadOne(dir)).Message);

        File.WriteAllText(Path.Combine(dir, "info.txt"), "ECU: EDC17\nFonte: manual\n");
        File.WriteAllText(Path.Combine(dir, "a.csv"), "Pin,Function\nA1,x\na1,y\n");
        Assert.Contains("repetido", Assert.Throws<PinoutException>(() => PinoutLoader.LoadOne(dir)).Message);
    }
}
