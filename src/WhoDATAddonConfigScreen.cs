/*
 * Builds the wizard page where the user points to the game's AddOns folder for the addon install.
 * The layout, browse button and text-change flow are set up the same way as on the dashboard page,
 * but here the folder must already exist. A last path segment other than "AddOns" gets a warning
 * but does not block Next. OnEntering fills an empty box from a detected AddOns folder, otherwise
 * from the parent of an existing install. OnLeaving stores the chosen folder with a WhoDAT
 * subfolder appended as the install path, keyed by project id in the shared wizard data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ObnoZa
{
    public class WhoDATAddonConfigScreen : Panel, IWizardScreen
    {
        /// <summary>
        /// Set only by Initialize. While it is null, text changes skip the navigation refresh, and
        /// OnEntering and OnLeaving do nothing.
        /// </summary>
        private WizardController? _controller;
        /// <summary>
        /// The addon entry found among the selected projects when the screen is entered. If it is
        /// null, OnLeaving stores nothing.
        /// </summary>
        private ProjectSelection? _project;
        /// <summary>
        /// Holds the AddOns folder itself, not the WhoDAT subfolder; OnLeaving appends that
        /// subfolder.
        /// </summary>
        private TextBox? _pathTextBox;
        /// <summary>
        /// Shows ValidatePath's result; it is tall enough for the wrapped warning text.
        /// </summary>
        private Label? _statusLabel;

        // Color scheme
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        /// <summary>
        /// Fills the browse button and the example path; the hover shade is derived from it.
        /// </summary>
        private static readonly Color DarkBlue = Color.FromArgb(41, 98, 165);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
        private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
        /// <summary>
        /// Used only for the confirmation that shows the final install folder.
        /// </summary>
        private static readonly Color SuccessGreen = Color.FromArgb(40, 167, 69);

        public WhoDATAddonConfigScreen()
        {
            // Fill docking lets the Resize handler centre the card using the container's width.
            Dock = DockStyle.Fill;
            BackColor = BackgroundGray;
            
            // Creates the text box and status label before any interface method can be called.
            InitializeUI();
        }

        /// <summary>
        /// Places controls top to bottom with a running y offset. Traced: instructions 30, example
        /// heading 100, example path 130, separator 170, path label 190, text box and button 225,
        /// status 275, info box 355.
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
                Text = "📦 WhoDAT AddOn",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);
            
            Label subtitleLabel = new Label
            {
                Text = "Configure your World of Warcraft AddOn installation",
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
                Size = new Size(800, 400),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };
            
            int y = 30;
            
            // Instructions
            Label instructionsLabel = new Label
            {
                Text = "Please indicate where your World of Warcraft Wrath of the Lich King 3.3.5 AddOns folder is located:",
                Font = new Font("Segoe UI", 13, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(30, y),
                Size = new Size(740, 60),
                AutoSize = false
            };
            card.Controls.Add(instructionsLabel);
            
            y += 70;
            
            Label exampleLabel = new Label
            {
                Text = "Usually something like:",
                Font = new Font("Segoe UI", 11, FontStyle.Regular),
                ForeColor = TextLight,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(exampleLabel);
            
            y += 30;
            
            Label pathExampleLabel = new Label
            {
                Text = @"X:\World of Warcraft\Interface\AddOns\",
                Font = new Font("Consolas", 11, FontStyle.Bold),
                ForeColor = DarkBlue,
                Location = new Point(30, y),
                AutoSize = true
            };
            card.Controls.Add(pathExampleLabel);
            
            y += 40;
            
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
                Text = "AddOns Folder Path:",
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
            // Prefill and browse assignments raise this event too, so they are validated like
            // typed input.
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
            // Computed once and captured by both handlers; leaving the button always restores
            // DarkBlue.
            Color hoverColor = ControlPaint.Dark(DarkBlue, 0.1f);
            browseButton.MouseEnter += (s, e) => browseButton.BackColor = hoverColor;
            browseButton.MouseLeave += (s, e) => browseButton.BackColor = DarkBlue;
            card.Controls.Add(browseButton);
            
            y += 50;
            
            // Status label
            _statusLabel = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 10, FontStyle.Regular),
                ForeColor = TextLight,
                Location = new Point(30, y),
                Size = new Size(740, 70),
                AutoSize = false
            };
            // Seventy pixels tall so the long warning message can wrap onto several lines.
            card.Controls.Add(_statusLabel);
            
            y += 80;
            
            // Info box
            Panel infoBox = new Panel
            {
                Location = new Point(30, y),
                Size = new Size(740, 70),
                BackColor = Color.FromArgb(240, 249, 255),
                BorderStyle = BorderStyle.FixedSingle
            };
            
            Label infoIcon = new Label
            {
                Text = "💡",
                Font = new Font("Segoe UI Emoji", 16),
                Location = new Point(15, 20),
                Size = new Size(30, 30),
                TextAlign = ContentAlignment.MiddleCenter
            };
            infoBox.Controls.Add(infoIcon);
            
            Label infoLabel = new Label
            {
                Text = "The AddOn will be installed to a 'WhoDAT' folder inside your AddOns directory.\n" +
                       "Make sure the path points to the 'Interface\\AddOns' folder, not the WhoDAT subfolder.",
                Font = new Font("Segoe UI", 10, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(55, 12),
                Size = new Size(670, 45),
                AutoSize = false
            };
            infoBox.Controls.Add(infoLabel);
            
            card.Controls.Add(infoBox);
            
            Controls.Add(card);
            
            // Center card on resize
            Resize += (s, e) =>
            {
                // Centres horizontally only; for example, a 1200-pixel panel places the card at x
                // = 200.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        /// <summary>
        /// Opens a folder picker seeded with the current text when that text names an existing
        /// directory. On OK it writes the choice back through the text box, which triggers
        /// validation.
        /// </summary>
        private void BrowseButton_Click(object? sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select your World of Warcraft Interface\\AddOns folder";
                // The AddOns folder should already exist, so the user cannot create folders from
                // the dialog.
                folderDialog.ShowNewFolderButton = false;
                
                if (!string.IsNullOrEmpty(_pathTextBox?.Text))
                {
                    try
                    {
                        // Any exception here is swallowed, and the dialog then opens at its
                        // default location.
                        if (Directory.Exists(_pathTextBox.Text))
                        {
                            folderDialog.SelectedPath = _pathTextBox.Text;
                        }
                    }
                    catch { }
                }
                
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    if (_pathTextBox != null)
                    {
                        _pathTextBox.Text = folderDialog.SelectedPath;
                    }
                }
            }
        }

        private void PathTextBox_TextChanged(object? sender, EventArgs e)
        {
            // Validates first, then asks the controller to refresh navigation state.
            ValidatePath();
            
            if (_controller != null)
            {
                _controller.UpdateNavigationState();
            }
        }

        /// <summary>
        /// Checks in order: empty input gives a neutral prompt, a missing directory gives an error,
        /// and an existing directory is then checked by its last segment name.
        /// </summary>
        private void ValidatePath()
        {
            if (_pathTextBox == null || _statusLabel == null)
                return;

            string path = _pathTextBox.Text.Trim();

            if (string.IsNullOrEmpty(path))
            {
                _statusLabel.Text = "Please specify the AddOns folder path.";
                _statusLabel.ForeColor = TextLight;
            }
            else if (!Directory.Exists(path))
            {
                _statusLabel.Text = "❌ The specified path does not exist.";
                _statusLabel.ForeColor = Color.Red;
            }
            else
            {
                // Check if it looks like an AddOns folder
                string folderName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
                // Trimming a trailing separator first keeps GetFileName from returning empty. For
                // example, D:\WoW\Interface\AddOns\ yields "AddOns"; the comparison ignores case.
                if (!folderName.Equals("AddOns", StringComparison.OrdinalIgnoreCase))
                {
                    _statusLabel.Text = "\u26A0\uFE0F  Warning: This doesn't appear to be an 'AddOns' folder. Make sure you've selected the correct folder.";
                    // This is only a warning: CanNavigateNext checks existence alone, so the user
                    // can still continue.
                    _statusLabel.ForeColor = Color.FromArgb(255, 193, 7); // Warning yellow
                }
                else
                {
                    // For example, D:\WoW\Interface\AddOns shows D:\WoW\Interface\AddOns\WhoDAT as
                    // the target.
                    _statusLabel.Text = $"✓ Path looks good! The addon will be installed to: {Path.Combine(path, "WhoDAT")}";
                    _statusLabel.ForeColor = SuccessGreen;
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
        /// Re-parents the panel onto the given form and raises it above the other screens.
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
        /// Fills the box only when it is empty, so returning here keeps the user's edits.
        /// </summary>
        public void OnEntering()
        {
            if (_controller != null)
            {
                // Returns null when the addon was not selected. In that case no fallback from an
                // existing install applies, and OnLeaving stores nothing.
                _project = _controller.WizardData.SelectedProjects.Find(p => p.ProjectId == "whodat-addon");

                // Auto-detect WoW path
                if (_pathTextBox != null && string.IsNullOrEmpty(_pathTextBox.Text))
                {
                    // Detection is tried before the existing install path, unlike on the dashboard
                    // screen. If neither gives a value, the box stays empty.
                    string? detectedPath = TryDetectWoWPath();
                    if (!string.IsNullOrEmpty(detectedPath))
                    {
                        _pathTextBox.Text = detectedPath;
                    }
                    else if (_project?.IsAlreadyInstalled == true && !string.IsNullOrEmpty(_project.CurrentInstallPath))
                    {
                        // Use the parent folder of the current install path
                        _pathTextBox.Text = Path.GetDirectoryName(_project.CurrentInstallPath) ?? "";
                    }
                }
            }
        }

        /// <summary>
        /// Writes the configuration only when the addon project was found on entering; an earlier
        /// entry for the same id is replaced.
        /// </summary>
        public void OnLeaving()
        {
            if (_controller != null && _pathTextBox != null && _project != null)
            {
                // The install path should always be AddOns\WhoDAT
                string addonsPath = Path.Combine(_pathTextBox.Text.Trim(), "WhoDAT");
                
                _controller.WizardData.ProjectConfigurations[_project.ProjectId] = new ProjectConfiguration
                {
                    ProjectId = _project.ProjectId,
                    InstallPath = addonsPath,
                    CreateDesktopShortcut = false,
                    CreateStartMenuShortcut = false
                };
            }
        }

        /// <summary>
        /// Next needs only a non-empty path that exists as a directory; the AddOns name check does
        /// not affect it.
        /// </summary>
        public bool CanNavigateNext()
        {
            if (_pathTextBox == null)
                return false;

            string path = _pathTextBox.Text.Trim();
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        /// <summary>
        /// Returns the first folder in array order that exists, or null when none is found.
        /// </summary>
        private string? TryDetectWoWPath()
        {
            string[] commonPaths = {
                @"C:\Program Files (x86)\World of Warcraft\Interface\AddOns",
                @"C:\Program Files\World of Warcraft\Interface\AddOns",
                @"D:\World of Warcraft\Interface\AddOns",
                @"E:\World of Warcraft\Interface\AddOns",
                @"C:\Games\World of Warcraft\Interface\AddOns"
            };

            foreach (string path in commonPaths)
            {
                if (Directory.Exists(path))
                {
                    return path;
                }
            }

            return null;
        }
    }
}
