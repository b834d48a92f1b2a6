// Aplica um arquivo de patch (JSON) a um binário de ECU e grava o resultado.
// uso: dotnet run --project examples/SolroTo.Core.Example -- <binário> <patch.json> <saída>
using SolroTo.Core.Binary;

if (args.Length != 3)
{
    Console.Error.WriteLine("uso: <binário> <patch.json> <saída>");
    return 2;
}

var input = File.ReadAllBytes(args[0]);
var patch = PatchFile.Load(File.ReadAllText(args[1]));
var result = PatchEngine.Apply(input, patch);

foreach (var step in result.Steps)
    Console.WriteLine($"{(step.Ok ? "ok" : "falhou")} passo {step.StepIndex + 1}: {step.Message}");

// Com um passo falho a saída é a entrada intacta; não grava nada.
if (!result.Success)
    return 1;

File.WriteAllBytes(args[2], result.Output);
Console.WriteLine($"{patch.Name}: {args[2]} gravado.");
return 0;
