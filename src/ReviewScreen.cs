/*
 * Builds a page laid out like the completion step and fills its summary label each time the step
 * is entered, using the controller's selection and per-project configurations. For each selected
 * project it prints the name, the action derived from the modify step's settings, and the install
 * path; for the uploader project it also prints the two shortcut choices. Nothing is kept between
 * visits, because the text is rebuilt from scratch and leaving the step changes nothing. Next is
 * never blocked here.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// Lists what will happen to each selected project before the install starts. The list is
    /// rebuilt on every visit, so choices changed after going back show here.
    /// </summary>
    public class ReviewScreen : Panel, IWizardScreen
    {
        private WizardController? _controller;
        private Label? _summaryLabel;

        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);

        public ReviewScreen()
        {
            Dock = DockStyle.Fill;
            BackColor = BackgroundGray;
            InitializeUI();
        }

        private void InitializeUI()
        {
            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                BackColor = PrimaryBlue
            };

            Label titleLabel = new Label
            {
                Text = "Review",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);

            Label subtitleLabel = new Label
            {
                Text = "Check your choices before the installation starts",
                Font = new Font("Segoe UI", 14, FontStyle.Regular),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);

            Controls.Add(headerPanel);

            Panel card = new Panel
            {
                Location = new Point(100, 180),
                Size = new Size(800, 450),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };

            _summaryLabel = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 11, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(30, 30),
                Size = new Size(740, 390),
                AutoSize = false
            };
            card.Controls.Add(_summaryLabel);

            Controls.Add(card);

            // Center card on resize
            Resize += (s, e) =>
            {
                // Recenters the 800-pixel card horizontally; for example, a 1200-pixel width gives
                // x = 200. The top stays at 180.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        public void Initialize(WizardController controller)
        {
            _controller = controller;
        }

        public void ShowScreen(Form containerForm)
        {
            // Setting Parent attaches the panel to the form. BringToFront puts it above the other
            // docked screens.
            Parent = containerForm;
            Visible = true;
            BringToFront();
        }

        public void HideScreen()
        {
            Visible = false;
        }

        /// <summary>
        /// The action comes from the Modify screen's "ModificationAction" and "DeleteConfig"
        /// settings; a project without them is a new install.
        /// </summary>
        public void OnEntering()
        {
            if (_controller == null || _summaryLabel == null)
                return;

            var summary = new StringBuilder();
            foreach (var project in _controller.WizardData.SelectedProjects)
            {
                // A selected project with no configuration entry is left out of the list entirely,
                // rather than being shown as an install.
                if (!_controller.WizardData.ProjectConfigurations.TryGetValue(project.ProjectId, out var config))
                    continue;

                string action = "Install";
                if (config.AdditionalSettings.TryGetValue("ModificationAction", out var modification))
                {
                    // DeleteConfig counts only when it is present and true. The stored value is
                    // unboxed as a bool.
                    bool deleteConfig = config.AdditionalSettings.TryGetValue("DeleteConfig", out var delete) && (bool)delete;
                    // Any ModificationAction other than the string "Uninstall", including null,
                    // reads as an update. Example: "UpdateReinstall" with DeleteConfig true gives
                    // "Update/Reinstall (configuration files deleted)".
                    action = modification?.ToString() == "Uninstall"
                        ? "Uninstall"
                        : $"Update/Reinstall ({(deleteConfig ? "configuration files deleted" : "configuration files kept")})";
                }

                summary.AppendLine($"• {project.ProjectName}");
                summary.AppendLine($"    Action: {action}");
                summary.AppendLine($"    Path: {config.InstallPath}");
                // Only the project with this exact id gets the two shortcut lines; the others show
                // name, action and path alone.
                if (project.ProjectId == "whodat-uploader")
                {
                    summary.AppendLine($"    Desktop shortcut: {(config.CreateDesktopShortcut ? "Yes" : "No")}");
                    summary.AppendLine($"    Start Menu shortcut: {(config.CreateStartMenuShortcut ? "Yes" : "No")}");
                }
                // Adds a blank line after each project block. With nothing selected, or no
                // configurations, the label is empty.
                summary.AppendLine();
            }

            _summaryLabel.Text = summary.ToString();
        }

        public void OnLeaving()
        {
        }

        public bool CanNavigateNext()
        {
            return true;
        }
    }
}
