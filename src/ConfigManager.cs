using System.Text.Json;

namespace ObnoZa;

/// <summary>
/// Keeps the install records: one JSON file in the ObnoZa folder under ApplicationData, keyed by
/// project id. No file means nothing is recorded.
/// </summary>
public static class ConfigManager
{
    /// <summary>
    /// The name starts with no app name, so InstallationService.RemoveConfigurationFiles, which
    /// deletes "&lt;app name&gt;*.json" in the same folder, never matches it.
    /// </summary>
    private static string RecordsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "ObnoZa",
        "installed-apps.json");

    public static InstalledAppInfo? GetInstallationInfo(string appId)
    {
        return LoadRecords().TryGetValue(appId, out var info) ? info : null;
    }

    /// <summary>
    /// Adds the project's record, or replaces an earlier one.
    /// </summary>
    public static void MarkAsInstalled(AppManifest app, string installPath)
    {
        var records = LoadRecords();
        records[app.Id] = new InstalledAppInfo
        {
            Name = app.Name,
            Version = app.Version,
            InstallPath = installPath
        };
        SaveRecords(records);
    }

    public static void MarkAsUninstalled(string appId)
    {
        var records = LoadRecords();
        if (records.Remove(appId))
        {
            SaveRecords(records);
        }
    }

    private static Dictionary<string, InstalledAppInfo> LoadRecords()
    {
        if (!File.Exists(RecordsFile))
        {
            return new Dictionary<string, InstalledAppInfo>();
        }

        return JsonSerializer.Deserialize<Dictionary<string, InstalledAppInfo>>(File.ReadAllText(RecordsFile))
               ?? new Dictionary<string, InstalledAppInfo>();
    }

    private static void SaveRecords(Dictionary<string, InstalledAppInfo> records)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(RecordsFile)!);
        File.WriteAllText(RecordsFile, JsonSerializer.Serialize(records, new JsonSerializerOptions { WriteIndented = true }));
    }
}

/// <summary>
/// One project's install record.
/// </summary>
public class InstalledAppInfo
{
    public string Name { get; set; } = "";
    public string Version { get; set; } = "";
    public string InstallPath { get; set; } = "";
}

/// <summary>
/// What the installer knows about one project: where its source lies and how it is built, and
/// where it was installed.
/// </summary>
public class AppManifest
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Version { get; set; } = "";
    public string? Description { get; set; }
    public string SourcePath { get; set; } = "";
    public string ProjectFile { get; set; } = "";
    public string BuildConfiguration { get; set; } = "";
    public string TargetFramework { get; set; } = "";
    public string? InstalledPath { get; set; }
}
