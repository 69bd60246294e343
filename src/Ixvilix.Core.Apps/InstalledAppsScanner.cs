using System.IO;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Ixvilix.Core.Apps;

public static class InstalledAppsScanner
{
    /// <summary>
    /// Scans the user and all-users Start Menu folders for .lnk shortcuts that
    /// resolve to a launchable .exe, and returns the resulting app list. A
    /// shortcut that can't be resolved, points at something missing, or resolves
    /// to one of the noise exes on the exclusion list is skipped silent — there's
    /// no UI at this layer to surface diagnostics anyway.
    ///
    /// Duplicates collapse on executable identifier (case-insensitive): the user
    /// Start Menu processes first so a per-user shortcut wins over an identically
    /// named entry in the shared Start Menu. The caller's own executable is
    /// excluded explicitly.
    /// </summary>
    public static IReadOnlyList<InstalledApp> ScanLaunchableApps(string ownExecutableName)
    {
        // User Start Menu must stay first: dedup keeps the first identifier seen, so a per-user
        // shortcut wins over the shared one.
        var startMenuRoots = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
        };

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var results = new List<InstalledApp>();

        foreach (var root in startMenuRoots)
        {
            if (!Directory.Exists(root)) continue;

            foreach (var lnkPath in SafeEnumerateFiles(root, "*.lnk"))
            {
                var app = TryResolveShortcut(lnkPath);
                if (app is null) continue;
                // Identifier is the target's file name only, so the filter matches the exe
                // wherever it lives.
                if (ExcludedExecutables.Contains(app.Identifier)) continue;
                if (string.Equals(app.Identifier, ownExecutableName, StringComparison.OrdinalIgnoreCase)) continue;
                // Runs after both exclusion checks, so an excluded or self entry never claims an
                // identifier and never blocks a later one.
                if (!seen.Add(app.Identifier)) continue;

                results.Add(app);
            }
        }

        // Sorted by display name after dedup; which shortcut won does not depend on this order.
        return results
            .OrderBy(a => a.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Noise filter for classic Win32 shortcuts. Some Start Menu shortcuts point
    /// at system executables that make no sense in a launcher context and are
    /// easy to accidentally trigger. Filenames compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> ExcludedExecutables = new(StringComparer.OrdinalIgnoreCase)
    {
        "explorer.exe",
        "taskmgr.exe",
        "SystemSettings.exe",
        "LogonUI.exe",
    };

    /// <summary>
    /// Manual recursive walk that tolerates individual access-denied subtrees.
    /// Results are yielded eagerly into a list so any exception during the walk
    /// can't leak through a partially-consumed enumerator.
    /// </summary>
    private static IEnumerable<string> SafeEnumerateFiles(string root, string pattern)
    {
        var results = new List<string>();
        CollectFiles(root, pattern, results);
        return results;
    }

    private static void CollectFiles(string dir, string pattern, List<string> results)
    {
        // Files are collected even if listing subdirectories then fails, so a partly readable
        // folder still contributes its shortcuts.
        try { results.AddRange(Directory.EnumerateFiles(dir, pattern)); }
        catch (Exception)
        {
            // Access denied, I/O error, etc. Skip this directory.
        }

        IEnumerable<string> subdirs;
        // ToList forces the listing inside the try, so an access error surfaces here rather than
        // mid-loop.
        try { subdirs = Directory.EnumerateDirectories(dir).ToList(); }
        catch (Exception)
        {
            return;
        }

        foreach (var sub in subdirs)
        {
            // Recursion depth follows folder nesting; no guard against reparse-point loops exists
            // here.
            CollectFiles(sub, pattern, results);
        }
    }

    /// <summary>
    /// Resolves the shortcut without showing any UI. Any failure (bad
    /// shortcut, COM weirdness, missing target) returns null so the caller can
    /// skip silently.
    /// </summary>
    private static InstalledApp? TryResolveShortcut(string lnkPath)
    {
        try
        {
            // NoUI keeps resolution from prompting the user when a target has moved.
            using var link = new ShellLink(lnkPath, LinkResolution.NoUI);
            var targetPath = link.TargetPath;
            if (string.IsNullOrWhiteSpace(targetPath)) return null;
            if (!File.Exists(targetPath)) return null;
            // Only .exe targets count, so shortcuts to documents, URLs or scripts are dropped.
            if (!targetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return null;

            // Display name comes from the shortcut file name, not the target, so two shortcuts to
            // one exe differ only by which was found first.
            var display = Path.GetFileNameWithoutExtension(lnkPath);
            var identifier = Path.GetFileName(targetPath);

            return new InstalledApp(display, identifier, targetPath, AppKind.Executable);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
