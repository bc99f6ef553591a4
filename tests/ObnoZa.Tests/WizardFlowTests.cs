/*
 * Tests of navigation and per-step validation; apart from reading the review text, they stop short
 * of installing. They check the step counter and the Next and Back state, and that ticking
 * projects inserts one configuration step per project, or a modify step for a recorded one. They
 * also check that Back rebuilds that list and that path boxes validate and store their values in
 * the controller's ProjectConfigurations. Finally they check that the review text follows changes
 * made after going back.
 */
namespace ObnoZa.Tests;

public class WizardFlowTests
{
    public WizardFlowTests() => Wizard.Reset();

    [Fact]
    public void StartOpensWelcomeAndExtractsTheBundledApps()
    {
        using var wizard = new Wizard();

        Assert.Equal("ObnoZa", wizard.Form.Text);
        wizard.Screen<WelcomeScreen>();
        // Five steps before any project is chosen, and each ticked project adds one: two projects
        // give seven and one gives six, as checked below.
        Assert.Equal("Step 1 of 5", wizard.Step);
        Assert.True(wizard.Next.Enabled);
        Assert.False(wizard.Back.Visible);
        // Opening the wizard is enough to extract the bundled project sources under the folder
        // that Wizard.Apps points at.
        Assert.True(File.Exists(Path.Combine(Wizard.Apps, "WhoDATAddOn", "WhoDAT.toc")));
        Assert.True(File.Exists(Path.Combine(Wizard.Apps, "WhoDATUploader", "WhoDATUploader.csproj")));
        Assert.True(File.Exists(Path.Combine(Wizard.Apps, "WhoDASH", "index.php")));
    }

    [Fact]
    public void SelectionPutsOneScreenPerTickedProjectAndBackRebuildsThem()
    {
        using var wizard = new Wizard();
        wizard.Continue();
        var selection = wizard.Screen<ProjectSelectionScreen>();
        // Nothing is ticked yet, so Next stays disabled.
        Assert.False(wizard.Next.Enabled);

        // Clicking a project's name label ticks its checkbox as well.
        Wizard.Click(Wizard.All<Label>(selection).Single(l => l.Text == "WhoDAT AddOn"));
        Assert.True(Wizard.All<CheckBox>(selection)[0].Checked);
        Assert.True(wizard.Next.Enabled);

        wizard.Select("whodat-addon", "whodash-dashboard");
        wizard.Screen<WhoDATAddonConfigScreen>();
        Assert.Equal("Step 3 of 7", wizard.Step);

        // Going back and ticking only the dashboard drops the add-on's step, so the count falls to
        // six.
        wizard.Back.PerformClick();
        wizard.Select("whodash-dashboard");
        wizard.Screen<WhoDASHConfigScreen>();
        Assert.Equal("Step 3 of 6", wizard.Step);
        wizard.Continue();
        wizard.Screen<ReviewScreen>();
    }

    [Fact]
    public void AddonFolderMustExistAndItsWhoDATSubfolderIsSaved()
    {
        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-addon");
        var screen = wizard.Screen<WhoDATAddonConfigScreen>();

        // A missing folder and an empty box each disable Next with their own message. A folder not
        // named AddOns only warns and still lets the user go on.
        wizard.TypePath<WhoDATAddonConfigScreen>(Path.Combine(Wizard.Root, "missing"));
        Assert.Contains("does not exist", Wizard.Text(screen));
        Assert.False(wizard.Next.Enabled);
        wizard.TypePath<WhoDATAddonConfigScreen>("");
        Assert.Contains("Please specify the AddOns folder path", Wizard.Text(screen));
        Assert.False(wizard.Next.Enabled);

        var folder = Wizard.NewFolder("Interface");
        wizard.TypePath<WhoDATAddonConfigScreen>(folder);
        Assert.Contains("doesn't appear to be an 'AddOns' folder", Wizard.Text(screen));
        wizard.Continue();
        // The stored install path is the chosen folder plus a WhoDAT subfolder.
        Assert.Equal(Path.Combine(folder, "WhoDAT"), wizard.Controller.WizardData.ProjectConfigurations["whodat-addon"].InstallPath);
    }

