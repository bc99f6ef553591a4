/*
 * Wizard page that collects the uploader's install path and shortcut choices and stores them in
 * the controller's shared WizardData. The constructor builds a fixed-layout card of controls. Each
 * edit of the path box revalidates it for the status label and asks the controller to refresh
 * navigation, which in turn queries the current screen's CanNavigateNext. OnEntering looks up the
 * "whodat-uploader" selection and fills a default path only when the box is empty. OnLeaving
 * writes a ProjectConfiguration keyed by that project's id. Initialize must run before OnEntering;
 * without a controller, nothing is loaded or saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObnoZa
{
    public class WhoDATUploaderConfigScreen : Panel, IWizardScreen
    {
        private WizardController? _controller;
        /// <summary>
        /// The "whodat-uploader" entry from the shared selection list, set in OnEntering; it stays
        /// null when that project was not selected, and OnLeaving then saves nothing.
        /// </summary>
        private ProjectSelection? _project;

        private TextBox? _pathTextBox;
        private CheckBox? _desktopShortcutCheckbox;
        private CheckBox? _startMenuShortcutCheckbox;
        private Label? _statusLabel;

        /// <summary>
        /// PrimaryBlue, DarkBlue and BackgroundGray use the same values as WizardMainForm, so the
        /// page matches the hosting window.
        /// </summary>
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color DarkBlue = Color.FromArgb(41, 98, 165);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
        private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
        private static readonly Color SuccessGreen = Color.FromArgb(40, 167, 69);

        public WhoDATUploaderConfigScreen()
        {
            Dock = DockStyle.Fill;
            BackColor = BackgroundGray;
            InitializeUI();
        }

        private void InitializeUI()
        {
            // Header
            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                BackColor = PrimaryBlue
            };

            var titleLabel = new Label
            {
                Text = "⬆️ WhoDAT Uploader",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);

            var subtitleLabel = new Label
            {
                Text = "Configure your uploader application installation",
                Font = new Font("Segoe UI", 14),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);

            // The header is docked to the top of this panel; the card below is placed absolutely,
            // starting at y 180, under the 120-pixel header.
            Controls.Add(headerPanel);

            // Main config card
            var card = new Panel
            {
                Location = new Point(100, 180),
                Size = new Size(800, 450),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };

            // yPos advances down the card so each row sits below the previous one. Trace: location
            // label 30, description 70, divider 110, path label 130, text box 165, status 215,
            // shortcuts label 255, desktop box 295, start-menu box 330, info panel 380. The info
            // panel's height of 70 ends it at 450, the card's height, so inserting a row means
            // growing the card.
            int yPos = 30;

            // Installation location section
            var locationLabel = new Label
            {
                Text = "Where would you like the Uploader installed?",
                Font = new Font("Segoe UI", 13, FontStyle.Bold),
                ForeColor = TextDark,
                Location = new Point(30, yPos),
                AutoSize = true
            };
            card.Controls.Add(locationLabel);

            yPos += 40;

            var descLabel = new Label
            {
                Text = "The uploader will be built from source and installed to your chosen location.",
                Font = new Font("Segoe UI", 11),
                ForeColor = TextLight,
                Location = new Point(30, yPos),
                Size = new Size(740, 25),
                AutoSize = false
            };
            card.Controls.Add(descLabel);

            yPos += 40;

            // Divider
            var divider = new Panel
            {
                Location = new Point(30, yPos),
                Size = new Size(740, 1),
                BackColor = Color.FromArgb(226, 232, 240)
            };
            card.Controls.Add(divider);

            yPos += 20;

            // Path selection
            var pathLabel = new Label
            {
                Text = "Installation Path:",
                Font = new Font("Segoe UI Semibold", 12),
                ForeColor = TextDark,
                Location = new Point(30, yPos),
                AutoSize = true
            };
            card.Controls.Add(pathLabel);

            yPos += 35;

            _pathTextBox = new TextBox
            {
                Location = new Point(30, yPos),
                Size = new Size(630, 30),
                Font = new Font("Segoe UI", 11)
            };
            // TextChanged also fires when OnEntering assigns the default path and when Browse sets
            // a folder, so validation and the navigation refresh happen in those cases too.
            _pathTextBox.TextChanged += PathTextBox_TextChanged;
            card.Controls.Add(_pathTextBox);

            // The button sits 2 pixels above the text box row (yPos - 2) so its 35-pixel height
            // lines up with the box.
            var browseButton = new Button
            {
                Text = "📁 Browse",
                Location = new Point(670, yPos - 2),
                Size = new Size(100, 35),
                BackColor = DarkBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI Semibold", 10),
                Cursor = Cursors.Hand
            };
            browseButton.FlatAppearance.BorderSize = 0;
            browseButton.Click += BrowseButton_Click;
            // The hover colour is computed once; MouseEnter and MouseLeave swap between it and
            // DarkBlue.
            var browseHoverColor = ControlPaint.Dark(DarkBlue, 0.1f);
            browseButton.MouseEnter += (s, e) => browseButton.BackColor = browseHoverColor;
            browseButton.MouseLeave += (s, e) => browseButton.BackColor = DarkBlue;
            card.Controls.Add(browseButton);

            yPos += 50;

            // Starts empty and is filled only by ValidatePath.
            _statusLabel = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 10),
                ForeColor = TextLight,
                Location = new Point(30, yPos),
                Size = new Size(740, 25),
                AutoSize = false
            };
            card.Controls.Add(_statusLabel);

            yPos += 40;

            // Shortcuts section
            var shortcutsLabel = new Label
            {
                Text = "Shortcuts:",
                Font = new Font("Segoe UI Semibold", 12),
                ForeColor = TextDark,
                Location = new Point(30, yPos),
                AutoSize = true
            };
            card.Controls.Add(shortcutsLabel);

            yPos += 40;

            // Both shortcut boxes start checked; their state is read only in OnLeaving.
            _desktopShortcutCheckbox = new CheckBox
            {
                Text = "Create Desktop Shortcut",
                Font = new Font("Segoe UI", 11),
                ForeColor = TextDark,
                Location = new Point(30, yPos),
                AutoSize = true,
                Checked = true
            };
            card.Controls.Add(_desktopShortcutCheckbox);

            yPos += 35;

            _startMenuShortcutCheckbox = new CheckBox
            {
                Text = "Create Start Menu Shortcut",
                Font = new Font("Segoe UI", 11),
                ForeColor = TextDark,
                Location = new Point(30, yPos),
                AutoSize = true,
                Checked = true
            };
            card.Controls.Add(_startMenuShortcutCheckbox);

            yPos += 50;

            // Build info panel
            var infoPanel = new Panel
            {
                Location = new Point(30, yPos),
                Size = new Size(740, 70),
                BackColor = Color.FromArgb(240, 249, 255),
                BorderStyle = BorderStyle.FixedSingle
            };

            var infoIcon = new Label
            {
                Text = "💡",
                Font = new Font("Segoe UI Emoji", 16),
                Location = new Point(15, 20),
                Size = new Size(30, 30),
                TextAlign = ContentAlignment.MiddleCenter
            };
            infoPanel.Controls.Add(infoIcon);

            var infoText = new Label
            {
                Text = "The uploader will be compiled from source during installation (~65 MB self-contained).\n" +
                       "This may take a few minutes depending on your system.",
                Font = new Font("Segoe UI", 10),
                ForeColor = TextDark,
                Location = new Point(55, 12),
                Size = new Size(670, 45),
                AutoSize = false
            };
            infoPanel.Controls.Add(infoText);

            card.Controls.Add(infoPanel);

            Controls.Add(card);

            // Center the card when form resizes
            Resize += (s, e) =>
            {
                // Recentres horizontally on every resize while keeping the top at 180. Example:
                // width 1000 gives (1000 - 800) / 2 = 100, the initial X; width 985 gives 92 by
                // integer division.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        /// <summary>
        /// Opens the picker at the parent of the typed path when that parent exists. Example:
        /// "C:\Apps\Uploader" starts it at "C:\Apps". On OK, the chosen folder itself replaces the
        /// text, with no subfolder appended, and TextChanged revalidates it.
        /// </summary>
        private void BrowseButton_Click(object? sender, EventArgs e)
        {
            using var folderDialog = new FolderBrowserDialog
            {
                Description = "Select installation directory for WhoDAT Uploader",
                ShowNewFolderButton = true
            };

            // Set initial directory to the parent of the current path
            if (!string.IsNullOrEmpty(_pathTextBox?.Text))
            {
                try
                {
                    // A root such as "C:\" has no parent, giving null and then "", which
                    // Directory.Exists rejects. The empty catch below makes any malformed path
                    // simply open the dialog at its default location.
                    var currentDir = System.IO.Path.GetDirectoryName(_pathTextBox.Text) ?? "";
                    if (System.IO.Directory.Exists(currentDir))
                    {
                        folderDialog.SelectedPath = currentDir;
                    }
                }
                catch { }
            }

            if (folderDialog.ShowDialog() == DialogResult.OK && _pathTextBox != null)
            {
                _pathTextBox.Text = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Validation runs first, so the status label is current before the controller rebuilds the
        /// navigation state.
        /// </summary>
        private void PathTextBox_TextChanged(object? sender, EventArgs e)
        {
            ValidatePath();
            _controller?.UpdateNavigationState();
        }

        /// <summary>
        /// An empty path gives a neutral prompt rather than an error. Otherwise the path counts as
        /// valid whenever Path.GetFullPath does not throw. Only the format is checked, not
        /// existence or write access. Relative paths also pass, since GetFullPath resolves them
        /// against the current directory.
        /// </summary>
        private void ValidatePath()
        {
            if (_pathTextBox == null || _statusLabel == null)
                return;

            // Trimming makes whitespace-only input count as empty; CanNavigateNext and OnLeaving
            // trim the same way, so all three agree on the path.
            var path = _pathTextBox.Text.Trim();

            if (string.IsNullOrEmpty(path))
            {
                _statusLabel.Text = "Please specify an installation path.";
                _statusLabel.ForeColor = TextLight;
                return;
            }

            try
            {
                // The result is discarded; only whether it throws matters.
                System.IO.Path.GetFullPath(path);
                _statusLabel.Text = "✓ Installation path is valid.";
                _statusLabel.ForeColor = SuccessGreen;
            }
            catch
            {
                _statusLabel.Text = "❌ Invalid path format.";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        // IWizardScreen implementation
        public void Initialize(WizardController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// BringToFront lifts this full-size panel above earlier screens that share the same parent
        /// form.
        /// </summary>
        public void ShowScreen(Form containerForm)
        {
            Parent = containerForm;
            Visible = true;
            BringToFront();
        }

        public void HideScreen()
        {
            // The panel is only hidden, not removed, so typed values survive when the user comes
            // back with Back.
            Visible = false;
        }

        /// <summary>
        /// Runs on every entry, including a return via Back. Filling the path only when the box is
        /// empty keeps the user's edits.
        /// </summary>
        public void OnEntering()
        {
            // Get the WhoDAT Uploader project selection
            if (_controller != null)
            {
                // Find returns null when the uploader was not selected; the id must match the one
                // WizardController switches on to create this screen.
                _project = _controller.WizardData.SelectedProjects
                    .Find(p => p.ProjectId == "whodat-uploader");

                // Set default path only when the path is empty
                if (_pathTextBox != null && string.IsNullOrEmpty(_pathTextBox.Text))
                {
                    // An existing install's recorded path wins; otherwise the default is a fixed
                    // folder under the user's local application data.
                    if (_project?.IsAlreadyInstalled == true && !string.IsNullOrEmpty(_project.CurrentInstallPath))
                    {
                        _pathTextBox.Text = _project.CurrentInstallPath;
                    }
                    else
                    {
                        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        _pathTextBox.Text = System.IO.Path.Combine(localAppData, "Melronor Labs", "WhoDAT Uploader");
                    }
                }
            }
        }

        /// <summary>
        /// NavigateToScreen calls this on every move, Back as well as Next, so the current values
        /// are saved either way. Nothing is validated here, so a path CanNavigateNext would reject
        /// is still stored when leaving by Back.
        /// </summary>
        public void OnLeaving()
        {
            // Save configuration when leaving
            if (_controller != null && _pathTextBox != null && _project != null
                && _desktopShortcutCheckbox != null && _startMenuShortcutCheckbox != null)
            {
                var config = new ProjectConfiguration
                {
                    ProjectId = _project.ProjectId,
                    InstallPath = _pathTextBox.Text.Trim(),
                    CreateDesktopShortcut = _desktopShortcutCheckbox.Checked,
                    CreateStartMenuShortcut = _startMenuShortcutCheckbox.Checked
                };

                // The indexer adds or replaces, so re-entering and leaving again overwrites the
                // earlier entry instead of throwing on a duplicate key.
                _controller.WizardData.ProjectConfigurations[_project.ProjectId] = config;
            }
        }

        /// <summary>
        /// Uses the same trimmed-and-GetFullPath test as ValidatePath, without touching the UI, so
        /// Next is enabled in the same cases the status line shows the valid message.
        /// </summary>
        public bool CanNavigateNext()
        {
            if (_pathTextBox == null)
                return false;

            var path = _pathTextBox.Text.Trim();

            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                System.IO.Path.GetFullPath(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
