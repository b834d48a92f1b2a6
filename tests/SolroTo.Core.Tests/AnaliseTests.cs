/*
 * Checks two things: that EcuTextParser pulls software, hardware, VAG part numbers, ECU names and
 * the VIN with its brand and year out of pasted text, with separators stripped; and that Vins.Ano
 * reads the model year from the VIN's tenth character.
 */
using SolroTo.Core.Analise;

namespace SolroTo.Core.Tests;

public class AnaliseTests
{
    [Fact]
    public void Parse_separates_codes_and_the_vin()
    {
        var dados = EcuTextParser.Parse(
            "ECU: Bosch EDC17C64 HW: 0281 017 945 SW: 1037-541-778 Peça 03L 906 018 AB EV_ECM20TDI01103L906018AB chassi 9BWZZZ377AT004251");

        Assert.Equal(["1037541778"], dados.Softwares);
        Assert.Equal(["0281017945"], dados.Hardwares);
        Assert.Equal(["03L906018AB"], dados.PecasVag);
        Assert.Contains("EDC17C64", dados.Ecus);
        Assert.Equal(("9BWZZZ377AT004251", "Volkswagen", 2010), (dados.Vin, dados.VinMarca, dados.VinAno));
        Assert.False(EcuTextParser.Parse("nada aqui").TemDados);
    }

    [Fact]
    public void Ano_takes_the_latest_30_year_cycle_not_past_next_year()
    {
        // R stands for 1994 or 2024 and Y for 2000 or 2030; with 2025 given, the latest year not
        // beyond 2026 is chosen.
        Assert.Equal(2024, Vins.Ano("9BWZZZ377RT004251", 2025));
        Assert.Equal(2000, Vins.Ano("9BWZZZ377YT004251", 2025));
        Assert.Null(Vins.Ano("9BWZZZ3770T004251", 2025));
        Assert.Null(Vins.Ano("9BW", 2025));
    }
}