    [Fact]
    public void UploaderAndDashboardSettingsAreSaved()
    {
        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-uploader", "whodash-dashboard");

        var uploader = wizard.Screen<WhoDATUploaderConfigScreen>();
        var uploaderPath = Wizard.All<TextBox>(uploader).Single();
        // The uploader's default folder lies under the application data path, which the Wizard
        // class redirects into Root/data.
        Assert.Equal(Path.Combine(Wizard.Root, "data", "Melronor Labs", "WhoDAT Uploader"), uploaderPath.Text);
        // Whitespace alone counts as empty and disables Next.
        uploaderPath.Text = "  ";
        Assert.False(wizard.Next.Enabled);
        uploaderPath.Text = Path.Combine(Wizard.Root, "Uploader");
        // The first checkbox is the desktop shortcut. Clearing it leaves the Start Menu shortcut
        // on, as the saved settings show below.
        Wizard.All<CheckBox>(uploader)[0].Checked = false;
        wizard.Continue();

        var dashboardPath = Wizard.All<TextBox>(wizard.Screen<WhoDASHConfigScreen>()).Single();
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WhoDASH"), dashboardPath.Text);
        dashboardPath.Text = "";
        Assert.False(wizard.Next.Enabled);
        // Any non-empty dashboard path is accepted; the folder does not have to exist.
        dashboardPath.Text = "/srv/www/whodash";
        wizard.Continue();

        var configs = wizard.Controller.WizardData.ProjectConfigurations;
        Assert.Equal(Path.Combine(Wizard.Root, "Uploader"), configs["whodat-uploader"].InstallPath);
        Assert.False(configs["whodat-uploader"].CreateDesktopShortcut);
        Assert.True(configs["whodat-uploader"].CreateStartMenuShortcut);
        Assert.Equal("/srv/www/whodash", configs["whodash-dashboard"].InstallPath);
    }

    [Fact]
    public void ModifyScreenActsOnItsOwnRecordedProjectWithOneActionChecked()
    {
        var dashboard = Wizard.NewFolder("whodash");
        Wizard.Record("whodash-dashboard", "WhoDASH Web Dashboard", dashboard);
        var addons = Wizard.NewFolder("AddOns");
        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-addon", "whodash-dashboard");
        wizard.TypePath<WhoDATAddonConfigScreen>(addons);
        wizard.Continue();

        var modify = wizard.Screen<ModifyInstalledAppScreen>();
        // Only the recorded dashboard gets the modify step. The add-on has no record, so it went
        // through its normal configuration step first.
        Assert.Contains("Modify WhoDASH Web Dashboard", Wizard.Text(modify));
        Assert.Contains($"Installed at: {dashboard}", Wizard.Text(modify));
        var update = Wizard.All<RadioButton>(modify)[0];
        var uninstall = Wizard.All<RadioButton>(modify)[1];
        // The two radio buttons exclude each other, and the container of the delete-configuration
        // checkbox is hidden while uninstall is chosen.
        uninstall.Checked = true;
        Assert.False(update.Checked);
        Assert.False(Wizard.All<CheckBox>(modify).Single().Parent.Visible);
        update.Checked = true;
        Assert.False(uninstall.Checked);
        wizard.Continue();

        var configs = wizard.Controller.WizardData.ProjectConfigurations;
        Assert.Equal("UpdateReinstall", configs["whodash-dashboard"].AdditionalSettings["ModificationAction"]);
        Assert.Equal(dashboard, configs["whodash-dashboard"].InstallPath);
        Assert.Equal(Path.Combine(addons, "WhoDAT"), configs["whodat-addon"].InstallPath);
        // A project without a record carries no modification settings, which the review step reads
        // as a plain install.
        Assert.Empty(configs["whodat-addon"].AdditionalSettings);
    }

    [Fact]
    public void ReviewShowsEachProjectAsChosenAndFollowsAChange()
    {
        var dashboard = Wizard.NewFolder("whodash");
        Wizard.Record("whodash-dashboard", "WhoDASH Web Dashboard", dashboard);
        var uploader = Path.Combine(Wizard.Root, "Uploader");
        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-uploader", "whodash-dashboard");
        wizard.TypePath<WhoDATUploaderConfigScreen>(uploader);
        Wizard.All<CheckBox>(wizard.Screen<WhoDATUploaderConfigScreen>())[0].Checked = false;
        wizard.Continue();
        Wizard.All<RadioButton>(wizard.Screen<ModifyInstalledAppScreen>())[1].Checked = true;
        wizard.Continue();

        var review = Wizard.Text(wizard.Screen<ReviewScreen>()).Replace("\r\n", "\n");
        // Exact lines with a four-space indent. Replace turns Windows line endings into \n so the
        // comparison holds on either platform.
        Assert.Contains($"• WhoDAT Uploader\n    Action: Install\n    Path: {uploader}\n    Desktop shortcut: No\n    Start Menu shortcut: Yes\n", review);
        Assert.Contains($"• WhoDASH Web Dashboard\n    Action: Uninstall\n    Path: {dashboard}\n", review);
        Assert.Equal("Start Install ⚡", wizard.Next.Text);

        // Back from review returns to the modify step. The changed choice shows on the next visit
        // because the review text is rebuilt on entry.
        wizard.Back.PerformClick();
        var modify = wizard.Screen<ModifyInstalledAppScreen>();
        Wizard.All<RadioButton>(modify)[0].Checked = true;
        Wizard.All<CheckBox>(modify).Single().Checked = true;
        wizard.Continue();
        Assert.Contains("Action: Update/Reinstall (configuration files deleted)", Wizard.Text(wizard.Screen<ReviewScreen>()));
    }
}
