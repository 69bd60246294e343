namespace Ixvilix.Core.Data;

/// <summary>
/// Where the program keeps its data: the Ixvilix folder under the local application data folder.
/// </summary>
public static class AppPaths
{
    public static string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixvilix");

    // PackagedAppsScanner copies each packaged app's logo here, so the overlay can show it.
    public static string IconCacheDirectory => Path.Combine(DataDirectory, "IconCache");

    public static string SettingsFile => Path.Combine(DataDirectory, "settings.json");

    public static string BlockedAppsFile => Path.Combine(DataDirectory, "blocked-apps.json");
}
