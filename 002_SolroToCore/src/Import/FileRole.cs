namespace SolroTo.Core.Import;

/// <summary>Papel de um arquivo do cliente no par original/modificado.</summary>
public enum FileRole
{
    /// <summary>
    /// Original is zero, so it is the default value of an unset FileRole.
    /// </summary>
    Original = 0,
    Modified = 1,
}
