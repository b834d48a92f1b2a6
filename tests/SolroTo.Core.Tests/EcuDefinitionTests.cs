using SolroTo.Core.Ecu;

namespace SolroTo.Core.Tests;

public class EcuDefinitionTests
{
    private static string Json(string option = """{"name":"Stage1","description":"Mais torque","price":149.9,"steps":[{"address":16,"write":"01"}]}""",
        string checksum = """{"type":"CRC32","start":0,"end":-4,"storeAt":-4}""") => $$"""
        {"id":"edc17c64","fileSize":32768,"identify":[{"address":0,"hexBytes":"7C ?? 01"}],
         "checksum":{{checksum}},"options":[{{option}}]}
        """;

    [Fact]
    public void A_valid_definition_parses()
    {
        var def = EcuDefinitionLoader.Parse(Json());

        Assert.Equal(("edc17c64", 32768L, 149.9m), (def.Id, def.FileSize, def.Options[0].Price));
        Assert.Equal((0L, 32764L, 32764L), Checksums.Resolve(def.Checksum!, def.FileSize));
    }

    [Fact]
    public void Emissions_immobiliser_and_airbag_options_are_refused()
    {
        foreach (var name in new[] { "EGR off", "Immo off", "Airbag reset" })
        {
            var ex = Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.Parse(
                Json($$"""{"name":"{{name}}","description":"","price":0,"steps":[{"address":1,"write":"00"}]}""")));
            Assert.Contains("recusada", ex.Message);
        }
    }

    [Fact]
    public void Checksums_outside_the_file_and_unknown_types_are_refused()
    {
        Assert.Contains("faixa", Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.Parse(
            Json(checksum: """{"type":"sum16","start":0,"end":40000,"storeAt":0}"""))).Message);
        Assert.Contains("endereço", Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.Parse(
            Json(checksum: """{"type":"sum32","start":0,"end":100,"storeAt":-2}"""))).Message);
        Assert.Contains("não suportado", Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.Parse(
            Json(checksum: """{"type":"md5","start":0,"end":100,"storeAt":0}"""))).Message);
    }

    [Fact]
    public void A_conflict_with_an_unknown_option_is_refused()
    {
        var ex = Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.Parse(Json(
            """{"name":"Stage2","description":"","price":0,"steps":[{"address":1,"write":"00"}],"conflictsWith":["Stage9"]}""")));

        Assert.Contains("Stage9", ex.Message);
    }

    [Fact]
    public void A_folder_warns_about_a_bad_file_and_refuses_repeated_ids()
    {
        var dir = UpdateTests.Temp();
        File.WriteAllText(Path.Combine(dir, "a.json"), Json());
        File.WriteAllText(Path.Combine(dir, "b.json"), "{ nada");
        var warnings = new List<string>();

        Assert.Single(EcuDefinitionLoader.LoadFolder(dir, warnings.Add));
        Assert.StartsWith("b.json: JSON inválido", Assert.Single(warnings));

        File.WriteAllText(Path.Combine(dir, "c.json"), Json().Replace("edc17c64", "EDC17C64"));
        Assert.Throws<EcuDefinitionException>(() => EcuDefinitionLoader.LoadFolder(dir));
    }
}
