/*
 * Shows a wizard page that works through the projects chosen earlier, installing, updating or
 * removing each one in turn, and streams a colour-coded, timestamped log of every step. OnEntering
 * starts StartInstallation, which reads the selected projects and their configurations from the
 * controller's WizardData. It sends each project to an install, uninstall or update routine based
 * on its ModificationAction setting and its project id. Build and install services report progress
 * through events whose handlers move onto the UI thread before touching the progress bar, status
 * label and log. Initialize must be called before the screen is entered, and CanNavigateNext
 * allows moving forward only once the run has finished.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// Fills its parent as one wizard step; run state lives in the three bool fields below, and a
    /// run happens at most once per instance.
    /// </summary>
    public class InstallationProgressScreen : Panel, IWizardScreen
    {
        /// <summary>
        /// Set by Initialize; StartInstallation does nothing while it is null, and it leaves
        /// _installationStarted false so a later call can still run.
        /// </summary>
        private WizardController? _controller;
        /// <summary>
        /// LogMessage is the only method that writes to this box, so every log line gets the same
        /// timestamp-plus-colour format.
        /// </summary>
        private RichTextBox? _logTextBox;
        private ProgressBar? _progressBar;
        private Label? _statusLabel;
        private Label? _currentTaskLabel;
        private BuildService? _buildService;
        private InstallationService? _installService;
        /// <summary>
        /// Set once and never cleared, so entering the screen again does not run the installs a
        /// second time.
        /// </summary>
        private bool _installationStarted = false;
        /// <summary>
        /// Becomes true only when the loop over projects finishes without reaching the outer catch;
        /// CanNavigateNext returns it, so a fatal error keeps forward navigation blocked.
        /// </summary>
        private bool _installationComplete = false;
        /// <summary>
        /// Reset at the start of each run and set by either catch; it decides which closing banner
        /// and task text are shown.
        /// </summary>
        private bool _hasErrors = false;

        // Professional color palette
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
        private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
        private static readonly Color SuccessGreen = Color.FromArgb(40, 167, 69);
        private static readonly Color DangerRed = Color.FromArgb(220, 53, 69);
        private static readonly Color WarningOrange = Color.FromArgb(255, 193, 7);

        public InstallationProgressScreen()
        {
            // Dock fill makes the panel cover its parent once ShowScreen assigns the form.
            Dock = DockStyle.Fill;
            BackColor = BackgroundGray;
            InitializeUI();
            // The services are created together with the screen, so their event handlers are
            // attached before any install can start.
            InitializeServices();
        }

        /// <summary>
        /// Builds a 900 by 550 card under a 120-pixel header, with every control inside the card
        /// placed at fixed coordinates.
        /// </summary>
        private void InitializeUI()
        {
            // Header panel
            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                BackColor = PrimaryBlue
            };

            var titleLabel = new Label
            {
                Text = "Installation in Progress",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);

            var subtitleLabel = new Label
            {
                Text = "Please wait while we build and install your selected projects",
                Font = new Font("Segoe UI", 14),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);

            Controls.Add(headerPanel);

            // Main content card
            var card = new Panel
            {
                Location = new Point(50, 160),
                Size = new Size(900, 550),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };

            // Current task label
            _currentTaskLabel = new Label
            {
                Text = "Preparing installation...",
                Font = new Font("Segoe UI Semibold", 13),
                ForeColor = TextDark,
                Location = new Point(30, 20),
                Size = new Size(840, 30),
                AutoSize = false
            };
            card.Controls.Add(_currentTaskLabel);

            // Progress bar
            _progressBar = new ProgressBar
            {
                Location = new Point(30, 60),
                Size = new Size(840, 30),
                Style = ProgressBarStyle.Continuous,
                Maximum = 100,
                Value = 0
            };
            card.Controls.Add(_progressBar);

            // Status label
            _statusLabel = new Label
            {
                Text = "Ready to start",
                Font = new Font("Segoe UI", 10),
                ForeColor = TextLight,
                Location = new Point(30, 100),
                Size = new Size(840, 25),
                AutoSize = false
            };
            card.Controls.Add(_statusLabel);

            // Separator
            var separator = new Panel
            {
                Location = new Point(30, 135),
                Size = new Size(840, 1),
                BackColor = Color.FromArgb(226, 232, 240)
            };
            card.Controls.Add(separator);

            // Log label
            var logLabel = new Label
            {
                Text = "📋 Installation Log (Verbose Mode)",
                Font = new Font("Segoe UI Semibold", 12),
                ForeColor = TextDark,
                Location = new Point(30, 150),
                AutoSize = true
            };
            card.Controls.Add(logLabel);

            // Log text box - taller and wider for verbose logging
            _logTextBox = new RichTextBox
            {
                Location = new Point(30, 180),
                Size = new Size(840, 340),
                ReadOnly = true,
                BackColor = Color.FromArgb(30, 30, 30),
                ForeColor = Color.FromArgb(220, 220, 220),
                Font = new Font("Consolas", 9),
                BorderStyle = BorderStyle.None
            };
            // Read-only keeps users from editing the log, though its text can still be selected
            // and copied.
            card.Controls.Add(_logTextBox);

            Controls.Add(card);
            
            // Center the card when panel is resized
            this.Resize += (s, e) =>
            {
                // Only the horizontal position follows the panel. For a width of 1200 the card's
                // left edge goes to (1200 - 900) / 2 = 150, and a panel narrower than 900 gives a
                // negative left edge that clips the card.
                card.Location = new Point(
                    (this.Width - card.Width) / 2, 
                    160
                );
            };
        }

        private void InitializeServices()
        {
            _buildService = new BuildService();
            // Build progress and raw build output come in on separate events; output lines are
            // logged in light grey and leave the progress bar unchanged.
            _buildService.ProgressChanged += BuildService_ProgressChanged;
            _buildService.OutputReceived += BuildService_OutputReceived;

            _installService = new InstallationService();
            // Only progress is subscribed on the installation service; it shares the bar and
            // status label with the build service, and the latest report replaces the earlier one.
            _installService.ProgressChanged += InstallService_ProgressChanged;
        }

        /// <summary>
        /// Copies each build progress report into the bar, the status label and the log, with the
        /// log line coloured by stage.
        /// </summary>
        private void BuildService_ProgressChanged(object? sender, InstallProgressEventArgs e)
        {
            // BeginInvoke queues the work on the thread that owns the panel's handle and returns
            // at once, so the handler works whichever thread raises the event.
            BeginInvoke(new Action(() =>
            {
                if (_progressBar != null)
                {
                    // Values above 100 are clamped to the bar's Maximum, so a report of 120 shows
                    // as 100.
                    _progressBar.Value = Math.Min(e.ProgressPercentage, 100);
                }
                if (_statusLabel != null)
                {
                    _statusLabel.Text = e.Message;
                }
                LogMessage(e.Message, GetColorForStage(e.Stage));
            }));
        }

        private void BuildService_OutputReceived(object? sender, string output)
        {
            BeginInvoke(new Action(() =>
            {
                LogMessage(output, Color.LightGray);
            }));
        }

        /// <summary>
        /// Same handling as build progress, so a single bar and status label show whichever service
        /// reported last.
        /// </summary>
        private void InstallService_ProgressChanged(object? sender, InstallProgressEventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                if (_progressBar != null)
                {
                    _progressBar.Value = Math.Min(e.ProgressPercentage, 100);
                }
                if (_statusLabel != null)
                {
                    _statusLabel.Text = e.Message;
                }
                LogMessage(e.Message, GetColorForStage(e.Stage));
            }));
        }

        /// <summary>
        /// Any stage not listed here is logged in white.
        /// </summary>
        private Color GetColorForStage(InstallStage stage)
        {
            return stage switch
            {
                InstallStage.Error => Color.Red,
                InstallStage.Complete => Color.LightGreen,
                InstallStage.Building => Color.Cyan,
                InstallStage.Copying => Color.Yellow,
                _ => Color.White
            };
        }

        /// <summary>
        /// Appends one line made of a grey timestamp followed by the message in the given colour.
        /// </summary>
        private void LogMessage(string message, Color color)
        {
            if (_logTextBox == null) return;

            // When called from a worker thread, for example from CopyDirectory inside Task.Run,
            // Invoke runs the same call on the UI thread and waits for it, so log lines stay in
            // order with the copy steps.
            if (_logTextBox.InvokeRequired)
            {
                _logTextBox.Invoke(new Action(() => LogMessage(message, color)));
                return;
            }

            // Add timestamp in a muted color
            var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            // Moving an empty selection to the end makes the SelectionColor set below apply to the
            // text appended next, not to any text the user has selected.
            _logTextBox.SelectionStart = _logTextBox.TextLength;
            _logTextBox.SelectionLength = 0;
            _logTextBox.SelectionColor = Color.FromArgb(150, 150, 150);
            _logTextBox.AppendText($"[{timestamp}] ");
            
            // Add the actual message in its color
            _logTextBox.SelectionColor = color;
            _logTextBox.AppendText(message + "\n");
            
            // Scroll to end
            _logTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Runs the whole batch once: it writes a header, handles each selected project in order,
        /// then writes a closing banner, fills the bar and refreshes the controller's navigation
        /// state.
        /// </summary>
        public async Task StartInstallation()
        {
            // A second call, whether during a run or after one, returns at once; without a
            // controller nothing is marked as started.
            if (_installationStarted || _controller == null)
                return;

            _installationStarted = true;
            _hasErrors = false;

            try
            {
                // One '=' plus 78 more gives a 79-character rule.
                LogMessage("=" + new string('=', 78), Color.Cyan);
                LogMessage("OBNOZA - INSTALLATION LOG", Color.Cyan);
                LogMessage("=" + new string('=', 78), Color.Cyan);
                LogMessage($"Installation started at {DateTime.Now:yyyy-MM-dd HH:mm:ss}", Color.White);
                LogMessage($"Total projects to install: {_controller.WizardData.SelectedProjects.Count}", Color.White);
                LogMessage("", Color.White);

                // One-based counter for the [n/total] task text; with three projects, the second
                // one shows [2/3].
                var projectIndex = 0;
                foreach (var project in _controller.WizardData.SelectedProjects)
                {
                    projectIndex++;
                    
                    if (_currentTaskLabel != null)
                    {
                        _currentTaskLabel.Text = $"[{projectIndex}/{_controller.WizardData.SelectedProjects.Count}] Installing {project.ProjectName}...";
                    }

                    LogMessage("", Color.White);
                    LogMessage($">>> PROJECT {projectIndex}: {project.ProjectName} ({project.ProjectId})", Color.Yellow);
                    LogMessage(new string('-', 80), Color.DarkGray);

                    // This lookup is outside the per-project try, so a project with no
                    // configuration entry throws into the outer catch, which ends the whole run
                    // instead of moving on to the next project.
                    var config = _controller.WizardData.ProjectConfigurations[project.ProjectId];

                    try
                    {
                        // Check if this is an uninstall operation
                        if (config.AdditionalSettings.ContainsKey("ModificationAction"))
                        {
                            // A null setting becomes an empty string, which matches neither
                            // action. Any value other than the two below runs no operation but
                            // still reaches the completion message.
                            var action = config.AdditionalSettings["ModificationAction"]?.ToString() ?? "";
                            
                            if (action == "Uninstall")
                            {
                                await UninstallProject(project, config);
                            }
                            else if (action == "UpdateReinstall")
                            {
                                // DeleteConfig is optional and counts as false when absent. When
                                // present it must hold a boxed bool, because a value of another
                                // type makes the cast throw, and the per-project catch records
                                // that as an error.
                                var deleteConfig = config.AdditionalSettings.ContainsKey("DeleteConfig") && 
                                                  (bool)config.AdditionalSettings["DeleteConfig"];
                                await UpdateReinstallProject(project, config, deleteConfig);
                            }
                        }
                        else
                        {
                            // Regular installation based on project type
                            switch (project.ProjectId)
                            {
                                // Ids are matched exactly; an id with no case runs nothing and
                                // still logs completion.
                                case "whodat-addon":
                                    await InstallAddOn(project, config);
                                    break;

                                case "whodat-uploader":
                                    await InstallUploader(project, config);
                                    break;

                                case "whodash-dashboard":
                                    await InstallDashboard(project, config);
                                    break;
                            }
                        }

                        // Reached only when the chosen routine returned without throwing, since
                        // the routines report failure by exceptions and not by return values.
                        LogMessage($"✅“ {project.ProjectName} installation completed successfully", SuccessGreen);
                    }
                    catch (Exception ex)
                    {
                        // Recording the error and carrying on lets the remaining projects still
                        // install.
                        _hasErrors = true;
                        LogMessage($"❌ ERROR installing {project.ProjectName}: {ex.Message}", Color.Red);
                        LogMessage($"Error Type: {ex.GetType().Name}", Color.Orange);
                        if (ex.StackTrace != null)
                        {
                            LogMessage($"Stack Trace:", Color.DarkGray);
                            // Each stack-trace line is logged on its own, so each frame gets its
                            // own timestamp and indent.
                            foreach (var line in ex.StackTrace.Split('\n'))
                            {
                                LogMessage($"  {line.Trim()}", Color.DarkGray);
                            }
                        }
                    }
                }

                // Set before the banner, so CanNavigateNext already returns true when
                // UpdateNavigationState runs below.
                _installationComplete = true;
                
                LogMessage("", Color.White);
                LogMessage("=" + new string('=', 78), Color.Cyan);
                
                if (_hasErrors)
                {
                    LogMessage("INSTALLATION COMPLETED WITH ERRORS", Color.Orange);
                    if (_currentTaskLabel != null)
                    {
                        _currentTaskLabel.Text = "⚠️ Installation completed with some errors";
                    }
                }
                else
                {
                    LogMessage("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", SuccessGreen);
                    if (_currentTaskLabel != null)
                    {
                        _currentTaskLabel.Text = "✅ All projects installed successfully!";
                    }
                }
                
                LogMessage("=" + new string('=', 78), Color.Cyan);
                LogMessage($"Installation finished at {DateTime.Now:yyyy-MM-dd HH:mm:ss}", Color.White);

                if (_progressBar != null)
                {
                    // The bar is filled whether or not errors occurred, marking that the run has
                    // ended.
                    _progressBar.Value = 100;
                }

                if (_controller != null)
                {
                    // Called after _installationComplete is set, so any check of CanNavigateNext
                    // made from here sees true.
                    _controller.UpdateNavigationState();
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-project catch stops the loop; _installationComplete
                // stays false, no closing banner is written, and forward navigation stays blocked.
                _hasErrors = true;
                LogMessage($"FATAL ERROR: {ex.Message}", DangerRed);
                LogMessage("Installation process failed", DangerRed);
            }
        }

        /// <summary>
        /// Copies the addon folder found under apps below the base path into the install path,
        /// replacing whatever was there.
        /// </summary>
        private async Task InstallAddOn(ProjectSelection project, ProjectConfiguration config)
        {
            LogMessage("Project Type: WoW AddOn", Color.White);
            LogMessage($"Install Path: {config.InstallPath}", Color.White);
            LogMessage("", Color.White);

            var basePath = ResourceExtractor.GetBasePath();
            var addonSourcePath = Path.Combine(basePath, "apps", "WhoDATAddOn");

            LogMessage($"Looking for addon files at: {addonSourcePath}", Color.Cyan);

            if (!Directory.Exists(addonSourcePath))
            {
                // Thrown before anything at the target is touched, so a missing source leaves an
                // existing install in place.
                throw new DirectoryNotFoundException($"AddOn source files not found at: {addonSourcePath}");
            }

            LogMessage($"✅ AddOn source files found", SuccessGreen);
            LogMessage($"Copying files to: {config.InstallPath}", Color.Cyan);

            // Clean install path
            if (Directory.Exists(config.InstallPath))
            {
                LogMessage("Target directory exists, removing old files...", Color.Yellow);
                // The recursive delete removes the whole target, including files the new source
                // does not contain.
                Directory.Delete(config.InstallPath, true);
            }

            Directory.CreateDirectory(config.InstallPath);
            LogMessage("✅ Install directory created", SuccessGreen);

            // Copy all files (don't include source folder name in path)
            await Task.Run(() =>
            {
                // Runs on a pool thread so the UI stays responsive; each copied file is still
                // logged through the Invoke path in LogMessage.
                CopyDirectory(addonSourcePath, config.InstallPath);
            });

            // Counts every file now under the target, recursively.
            var fileCount = Directory.GetFiles(config.InstallPath, "*.*", SearchOption.AllDirectories).Length;
            LogMessage($"✅ Copied {fileCount} file(s)", SuccessGreen);

            // Records the install with a fixed version string and no source or build details.
            ConfigManager.MarkAsInstalled(new AppManifest
            {
                Id = project.ProjectId,
                Name = project.ProjectName,
                Version = "1.0.0"
            }, config.InstallPath);
            LogMessage("✅ Installation record saved", SuccessGreen);
        }

        /// <summary>
        /// Builds the uploader from the bundled source into a temporary folder, installs that
        /// output through the installation service with the chosen shortcuts, saves the record,
        /// then deletes the temporary folder.
        /// </summary>
        private async Task InstallUploader(ProjectSelection project, ProjectConfiguration config)
        {
            LogMessage("Project Type: Windows Application (C#)", Color.White);
            LogMessage($"Install Path: {config.InstallPath}", Color.White);
            LogMessage($"Desktop Shortcut: {config.CreateDesktopShortcut}", Color.White);
            LogMessage($"Start Menu Shortcut: {config.CreateStartMenuShortcut}", Color.White);
            LogMessage("", Color.White);
            LogMessage("⚠️ This project will be built from source - this may take several minutes", Color.Yellow);
            LogMessage("", Color.White);

            var basePath = ResourceExtractor.GetBasePath();
            var uploaderSourcePath = Path.Combine(basePath, "apps", "WhoDATUploader");

            LogMessage($"Source Path: {uploaderSourcePath}", Color.White);

            if (!Directory.Exists(uploaderSourcePath))
            {
                throw new DirectoryNotFoundException($"Uploader source files not found at: {uploaderSourcePath}");
            }

            LogMessage("✅ Source files found", SuccessGreen);
            LogMessage("", Color.White);
            LogMessage(">>> STARTING BUILD PROCESS <<<", Color.Cyan);
            LogMessage("", Color.White);

            // Build the project
            var appManifest = new AppManifest
            {
                Id = project.ProjectId,
                Name = "WhoDATUploader",
                Version = "1.0.0",
                SourcePath = "./apps/WhoDATUploader",
                ProjectFile = "WhoDATUploader.csproj",
                BuildConfiguration = "Release",
                TargetFramework = "net8.0-windows"
            };

            // Asks for a self-contained, single-file build for 64-bit Windows.
            var buildOptions = new BuildOptions
            {
                Type = BuildType.SelfContained,
                RuntimeIdentifier = "win-x64",
                PublishSingleFile = true
            };

            // A fixed folder under the user's temp directory, so every run reuses the same path.
            var tempBuildPath = Path.Combine(Path.GetTempPath(), "MelronorLabsBuild", "WhoDATUploader");

            if (_buildService == null)
            {
                throw new InvalidOperationException("Build service not initialized");
            }

            // While this call runs, build output and progress reach the log through the handlers
            // attached in InitializeServices.
            var buildResult = await _buildService.BuildFromSource(appManifest, buildOptions, tempBuildPath);

            if (!buildResult.Success)
            {
                // Turning a failed result into an exception passes it to the per-project catch in
                // StartInstallation; on this path the temp folder is left in place.
                throw new Exception($"Build failed: {buildResult.ErrorMessage}");
            }

            LogMessage("", Color.White);
            LogMessage("✅ BUILD COMPLETED SUCCESSFULLY", SuccessGreen);
            LogMessage("", Color.White);
            LogMessage(">>> INSTALLING APPLICATION <<<", Color.Cyan);
            LogMessage("", Color.White);

            // Install the built application
            if (_installService == null)
            {
                throw new InvalidOperationException("Installation service not initialized");
            }

            // Installs from the same temp folder the build wrote to.
            var installResult = await _installService.InstallApplication(
                appManifest,
                tempBuildPath,
                config.InstallPath,
                config.CreateDesktopShortcut,
                config.CreateStartMenuShortcut);

            if (!installResult.Success)
            {
                throw new Exception($"Installation failed: {installResult.ErrorMessage}");
            }

            // Unlike the addon and the dashboard, this record uses the build manifest, with its
            // project file and framework details.
            ConfigManager.MarkAsInstalled(appManifest, config.InstallPath);
            LogMessage("✅ Installation record saved", SuccessGreen);

            // Cleanup temp files
            try
            {
                // Cleanup runs only after a successful install and record. A failed delete is
                // ignored, so it cannot turn a finished install into an error.
                if (Directory.Exists(tempBuildPath))
                {
                    Directory.Delete(tempBuildPath, true);
                    LogMessage("✅ Temporary build files cleaned up", Color.DarkGray);
                }
            }
            catch
            {
                // Ignore cleanup errors
            }
        }

        /// <summary>
        /// Deploys the bundled dashboard folder into the deploy path, optionally keeping the
        /// existing files, and reminds the user to set up the database connection.
        /// </summary>
        private async Task InstallDashboard(ProjectSelection project, ProjectConfiguration config)
        {
            LogMessage("Project Type: Web Dashboard (PHP/JS)", Color.White);
            LogMessage($"Deploy Path: {config.InstallPath}", Color.White);
            LogMessage("", Color.White);

            var basePath = ResourceExtractor.GetBasePath();
            var dashboardSourcePath = Path.Combine(basePath, "apps", "WhoDASH");

            LogMessage($"Looking for dashboard files at: {dashboardSourcePath}", Color.Cyan);

            if (!Directory.Exists(dashboardSourcePath))
            {
                throw new DirectoryNotFoundException($"Dashboard source files not found at: {dashboardSourcePath}");
            }

            LogMessage($"✅ Dashboard source files found", SuccessGreen);
            LogMessage($"Deploying files to: {config.InstallPath}", Color.Cyan);

            // Clean deploy path, unless an update keeps the configuration: the dashboard's config
            // file lives in this folder, so the fresh files are copied over the old ones instead.
            var keepConfig = config.AdditionalSettings.TryGetValue("DeleteConfig", out var deleteConfig) && deleteConfig is false;
            // With no DeleteConfig entry, or with true, keepConfig is false and an existing folder
            // is deleted. Only a boxed false keeps it; a string such as "false" does not match the
            // pattern.
            if (Directory.Exists(config.InstallPath) && !keepConfig)
            {
                LogMessage("Target directory exists, removing old files...", Color.Yellow);
                Directory.Delete(config.InstallPath, true);
            }

            // CreateDirectory does nothing when the kept folder already exists.
            Directory.CreateDirectory(config.InstallPath);
            LogMessage("✅ Deploy directory created", SuccessGreen);

            // Copy all files (don't include source folder name in path)
            await Task.Run(() =>
            {
                CopyDirectory(dashboardSourcePath, config.InstallPath);
            });

            // When the folder was kept, this count includes old files the source does not contain,
            // so it can be larger than the number copied.
            var fileCount = Directory.GetFiles(config.InstallPath, "*.*", SearchOption.AllDirectories).Length;
            LogMessage($"✅ Deployed {fileCount} file(s)", SuccessGreen);

            ConfigManager.MarkAsInstalled(new AppManifest
            {
                Id = project.ProjectId,
                Name = project.ProjectName,
                Version = "1.0.0"
            }, config.InstallPath);
            LogMessage("✅ Installation record saved", SuccessGreen);

            LogMessage("", Color.White);
            LogMessage("⚠️ IMPORTANT: You need to configure the database connection in the config file", Color.Yellow);
        }

        /// <summary>
        /// Copies files first and then subfolders, depth-first, rebuilding the source tree under
        /// destDir and logging each file name as it goes.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            // Creating destDir first lets each recursive call copy into a folder that may not
            // exist yet.
            Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var destFile = Path.Combine(destDir, Path.GetFileName(file));
                // Passing true to overwrite replaces files of the same name. After the caller's
                // clean delete, such a clash can only come from a file copied earlier in this same
                // run; a dashboard update that keeps its configuration replaces the old files.
                File.Copy(file, destFile, true);
                LogMessage($"  Copied: {Path.GetFileName(file)}", Color.DarkGray);
            }

            foreach (var directory in Directory.GetDirectories(sourceDir))
            {
                // Only the last name segment is appended, so the nested path matches the source
                // layout.
                var destSubDir = Path.Combine(destDir, Path.GetFileName(directory));
                CopyDirectory(directory, destSubDir);
            }
        }

        /// <summary>
        /// Removes an existing install found by the project's current path rather than the
        /// configured install path, keeps its configuration, then deletes its installation record.
        /// </summary>
        private async Task UninstallProject(ProjectSelection project, ProjectConfiguration config)
        {
            LogMessage("Operation Type: UNINSTALL", Color.Orange);
            LogMessage($"Removing: {project.CurrentInstallPath}", Color.White);
            LogMessage("", Color.White);

            var appManifest = new AppManifest
            {
                Id = project.ProjectId,
                Name = project.ProjectName,
                Version = "1.0.0",
                InstalledPath = project.CurrentInstallPath
            };

            if (_installService == null)
            {
                throw new InvalidOperationException("Installation service not initialized");
            }

            // Configuration is always kept on this path, because deleteConfig is fixed to false.
            var success = await _installService.UninstallApplication(appManifest, deleteConfig: false);

            if (!success)
            {
                // Thrown before MarkAsUninstalled, so a failed uninstall leaves the record in
                // place.
                throw new Exception("Uninstallation failed");
            }

            ConfigManager.MarkAsUninstalled(project.ProjectId);
            LogMessage("✅ Uninstallation record removed", SuccessGreen);
        }

        /// <summary>
        /// Removes the old install, then runs the same routine as a fresh install. The removal uses
        /// the current install path, while the new install is written to the configured path.
        /// </summary>
        private async Task UpdateReinstallProject(ProjectSelection project, ProjectConfiguration config, bool deleteConfig)
        {
            LogMessage("Operation Type: UPDATE/REINSTALL", Color.Cyan);
            LogMessage($"Target: {config.InstallPath}", Color.White);
            LogMessage($"Delete Config: {deleteConfig}", Color.White);
            LogMessage("", Color.White);

            // First uninstall
            LogMessage(">>> STEP 1: Removing old installation <<<", Color.Yellow);
            LogMessage("", Color.White);

            var appManifest = new AppManifest
            {
                Id = project.ProjectId,
                Name = project.ProjectName,
                Version = "1.0.0",
                InstalledPath = project.CurrentInstallPath
            };

            if (_installService == null)
            {
                throw new InvalidOperationException("Installation service not initialized");
            }

            // A failed uninstall here is only a warning and does not stop the reinstall. The
            // install step then clears or overwrites the target itself. The dashboard keeps its
            // config file in its deploy folder, so keeping the configuration keeps that folder.
            var keepFolder = !deleteConfig && project.ProjectId == "whodash-dashboard";
            // For a dashboard with deleteConfig false, the || short-circuits, UninstallApplication
            // is skipped, and the install is reported as kept. Any other project, or a dashboard
            // with deleteConfig true, is uninstalled with the flag passed through.
            var uninstallSuccess = keepFolder || await _installService.UninstallApplication(appManifest, deleteConfig);

            if (!uninstallSuccess)
            {
                LogMessage("⚠️ Warning: Uninstall had some issues, continuing with installation...", WarningOrange);
            }
            else
            {
                LogMessage(keepFolder ? "✅ Old installation kept for its configuration" : "✅ Old installation removed", SuccessGreen);
            }

            LogMessage("", Color.White);
            LogMessage(">>> STEP 2: Installing fresh copy <<<", Color.Yellow);
            LogMessage("", Color.White);

            // Then install
            switch (project.ProjectId)
            {
                // Same dispatch as StartInstallation; an id with no case installs nothing, but the
                // success line below is still written.
                case "whodat-addon":
                    await InstallAddOn(project, config);
                    break;

                case "whodat-uploader":
                    await InstallUploader(project, config);
                    break;

                case "whodash-dashboard":
                    await InstallDashboard(project, config);
                    break;
            }

            LogMessage("", Color.White);
            LogMessage("✅ Update/Reinstall completed successfully", SuccessGreen);
        }

        /// <summary>
        /// Must run before OnEntering, otherwise StartInstallation returns without doing anything.
        /// </summary>
        public void Initialize(WizardController controller)
        {
            _controller = controller;
        }

        public void ShowScreen(Form containerForm)
        {
            // Setting the form as parent adds the panel to its controls, and with Dock fill it
            // covers the form.
            Parent = containerForm;
            Visible = true;
            // Puts this screen above any other controls that share the same parent.
            BringToFront();
        }

        public void HideScreen()
        {
            // Only hides the panel; an install in progress keeps running and logging.
            Visible = false;
        }

        /// <summary>
        /// Starts the run and discards the task. StartInstallation wraps its work in try/catch, so
        /// failures show in the log rather than in the discarded task, and entering again does
        /// nothing once a run has started.
        /// </summary>
        public void OnEntering()
        {
            // StartInstallation starts on the UI thread and each await comes back to it, so the
            // direct writes to _currentTaskLabel, _progressBar and UpdateNavigationState inside it
            // touch the controls from their own thread; the long work runs in the awaited tasks.
            _ = StartInstallation();
        }

        public void OnLeaving()
        {
            // Nothing special needed
        }

        /// <summary>
        /// Stays false during the run and after a fatal error; it becomes true once the loop
        /// finishes, even when some projects failed.
        /// </summary>
        public bool CanNavigateNext()
        {
            return _installationComplete;
        }
    }
}
