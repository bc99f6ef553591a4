/*
 * Builds the first wizard page, which lists three built-in projects as clickable cards with
 * checkboxes and marks those that ConfigManager reports as installed. Each checkbox is tracked in
 * _projectCheckBoxes, and every change asks the controller to refresh navigation. CanNavigateNext
 * allows moving on once any box is checked. When the user leaves, the page turns the checked boxes
 * into ProjectSelection entries in WizardData.SelectedProjects, checking install status again. It
 * then asks the controller to rebuild the later screens from that list.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObnoZa;

/// <summary>
/// First screen where users select which projects to install
/// </summary>
public class ProjectSelectionScreen : Panel, IWizardScreen
{
    /// <summary>
    /// Null until Initialize runs, so checkbox changes made before that skip the navigation
    /// refresh.
    /// </summary>
    private WizardController? _controller;
    /// <summary>
    /// Holds one entry per card, in the order the cards were built, and is the only source read by
    /// CanNavigateNext and OnLeaving.
    /// </summary>
    private readonly List<ProjectCheckBox> _projectCheckBoxes = new List<ProjectCheckBox>();

    private static readonly Color PrimaryBlue = Color.FromArgb(52, 128, 204);
    private static readonly Color BackgroundGray = Color.FromArgb(245, 247, 250);
    private static readonly Color CardWhite = Color.White;
    private static readonly Color TextDark = Color.FromArgb(45, 55, 72);
    private static readonly Color TextLight = Color.FromArgb(113, 128, 150);
    private static readonly Color SuccessGreen = Color.FromArgb(40, 167, 69);

    public ProjectSelectionScreen()
    {
        Dock = DockStyle.Fill;
        BackColor = BackgroundGray;
        // Scrolling on the outer panel keeps the help label at y = 670 reachable in small windows.
        AutoScroll = true;
        InitializeUI();
    }

    private void InitializeUI()
    {
        // Title
        Panel headerPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 120,
            BackColor = PrimaryBlue
        };

        Label titleLabel = new Label
        {
            Text = "Select Projects",
            Font = new Font("Segoe UI", 28, FontStyle.Bold),
            ForeColor = Color.White,
            AutoSize = true,
            Location = new Point(50, 30)
        };
        headerPanel.Controls.Add(titleLabel);

        Label subtitleLabel = new Label
        {
            Text = "Which projects are we meddling with today?",
            Font = new Font("Segoe UI", 14, FontStyle.Regular),
            ForeColor = Color.FromArgb(230, 240, 250),
            AutoSize = true,
            Location = new Point(52, 72)
        };
        headerPanel.Controls.Add(subtitleLabel);

        Controls.Add(headerPanel);

        // Projects panel
        Panel projectsPanel = new Panel
        {
            Location = new Point(50, 150),
            Size = new Size(900, 500),
            BackColor = BackgroundGray,
            AutoScroll = true
        };

        // Available projects
        var projects = new[]
        {
            new { Id = "whodat-addon", Name = "WhoDAT AddOn", Type = ProjectType.Addon, Description = "World of Warcraft addon for tracking character data in Wrath of the Lich King 3.3.5", Icon = "📦", Size = "~150 KB" },
            new { Id = "whodat-uploader", Name = "WhoDAT Uploader", Type = ProjectType.Application, Description = "Automatic WhoDAT.lua file uploader that monitors your WoW SavedVariables folder", Icon = "⬆️", Size = "~65 MB (self-contained)" },
            new { Id = "whodash-dashboard", Name = "WhoDASH Web Dashboard", Type = ProjectType.WebDashboard, Description = "Web-based dashboard for viewing and managing WhoDAT character data", Icon = "🌐", Size = "~2 MB (PHP/JS files)" }
        };

        // Cards are 120 high and step by 140, so they sit at 0, 140 and 280 with 20-pixel gaps.
        // The last card ends at 400, inside the 500-high panel.
        int yPos = 0;
        foreach (var project in projects)
        {
            Panel projectCard = CreateProjectCard(project.Id, project.Name, project.Type, project.Description, project.Icon, project.Size, yPos);
            projectsPanel.Controls.Add(projectCard);
            yPos += 140;
        }

        Controls.Add(projectsPanel);

        // Add helpful text
        Label helpLabel = new Label
        {
            Text = "💡 Tip: You can select multiple projects to install them all in one go!",
            Font = new Font("Segoe UI", 11, FontStyle.Italic),
            ForeColor = TextLight,
            Location = new Point(50, 670),
            AutoSize = true
        };
        Controls.Add(helpLabel);
    }

    /// <summary>
    /// Besides returning the card, this method records its checkbox in _projectCheckBoxes and
    /// checks install status once, when the card is built.
    /// </summary>
    private Panel CreateProjectCard(string id, string name, ProjectType type, string description, string icon, string size, int yPos)
    {
        Panel card = new Panel
        {
            Location = new Point(0, yPos),
            Size = new Size(880, 120),
            BackColor = CardWhite,
            BorderStyle = BorderStyle.FixedSingle,
            Cursor = Cursors.Hand
        };

        // Checkbox
        CheckBox checkbox = new CheckBox
        {
            Location = new Point(20, 45),
            Size = new Size(30, 30),
            Tag = new { Id = id, Name = name, Type = type }
        };
        // Every toggle, whether from the box or from clicks on the card, goes through this handler
        // so that the Next state follows the selection.
        checkbox.CheckedChanged += ProjectCheckBox_CheckedChanged;
        card.Controls.Add(checkbox);

        // The id, name and type are copied here so that OnLeaving can build selections without
        // reading the card's labels.
        _projectCheckBoxes.Add(new ProjectCheckBox
        {
            CheckBox = checkbox,
            ProjectId = id,
            ProjectName = name,
            ProjectType = type
        });

        // Icon
        Label iconLabel = new Label
        {
            Text = icon,
            Font = new Font("Segoe UI Emoji", 32),
            Location = new Point(60, 35),
            Size = new Size(60, 50),
            TextAlign = ContentAlignment.MiddleCenter
        };
        card.Controls.Add(iconLabel);

        // Title
        Label titleLabel = new Label
        {
            Text = name,
            Font = new Font("Segoe UI Semibold", 16),
            ForeColor = TextDark,
            Location = new Point(130, 20),
            AutoSize = true
        };
        card.Controls.Add(titleLabel);

        // Description
        Label descLabel = new Label
        {
            Text = description,
            Font = new Font("Segoe UI", 11),
            ForeColor = TextLight,
            Location = new Point(130, 50),
            Size = new Size(600, 50),
            AutoSize = false
        };
        card.Controls.Add(descLabel);

        // Size badge
        Label sizeLabel = new Label
        {
            Text = size,
            Font = new Font("Segoe UI", 10, FontStyle.Regular),
            ForeColor = TextLight,
            Location = new Point(750, 45),
            AutoSize = true
        };
        card.Controls.Add(sizeLabel);

        // Check if already installed
        InstalledAppInfo? installedInfo = ConfigManager.GetInstallationInfo(id);
        // The badges appear only when ConfigManager returns info for this id. This status is read
        // once and is not refreshed while the page stays open.
        if (installedInfo != null)
        {
            Label installedLabel = new Label
            {
                Text = "✅ Already Installed",
                Font = new Font("Segoe UI Semibold", 10),
                ForeColor = SuccessGreen,
                Location = new Point(730, 20),
                AutoSize = true
            };
            card.Controls.Add(installedLabel);

            Label recommendLabel = new Label
            {
                Text = "Select to Modify",
                Font = new Font("Segoe UI", 9, FontStyle.Italic),
                ForeColor = TextLight,
                Location = new Point(730, 45),
                AutoSize = true
            };
            card.Controls.Add(recommendLabel);
        }

        // Click to select
        card.Click += (s, e) => { checkbox.Checked = !checkbox.Checked; };
        // Every child added so far toggles the checkbox when clicked, including the installed
        // badges. The checkbox is skipped because its own click already toggles it, and a second
        // toggle would undo the first.
        foreach (Control c in card.Controls)
        {
            if (c != checkbox)
                c.Click += (s, e) => { checkbox.Checked = !checkbox.Checked; };
        }

        // Hover effect
        card.MouseEnter += (s, e) => { card.BackColor = Color.FromArgb(250, 252, 255); };
        // Restores the card's white background when the pointer leaves the card.
        card.MouseLeave += (s, e) => { card.BackColor = CardWhite; };

        return card;
    }

    /// <summary>
    /// The controller works out the new navigation state; this method only passes the change on.
    /// </summary>
    private void ProjectCheckBox_CheckedChanged(object? sender, EventArgs e)
    {
        if (_controller != null)
            _controller.UpdateNavigationState();
    }

    public void Initialize(WizardController controller)
    {
        _controller = controller;
    }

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
    /// This clears only the shared list and leaves the checkboxes as they were, so earlier ticks
    /// still show when the user comes back. OnLeaving rebuilds the list from the boxes in any case.
    /// </summary>
    public void OnEntering()
    {
        // Reset any previous selections
        if (_controller != null)
            _controller.WizardData.SelectedProjects.Clear();
    }

    public void OnLeaving()
    {
        // Without a controller there is no WizardData to write to, so nothing is recorded.
        if (_controller == null) return;

        // Build a new selection list based on current checkbox state
        var selectedCheckBoxes = _projectCheckBoxes.Where(p => p.CheckBox.Checked).ToList();

        // The list is cleared first so that leaving the page more than once does not add the same
        // projects twice.
        _controller.WizardData.SelectedProjects.Clear();
        foreach (var cb in selectedCheckBoxes)
        {
            // Install status is read again here, so an installation recorded while the page was
            // open is still picked up.
            var installedInfo = ConfigManager.GetInstallationInfo(cb.ProjectId);
            _controller.WizardData.SelectedProjects.Add(new ProjectSelection
            {
                ProjectId = cb.ProjectId,
                ProjectName = cb.ProjectName,
                Type = cb.ProjectType,
                IsAlreadyInstalled = installedInfo != null,
                CurrentInstallPath = installedInfo?.InstallPath
            });
        }

        // Rebuild screens based on new selections
        _controller.ClearAndRebuildScreensAfterProjectSelection();
    }

    /// <summary>
    /// This reads the checkboxes directly, so it gives the right answer even though OnEntering has
    /// emptied SelectedProjects.
    /// </summary>
    public bool CanNavigateNext()
    {
        // At least one project must be selected
        return _projectCheckBoxes.Any(p => p.CheckBox.Checked);
    }

    private class ProjectCheckBox
    {
        /// <summary>
        /// The null-forgiving default is safe here only because CreateProjectCard, the one place
        /// that creates this type, always sets CheckBox.
        /// </summary>
        public CheckBox CheckBox { get; set; } = null!;
        public string ProjectId { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public ProjectType ProjectType { get; set; }
    }
}
