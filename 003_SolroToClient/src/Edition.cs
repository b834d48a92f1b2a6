using System.Linq;
using System.Reflection;

namespace SolroTo.Client;

/// <summary>Edição comercial.</summary>
public static class Edition
{
    /// <summary>
    /// Being a const, this value is compiled into any code that reads it.
    /// </summary>
    public const bool IsCommercial = true;

    /// <summary>Servidor padrão lido dos metadados do assembly; sem ele, o servidor local.</summary>
    public static string DefaultApiUrl =>
        typeof(Edition).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
            .Cast<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "LordalioApiUrl")?.Value
        is { Length: > 0 } url ? url : "http://localhost:5080/";
}
