using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObnoZa.Tests;

/// <summary>
/// Opens the wizard as Program.Main does and drives it through its own buttons. Every run lives
/// in one temporary home: ApplicationData, LocalApplicationData and Desktop point into it before
/// the program reads them, so no test touches the real user's folders.
/// </summary>
internal sealed class Wizard : IDisposable
{
    public static readonly string Root;

    static Wizard()
    {
        Root = Path.Combine(Path.GetTempPath(), "obnoza-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Root, "Desktop"));
        Directory.CreateDirectory(Path.Combine(Root, "Desktop"));
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
        Directory.CreateDirectory(Path.Combine(Root, "tmp"));
        // Mono has no Start menu folder, so the Start menu shortcut lands in the working folder.
        Environment.CurrentDirectory = Root;
    }

    public static string Records => Path.Combine(Root, "config", "ObnoZa");

    /// <summary>
    /// Forgets every install record; call it at the start of each test.
    /// </summary>
    public static void Reset()
    {
        if (Directory.Exists(Records))
            Directory.Delete(Records, true);
    }

    /// <summary>
    /// A new empty folder of the test's own.
    /// </summary>
    public static string NewFolder(string name)
    {
        var path = Path.Combine(Root, Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(path);
        return path;
    }

    public WizardMainForm Form { get; } = new WizardMainForm();
    public WizardController Controller => (WizardController)typeof(WizardMainForm)
        .GetField("_wizardController", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form)!;
    private Panel Navigation => Form.Controls.OfType<Panel>().Single(p => p.Dock == DockStyle.Bottom);
    public Button Back => All<Button>(Navigation)[0];
    public Button Next => All<Button>(Navigation)[1];
    public string Step => All<Label>(Navigation).Single().Text;

    public Wizard()
    {
        Form.Show();
        Application.DoEvents();
    }

    /// <summary>
    /// The screen on show; it fails when another kind of screen is.
    /// </summary>
    public T Screen<T>() where T : Control => Form.Controls.OfType<IWizardScreen>().Cast<Control>().Single(c => c.Visible) as T
        ?? throw new InvalidOperationException($"{typeof(T).Name} is not on show");

    public static string Apps => Path.Combine(Root, "data", "ObnoZa", "Resources", "apps");

    /// <summary>
    /// Records a project as installed, as an earlier run of the wizard would have.
    /// </summary>
    public static void Record(string projectId, string projectName, string installPath) =>
        ConfigManager.MarkAsInstalled(new AppManifest { Id = projectId, Name = projectName, Version = "1.0.0" }, installPath);

    /// <summary>
    /// Types into the path box of the screen on show.
    /// </summary>
    public void TypePath<T>(string path) where T : Control => All<TextBox>(Screen<T>()).Single().Text = path;

    public void Continue()
    {
        Assert.True(Next.Enabled, $"Next is disabled on {Screen<Control>().GetType().Name}");
        Next.PerformClick();
        Application.DoEvents();
    }

    /// <summary>
    /// Ticks the given projects on the selection screen and goes on.
    /// </summary>
    public void Select(params string[] projectIds)
    {
        foreach (var box in All<CheckBox>(Screen<ProjectSelectionScreen>()))
            box.Checked = projectIds.Contains((string)box.Tag.GetType().GetProperty("Id")!.GetValue(box.Tag));
        Continue();
    }

    /// <summary>
    /// Starts the install from Review and waits for the run to end; returns the log.
    /// </summary>
    public string Install()
    {
        Assert.Equal("Start Install ⚡", Next.Text);
        Continue();
        var log = All<RichTextBox>(Screen<InstallationProgressScreen>()).Single();
        var deadline = DateTime.Now.AddMinutes(10);
        while (!log.Text.Contains("Installation finished") && !log.Text.Contains("Installation process failed"))
        {
            Assert.True(DateTime.Now < deadline, "the install did not end:\n" + log.Text);
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Application.DoEvents();
        return log.Text;
    }

    public static List<T> All<T>(Control root) where T : Control
    {
        var found = new List<T>();
        foreach (Control child in root.Controls)
        {
            if (child is T match)
                found.Add(match);
            found.AddRange(All<T>(child));
        }
        return found;
    }

    public static string Text(Control root) => string.Join("\n", All<Label>(root).Select(l => l.Text));

    /// <summary>
    /// A mouse click on a control, as WinForms raises it.
    /// </summary>
    public static void Click(Control control) => typeof(Control)
        .GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, new object[] { EventArgs.Empty });

    public void Dispose() => Form.Dispose();
}
