/*
 * Marks where an InstalledApp came from and what its Identifier holds.
 */
namespace Ixvilix.Core.Apps;

public enum AppKind
{
    /// <summary>
    /// Resolved Start Menu shortcut; Identifier is the .exe file name.
    /// </summary>
    Executable,
    /// <summary>
    /// Package app list entry; Identifier is its AppUserModelId.
    /// </summary>
    Packaged,
}
