using Ixvilix.Core.Data;

namespace Ixvilix.Tests;

/// <summary>
/// Gives each test a folder of its own for the stores' files, so no test touches the user's data
/// folder. A second store on the same file reads it as the program does after a restart.
/// </summary>
public abstract class TempFolderTest : IDisposable
{
    protected string Folder { get; } = Directory.CreateTempSubdirectory("ixvilix-tests-").FullName;

    protected SettingsStore NewSettingsStore() => new(Path.Combine(Folder, "settings.json"));

    protected BlockedAppStore NewBlockedAppStore() => new(Path.Combine(Folder, "blocked-apps.json"));

    public virtual void Dispose() => Directory.Delete(Folder, recursive: true);
}
