/*
 * Updates an installed client from a URL, a target folder and an optional process id and
 * executable name given on the command line. When the window loads, RunAsync fetches the latest
 * manifest, downloads the package with a progress bar, checks it against the embedded key, and
 * only then waits for the client to exit. A ".exe" package is run as a silent installer, and the
 * executable's file version is polled until it reaches the manifest version. Any other package is
 * unzipped into a temporary folder and copied over the target. On success the new executable is
 * started and the updater shuts down; on failure the message is shown with a close button, and the
 * temporary folder is deleted either way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Wpf.Ui.Controls;
using SolroTo.Core.Api;
using SolroTo.Core.Updates;

namespace SolroTo.Updater;

// Janela do atualizador do WelsaVia.
// O cliente não grava em si mesmo enquanto roda (Windows bloqueia
// o .exe/.dll em uso), então ele fecha e chama esta janela com:
//   --api <url>      --target <pasta do app>      --pid <pid do cliente>
//   --exe <nome do executável>
public partial class UpdaterWindow : FluentWindow
{
    /// <summary>
    /// PEM-encoded public key handed to UpdateInstaller.Verify along with each downloaded package
    /// and its manifest.
    /// </summary>
    private const string UpdatePublicKey =
        "-----BEGIN PUBLIC KEY-----\nMIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAwJ5wtS0ZR+U2VpxjZb6r\nwZ7w5SSpgM5Yo+jStlozIdkKkztdSJYe+rVMhui+RzHZUTva2ZqLTqdbqWJA9L9g\n5FuCgdmWLjzVEcZ/2k8TpGoT0jUz0RopDBAl+LjAqXPmC8NS0jJr5OFTw1xfp4Wc\nKuvXdi6E+EalcU8TnScryqAQO39rM5hqwpsoeA5tujvPHmfhpam3fNyPQYN69nCf\nTrsezECsNsj5SX+LHqm2CQsuaRVVzDzotDHENOJ5vFZ1jXnPYm6r4/ZM+kK/6E8p\nfFCMBb0z1jYPx/KuZJIY7sLSKiIMcQmTQ6AM3XXgLqo4q3JBrmOFBk2eCasaHgw4\nDQ5APqKa9xYOF14He7AIM3oNK476svfZ2sVqfwguCrk+yQ8K8RpBR74zAgDSuTNr\nyASHds63HrA+yAdtWtjd0iLadE+0yjz/JVKKBL1ylJENCawL5CrbaGsIw5M3dx9T\nlamvVbqUIhBM1MJLf7M1l5tFMuabzjL07Be5vLuztQONAgMBAAE=\n-----END PUBLIC KEY-----";

    /// <summary>
    /// Option names without the leading "--", mapped to their values; filled once in the
    /// constructor and read by RunAsync, Require and WaitForClientExitAsync.
    /// </summary>
    private readonly Dictionary<string, string> _args;

    public UpdaterWindow()
    {
        InitializeComponent();

        // Skip(1) drops the updater's own executable path, so only the option pairs reach
        // ParseArgs.
        _args = ParseArgs(Environment.GetCommandLineArgs().Skip(1).ToArray());
        // RunAsync catches every exception itself, so nothing escapes this async event handler.
        Loaded += async (_, _) => await RunAsync();
    }

    private async Task RunAsync()
    {
        // Declared outside the try so the finally block can delete whichever temporary folder
        // either branch created.
        string? staging = null;
        try
        {
            var api = Require("api");
            var target = Path.GetFullPath(Require("target"));
            var exe = _args.GetValueOrDefault("exe", "WelsaVia.exe");
            // Only a bare file name is accepted, because it is joined to the target folder and
            // also used as a process name.
            if (exe.Contains(Path.DirectorySeparatorChar) || exe.Contains('/'))
                throw new ArgumentException("--exe deve ser só o nome do arquivo.");

            // The long timeout allows a large package download to finish.
            var http = new HttpClient { BaseAddress = new Uri(api), Timeout = TimeSpan.FromMinutes(10) };
            var updates = new UpdateApi(new ApiClient(http));

            Step("Verificando versão…");
            var manifest = await updates.GetLatestAsync();

            Step($"Baixando versão {manifest.Version}…");
            Progress.IsIndeterminate = false;
            var package = await updates.DownloadPackageAsync(
                manifest.PackageUrl,
                new Progress<double>(p =>
                {
                    Progress.Value = p * 100;
                    DetailText.Text = $"{p:P0}";
                }));

            Step("Verificando assinatura digital…");
            Progress.IsIndeterminate = true;
            // Runs before the client is closed, so if it throws, the running client is left alone
            // and no file has been written.
            UpdateInstaller.Verify(package, manifest, UpdatePublicKey);

            Step("Aguardando o WelsaVia fechar…");
            // Files are written only after this, since the client's files are locked while it
            // runs.
            await WaitForClientExitAsync(exe);

            // ── Instalador do Inno Setup (substituição dos arquivos em uso) ──
            if (manifest.PackageUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                Step("Instalando a nova versão…");
                DetailText.Text = "Se o Windows pedir permissão, clique em Sim.";

                // A new GUID per run keeps this folder separate from any earlier run; the finally
                // block removes it.
                staging = Path.Combine(Path.GetTempPath(), "WelsaVia-update-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(staging);
                var setup = Path.Combine(staging, $"WelsaVia-Setup-{manifest.Version}.exe");
                await File.WriteAllBytesAsync(setup, package);

                // Only a target under Program Files gets the "runas" verb and an all-users
                // install; any other folder runs the installer without elevation as a per-user
                // install.
                var elevate = target.StartsWith(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    StringComparison.OrdinalIgnoreCase);

                var info = new ProcessStartInfo(setup)
                {
                    UseShellExecute = true,
                    Verb = elevate ? "runas" : "",
                    Arguments = "/SILENT /SUPPRESSMSGBOXES /NORESTART /SP- " +
                               (elevate ? "/ALLUSERS" : "/CURRENTUSER")
                };
                try
                {
                    // If the Windows permission prompt is refused, Process.Start throws
                    // Win32Exception, which is turned into the message below.
                    using var p = Process.Start(info) ?? throw new InvalidOperationException("Não consegui abrir o instalador.");
                    await p.WaitForExitAsync();
                    if (p.ExitCode != 0)
                        throw new InvalidOperationException($"O instalador terminou com erro (código {p.ExitCode}).");
                }
                catch (Win32Exception)
                {
                    throw new InvalidOperationException("A permissão do Windows foi negada. Abra o WelsaVia e tente atualizar de novo.");
                }

                // O instalador faz a substituição com o cliente fechado. Só comemora quando o
                // novo arquivo realmente está no lugar.
                var novoExe = Path.Combine(target, exe);
                Step("Conferindo a instalação…");
                // If the manifest version does not parse, the file-version check is skipped and
                // the flow goes straight to success.
                if (Version.TryParse(manifest.Version, out var esperada))
                {
                    for (var i = 0; i < 120; i++)
                    {
                        if (File.Exists(novoExe) &&
                            Version.TryParse(FileVersionInfo.GetVersionInfo(novoExe).FileVersion, out var aplicada) &&
                            aplicada >= esperada)
                            break;
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        if (i == 119)
                            throw new InvalidOperationException(
                                "A instalação não terminou a tempo. Feche esta janela, aguarde um minuto e abra o WelsaVia.");
                    }
                }

                Step($"Versão {manifest.Version} instalada.");
                Progress.IsIndeterminate = false;
                Progress.Value = 100;
                // If the executable is missing, the close button is shown instead, so the user can
                // still leave the window.
                if (File.Exists(novoExe))
                {
                    Process.Start(new ProcessStartInfo(novoExe) { UseShellExecute = true, WorkingDirectory = target });
                    await Task.Delay(800);
                    // The 800 ms delay above gives the new client a moment to start before the
                    // updater exits.
                    Application.Current.Shutdown();
                }
                else
                {
                    ShowClose();
                }
                return;
            }

            // ── Pacote .zip portátil ──
            Step("Instalando…");
            // The zip is extracted into its own temporary folder and then copied over the target,
            // rather than written straight into it.
            staging = Path.Combine(Path.GetTempPath(), "WelsaVia-update-" + Guid.NewGuid().ToString("N"));
            SafeZip.ExtractTo(package, staging);

            // Files under "Updater" are skipped, since this running updater cannot replace
            // itself, and files that are still locked are retried up to 10 times.
            var files = await UpdateInstaller.InstallAsync(
                staging,
                target,
                skipFolder: "Updater",
                retries: 10,
                log: new Progress<string>(m => DetailText.Text = m));

            // files.Count is the number of entries returned by InstallAsync.
            Step($"Versão {manifest.Version} instalada ({files.Count} arquivo(s)).");
            Progress.IsIndeterminate = false;
            Progress.Value = 100;

            var newExe = Path.Combine(target, exe);
            if (File.Exists(newExe))
            {
                Process.Start(new ProcessStartInfo(newExe) { UseShellExecute = true, WorkingDirectory = target });
                await Task.Delay(800);
                Application.Current.Shutdown();
            }
            else
            {
                ShowClose();
            }
        }
        catch (Exception ex)
        {
            // Shared failure path for every step, including missing options, download,
            // verification, install and the version timeout.
            Progress.IsIndeterminate = false;
            TitleText.Text = "A atualização falhou";
            DetailText.Text = ex.Message + "\nNenhum arquivo foi alterado se a falha ocorreu antes da instalação.";
            ShowClose();
        }
        finally
        {
            // Cleanup runs on success and failure alike; a delete error is swallowed so it cannot
            // hide the real result.
            if (staging != null)
            {
                try { Directory.Delete(staging, true); } catch { /* limpeza best-effort */ }
            }
        }
    }

    /// <summary>
    /// Espera até 15s pelo cliente indicado em --pid; se ele não sair a tempo
    /// (ou nenhum pid for passado), encerra os processos com o nome do executável.
    /// </summary>
    private async Task WaitForClientExitAsync(string exe)
    {
        // A missing or non-numeric --pid goes straight to the name-based kill below.
        if (int.TryParse(_args.GetValueOrDefault("pid"), out var pid))
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, meaning the
                // client has already exited.
                using var proc = Process.GetProcessById(pid);
                // If the process is still alive after 15 seconds, the cancellation falls through
                // to the kill loop.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(15));
                await proc.WaitForExitAsync(cts.Token);
                return;
            }
            catch (ArgumentException)
            {
                return; // já saiu
            }
            catch (OperationCanceledException)
            {
                // Cliente segurou 15s — cai no fallback genérico abaixo
            }
        }

        // The process name is the exe name without ".exe". Every matching process is killed on
        // its own: the updater runs inside the client's process tree, and .NET refuses to end a
        // tree that holds the calling process.
        foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)))
        {
            using var proc = p;
            try
            {
                proc.Kill();
                await proc.WaitForExitAsync();
            }
            catch { /* morto por outro motivo */ }
        }
    }

    /// <summary>
    /// Each new stage replaces the title and clears the detail line, so detail text from the
    /// previous stage is not left on screen.
    /// </summary>
    private void Step(string text)
    {
        TitleText.Text = text;
        DetailText.Text = "";
    }

    private void ShowClose() => CloseButton.Visibility = Visibility.Visible;
    private void OnClose(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

    /// <summary>
    /// An empty or whitespace value counts as missing, so "--api" followed by a blank argument
    /// fails just like leaving out --api.
    /// </summary>
    private string Require(string name) =>
        _args.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : throw new ArgumentException($"Parâmetro --{name} ausente. Abra o atualizador pelo WelsaVia.");

    /// <summary>
    /// Reads arguments two at a time and keeps a pair only when its first token starts with "--".
    /// For example, "--target" "C:\App" "--exe" yields only target=C:\App, because the trailing
    /// token has no value and the loop stops before it.
    /// </summary>
    private static Dictionary<string, string> ParseArgs(string[] args)
    {
        // Option names ignore case, so "--API" and "--api" set the same key, and a repeated option
        // keeps the last value.
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i].StartsWith("--"))
                dict[args[i][2..]] = args[i + 1];
        }
        return dict;
    }
}
