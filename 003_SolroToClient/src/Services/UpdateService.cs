/*
 * Compares the server's latest update manifest with the running version, and starts a separate
 * updater executable that sits next to the app.
 */
using System.Diagnostics;
using SolroTo.Core.Api;
using SolroTo.Core.Models;
using System.IO;
namespace SolroTo.Client.Services;
public sealed class UpdateService(UpdateApi updates, AppSettings settings)
 {public async Task<UpdateManifest?> CheckAsync(){var latest=await updates.GetLatestAsync();return Version.TryParse(latest.Version,out var v)&&Version.TryParse(SessionState.AppVersion,out var c)&&v>c?latest:null;}
 /// <summary>
 /// Returns false without starting anything if the updater is missing. The API address, install
 /// folder, this process id and the executable name are passed as arguments, with a fixed name used
 /// when the process path is null.
 /// </summary>
 public bool LaunchUpdater(){var b=AppContext.BaseDirectory;var exe=Path.Combine(b,"Updater","WelsaVia.Updater.exe");if(!File.Exists(exe))return false;Process.Start(new ProcessStartInfo(exe){UseShellExecute=false,ArgumentList={"--api",settings.ApiUri.ToString(),"--target",b,"--pid",Environment.ProcessId.ToString(),"--exe",Path.GetFileName(Environment.ProcessPath??"WelsaVia.exe")}});return true;}}
