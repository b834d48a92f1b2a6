/*
 * Opens an ECU binary and a patch file, in either order, and simulates the patch every time either
 * one changes. Simulate runs PatchEngine.Apply on the shared _input and _patch, writes one log
 * line per step and enables saving only when the whole result succeeded. Save then writes the
 * simulated output to a file the user chooses, so what is saved is the simulated result.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SolroTo.Client.Services;
using SolroTo.Core.Binary;
using SolroTo.Core.Security;

namespace SolroTo.Client.ViewModels;

/// <summary>
/// Utilitário de patch: aplica patch json em bin e simula o resultado antes de permitir salvar.
/// Sempre simula primeiro — nunca grava um patch que não aplicou limpo.
/// </summary>
public sealed partial class PatchToolViewModel : ViewModelBase
{
    private byte[]? _input;
    private PatchFile? _patch;
    private PatchResult? _result;

    [ObservableProperty] private string? _binName;
    [ObservableProperty] private string? _binInfo;
    [ObservableProperty] private string? _patchName;
    [ObservableProperty] private string? _patchDescription;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))] private bool _canSave;

    public ObservableCollection<string> Log { get; } = [];

    public PatchToolViewModel(Notifier notifier)
        : base(notifier)
    {
    }

    [RelayCommand]
    private void OpenBin()
    {
        var dialog = new OpenFileDialog { Filter = "Arquivos de ECU (*.bin;*.ori)|*.bin;*.ori|Todos|*.*" };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        _input = File.ReadAllBytes(dialog.FileName);
        BinName = Path.GetFileName(dialog.FileName);
        // Shows the byte count with group separators and the first 16 hex characters of the
        // SHA-256.
        BinInfo = $"{_input.Length:N0} bytes · SHA-256 {UpdateSignature.Sha256Hex(_input)[..16]}…";
        Simulate();
    }

    [RelayCommand]
    private void OpenPatch()
    {
        var dialog = new OpenFileDialog { Filter = "Patch WelsaVia (*.tlpatch;*.json)|*.tlpatch;*.json" };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            _patch = PatchFile.Load(File.ReadAllText(dialog.FileName));
            PatchName = _patch.Name;
            PatchDescription = $"{_patch.Description} ({_patch.Steps.Count} passo(s))";
            Simulate();
        }
        catch (Exception ex) when (ex is FormatException or System.Text.Json.JsonException)
        {
            Notifier.Error("Patch inválido: " + ex.Message, "Ops");
        }
    }

    private void Simulate()
    {
        Log.Clear();
        // Reset first so that a missing bin or patch leaves saving disabled and the log empty.
        CanSave = false;
        if (_input is null || _patch is null)
        {
            return;
        }

        _result = PatchEngine.Apply(_input, _patch);
        foreach (var step in _result.Steps)
        {
            // StepIndex is zero-based, so the first step is shown as "Passo 1".
            Log.Add($"{(step.Ok ? "✔" : "✖")} Passo {step.StepIndex + 1}: {step.Message}");
        }

        Log.Add(_result.Success
            ? "Simulação OK — pronto para salvar."
            : "Patch NÃO aplicado: nenhuma alteração foi feita.");
        CanSave = _result.Success;
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        // Checked again in case the command runs without going through CanExecute.
        if (_result is not { Success: true })
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            FileName = Path.GetFileNameWithoutExtension(BinName) + "_" + PatchName?.Replace(' ', '_') + ".bin",
            Filter = "Arquivo binário (*.bin)|*.bin",
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        File.WriteAllBytes(dialog.FileName, _result.Output);
        Notifier.Success("Arquivo salvo. Lembre-se de corrigir o checksum se a ECU exigir.", "Pronto");
    }
}
