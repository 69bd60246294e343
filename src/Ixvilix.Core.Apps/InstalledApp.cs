namespace Ixvilix.Core.Apps;

/// <summary>
/// One app the user can block. Identifier is what the monitor matches: the exe file name for a
/// Start Menu app, the AppUserModelId for a packaged one. IconPath is the exe for the former and a
/// cached PNG for the latter.
/// </summary>
public sealed record InstalledApp(string DisplayName, string Identifier, string? IconPath, AppKind Kind);
