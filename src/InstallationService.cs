/*
 * Installs an application by copying a source directory tree into an install directory, optionally
 * adding desktop and Start menu shortcuts, and writing an info text file into the install
 * directory. Uninstalling removes the shortcuts and the install directory, and can also delete
 * matching configuration files. Every step raises ProgressChanged with a message, a percentage and
 * a stage. The public methods turn exceptions into a failed InstallResult or a false return
 * instead of throwing. Copying and deleting run inside Task.Run, so handlers may be called on a
 * thread-pool thread. Subscribe before calling.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace ObnoZa;

public class InstallationService
{
    /// <summary>
    /// Warnings carry progress 0, so the percentages a handler receives do not only rise: a
    /// shortcut warning at 0 can arrive between the 70 and 90 events.
    /// </summary>
    public event EventHandler<InstallProgressEventArgs>? ProgressChanged;

    /// <summary>
    /// The steps run in a fixed order at 5, 20, 60, 70, 90 and 100 percent. Any exception from
    /// creating the directory or copying ends in Success false and an Error event at 0. By then the
    /// install directory may already exist and hold some copied files. Shortcut errors are caught
    /// inside their own methods, so they never fail the install.
    /// </summary>
    public async Task<InstallResult> InstallApplication(
        AppManifest app,
        string sourcePath,
        string installPath,
        bool createDesktopShortcut,
        bool createStartMenuShortcut)
    {
        var result = new InstallResult();

        try
        {
            OnProgressChanged("Preparing installation...", 5, InstallStage.Preparing);

            // Create install directory if it doesn't exist
            if (!Directory.Exists(installPath))
            {
                Directory.CreateDirectory(installPath);
            }

            OnProgressChanged("Copying files...", 20, InstallStage.Copying);

            // Copy all files from source to install directory
            await CopyDirectory(sourcePath, installPath);

            OnProgressChanged("Files copied successfully", 60, InstallStage.Copying);

            // Create shortcuts
            if (createDesktopShortcut || createStartMenuShortcut)
            {
                OnProgressChanged("Creating shortcuts...", 70, InstallStage.CreatingShortcuts);

                // The executable is assumed to be the manifest name plus .exe in the install root,
                // and it is not checked to exist. For example, "Foo App" and C:\Apps\Foo give
                // C:\Apps\Foo\Foo App.exe.
                var executablePath = Path.Combine(installPath, app.Name + ".exe");

                if (createDesktopShortcut)
                {
                    CreateDesktopShortcut(app.Name, executablePath, app.Description);
                }

                if (createStartMenuShortcut)
                {
                    CreateStartMenuShortcut(app.Name, executablePath, app.Description);
                }
            }

            OnProgressChanged("Finalizing installation...", 90, InstallStage.Finalizing);

            // Save installation info
            SaveInstallationInfo(app, installPath);

            OnProgressChanged("Installation complete!", 100, InstallStage.Complete);

            result.Success = true;
            result.InstalledPath = installPath;
            // This is set whether or not any shortcut was requested.
            result.ExecutablePath = Path.Combine(installPath, app.Name + ".exe");

            return result;
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorMessage = $"Installation failed: {ex.Message}";
            OnProgressChanged($"Installation failed: {ex.Message}", 0, InstallStage.Error);
            return result;
        }
    }

    /// <summary>
    /// Copies recursively. Existing destination files are overwritten, and extra destination files
    /// are left in place. Nested calls block with Wait on the same worker thread, so the tree is
    /// copied sequentially. An error in a subdirectory reaches the caller wrapped in an
    /// AggregateException.
    /// </summary>
    private async Task CopyDirectory(string sourceDir, string destDir)
    {
        await Task.Run(() =>
        {
            var dir = new DirectoryInfo(sourceDir);

            if (!dir.Exists)
            {
                // For the top-level call, this surfaces in InstallApplication after the install
                // directory was already created.
                throw new DirectoryNotFoundException($"Source directory not found: {sourceDir}");
            }

            var dirs = dir.GetDirectories();

            // Create destination directory
            Directory.CreateDirectory(destDir);

            // Copy files
            foreach (var file in dir.GetFiles())
            {
                var targetFilePath = Path.Combine(destDir, file.Name);
                // The true argument overwrites files left by an earlier install instead of
                // throwing.
                file.CopyTo(targetFilePath, true);
            }

            // Copy subdirectories recursively
            foreach (var subDir in dirs)
            {
                var newDestDir = Path.Combine(destDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestDir).Wait();
            }
        });
    }

    /// <summary>
    /// A failure here is reported as a warning event and installation continues.
    /// </summary>
    private void CreateDesktopShortcut(string name, string targetPath, string? description)
    {
        try
        {
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var shortcutPath = Path.Combine(desktopPath, $"{name}.lnk");

            CreateShortcut(shortcutPath, targetPath, description);
        }
        catch (Exception ex)
        {
            OnProgressChanged($"Warning: Could not create desktop shortcut: {ex.Message}", 0, InstallStage.CreatingShortcuts);
        }
    }

    private void CreateStartMenuShortcut(string name, string targetPath, string? description)
    {
        try
        {
            var startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            // Start menu shortcuts are grouped in a vendor folder under the user's Programs
            // folder. The folder is created on first use.
            var appFolder = Path.Combine(startMenuPath, "Melronor Labs");

            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
            }

            var shortcutPath = Path.Combine(appFolder, $"{name}.lnk");
            CreateShortcut(shortcutPath, targetPath, description);
        }
        catch (Exception ex)
        {
            OnProgressChanged($"Warning: Could not create start menu shortcut: {ex.Message}", 0, InstallStage.CreatingShortcuts);
        }
    }

    /// <summary>
    /// If the ProgID is not registered or a COM call returns null, the method returns without
    /// creating any shortcut. Only an exception, including one from Save, leads to the .url
    /// fallback. The finally block still releases whatever COM objects were obtained on those early
    /// returns.
    /// </summary>
    private void CreateShortcut(string shortcutPath, string targetPath, string? description)
    {
        dynamic? shell = null;
        dynamic? shortcut = null;
        try
        {
            // Use Windows Script Host via COM
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null) return;

            shell = Activator.CreateInstance(shellType);
            if (shell == null) return;

            // The returned object only describes the link. Nothing is written to disk until Save
            // is called.
            shortcut = shell.CreateShortcut(shortcutPath);
            if (shortcut == null) return;

            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath) ?? "";
            shortcut.Description = description;
            shortcut.Save();
        }
        catch
        {
            // Fallback: create an internet shortcut file
            CreateUrlShortcut(shortcutPath.Replace(".lnk", ".url"), targetPath);
        }
        finally
        {
            // The COM objects are released whether Save succeeds or throws.
            if (shortcut != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shortcut);
            if (shell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shell);
        }
    }

    private void CreateUrlShortcut(string shortcutPath, string targetPath)
    {
        var content = new StringBuilder();
        content.AppendLine("[InternetShortcut]");
        content.AppendLine($"URL=file:///{targetPath.Replace('\\', '/')}");
        content.AppendLine("IconIndex=0");
        content.AppendLine($"IconFile={targetPath}");

        File.WriteAllText(shortcutPath, content.ToString());
    }

    /// <summary>
    /// The file lives inside the install directory, so uninstalling removes it along with
    /// everything else. A failure here is neither thrown nor reported.
    /// </summary>
    private void SaveInstallationInfo(AppManifest app, string installPath)
    {
        try
        {
            var infoFile = Path.Combine(installPath, "install-info.txt");
            var info = new StringBuilder();
            info.AppendLine($"Application: {app.Name}");
            info.AppendLine($"Version: {app.Version}");
            // Uses local time, not UTC.
            info.AppendLine($"Installed: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            info.AppendLine($"Installed by: ObnoZa");

            File.WriteAllText(infoFile, info.ToString());
        }
        catch
        {
            // Ignore errors when saving info file
        }
    }

    /// <summary>
    /// Returns false only for an exception that escapes the inner handlers. Failing to delete the
    /// directory or the configuration produces warnings, and the method still returns true.
    /// </summary>
    public async Task<bool> UninstallApplication(AppManifest app, bool deleteConfig = false)
    {
        try
        {
            // Shortcut removal sits only in the else branch, so it runs only when the recorded
            // install directory exists.
            if (string.IsNullOrEmpty(app.InstalledPath) || !Directory.Exists(app.InstalledPath))
            {
                OnProgressChanged("Installation directory not found, cleaning up shortcuts...", 30, InstallStage.Preparing);
            }
            else
            {
                OnProgressChanged("Removing shortcuts...", 20, InstallStage.Preparing);

                // Remove shortcuts
                RemoveShortcuts(app.Name);

                OnProgressChanged("Removing files...", 50, InstallStage.Copying);

                // Delete installation directory
                await Task.Run(() =>
                {
                    try
                    {
                        Directory.Delete(app.InstalledPath, true);
                        OnProgressChanged($"Removed installation directory: {app.InstalledPath}", 70, InstallStage.Copying);
                    }
                    catch (Exception ex)
                    {
                        OnProgressChanged($"Warning: Could not fully remove directory: {ex.Message}", 70, InstallStage.Copying);
                    }
                });
            }

            // Delete configuration if requested
            if (deleteConfig)
            {
                OnProgressChanged("Removing configuration files...", 80, InstallStage.Copying);
                await RemoveConfigurationFiles(app);
            }

            OnProgressChanged("Uninstallation complete", 100, InstallStage.Complete);

            return true;
        }
        catch (Exception ex)
        {
            OnProgressChanged($"Uninstallation failed: {ex.Message}", 0, InstallStage.Error);
            return false;
        }
    }

    /// <summary>
    /// Two kinds of configuration are removed. First, files in ApplicationData\ObnoZa whose names
    /// start with the app name without spaces: "Foo App" gives FooApp*.json, which also matches
    /// FooAppOld.json. Second, the directory LocalApplicationData\Melronor Labs\&lt;name&gt; is
    /// deleted recursively, with the name keeping its spaces. A failed single-file delete is
    /// silently skipped. Any other error stops the remaining work and raises one warning at 85.
    /// </summary>
    private async Task RemoveConfigurationFiles(AppManifest app)
    {
        await Task.Run(() =>
        {
            try
            {
                var configDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ObnoZa");

                // Remove any config files related to this app
                var patterns = new[]
                {
                    $"{app.Name.Replace(" ", "")}*.json",
                    $"{app.Name.Replace(" ", "")}*.ini",
                    $"{app.Name.Replace(" ", "")}*.xml",
                    $"{app.Name.Replace(" ", "")}*.config"
                };

                if (Directory.Exists(configDir))
                {
                    foreach (var pattern in patterns)
                    {
                        var files = Directory.GetFiles(configDir, pattern);
                        foreach (var file in files)
                        {
                            try
                            {
                                File.Delete(file);
                                OnProgressChanged($"Deleted config: {Path.GetFileName(file)}", 85, InstallStage.Copying);
                            }
                            catch { }
                        }
                    }
                }

                // Also check common app data locations
                var commonPaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                 "Melronor Labs", app.Name),
                };

                foreach (var configPath in commonPaths)
                {
                    if (Directory.Exists(configPath))
                    {
                        Directory.Delete(configPath, true);
                        OnProgressChanged($"Removed config directory: {configPath}", 90, InstallStage.Copying);
                    }
                }
            }
            catch (Exception ex)
            {
                OnProgressChanged($"Warning: Could not fully remove configuration: {ex.Message}", 85, InstallStage.Copying);
            }
        });
    }

    /// <summary>
    /// An exception on any deletion skips the remaining ones and is swallowed. A shortcut that does
    /// not exist is simply skipped.
    /// </summary>
    private void RemoveShortcuts(string appName)
    {
        try
        {
            // Remove desktop shortcut
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The install names shortcuts after its manifest name, which has no spaces; both the
            // .lnk and the .url written by the fallback are removed, and the empty vendor Start
            // menu folder is kept.
            var shortcutName = appName.Replace(" ", "");
            var desktopShortcut = Path.Combine(desktopPath, $"{shortcutName}.lnk");
            if (File.Exists(desktopShortcut))
            {
                File.Delete(desktopShortcut);
            }
            var desktopShortcutUrl = Path.ChangeExtension(desktopShortcut, ".url");
            if (File.Exists(desktopShortcutUrl)) File.Delete(desktopShortcutUrl);

            // Remove start menu shortcut
            var startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            var appFolder = Path.Combine(startMenuPath, "Melronor Labs");
            var startMenuShortcut = Path.Combine(appFolder, $"{shortcutName}.lnk");
            if (File.Exists(startMenuShortcut))
            {
                File.Delete(startMenuShortcut);
            }
            var startMenuShortcutUrl = Path.ChangeExtension(startMenuShortcut, ".url");
            if (File.Exists(startMenuShortcutUrl)) File.Delete(startMenuShortcutUrl);
        }
        catch
        {
            // Ignore shortcut removal errors
        }
    }

    /// <summary>
    /// Handlers run synchronously inside the caller's try blocks. An exception thrown by a handler
    /// during installation therefore fails the install like any other error.
    /// </summary>
    protected virtual void OnProgressChanged(string message, int progress, InstallStage stage)
    {
        ProgressChanged?.Invoke(this, new InstallProgressEventArgs(message, progress, stage));
    }
}

/// <summary>
/// On failure only Success and ErrorMessage are set. On success both paths are filled and
/// ErrorMessage stays null.
/// </summary>
public class InstallResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? InstalledPath { get; set; }
    public string? ExecutablePath { get; set; }
}
