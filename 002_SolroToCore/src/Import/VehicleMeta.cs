namespace SolroTo.Core.Import;

/// <summary>Vehicle data gathered for a folder of reads.</summary>
public sealed class VehicleMeta
{
    /// <summary>Variant / model name.</summary>
    public string Variant { get; set; } = "";

    /// <summary>Firmware string.</summary>
    public string Software { get; set; } = "";

    /// <summary>ECU designation.</summary>
    public string Ecu { get; set; } = "";

    /// <summary>Folders.</summary>
    public string Folders { get; set; } = "";

    /// <summary>Manufacturer.</summary>
    public string Manufacturer { get; set; } = "";

    /// <summary>Model.</summary>
    public string Model { get; set; } = "";

    /// <summary>Engine description.</summary>
    public string Engine { get; set; } = "";

    /// <summary>Model year.</summary>
    public string Year { get; set; } = "";

    /// <summary>Retail prices.</summary>
    public string Prices { get; set; } = "";

    /// <summary>Option tally.</summary>
    public string Options { get; set; } = "";
}
