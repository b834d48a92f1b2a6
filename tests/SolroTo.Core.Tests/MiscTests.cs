using System.Security.Cryptography;
using System.Text;
using SolroTo.Core.Security;
using SolroTo.Core.Ui;
using SolroTo.Core.Validation;

namespace SolroTo.Core.Tests;

public class MiscTests
{
    [Fact]
    public void Cpf_and_cnpj_check_digits()
    {
        Assert.True(BrDocuments.IsValidCpfOrCnpj("529.982.247-25"));
        Assert.True(BrDocuments.IsValidCpfOrCnpj("11.222.333/0001-81"));
        Assert.False(BrDocuments.IsValidCpfOrCnpj("529.982.247-24"));
        Assert.False(BrDocuments.IsValidCpfOrCnpj("11.222.333/0001-80"));
        Assert.False(BrDocuments.IsValidCpf("111.111.111-11"));
        Assert.False(BrDocuments.IsValidCpfOrCnpj("1234"));
    }

    [Fact]
    public void Hardware_id_is_the_first_8_bytes_of_the_hash_in_four_groups()
    {
        var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("A|B||C")));

        Assert.Equal($"{hex[..4]}-{hex[4..8]}-{hex[8..12]}-{hex[12..16]}", HardwareId.Format("A|B||C"));
    }

    [Fact]
    public void Caber_shrinks_a_window_to_the_work_area_but_not_below_200()
    {
        Assert.Equal(new TamanhoJanela(1008, 752, 1000, 700), Tela.Caber(1200, 800, 1000, 700, 1024, 768));
        Assert.Equal(new TamanhoJanela(200, 200, 200, 150), Tela.Caber(900, 600, 400, 150, 100, 100));
    }

    [Fact]
    public void Tuning_tool_detector_patterns()
    {
        Assert.Matches(TuningToolDetector.StageKeywordRegex(), "Amarok_STG2");
        Assert.Matches(TuningToolDetector.OriginalFileRegex(), "gol_ori.bin");
        Assert.Matches(TuningToolDetector.BrandKeywordRegex(), "Brasil Remap gol");
        Assert.Matches(TuningToolDetector.EmissionKeywordRegex(), "gol cat off");
        Assert.DoesNotMatch(TuningToolDetector.EmissionKeywordRegex(), "category");
    }
}
