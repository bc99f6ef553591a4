/*
 * Builds a wizard page where the user picks, for one recorded project, between
 * updating/reinstalling it and uninstalling it. The constructor lays out a header and a content
 * card, and the controller is attached later through Initialize. OnEntering fills in the project
 * name and install path from the ProjectSelection given to the constructor. OnLeaving writes the
 * chosen action into the controller's WizardData.ProjectConfigurations under that project's id.
 * The two radio buttons sit in separate panels and are kept exclusive by their CheckedChanged
 * handlers, and the delete-config checkbox shows only while update/reinstall is chosen.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObnoZa;

/// <summary>
/// Screen for modifying an already-installed project (uninstall or update/reinstall)
/// </summary>
public class ModifyInstalledAppScreen : Panel, IWizardScreen
{
    /// <summary>
    /// Stays null until Initialize runs; OnEntering and OnLeaving do nothing while it is null.
    /// </summary>
    private WizardController? _controller;
    /// <summary>
    /// The recorded project this screen was made for, handed in by WizardController; each
    /// recorded project gets its own screen.
    /// </summary>
    private ProjectSelection? _project;
    /// <summary>
    /// Starts checked, so a user who changes nothing gets the update/reinstall action.
    /// </summary>
    private RadioButton? _updateReinstallRadio;
    /// <summary>
    /// OnLeaving checks this radio alone: anything other than Checked == true is recorded as
    /// update/reinstall.
    /// </summary>
    private RadioButton? _uninstallRadio;
    /// <summary>
    /// Read only on the update/reinstall path in OnLeaving, so a ticked box has no effect once
    /// Uninstall is chosen.
    /// </summary>
    private CheckBox? _deleteConfigCheckbox;
    /// <summary>
    /// Wraps the checkbox so that hiding this panel hides the checkbox and keeps the gap below it
    /// in the layout.
    /// </summary>
    private Panel? _deleteConfigPanel;

    private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
    private static readonly Color DarkBlue = Color.FromArgb(41, 98, 165);
    private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
    private static readonly Color CardWhite = Color.White;
    private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
    private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
    private static readonly Color DangerRed = Color.FromArgb(220, 53, 69);
    private static readonly Color WarningOrange = Color.FromArgb(255, 193, 7);

    public ModifyInstalledAppScreen(ProjectSelection project)
    {
        _project = project;
        Dock = DockStyle.Fill;
        BackColor = BackgroundGray;
        InitializeUI();
    }

    /// <summary>
    /// Places controls at absolute positions with yPos as a running offset inside the card: 30 for
    /// the heading, 65 for the path, 115 for the separator, 135 for the question, 180 for the
    /// update panel, 275 for the delete-config row, 320 for the uninstall panel and 415 for the
    /// warning panel.
    /// </summary>
    private void InitializeUI()
    {
        // Title
        Panel headerPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 120,
            BackColor = PrimaryBlue
        };

        // The Name "titleLabel" is the key OnEntering uses to find this label and put the project
        // name in it.
        Label titleLabel = new Label
        {
            Text = "Modify Installation",
            Font = new Font("Segoe UI", 28, FontStyle.Bold),
            ForeColor = Color.White,
            AutoSize = true,
            Location = new Point(50, 30),
            Name = "titleLabel"
        };
        headerPanel.Controls.Add(titleLabel);

        Label subtitleLabel = new Label
        {
            Text = "Choose how to modify this installed application",
            Font = new Font("Segoe UI", 14, FontStyle.Regular),
            ForeColor = Color.FromArgb(230, 240, 250),
            AutoSize = true,
            Location = new Point(52, 72),
            Name = "subtitleLabel"
        };
        headerPanel.Controls.Add(subtitleLabel);

        // The header is the first control added to this panel, which is why OnEntering can reach
        // it as Controls[0]; adding a control before it would break that lookup.
        Controls.Add(headerPanel);

        // Main content card
        Panel contentCard = new Panel
        {
            Location = new Point(100, 180),
            Size = new Size(800, 450),
            BackColor = CardWhite,
            BorderStyle = BorderStyle.FixedSingle,
            Name = "card"
        };

        int yPos = 30;

        // Current installation info
        Label installInfoLabel = new Label
        {
            Text = "Current Installation:",
            Font = new Font("Segoe UI Semibold", 13),
            ForeColor = TextDark,
            Location = new Point(30, yPos),
            AutoSize = true
        };
        contentCard.Controls.Add(installInfoLabel);

        yPos += 35;

        // Left empty here and filled in by OnEntering, which finds it by the Name
        // "installPathLabel". AutoSize is off, so a long path wraps inside the fixed 740x40 box
        // instead of widening the card.
        Label installPathLabel = new Label
        {
            Text = "",
            Font = new Font("Segoe UI", 11),
            ForeColor = TextLight,
            Location = new Point(30, yPos),
            Size = new Size(740, 40),
            AutoSize = false,
            Name = "installPathLabel"
        };
        contentCard.Controls.Add(installPathLabel);

        yPos += 50;

        // Separator
        Panel separator = new Panel
        {
            Location = new Point(30, yPos),
            Size = new Size(740, 1),
            BackColor = Color.FromArgb(226, 232, 240)
        };
        contentCard.Controls.Add(separator);

        yPos += 20;

        // Action selection label
        Label selectLabel = new Label
        {
            Text = "What would you like to do?",
            Font = new Font("Segoe UI Semibold", 13),
            ForeColor = TextDark,
            Location = new Point(30, yPos),
            AutoSize = true
        };
        contentCard.Controls.Add(selectLabel);

        yPos += 45;

        // Update/Reinstall option
        Panel updatePanel = new Panel
        {
            Location = new Point(30, yPos),
            Size = new Size(740, 80),
            BackColor = Color.FromArgb(240, 249, 255),
            BorderStyle = BorderStyle.FixedSingle,
            Cursor = Cursors.Hand
        };

        // Checked is set before the CheckedChanged handler is attached further down, so no handler
        // runs here. The delete-config panel therefore starts visible because of its default
        // Visible value, which matches this default choice.
        _updateReinstallRadio = new RadioButton
        {
            Location = new Point(15, 28),
            Size = new Size(25, 25),
            Checked = true
        };
        updatePanel.Controls.Add(_updateReinstallRadio);

        Label updateTitleLabel = new Label
        {
            Text = "🔄",
            Font = new Font("Segoe UI Emoji", 18),
            Location = new Point(50, 23),
            Size = new Size(35, 35),
            TextAlign = ContentAlignment.MiddleCenter
        };
        updatePanel.Controls.Add(updateTitleLabel);

        Label updateLabel = new Label
        {
            Text = "Update/Reinstall",
            Font = new Font("Segoe UI Semibold", 13),
            ForeColor = TextDark,
            Location = new Point(95, 18),
            AutoSize = true
        };
        updatePanel.Controls.Add(updateLabel);

        Label updateDescLabel = new Label
        {
            Text = "Replace current installation with fresh files",
            Font = new Font("Segoe UI", 10),
            ForeColor = TextLight,
            Location = new Point(95, 42),
            AutoSize = true
        };
        updatePanel.Controls.Add(updateDescLabel);

        // Clicking anywhere on the option panel selects its radio, so the whole panel acts as one
        // large target.
        updatePanel.Click += (s, e) => { if (_updateReinstallRadio != null) _updateReinstallRadio.Checked = true; };
        // This adds a click handler to every child that already exists at this point. The radio is
        // skipped because a click on it already checks it.
        foreach (Control c in updatePanel.Controls)
        {
            if (c != _updateReinstallRadio)
                c.Click += (s, e) => { if (_updateReinstallRadio != null) _updateReinstallRadio.Checked = true; };
        }

        contentCard.Controls.Add(updatePanel);

        yPos += 95;

        // Delete config checkbox (only for updates)
        _deleteConfigPanel = new Panel
        {
            Location = new Point(60, yPos),
            Size = new Size(710, 35),
            BackColor = CardWhite,
            Name = "deleteConfigPanel"
        };

        _deleteConfigCheckbox = new CheckBox
        {
            Text = "Also delete configuration files (fresh start)",
            Font = new Font("Segoe UI", 11),
            ForeColor = TextDark,
            Location = new Point(0, 7),
            AutoSize = true
        };
        _deleteConfigPanel.Controls.Add(_deleteConfigCheckbox);
        // This sits between the two option panels, so when it is hidden an empty 45-pixel gap
        // stays, because nothing is laid out again.
        contentCard.Controls.Add(_deleteConfigPanel);

        yPos += 45;

        // Uninstall option
        Panel uninstallPanel = new Panel
        {
            Location = new Point(30, yPos),
            Size = new Size(740, 80),
            BackColor = Color.FromArgb(255, 245, 245),
            BorderStyle = BorderStyle.FixedSingle,
            Cursor = Cursors.Hand
        };

        // Both radios share contentCard as an ancestor but sit in different parent panels.
        // WinForms groups radio buttons by their direct parent, so the CheckedChanged handlers
        // below uncheck the other one.
        _uninstallRadio = new RadioButton
        {
            Location = new Point(15, 28),
            Size = new Size(25, 25)
        };
        uninstallPanel.Controls.Add(_uninstallRadio);

        Label uninstallTitleLabel = new Label
        {
            Text = "🗑️",
            Font = new Font("Segoe UI Emoji", 18),
            Location = new Point(50, 23),
            Size = new Size(35, 35),
            TextAlign = ContentAlignment.MiddleCenter
        };
        uninstallPanel.Controls.Add(uninstallTitleLabel);

        Label uninstallLabel = new Label
        {
            Text = "Uninstall",
            Font = new Font("Segoe UI Semibold", 13),
            ForeColor = DangerRed,
            Location = new Point(95, 18),
            AutoSize = true
        };
        uninstallPanel.Controls.Add(uninstallLabel);

        Label uninstallDescLabel = new Label
        {
            Text = "Completely remove this application from your system",
            Font = new Font("Segoe UI", 10),
            ForeColor = TextLight,
            Location = new Point(95, 42),
            AutoSize = true
        };
        uninstallPanel.Controls.Add(uninstallDescLabel);

        // This mirrors the update panel's click handling. Checking _uninstallRadio then unchecks
        // the update radio through the CheckedChanged handlers below.
        uninstallPanel.Click += (s, e) => { if (_uninstallRadio != null) _uninstallRadio.Checked = true; };
        foreach (Control c in uninstallPanel.Controls)
        {
            if (c != _uninstallRadio)
                c.Click += (s, e) => { if (_uninstallRadio != null) _uninstallRadio.Checked = true; };
        }

        contentCard.Controls.Add(uninstallPanel);

        yPos += 95;

        // Warning notice
        Panel warningPanel = new Panel
        {
            Location = new Point(30, yPos),
            Size = new Size(740, 70),
            BackColor = Color.FromArgb(255, 251, 235),
            BorderStyle = BorderStyle.FixedSingle
        };

        Label warningIconLabel = new Label
        {
            Text = "⚠️",
            Font = new Font("Segoe UI Emoji", 16),
            Location = new Point(15, 20),
            Size = new Size(30, 30),
            TextAlign = ContentAlignment.MiddleCenter
        };
        warningPanel.Controls.Add(warningIconLabel);

        Label warningTextLabel = new Label
        {
            Text = "Uninstalling will remove all program files and shortcuts.\nYour configuration files will be preserved unless you choose to delete them during update.",
            Font = new Font("Segoe UI", 10),
            ForeColor = TextDark,
            Location = new Point(55, 12),
            Size = new Size(670, 45),
            AutoSize = false
        };
        warningPanel.Controls.Add(warningTextLabel);

        contentCard.Controls.Add(warningPanel);

        // The Name "card" set on this panel is the key that both the Resize handler and OnEntering
        // use to find it again.
        Controls.Add(contentCard);

        // Wire up radio button changes to show/hide delete config option
        if (_updateReinstallRadio != null)
        {
            // It fires on both checking and unchecking, so picking Uninstall, which unchecks this
            // radio, hides the delete-config panel too.
            _updateReinstallRadio.CheckedChanged += (s, e) =>
            {
                // The null checks keep the handler from failing if a field is somehow unset when
                // an event fires.
                if (_deleteConfigPanel != null && _updateReinstallRadio != null)
                    _deleteConfigPanel.Visible = _updateReinstallRadio.Checked;
                if (_updateReinstallRadio?.Checked == true && _uninstallRadio != null)
                    _uninstallRadio.Checked = false;
            };
            // Trace of picking Uninstall: this radio turns true, and its handler sets the update
            // radio to false. The update handler then hides the delete-config panel and stops,
            // because it unchecks the other radio only when it is itself checked, so the chain
            // ends there.
            _uninstallRadio.CheckedChanged += (s, e) =>
            {
                if (_uninstallRadio?.Checked == true && _updateReinstallRadio != null)
                    _updateReinstallRadio.Checked = false;
            };
        }

        // Center the content card
        Resize += (s, e) =>
        {
            // Centers the card horizontally only, keeping the top at 180. For example, a width of
            // 1000 and a card of 800 give x = 100, the same as the starting location. A width
            // under 800 gives a negative x.
            Control? card = Controls["card"];
            if (card != null)
                card.Location = new Point((Width - card.Width) / 2, 180);
        };
    }

    /// <summary>
    /// Must be called before the screen is entered or left, because both need the controller to
    /// read and write WizardData.
    /// </summary>
    public void Initialize(WizardController controller)
    {
        _controller = controller;
    }

    /// <summary>
    /// Setting Parent puts this panel inside the form's Controls. BringToFront then raises it above
    /// any other screens docked in the same form.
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
    /// The labels are updated only when the controller is set and at least one project is selected.
    /// The text itself comes from _project and not from that list.
    /// </summary>
    public void OnEntering()
    {
        if (_controller != null && _controller.WizardData.SelectedProjects.Count > 0)
        {
            // Update the title with project name
            Label? titleLabel = Controls[0].Controls["titleLabel"] as Label;
            // The title label is looked up inside Controls[0], the header panel, by its Name. If
            // the lookup fails, the title keeps its default text.
            if (titleLabel != null && _project != null)
                titleLabel.Text = $"Modify {_project.ProjectName}";

            // Update installation path
            Control? card = this.Controls["card"];
            if (card != null && _project != null)
            {
                // An indexer lookup by Name searches only the card's direct children, and the path
                // label sits directly on the card.
                Label? pathLabel = card.Controls["installPathLabel"] as Label;
                // When no install path was recorded, the label keeps whatever text it had, which
                // starts out empty.
                if (pathLabel != null && _project.CurrentInstallPath != null)
                    pathLabel.Text = $"📁 Installed at: {_project.CurrentInstallPath}";
            }
        }
    }

    /// <summary>
    /// A fresh configuration is built and stored every time the page is left, so the last choice
    /// made replaces any earlier one for this project.
    /// </summary>
    public void OnLeaving()
    {
        // Store modification action in project configuration
        if (_controller != null && _project != null)
        {
            // Shortcut creation is turned off for modification runs, and a missing recorded path
            // becomes an empty string.
            ProjectConfiguration config = new ProjectConfiguration
            {
                ProjectId = _project.ProjectId,
                InstallPath = _project.CurrentInstallPath ?? "",
                CreateDesktopShortcut = false,
                CreateStartMenuShortcut = false
            };

            if (_uninstallRadio?.Checked == true)
            {
                // No DeleteConfig entry is written here, so code that reads the settings for an
                // uninstall will not find that key.
                config.AdditionalSettings["ModificationAction"] = "Uninstall";
            }
            else
            {
                config.AdditionalSettings["ModificationAction"] = "UpdateReinstall";
                // The value is stored as a bool, while ModificationAction is stored as a string. A
                // missing checkbox counts as false.
                config.AdditionalSettings["DeleteConfig"] = _deleteConfigCheckbox?.Checked ?? false;
            }

            // The indexer adds the entry or overwrites the one already stored under this
            // ProjectId.
            _controller.WizardData.ProjectConfigurations[_project.ProjectId] = config;
        }
    }

    /// <summary>
    /// One radio starts checked and the handlers only move the check between the two, so there is
    /// no empty state to block on.
    /// </summary>
    public bool CanNavigateNext()
    {
        // An action is always selected
        return true;
    }
}
