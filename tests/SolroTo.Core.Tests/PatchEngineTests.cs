using SolroTo.Core.Binary;

namespace SolroTo.Core.Tests;

public class PatchEngineTests
{
    private static readonly byte[] Data = [0x00, 0xAA, 0xBB, 0x00, 0xAA, 0xBB, 0x11, 0x22];

    private static PatchResult Apply(params PatchStep[] steps) =>
        PatchEngine.Apply(Data, new PatchFile("p", "", null, steps));

    [Fact]
    public void A_patch_file_applies_its_steps_to_a_copy()
    {
        var patch = PatchFile.Load("""
            {"name":"Stage1","description":"teste","expectedFileSize":8,
             "steps":[{"find":"AA BB","occurrence":1,"offset":1,"expect":"BB","write":"CC"},
                      {"address":6,"write":"33 44"}]}
            """);

        var result = PatchEngine.Apply(Data, patch);

        Assert.True(result.Success);
        Assert.Equal([0x00, 0xAA, 0xBB, 0x00, 0xAA, 0xCC, 0x33, 0x44], result.Output);
        Assert.Equal("Gravado em 0x5.", result.Steps[0].Message);
        Assert.Equal(0xBB, Data[5]);
    }

    [Fact]
    public void A_negative_occurrence_writes_every_match_and_wildcards_match_any_byte()
    {
        var result = Apply(new PatchStep("?? BB", null, 0, null, "01 02", Occurrence: -1));

        Assert.Equal([1L, 4L], result.Steps[0].Addresses);
        Assert.Equal([0x00, 0x01, 0x02, 0x00, 0x01, 0x02, 0x11, 0x22], result.Output);
    }

    [Fact]
    public void An_address_step_adds_its_offset()
    {
        var result = Apply(new PatchStep(null, 4, 2, null, "FF"));

        Assert.Equal([6L], result.Steps[0].Addresses);
        Assert.Equal(0xFF, result.Output[6]);
    }

    [Fact]
    public void Failures_return_the_input_unchanged()
    {
        var mismatch = Apply(new PatchStep(null, 6, 0, null, "55"), new PatchStep(null, 0, 0, "01", "02"));
        var wrongSize = PatchEngine.Apply(Data, new PatchFile("p", "", 9, [new PatchStep(null, 0, 0, null, "01")]));
        var missing = Apply(new PatchStep("DE AD", null, 0, null, "00"));
        var tooFew = Apply(new PatchStep("AA", null, 0, null, "00", Occurrence: 2));
        var outside = Apply(new PatchStep(null, 7, 0, null, "00 00"));

        Assert.False(mismatch.Success);
        Assert.Same(Data, mismatch.Output);
        Assert.Contains("não conferem", mismatch.Steps[1].Message);
        Assert.Equal((false, -1), (wrongSize.Success, wrongSize.Steps[0].StepIndex));
        Assert.Same(Data, wrongSize.Output);
        Assert.Equal("Padrão não encontrado.", missing.Steps[0].Message);
        Assert.Contains("2 ocorrências", tooFew.Steps[0].Message);
        Assert.Contains("fora do arquivo", outside.Steps[0].Message);
    }

    [Fact]
    public void Bad_patterns_are_reported_not_thrown()
    {
        foreach (var bad in new[] { "", "ABC", "GG", "A?" })
            Assert.Throws<FormatException>(() => BytePattern.Parse(bad));
        Assert.Throws<FormatException>(() => BytePattern.ParseExact("AA ??"));

        var result = Apply(new PatchStep("AA", null, 0, null, "??"));
        Assert.Equal((false, 0), (result.Success, result.Steps[0].StepIndex));
        Assert.Equal([1], BytePattern.Parse("AA ??").FindAll(Data, 1));
    }
}
