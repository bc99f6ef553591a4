/*
 * Builds the final step's page once: a blue header over a white card whose single label holds the
 * summary. Each time the step is entered, OnEntering asks ConfigManager for each selected
 * project's install record and writes one line per project, so the text shows what the run
 * actually recorded rather than what was planned. The controller passed to Initialize is the only
 * source of the selection. ShowScreen and HideScreen just attach the panel to the form and switch
 * its visibility.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// Last wizard step. It shows where each selected project stands now, read from the install
    /// records, so a project whose run failed shows as it really is.
    /// </summary>
    public class CompletionScreen : Panel, IWizardScreen
    {
        /// <summary>
        /// Stays null until Initialize runs; OnEntering does nothing while it is null.
        /// </summary>
        private WizardController? _controller;
        private Label? _summaryLabel;

        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);

        public CompletionScreen()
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
                Text = "All Done",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);

            Label subtitleLabel = new Label
            {
                Text = "Here is where your projects stand now",
                Font = new Font("Segoe UI", 14, FontStyle.Regular),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);

            Controls.Add(headerPanel);

            // A fixed 800-pixel card at y=180. Only its x position changes later, in the Resize
            // handler.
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
                // Horizontal centering: on a 1000-pixel-wide screen x is (1000 - 800) / 2 = 100. A
                // screen narrower than 800 gives a negative x, and the card's left edge is cut
                // off.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        public void Initialize(WizardController controller)
        {
            _controller = controller;
        }

        public void ShowScreen(Form containerForm)
        {
            // Setting Parent adds the panel to the form's controls. BringToFront then raises it
            // above the other screens that share the Fill dock.
            Parent = containerForm;
            Visible = true;
            BringToFront();
        }

        public void HideScreen()
        {
            Visible = false;
        }

        public void OnEntering()
        {
            if (_controller == null || _summaryLabel == null)
                return;

            var summary = new StringBuilder();
            foreach (var project in _controller.WizardData.SelectedProjects)
            {
                // A missing record shows the project as not installed, whether it was never
                // installed, its run failed, or it was uninstalled in this run.
                InstalledAppInfo? installedInfo = ConfigManager.GetInstallationInfo(project.ProjectId);
                summary.AppendLine(installedInfo != null
                    ? $"✅ {project.ProjectName}: installed at {installedInfo.InstallPath}"
                    : $"⬜ {project.ProjectName}: not installed");
                // Adds a blank line between projects. With no selected projects, the label ends up
                // empty.
                summary.AppendLine();
            }

            _summaryLabel.Text = summary.ToString();
        }

        public void OnLeaving()
        {
        }

        public bool CanNavigateNext()
        {
            // The form turns Next into "Close Builder" here, which quits.
            return true;
        }
    }
}
