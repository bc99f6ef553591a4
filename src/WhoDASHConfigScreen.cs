/*
 * Builds the wizard page where the user picks a folder to deploy the web dashboard into. The
 * constructor lays out a header and a centred card holding a path text box, a browse button and a
 * status label. Every change to the text box revalidates the path and asks the controller to
 * refresh navigation. Initialize must run before OnEntering. OnEntering finds the
 * "whodash-dashboard" selection and fills an empty box from the existing install path, a detected
 * web-server root or the Documents folder. OnLeaving stores the trimmed path in the shared wizard
 * data, keyed by project id.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ObnoZa
{
    public class WhoDASHConfigScreen : Panel, IWizardScreen
    {
        /// <summary>
        /// Set only by Initialize. While it is null, text changes skip the navigation refresh, and
        /// OnEntering and OnLeaving do nothing.
        /// </summary>
        private WizardController? _controller;
        /// <summary>
        /// The dashboard entry found among the selected projects when the screen is entered. It
        /// stays null if that project was not selected, and then OnLeaving stores no configuration.
        /// </summary>
        private ProjectSelection? _project;
        /// <summary>
        /// Created by InitializeUI during construction, so after the constructor it is never null.
        /// </summary>
        private TextBox? _pathTextBox;
        /// <summary>
        /// Receives ValidatePath's message and colour; it starts empty until the first text change.
        /// </summary>
        private Label? _statusLabel;

        // Color scheme
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        /// <summary>
        /// Fills the browse button and the example paths; the button's hover shade is derived from
        /// it in InitializeUI.
        /// </summary>
        private static readonly Color DarkBlue = Color.FromArgb(41, 98, 165);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
        private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
        /// <summary>
        /// Used only for the valid-path status message.
        /// </summary>
        private static readonly Color SuccessGreen = Color.FromArgb(40, 167, 69);

        public WhoDASHConfigScreen()
        {
            // Fill docking makes the panel as wide as its container, which the Resize handler uses
            // to centre the card.
            Dock = DockStyle.Fill;
            BackColor = BackgroundGray;
            
            // All child controls are built here, so the text box and status label exist before the
            // controller calls any interface method.
            InitializeUI();
        }

        /// <summary>
        /// Places controls top to bottom inside the card with a running y offset. Each step is the
        /// previous control's height plus spacing, so a control inserted in the middle means
        /// shifting every offset below it.
        /// </summary>
        private void InitializeUI()
        {
            // Header Panel
            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                BackColor = PrimaryBlue
            };
            
            Label titleLabel = new Label
            {
                Text = "🌐 WhoDASH Web Dashboard",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);
            
            Label subtitleLabel = new Label
            {
                Text = "Configure your web dashboard deployment",
                Font = new Font("Segoe UI", 14, FontStyle.Regular),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);
            
            Controls.Add(headerPanel);
            
            // Main card
            Panel card = new Panel
            {
                Location = new Point(100, 180),
                Size = new Size(800, 450),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };
            
            int y = 30;
            
            // Instructions
            Label instructionsLabel = new Label
            {
                Text = "Please indicate the location of your www root or a suitable temporary folder to hold the files:",
                Font = new Font("Segoe UI", 13, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(30, y),
                Size = new Size(740, 60),
                AutoSize = false
            };
            card.Controls.Add(instructionsLabel);
            
            y += 70;
            
            Label pathExamplesLabel = new Label
            {
                Text = "Common web server paths:",
                Font = new Font("Segoe UI", 11, FontStyle.Regular),
                ForeColor = TextLight,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(pathExamplesLabel);
            
            y += 30;
            
            Label example1Label = new Label
            {
                Text = "• XAMPP: C:\\xampp\\htdocs\\whodash\\",
                Font = new Font("Consolas", 10, FontStyle.Regular),
                ForeColor = DarkBlue,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(example1Label);
            
            y += 25;
            
            Label example2Label = new Label
            {
                Text = "• WAMP: C:\\wamp64\\www\\whodash\\",
                Font = new Font("Consolas", 10, FontStyle.Regular),
                ForeColor = DarkBlue,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(example2Label);
            
            y += 25;
            
            Label example3Label = new Label
            {
                Text = "• IIS: C:\\inetpub\\wwwroot\\whodash\\",
                Font = new Font("Consolas", 10, FontStyle.Regular),
                ForeColor = DarkBlue,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(example3Label);
            
            y += 35;
            
            // Separator
            Panel separator = new Panel
            {
                Location = new Point(30, y),
                Size = new Size(740, 1),
                BackColor = Color.FromArgb(226, 232, 240)
            };
            card.Controls.Add(separator);
            
            y += 20;
            
            // Path input label
            Label pathLabel = new Label
            {
                Text = "Dashboard Deployment Path:",
                Font = new Font("Segoe UI Semibold", 12, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(pathLabel);
            
            y += 35;
            
            // Path input
            _pathTextBox = new TextBox
            {
                Location = new Point(30, y),
                Size = new Size(630, 30),
                Font = new Font("Segoe UI", 11, FontStyle.Regular)
            };
            // Programmatic assignments also raise TextChanged, so the OnEntering prefill and the
            // browse result are validated the same way as typing.
            _pathTextBox.TextChanged += PathTextBox_TextChanged;
            card.Controls.Add(_pathTextBox);
            
            // Browse button
            Button browseButton = new Button
            {
                Text = "📁 Browse",
                Location = new Point(670, y - 2),
                Size = new Size(100, 35),
                BackColor = DarkBlue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI Semibold", 10, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            browseButton.FlatAppearance.BorderSize = 0;
            browseButton.Click += BrowseButton_Click;
            // Computed once and captured by the two handlers. MouseLeave restores DarkBlue rather
            // than remembering the previous colour.
            Color hoverColor = ControlPaint.Dark(DarkBlue, 0.1f);
            browseButton.MouseEnter += (s, e) => browseButton.BackColor = hoverColor;
            browseButton.MouseLeave += (s, e) => browseButton.BackColor = DarkBlue;
            card.Controls.Add(browseButton);
            
            // Moves past the 35-pixel button row plus spacing.
            y += 50;
            
            // Status label
            _statusLabel = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 10, FontStyle.Regular),
                ForeColor = TextLight,
                Location = new Point(30, y),
                Size = new Size(740, 25),
                AutoSize = false
            };
            card.Controls.Add(_statusLabel);
            
            y += 40;
            
            // Info box
            Panel infoBox = new Panel
            {
                Location = new Point(30, y),
                Size = new Size(740, 90),
                BackColor = Color.FromArgb(240, 249, 255),
                BorderStyle = BorderStyle.FixedSingle
            };
            
            Label infoIcon = new Label
            {
                Text = "💡",
                Font = new Font("Segoe UI Emoji", 16),
                Location = new Point(15, 30),
                Size = new Size(30, 30),
                TextAlign = ContentAlignment.MiddleCenter
            };
            infoBox.Controls.Add(infoIcon);
            
            Label infoLabel = new Label
            {
                Text = "The dashboard consists of PHP and JavaScript files that need to be hosted on a web server.\n" +
                       "Make sure you have a web server (Apache, Nginx, or IIS) with PHP support installed.\n" +
                       "After installation, you'll need to configure the database connection in the config file.",
                Font = new Font("Segoe UI", 10, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(55, 8),
                Size = new Size(670, 75),
                AutoSize = false
            };
            infoBox.Controls.Add(infoLabel);
            
            card.Controls.Add(infoBox);
            
            Controls.Add(card);
            
            // Center card on resize
            Resize += (s, e) =>
            {
                // Centres only horizontally and keeps the card 60 pixels below the 120-pixel
                // header. For example, a 1000-pixel-wide panel gives x = (1000 − 800) / 2 = 100.
                // Below 800 pixels the x value goes negative.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        /// <summary>
        /// Opens a folder picker, seeded with the current text when that text names an existing
        /// directory. On OK it writes the choice back through the text box, which triggers
        /// validation.
        /// </summary>
        private void BrowseButton_Click(object? sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select deployment directory for WhoDASH Dashboard";
                // The deployment folder may not exist yet, so the user may create one from the
                // dialog.
                folderDialog.ShowNewFolderButton = true;
                
                if (!string.IsNullOrEmpty(_pathTextBox?.Text))
                {
                    try
                    {
                        // Any exception from checking the text is swallowed, and the dialog then
                        // simply opens at its default location.
                        if (Directory.Exists(_pathTextBox.Text))
                        {
                            folderDialog.SelectedPath = _pathTextBox.Text;
                        }
                    }
                    catch { }
                }
                
                // Cancelling leaves the text box unchanged.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    if (_pathTextBox != null)
                    {
                        _pathTextBox.Text = folderDialog.SelectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Validation runs before the navigation refresh, so the status message is updated by the
        /// time the controller re-evaluates the buttons.
        /// </summary>
        private void PathTextBox_TextChanged(object? sender, EventArgs e)
        {
            ValidatePath();
            
            if (_controller != null)
            {
                _controller.UpdateNavigationState();
            }
        }

        /// <summary>
        /// Checks only that the text can be turned into a full path. Existence and write access are
        /// not checked, so a folder that does not exist yet is reported as valid.
        /// </summary>
        private void ValidatePath()
        {
            if (_pathTextBox == null || _statusLabel == null)
                return;

            string path = _pathTextBox.Text.Trim();

            // Whitespace-only input trims to empty and gets the neutral prompt rather than an
            // error.
            if (string.IsNullOrEmpty(path))
            {
                _statusLabel.Text = "Please specify a deployment path.";
                _statusLabel.ForeColor = TextLight;
            }
            else
            {
                try
                {
                    // The result is discarded; the call serves only to throw on text that cannot
                    // be resolved to a full path.
                    Path.GetFullPath(path);
                    _statusLabel.Text = "✅ Deployment path is valid.";
                    _statusLabel.ForeColor = SuccessGreen;
                }
                catch
                {
                    _statusLabel.Text = "❌ Invalid path format.";
                    _statusLabel.ForeColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Stores the controller that every later callback depends on; it must run before
        /// OnEntering.
        /// </summary>
        public void Initialize(WizardController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Re-parents the panel onto the given form each time, then raises it above the other
        /// screens sharing that form.
        /// </summary>
        public void ShowScreen(Form containerForm)
        {
            Parent = containerForm;
            Visible = true;
            BringToFront();
        }

        public void HideScreen()
        {
            Visible = false;
        }

        /// <summary>
        /// Fills the box only when it is empty, so coming back to this screen keeps the user's
        /// edits. The priority is the existing install path, then a detected web root, then
        /// Documents.
        /// </summary>
        public void OnEntering()
        {
            if (_controller != null)
            {
                // The project id literal must match the one used when projects are selected; Find
                // returns null when there is no match.
                _project = _controller.WizardData.SelectedProjects.Find(p => p.ProjectId == "whodash-dashboard");

                // Auto-detect web server path
                if (_pathTextBox != null && string.IsNullOrEmpty(_pathTextBox.Text))
                {
                    // Comparing with true covers a null _project without a separate check.
                    if (_project?.IsAlreadyInstalled == true && !string.IsNullOrEmpty(_project.CurrentInstallPath))
                    {
                        _pathTextBox.Text = _project.CurrentInstallPath;
                    }
                    else
                    {
                        string? detectedPath = TryDetectWebServerPath();
                        if (!string.IsNullOrEmpty(detectedPath))
                        {
                            // For example, a detected C:\xampp\htdocs becomes
                            // C:\xampp\htdocs\whodash.
                            _pathTextBox.Text = Path.Combine(detectedPath, "whodash");
                        }
                        else
                        {
                            // Default to Documents\WhoDASH
                            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            _pathTextBox.Text = Path.Combine(documentsPath, "WhoDASH");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier configuration for the same id, so leaving the screen several
        /// times keeps only the last path. No shortcuts are requested for the dashboard.
        /// </summary>
        public void OnLeaving()
        {
            if (_controller != null && _pathTextBox != null && _project != null)
            {
                _controller.WizardData.ProjectConfigurations[_project.ProjectId] = new ProjectConfiguration
                {
                    ProjectId = _project.ProjectId,
                    InstallPath = _pathTextBox.Text.Trim(),
                    CreateDesktopShortcut = false,
                    CreateStartMenuShortcut = false
                };
            }
        }

        /// <summary>
        /// Uses the same empty and GetFullPath tests as ValidatePath, so the Next button agrees
        /// with the status message.
        /// </summary>
        public bool CanNavigateNext()
        {
            if (_pathTextBox == null)
                return false;

            string path = _pathTextBox.Text.Trim();
            
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first root in array order that exists on disk, or null when none does.
        /// </summary>
        private string? TryDetectWebServerPath()
        {
            string[] commonPaths = {
                @"C:\xampp\htdocs",
                @"C:\wamp64\www",
                @"C:\wamp\www",
                @"C:\inetpub\wwwroot",
                @"C:\Apache24\htdocs"
            };

            foreach (string basePath in commonPaths)
            {
                if (Directory.Exists(basePath))
                {
                    return basePath;
                }
            }

            return null;
        }
    }
}
