/*
 * Main window hosting the wizard: a fixed bottom bar with step text and Back and Next buttons,
 * above which WizardController shows the screens. The constructor builds the bar, extracts
 * embedded resources, registers the five permanent screens and starts the controller. Each
 * NavigationChanged updates the step label, hides Back on the first screen and relabels Next by
 * its position counted from the end. Pressing Next on the last screen exits the application;
 * WizardCompleted does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObnoZa
{
    public class WizardMainForm : Form
    {
        private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
        private static readonly Color DarkBlue = Color.FromArgb(41, 98, 165);
        private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
        private static readonly Color TextLight = Color.FromArgb(113, 128, 150);

        /// <summary>
        /// Null only until the constructor finishes.
        /// </summary>
        private WizardController? _wizardController;
        private Panel? _navigationPanel;
        private Button? _backButton;
        private Button? _nextButton;
        private Label? _stepLabel;

        public WizardMainForm()
        {
            InitializeComponent();
            InitializeWizard();
        }

        /// <summary>
        /// The fixed-dialog window is 1000 pixels wide, matching the absolute button positions at x
        /// 700 and 820. The placeholder "Step 1 of 7" text is replaced by the first
        /// NavigationChanged raised from Start.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "ObnoZa";
            Size = new Size(1000, 900);
            MinimumSize = new Size(900, 800);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = BackgroundGray;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            // Navigation panel at bottom
            _navigationPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 80,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            // Step indicator
            _stepLabel = new Label
            {
                Text = "Step 1 of 7",
                Font = new Font("Segoe UI", 11),
                ForeColor = TextLight,
                Location = new Point(30, 30),
                AutoSize = true
            };
            _navigationPanel.Controls.Add(_stepLabel);

            // Back button
            _backButton = CreateNavigationButton("← Back", 700, false);
            _backButton.Click += BackButton_Click;
            _navigationPanel.Controls.Add(_backButton);

            // Next button
            _nextButton = CreateNavigationButton("Continue →", 820, true);
            _nextButton.Click += NextButton_Click;
            _navigationPanel.Controls.Add(_nextButton);

            Controls.Add(_navigationPanel);
        }

        /// <summary>
        /// Primary buttons use PrimaryBlue with white text, the others a light grey; each computes
        /// its hover colour once and restores its base colour on MouseLeave.
        /// </summary>
        private Button CreateNavigationButton(string text, int x, bool isPrimary)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, 20),
                Size = new Size(140, 40),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI Semibold", 11),
                Cursor = Cursors.Hand
            };

            if (isPrimary)
            {
                button.BackColor = PrimaryBlue;
                button.ForeColor = Color.White;
                
                Color hoverColor = ControlPaint.Dark(PrimaryBlue, 0.1f);
                button.MouseEnter += (s, e) => button.BackColor = hoverColor;
                button.MouseLeave += (s, e) => button.BackColor = PrimaryBlue;
            }
            else
            {
                button.BackColor = Color.FromArgb(226, 232, 240);
                button.ForeColor = Color.FromArgb(45, 55, 72);
                
                Color hoverColor = ControlPaint.Dark(Color.FromArgb(226, 232, 240), 0.05f);
                button.MouseEnter += (s, e) => button.BackColor = hoverColor;
                button.MouseLeave += (s, e) => button.BackColor = Color.FromArgb(226, 232, 240);
            }

            button.FlatAppearance.BorderSize = 0;
            return button;
        }

        /// <summary>
        /// Resources are extracted before any screen is created. The config screens are inserted
        /// later between ProjectSelectionScreen and ReviewScreen, so before a selection the list
        /// holds five screens.
        /// </summary>
        private void InitializeWizard()
        {
            // Initialize embedded resources
            ResourceExtractor.EnsureResourcesExtracted();

            _wizardController = new WizardController(this);
            _wizardController.NavigationChanged += WizardController_NavigationChanged;
            _wizardController.WizardCompleted += WizardController_WizardCompleted;

            // Add screens
            _wizardController.AddScreen(new WelcomeScreen());
            _wizardController.AddScreen(new ProjectSelectionScreen());
            // ConfigScreens will be added dynamically based on selection
            _wizardController.AddScreen(new ReviewScreen());
            _wizardController.AddScreen(new InstallationProgressScreen());
            _wizardController.AddScreen(new CompletionScreen());

            // Handlers are attached above, before Start, so the first NavigationChanged already
            // updates the bar.
            _wizardController.Start();
        }

        private void BackButton_Click(object? sender, EventArgs e)
        {
            _wizardController?.NavigateBack();
        }

        /// <summary>
        /// Exit versus navigation is decided by the button's current text, which NavigationChanged
        /// sets; changing the "Close Builder" label means changing this comparison too.
        /// </summary>
        private void NextButton_Click(object? sender, EventArgs e)
        {
            if (_nextButton?.Text == "Close Builder")
            {
                Application.Exit();
            }
            else
            {
                _wizardController?.NavigateNext();
            }
        }

        private void WizardController_NavigationChanged(object? sender, WizardNavigationEventArgs e)
        {
            if (_stepLabel == null || _backButton == null || _nextButton == null)
                return;

            _stepLabel.Text = $"Step {e.CurrentStep} of {e.TotalSteps}";
            _backButton.Enabled = e.CanGoBack;
            _backButton.Visible = e.CanGoBack;
            // Next follows the current screen's CanNavigateNext, except on the last screen, where
            // it is forced on below.
            _nextButton.Enabled = e.CanGoNext;

            // Update button text based on screen position
            if (e.CurrentStep == e.TotalSteps)
            {
                _nextButton.Text = "Close Builder";
                _nextButton.Enabled = true;
            }
            else if (e.CurrentStep == e.TotalSteps - 2) // Review screen
            {
                // Labels are chosen from the end. Example: with two config screens there are 7
                // steps, so step 5 (Review) shows "Start Install", step 6 "Finish" and step 7
                // "Close Builder".
                _nextButton.Text = "Start Install ⚡";
            }
            else if (e.CurrentStep == e.TotalSteps - 1) // Installation screen
            {
                _nextButton.Text = "Finish →";
            }
            else
            {
                _nextButton.Text = "Continue →";
            }
        }

        /// <summary>
        /// Nothing runs here; exit happens through the Next button's "Close Builder" text.
        /// </summary>
        private void WizardController_WizardCompleted(object? sender, EventArgs e)
        {
            // All steps completed, finish button is already set to "Close Builder"
        }
    }
}
