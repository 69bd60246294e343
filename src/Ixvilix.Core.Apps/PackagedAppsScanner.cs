using System.IO;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Management.Deployment;

namespace Ixvilix.Core.Apps;

public static class PackagedAppsScanner
{
    /// <summary>
    /// Enumerates modern UWP / MSIX packages for the current user and returns
    /// one entry per user-facing app (there may be several per package, each
    /// becoming its own entry).
    ///
    /// Icons are pulled from each app's <see cref="AppDisplayInfo"/> logo and
    /// saved as PNGs under <paramref name="iconCacheDirectory"/>. A failed icon
    /// lookup leaves the icon path null; the caller's UI falls back to a
    /// letter-mark.
    /// </summary>
    public static async Task<IReadOnlyList<InstalledApp>> ScanPackagedAppsAsync(string iconCacheDirectory)
    {
        var results = new List<InstalledApp>();
        var pm = new PackageManager();

        IEnumerable<Package> packages;
        try
        {
            // Empty user SID == current user, which is what we want for a
            // user-facing launcher.
            packages = pm.FindPackagesForUser(string.Empty);
        }
        catch (Exception)
        {
            return results;
        }

        foreach (var pkg in packages)
        {
            IReadOnlyList<AppListEntry> entries;
            try
            {
                // Framework and resource packages have no launchable entries of their own and are
                // skipped before asking for them.
                if (pkg.IsFramework || pkg.IsResourcePackage) continue;
                entries = pkg.GetAppListEntries();
            }
            catch (Exception)
            {
                // One unreadable package is skipped without ending the scan of the rest.
                continue;
            }

            foreach (var entry in entries)
            {
                // Entries are built one at a time; each awaits its icon copy before the next
                // starts.
                var app = await TryBuildAppAsync(entry, iconCacheDirectory);
                if (app is not null) results.Add(app);
            }
        }

        return results;
    }

    private static async Task<InstalledApp?> TryBuildAppAsync(AppListEntry entry, string iconCacheDirectory)
    {
        try
        {
            var info = entry.DisplayInfo;
            var displayName = info.DisplayName;
            // Entries with no display name are dropped, since they would show as blank rows.
            if (string.IsNullOrWhiteSpace(displayName)) return null;

            // Pull a 48x48-ish logo. GetLogo returns the size the app packaged
            // closest to the request; 48 is a sane default for a list tile.
            var iconPath = await TryCacheIconAsync(info, entry.AppUserModelId, iconCacheDirectory);

            // Identifier is the AppUserModelId, unlike the exe file name used for shortcuts, so
            // the two scanners never collide on identifiers.
            return new InstalledApp(
                DisplayName: displayName,
                Identifier: entry.AppUserModelId,
                IconPath: iconPath,
                Kind: AppKind.Packaged);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Copies the app's logo to a deterministic PNG in the cache directory
    /// keyed by identifier, overwriting any earlier copy. Returns null on any
    /// failure; the caller just leaves <see cref="InstalledApp.IconPath"/> unset.
    /// </summary>
    private static async Task<string?> TryCacheIconAsync(
        AppDisplayInfo displayInfo,
        string aumid,
        string iconCacheDirectory)
    {
        try
        {
            using (var stream = await displayInfo.GetLogo(new Size(48, 48)).OpenReadAsync())
            {
                Directory.CreateDirectory(iconCacheDirectory);
                // Every invalid file-name character becomes '_', so "A!B" style ids with illegal
                // chars map to a legal name; distinct ids differing only in such chars share one
                // file.
                var fileName = new string(aumid.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray())
                    + ".png";
                var fullPath = Path.Combine(iconCacheDirectory, fileName);

                // File.Create truncates, so a rescan overwrites the old icon rather than
                // appending.
                using var outFile = File.Create(fullPath);
                await stream.AsStream().CopyToAsync(outFile);
                return fullPath;
            }
        }
        catch (Exception)
        {
            // Any failure, including a missing logo, yields null and the app is still listed
            // without an icon.
            return null;
        }
    }
}
