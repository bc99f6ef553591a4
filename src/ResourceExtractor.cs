using System.Reflection;

namespace ObnoZa;

/// <summary>
/// Utility to extract embedded resources to disk for file system access
/// </summary>
public static class ResourceExtractor
{
    private static readonly string ExtractPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ObnoZa",
        "Resources"
    );

    /// <summary>
    /// Extracts embedded resources to disk if they are missing or older than an hour
    /// </summary>
    public static void EnsureResourcesExtracted()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();

        // Check if we have embedded resources
        if (!resourceNames.Any(r => r.StartsWith("apps\\") || r == "apps-manifest.json"))
        {
            return; // No embedded resources, use file system
        }

        // Create extraction directory
        if (!Directory.Exists(ExtractPath))
        {
            Directory.CreateDirectory(ExtractPath);
        }

        // Extract the manifest
        ExtractResource(assembly, "apps-manifest.json", Path.Combine(ExtractPath, "apps-manifest.json"));

        // Extract all app files
        var appResources = resourceNames.Where(r => r.StartsWith("apps\\")).ToList();
        foreach (var resourceName in appResources)
        {
            // Convert resource name to file path
            string relativePath = resourceName.Replace("\\", Path.DirectorySeparatorChar.ToString());
            string outputPath = Path.Combine(ExtractPath, relativePath);

            ExtractResource(assembly, resourceName, outputPath);
        }
    }

    private static void ExtractResource(Assembly assembly, string resourceName, string outputPath)
    {
        try
        {
            string? directory = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Skip files that were extracted within the last hour
            if (File.Exists(outputPath))
            {
                FileInfo existingFile = new FileInfo(outputPath);
                // A file written less than an hour ago is kept as it is. This uses local time, so
                // a clock change can cause a file to be skipped or rewritten.
                if (DateTime.Now - existingFile.LastWriteTime < TimeSpan.FromHours(1))
                {
                    return;
                }
            }

            using (Stream? resourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                // A name with no stream is skipped without creating a file.
                if (resourceStream == null) return;

                // FileMode.Create truncates the existing file, so a shorter resource never leaves
                // old trailing bytes behind.
                using (FileStream fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }
        }
        catch (Exception)
        {
            // If extraction fails, just fall back to file system
        }
    }

    /// <summary>
    /// Gets the path to use for resources (extracted or file system)
    /// </summary>
    public static string GetResourcePath()
    {
        return ExtractPath;
    }

    /// <summary>
    /// Checks if resources are embedded in the executable
    /// </summary>
    public static bool IsRunningFromEmbeddedResources()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();
        return resourceNames.Any(r => r.StartsWith("apps\\") || r == "apps-manifest.json");
    }

    /// <summary>
    /// Gets the appropriate base path for resources
    /// </summary>
    public static string GetBasePath()
    {
        // This repeats the test from EnsureResourcesExtracted, so both methods agree on which base
        // path is in use.
        if (IsRunningFromEmbeddedResources())
        {
            return ExtractPath;
        }
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// Force re-extraction of resources (useful for updates)
    /// </summary>
    public static void ForceReExtract()
    {
        // Delete the entire Resources folder to force fresh extraction
        if (Directory.Exists(ExtractPath))
        {
            try
            {
                // Deleting the folder removes every file, so the one-hour freshness check cannot
                // skip anything on the next extraction.
                Directory.Delete(ExtractPath, recursive: true);
            }
            catch
            {
                // If deletion fails, extraction below still runs
            }
        }

        EnsureResourcesExtracted();
    }
}
