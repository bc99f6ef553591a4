/*
 * Builds a static introduction page: a blue header with a title and subtitle over a white card
 * holding a fixed description of the steps. It reads no wizard data, so Initialize, OnEntering and
 * OnLeaving do nothing, and CanNavigateNext returns true unconditionally. ShowScreen attaches the
 * panel to the given form and raises it above its siblings; HideScreen only hides it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObnoZa
{
    /// <summary>
    /// First wizard step. It only says what the builder does, so Next is always available.
    /// </summary>
    public class WelcomeScreen : Panel, IWizardScreen
    {
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color CardWhite = Color.White;
        private static readonly Color TextDark = Color.FromArgb(45, 55, 72);

        public WelcomeScreen()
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
                Text = "Welcome to ObnoZa",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(50, 30)
            };
            headerPanel.Controls.Add(titleLabel);

            Label subtitleLabel = new Label
            {
                Text = "Build and install the WhoDAT projects in a few steps",
                Font = new Font("Segoe UI", 14, FontStyle.Regular),
                ForeColor = Color.FromArgb(230, 240, 250),
                AutoSize = true,
                Location = new Point(52, 72)
            };
            headerPanel.Controls.Add(subtitleLabel);

            Controls.Add(headerPanel);

            // This card is 400 pixels tall, shorter than the 450 used on the review and completion
            // pages, because it holds only the fixed text.
            Panel card = new Panel
            {
                Location = new Point(100, 180),
                Size = new Size(800, 400),
                BackColor = CardWhite,
                BorderStyle = BorderStyle.FixedSingle
            };

            // AutoSize is off, so the text wraps inside the fixed 740 by 340 area; text longer
            // than that is clipped instead of growing the card.
            Label introLabel = new Label
            {
                Text = "This builder installs the WhoDAT projects for you:\n\n" +
                       "1. Pick the projects you want.\n" +
                       "2. Set each one up: where it goes and which shortcuts it gets.\n" +
                       "3. Review your choices.\n" +
                       "4. The builder copies the files, builds from source where needed, and installs.\n\n" +
                       "A project that is already installed can be updated, reinstalled or uninstalled here as well.",
                Font = new Font("Segoe UI", 12, FontStyle.Regular),
                ForeColor = TextDark,
                Location = new Point(30, 30),
                Size = new Size(740, 340),
                AutoSize = false
            };
            card.Controls.Add(introLabel);

            Controls.Add(card);

            // Center card on resize
            Resize += (s, e) =>
            {
                // Keeps the card centered as the panel resizes: an 800-pixel card in a 1000-pixel
                // panel sits at x = 100, always 180 pixels from the top.
                card.Location = new Point((Width - card.Width) / 2, 180);
            };
        }

        public void Initialize(WizardController controller)
        {
            // Nothing on this screen reads the wizard data.
        }

        public void ShowScreen(Form containerForm)
        {
            // Calling this again with the same form leaves the parent unchanged and only raises
            // the panel again.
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
