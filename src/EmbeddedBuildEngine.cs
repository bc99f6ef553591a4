/*
 * Runs `dotnet publish` on a bundled project and reports progress through events. BuildFromSource
 * finds the project under ResourceExtractor.GetBasePath() and builds the argument string from
 * AppManifest and BuildOptions. It then starts the SDK with redirected output and awaits its exit
 * on a thread-pool task. Progress reports go through OnProgressChanged as
 * InstallProgressEventArgs. Every path that returns Success = false goes through Failed, which
 * first raises an Error-stage report at 0 percent. Lines from both standard output and standard
 * error are forwarded through OutputReceived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// Stages carried by progress reports; BuildService itself raises only Building, Complete and
    /// Error.
    /// </summary>
    public enum InstallStage
    {
        Preparing,
        Building,
        Copying,
        CreatingShortcuts,
        Finalizing,
        Complete,
        Error
    }

    /// <summary>
    /// FrameworkDependent publishes with --self-contained false; both other values publish with
    /// true, and SelfContainedReadyToRun also adds -p:PublishReadyToRun=true.
    /// </summary>
    public enum BuildType
    {
        FrameworkDependent,
        SelfContained,
        SelfContainedReadyToRun
    }

    /// <summary>
    /// One progress report from the build or the install service.
    /// </summary>
    public class InstallProgressEventArgs : EventArgs
    {
        public string Message { get; }
        /// <summary>
        /// BuildService sends 10 when the build starts, 100 when it succeeds and 0 on any failure.
        /// </summary>
        public int ProgressPercentage { get; }
        public InstallStage Stage { get; }

        public InstallProgressEventArgs(string message, int progress, InstallStage stage)
        {
            Message = message;
            ProgressPercentage = progress;
            Stage = stage;
        }
    }

    public class BuildOptions
    {
        public BuildType Type { get; set; }
        /// <summary>
        /// Passed verbatim after -r in the publish arguments.
        /// </summary>
        public string RuntimeIdentifier { get; set; } = "";
        /// <summary>
        /// Lowercased into -p:PublishSingleFile=true or =false; the switch is passed in both cases.
        /// </summary>
        public bool PublishSingleFile { get; set; }
    }

    public class BuildResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// Set only on failure, to the same text sent with the Error-stage progress report.
        /// </summary>
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Builds a bundled project from source with the .NET SDK on PATH. Every line the SDK prints
    /// is raised through OutputReceived as it comes, from the reader's thread.
    /// </summary>
    public class BuildService
    {
        public event EventHandler<InstallProgressEventArgs>? ProgressChanged;
        public event EventHandler<string>? OutputReceived;

        public async Task<BuildResult> BuildFromSource(AppManifest app, BuildOptions options, string outputPath)
        {
            // SourcePath is relative to the extracted base path, and the process later runs in
            // this directory, which is why the arguments name only ProjectFile and not its full
            // path.
            var projectDirectory = Path.Combine(ResourceExtractor.GetBasePath(), app.SourcePath);
            var projectFile = Path.Combine(projectDirectory, app.ProjectFile);
            if (!File.Exists(projectFile))
            {
                return Failed($"Project file not found: {projectFile}");
            }

            // Both self-contained types map to true, so SelfContainedReadyToRun yields
            // "--self-contained true".
            var selfContained = options.Type != BuildType.FrameworkDependent;
            // ToLowerInvariant is needed because bool.ToString gives "True". Example:
            // configuration Release, framework net8.0, RID win-x64, single file on, SelfContained
            // and output C:\Out give: publish "X.csproj" -c Release -f net8.0 -r win-x64
            // --self-contained true -p:PublishSingleFile=true -o "C:\Out".
            var arguments = $"publish \"{app.ProjectFile}\" -c {app.BuildConfiguration} -f {app.TargetFramework} " +
                            $"-r {options.RuntimeIdentifier} --self-contained {selfContained.ToString().ToLowerInvariant()} " +
                            $"-p:PublishSingleFile={options.PublishSingleFile.ToString().ToLowerInvariant()} -o \"{outputPath}\"";
            if (options.Type == BuildType.SelfContainedReadyToRun)
            {
                arguments += " -p:PublishReadyToRun=true";
            }

            // The full command line goes into the progress message, so listeners can show exactly
            // what is run.
            OnProgressChanged($"Building {app.Name}: dotnet {arguments}", 10, InstallStage.Building);

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", arguments)
                {
                    WorkingDirectory = projectDirectory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            // Null Data marks the end of a stream and is dropped. Standard output and standard
            // error raise the same event, so subscribers cannot tell them apart.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) OutputReceived?.Invoke(this, e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) OutputReceived?.Invoke(this, e.Data); };

            try
            {
                // Start throws when the executable cannot be launched, for example when dotnet is
                // not on PATH. The catch turns that into a failed result instead of an exception.
                process.Start();
            }
            catch (Exception ex)
            {
                return Failed($"Could not start the .NET SDK (dotnet): {ex.Message}");
            }

            // Async reading must begin after Start. Draining both pipes keeps the child from
            // stalling on a full output buffer. The wait below runs inside Task.Run, so the
            // awaiting caller's thread stays free.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // WaitForExit without a timeout also waits for the last output lines to be read.
            await Task.Run(() => process.WaitForExit());

            // Any non-zero exit code counts as failure; the SDK's own error text reaches listeners
            // only through OutputReceived, not through ErrorMessage.
            if (process.ExitCode != 0)
            {
                return Failed($"dotnet publish exited with code {process.ExitCode}");
            }

            OnProgressChanged($"{app.Name} built", 100, InstallStage.Complete);
            return new BuildResult { Success = true };
        }

        private BuildResult Failed(string message)
        {
            OnProgressChanged(message, 0, InstallStage.Error);
            return new BuildResult { Success = false, ErrorMessage = message };
        }

        /// <summary>
        /// Every progress report in this class passes through here, so a subclass can override it
        /// to intercept all of them.
        /// </summary>
        protected virtual void OnProgressChanged(string message, int progress, InstallStage stage)
        {
            ProgressChanged?.Invoke(this, new InstallProgressEventArgs(message, progress, stage));
        }
    }
}
