namespace Ixvilix.Core.Data;

/// <summary>
/// The identifiers of the blocked apps: exe file names and AppUserModelIds, compared ignoring
/// case. Each change is saved at once, as the selection window changes one app per tick.
/// </summary>
public sealed class BlockedAppStore
{
    private readonly object _lock = new();
    private readonly string _filePath;
    private readonly HashSet<string> _identifiers;

    /// <param name="filePath">The list's file; the user's data folder when none is given.</param>
    public BlockedAppStore(string? filePath = null)
    {
        _filePath = filePath ?? AppPaths.BlockedAppsFile;
        _identifiers = new HashSet<string>(JsonFile.Read<string[]>(_filePath) ?? [], StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A copy, so the monitoring thread can read it while a window changes the store.
    /// </summary>
    public HashSet<string> All
    {
        get { lock (_lock) return new HashSet<string>(_identifiers, StringComparer.OrdinalIgnoreCase); }
    }

    public void Add(string identifier)
    {
        lock (_lock)
        {
            if (_identifiers.Add(identifier)) JsonFile.Write(_filePath, _identifiers);
        }
    }

    public void Remove(string identifier)
    {
        lock (_lock)
        {
            if (_identifiers.Remove(identifier)) JsonFile.Write(_filePath, _identifiers);
        }
    }
}
