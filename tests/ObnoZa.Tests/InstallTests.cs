/*
 * End-to-end install tests that drive the wizard through its own Next button, from selection to
 * the finished log, then inspect the file system and install records. Each test starts with an
 * empty record store because the constructor calls Wizard.Reset, and works in fresh folders from
 * Wizard.NewFolder. Install runs the progress step and waits for its last log line; the assertions
 * then check the log text, the copied or built files, the shortcuts, and what ConfigManager
 * returns. Several tests open a second wizard afterwards to check that the first run's records
 * change what the selection and modify steps show.
 */
namespace ObnoZa.Tests;

public class InstallTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the record store is cleared before every
    /// test, not once per class.
    /// </summary>
    public InstallTests() => Wizard.Reset();

    [Fact]
    public void AddonAndDashboardAreCopiedRecordedAndShownOnCompletion()
    {
        var addons = Wizard.NewFolder("AddOns");
        var addon = Path.Combine(addons, "WhoDAT");
        var dashboard = Wizard.NewFolder("whodash");
        Directory.CreateDirectory(addon);
        // Existing files in both targets let the test show that the add-on folder is replaced as a
        // whole, while the dashboard's index.php is overwritten with the bundled one.
        File.WriteAllText(Path.Combine(addon, "old.lua"), "old");
        File.WriteAllText(Path.Combine(dashboard, "index.php"), "old");

        using (var wizard = new Wizard())
        {
            wizard.Continue();
            wizard.Select("whodat-addon", "whodash-dashboard");
            wizard.TypePath<WhoDATAddonConfigScreen>(addons);
            wizard.Continue();
            wizard.TypePath<WhoDASHConfigScreen>(dashboard);
            wizard.Continue();
            var offUiThread = false;
            // InvokeRequired is true only off the UI thread. OR-ing it in keeps the flag set if
            // any navigation event during the run fired from another thread.
            wizard.Controller.NavigationChanged += (s, e) => offUiThread |= wizard.Form.InvokeRequired;
            var log = wizard.Install();

            Assert.False(offUiThread, "the run touched the wizard's controls from another thread");
            Assert.Contains("Copied: WhoDAT.toc", log);
            Assert.Contains("configure the database connection", log);
            Assert.Contains("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", log);
            Assert.False(File.Exists(Path.Combine(addon, "old.lua")));
            Assert.True(File.Exists(Path.Combine(addon, "WhoDAT.toc")));
            Assert.True(File.Exists(Path.Combine(addon, "WhoDAT.lua")));
            Assert.Equal(File.ReadAllText(Path.Combine(Wizard.Apps, "WhoDASH", "index.php")), File.ReadAllText(Path.Combine(dashboard, "index.php")));

            // After a run, Next reads Finish and leads to the completion step, whose lines come
            // from the install records the run wrote.
            Assert.Equal("Finish →", wizard.Next.Text);
            wizard.Continue();
            var done = Wizard.Text(wizard.Screen<CompletionScreen>());
            Assert.Contains($"WhoDAT AddOn: installed at {addon}", done);
            Assert.Contains($"WhoDASH Web Dashboard: installed at {dashboard}", done);
            Assert.Equal("Close Builder", wizard.Next.Text);
            // Close Builder must leave the form not visible; the using block then disposes it.
            wizard.Next.PerformClick();
            Assert.False(wizard.Form.Visible);
        }

        using var next = new Wizard();
        next.Continue();
        // The second wizard reads the records written by the first, so both projects carry the
        // installed badge and the add-on goes to the modify step instead of its configuration
        // step.
        Assert.Equal(2, Wizard.All<Label>(next.Screen<ProjectSelectionScreen>()).Count(l => l.Text == "✅ Already Installed"));
        next.Select("whodat-addon");
        Assert.Contains($"Installed at: {addon}", Wizard.Text(next.Screen<ModifyInstalledAppScreen>()));
    }

    [Fact]
    public void UploaderIsBuiltFromSourceAndInstalledWithShortcuts()
    {
        // Only the parent folder exists beforehand, so the install itself must create the target
        // folder.
        var folder = Path.Combine(Wizard.NewFolder("Programs"), "WhoDAT Uploader");
        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-uploader");
        wizard.TypePath<WhoDATUploaderConfigScreen>(folder);
        wizard.Continue();
        var log = wizard.Install();

        Assert.Contains("WhoDATUploader -> ", log);
        Assert.Contains("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", log);
        Assert.True(File.Exists(Path.Combine(folder, "WhoDATUploader.exe")));
        Assert.Contains("Application: WhoDATUploader", File.ReadAllText(Path.Combine(folder, "install-info.txt")));
        Assert.True(File.Exists(Path.Combine(Wizard.Root, "Desktop", "WhoDATUploader.url")));
        Assert.Equal(folder, ConfigManager.GetInstallationInfo("whodat-uploader")?.InstallPath);
        // The temporary build folder under the temp path must be gone once the run ends.
        Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "MelronorLabsBuild", "WhoDATUploader")));
    }

    [Fact]
    public void AFailedBuildIsLoggedAndTheRunEndsWithErrors()
    {
        var folder = Path.Combine(Wizard.NewFolder("Programs"), "WhoDAT Uploader");
        using var wizard = new Wizard();
        var program = Path.Combine(Wizard.Apps, "WhoDATUploader", "Program.cs");
        var source = File.ReadAllText(program);
        // Source that does not compile makes dotnet publish exit with code 1. The finally block
        // restores it because the extracted apps folder under Root is shared by every test in the
        // run.
        File.WriteAllText(program, "this is not C#");
        try
        {
            wizard.Continue();
            wizard.Select("whodat-uploader");
            wizard.TypePath<WhoDATUploaderConfigScreen>(folder);
            wizard.Continue();
            var log = wizard.Install();

            Assert.Contains("error CS", log);
            Assert.Contains("❌ ERROR installing WhoDAT Uploader: Build failed: dotnet publish exited with code 1", log);
            Assert.Contains("INSTALLATION COMPLETED WITH ERRORS", log);
            // A failed build must leave neither an executable nor a record behind.
            Assert.False(File.Exists(Path.Combine(folder, "WhoDATUploader.exe")));
            Assert.Null(ConfigManager.GetInstallationInfo("whodat-uploader"));
        }
        finally
        {
            File.WriteAllText(program, source);
        }
    }

    [Fact]
    public void UninstallRemovesTheFolderTheShortcutsAndTheRecord()
    {
        var folder = Wizard.NewFolder("WhoDAT Uploader");
        File.WriteAllText(Path.Combine(folder, "WhoDATUploader.exe"), "installed");
        Wizard.Record("whodat-uploader", "WhoDAT Uploader", folder);
        // Where the .url fallback writes them; Mono's Start menu folder is the working folder.
        var shortcuts = new[] { Path.Combine(Wizard.Root, "Desktop", "WhoDATUploader.url"), Path.Combine(Wizard.Root, "Melronor Labs", "WhoDATUploader.url") };
        // The shortcut files are created by hand so the test can check that uninstall deletes
        // them.
        Directory.CreateDirectory(Path.Combine(Wizard.Root, "Melronor Labs"));
        foreach (var shortcut in shortcuts)
            File.WriteAllText(shortcut, "[InternetShortcut]");

        using (var wizard = new Wizard())
        {
            wizard.Continue();
            wizard.Select("whodat-uploader");
            // The second radio button on the modify step is the uninstall choice.
            Wizard.All<RadioButton>(wizard.Screen<ModifyInstalledAppScreen>())[1].Checked = true;
            wizard.Continue();
            var log = wizard.Install();

            Assert.Contains("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", log);
            Assert.False(Directory.Exists(folder));
            Assert.All(shortcuts, shortcut => Assert.False(File.Exists(shortcut), shortcut));
            Assert.Null(ConfigManager.GetInstallationInfo("whodat-uploader"));
        }

        using var next = new Wizard();
        next.Continue();
        Assert.DoesNotContain("✅ Already Installed", Wizard.Text(next.Screen<ProjectSelectionScreen>()));
    }

    [Fact]
    public void UpdateReinstallReplacesTheFolderAndDeletesTheConfiguration()
    {
        var dashboard = Wizard.NewFolder("whodash");
        File.WriteAllText(Path.Combine(dashboard, "stale.php"), "old");
        Wizard.Record("whodash-dashboard", "WhoDASH Web Dashboard", dashboard);
        // A settings file named after the project, placed in the records folder, which the
        // delete-configuration option must remove.
        var settings = Path.Combine(Wizard.Records, "WhoDASHWebDashboard.json");
        File.WriteAllText(settings, "{}");

        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodash-dashboard");
        // Ticking the single checkbox chooses to delete configuration files; the update choice is
        // already selected by default.
        Wizard.All<CheckBox>(wizard.Screen<ModifyInstalledAppScreen>()).Single().Checked = true;
        wizard.Continue();
        var log = wizard.Install();

        Assert.Contains("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", log);
        Assert.False(File.Exists(Path.Combine(dashboard, "stale.php")));
        Assert.True(File.Exists(Path.Combine(dashboard, "index.php")));
        Assert.False(File.Exists(settings));
        Assert.Equal(dashboard, ConfigManager.GetInstallationInfo("whodash-dashboard")?.InstallPath);

        // The second run leaves the modify step as it is, so it updates with configuration kept:
        // config.php written after the first run must keep its content while index.php is put
        // back.
        File.WriteAllText(Path.Combine(dashboard, "config.php"), "<?php $database = 'mine';");
        using var keep = new Wizard();
        keep.Continue();
        keep.Select("whodash-dashboard");
        keep.Continue();
        Assert.Contains("ALL INSTALLATIONS COMPLETED SUCCESSFULLY!", keep.Install());
        Assert.Equal("<?php $database = 'mine';", File.ReadAllText(Path.Combine(dashboard, "config.php")));
        Assert.True(File.Exists(Path.Combine(dashboard, "index.php")));
    }

    [Fact]
    public void AFailingProjectIsLoggedAndTheNextStillInstalls()
    {
        var addons = Wizard.NewFolder("AddOns");
        // A plain file named WhoDAT sits where the add-on's folder must go, so that project fails,
        // and the run still moves on to the dashboard.
        File.WriteAllText(Path.Combine(addons, "WhoDAT"), "a file where the add-on folder should go");
        var dashboard = Path.Combine(Wizard.NewFolder("www"), "whodash");

        using var wizard = new Wizard();
        wizard.Continue();
        wizard.Select("whodat-addon", "whodash-dashboard");
        wizard.TypePath<WhoDATAddonConfigScreen>(addons);
        wizard.Continue();
        wizard.TypePath<WhoDASHConfigScreen>(dashboard);
        wizard.Continue();
        var log = wizard.Install();

        Assert.Contains("❌ ERROR installing WhoDAT AddOn", log);
        Assert.True(File.Exists(Path.Combine(dashboard, "index.php")));
        Assert.Contains("INSTALLATION COMPLETED WITH ERRORS", log);
        // The failed project gets no record, while the one after it is recorded with its chosen
        // path.
        Assert.Null(ConfigManager.GetInstallationInfo("whodat-addon"));
        Assert.Equal(dashboard, ConfigManager.GetInstallationInfo("whodash-dashboard")?.InstallPath);
    }
}
