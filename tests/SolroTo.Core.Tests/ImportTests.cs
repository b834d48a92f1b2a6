using System.Text;
using SolroTo.Core.Ecu;
using SolroTo.Core.Import;

namespace SolroTo.Core.Tests;

public class ImportTests
{
    private static byte[] Image(string text = "")
    {
        var bytes = new byte[256 * 1024];
        Array.Fill(bytes, (byte)0x50);
        Encoding.Latin1.GetBytes(text).CopyTo(bytes, 1000);
        return bytes;
    }

    private static string Write(string root, string relative, byte[] bytes)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    [Fact]
    public void Scan_keeps_candidate_images_and_reads_them()
    {
        var root = UpdateTests.Temp();
        Write(root, "Amarok/ori_amarok.bin", Image("\0 10SW123456 \0 EDC17C64 \0 03L906018AB \0"));
        Write(root, "Amarok/Stage1 EGR off.bin", Image());
        Write(root, "Amarok/leitura.ori", Image());
        Write(root, "Amarok/pequeno.bin", new byte[1000]);
        Write(root, "Amarok/notas.txt", Image());
        Write(root, "Amarok/eeprom.bin", Image());
        Write(root, "Airbag/modulo.bin", Image());

        var files = FlashScanner.Scan(root).OrderBy(f => f.Path).ToList();

        Assert.Equal(["leitura.ori", "ori_amarok.bin", "Stage1 EGR off.bin"], files.Select(f => Path.GetFileName(f.Path)));
        Assert.Equal((true, FileRole.Original), (files[0].NamedOri, files[0].Role));
        var ori = files[1];
        Assert.Equal(("10SW123456", "EDC17C64", "03L906018AB"), (ori.Software, ori.EcuFamily, ori.PartNumber));
        Assert.Equal((true, FileRole.Original), (ori.NamedOri, ori.Role));
        Assert.Equal((FileRole.Modified, "EGR"), (files[2].Role, files[2].BlockedByName));
    }

    [Fact]
    public void Classify_tells_apart_copies_other_files_deactivations_and_tuning()
    {
        var ori = new byte[4096];
        Array.Fill(ori, (byte)0x50);
        ori[100] = 0x01;
        byte[] Mod(Action<byte[]> change) { var m = (byte[])ori.Clone(); change(m); return m; }

        Assert.Equal("idêntico ao ORI", ModClassifier.Classify(ori, Mod(_ => { })).Reason);
        Assert.Equal("tamanho diferente do ORI", ModClassifier.Classify(ori, new byte[10]).Reason);
        Assert.Contains("não parece derivado", ModClassifier.Classify(ori, Mod(m => Array.Fill(m, (byte)0x60, 0, 500))).Reason);
        Assert.Contains("01→00", ModClassifier.Classify(ori, Mod(m => m[100] = 0)).Reason);
        Assert.Contains("zerada", ModClassifier.Classify(ori, Mod(m => Array.Fill(m, (byte)0, 200, 8))).Reason);
        var tuned = ModClassifier.Classify(ori, Mod(m => { m[300] = 0x58; m[301] = 0x58; }));
        Assert.True(tuned.Accepted);
        Assert.Equal(2, tuned.ChangedBytes);
        Assert.True(tuned.MedianChangePercent > 0);
    }

    [Fact]
    public void Report_and_vehicle_tables_read_back_what_was_written()
    {
        var dir = UpdateTests.Temp();
        var row = new ReportRow("10SW123456", "amarok", "EDC17C64", 262144, "stage1.bin", @"C:\banco", "Modified",
            "aceito", "ok; revisado", "Stage1", 1.25, 8.5);
        var vehicle = new VehicleMeta { Variant = "amarok", Software = "10SW123456", Manufacturer = "Volkswagen",
            Model = "Amarok", Engine = "3.0 V6", Year = "2017", Prices = "Stage1=149,90|Stage2=0" };

        Csv.WriteReport(Path.Combine(dir, "r.csv"), [row]);
        Csv.WriteVehicles(Path.Combine(dir, "v.csv"), [vehicle]);

        Assert.Equal(row with { Reason = "ok, revisado" }, Assert.Single(Csv.ReadReport(Path.Combine(dir, "r.csv"))));
        var read = Csv.ReadVehicles(Path.Combine(dir, "v.csv"))["AMAROK"];
        Assert.Equal(("Amarok", "3.0 V6", "Stage1=149,90|Stage2=0"), (read.Model, read.Engine, read.Prices));
    }

    [Fact]
    public void Organize_builds_the_bank_and_ReadInfo_reads_its_prices_back()
    {
        var src = UpdateTests.Temp();
        var dest = UpdateTests.Temp();
        Write(src, "ori.bin", [1]);
        Write(src, "stage1.bin", [2]);
        Write(src, "stage1-b.bin", [3]);
        ReportRow Row(string status, string file, string option) =>
            new("10SW123456", "amarok", "", 1, file, src, "", status, "", option, 0, 0);
        var def = new EcuDefinition
        {
            Id = "amarok",
            Options = [new OptionDefinition { Name = "Stage1", Price = 100 }, new OptionDefinition { Name = "Stage2", Price = 200 }],
        };
        // A definition whose options list is null passes Validate and still gets its ORI folder.
        var bare = EcuDefinitionLoader.Parse("""{"id":"gol","fileSize":1,"identify":[{"address":0,"hexBytes":"01"}],"options":null}""");
        var meta = new VehicleMeta { Manufacturer = "Volkswagen", Model = "Amarok", Engine = "3.0", Software = "10SW123456", Prices = "Stage1=149,90|Stage2=x" };

        var result = BancoOrganizer.Organize([Row("ORI", "ori.bin", ""), Row("aceito", "stage1.bin", "Stage1"),
            Row("aceito", "stage1-b.bin", "Stage1"), Row("recusado", "x.bin", "Stage2"), Row("ORI", "ori.bin", "") with { Variant = "gol" }],
            [bare, def], new Dictionary<string, VehicleMeta> { ["amarok"] = meta }, dest);

        var folder = Path.Combine(dest, "Volkswagen", "Amarok 3.0", "10SW123456");
        Assert.Equal((2, 3, folder), (result.Vehicles, result.Files, result.Folders[1]));
        Assert.True(File.Exists(Path.Combine(dest, "A definir", "Modelo a definir", "GOL", "info.txt")));
        Assert.Equal(["info.txt", "ori.bin", "stage1.bin"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        Assert.Equal([2], File.ReadAllBytes(Path.Combine(folder, "stage1.bin")));
        var info = BancoOrganizer.ReadInfo(folder)!;
        Assert.Equal(("Volkswagen", "Amarok", "Stage1=149,90|Stage2=200,00"), (info.Manufacturer, info.Model, info.Prices));
        var prices = LibraryImporter.ParsePrices(info.Prices!);
        Assert.Equal((149.90m, 200m), (prices["stage1"], prices["STAGE2"]));
    }
}
