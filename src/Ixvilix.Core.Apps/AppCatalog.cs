namespace Ixvilix.Core.Apps;

/// <summary>
/// Every app the user can block: the Start Menu apps and the packaged apps in one list.
/// </summary>
public sealed class AppCatalog
{
    private readonly string _ownExecutableName;
    private readonly string _iconCacheDirectory;

    public AppCatalog(string ownExecutableName, string iconCacheDirectory)
    {
        _ownExecutableName = ownExecutableName;
        _iconCacheDirectory = iconCacheDirectory;
    }

    /// <summary>
    /// Empty until RefreshAsync has run; then replaced whole, so a reader never sees a half-built
    /// list.
    /// </summary>
    public IReadOnlyList<InstalledApp> Apps { get; private set; } = [];

    public async Task RefreshAsync()
    {
        var startMenuApps = InstalledAppsScanner.ScanLaunchableApps(_ownExecutableName);
        var packagedApps = await PackagedAppsScanner.ScanPackagedAppsAsync(_iconCacheDirectory);
        // The two lists are merged, so the order is set here for the whole.
        Apps = startMenuApps.Concat(packagedApps)
            .OrderBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
