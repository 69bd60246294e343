namespace Ixvilix.Core.Data;

/// <summary>
/// What survives a restart. Changed only through SettingsStore.Update, which saves it.
/// </summary>
public sealed class AppSettings
{
    // Still true at launch when the program stopped during a session, so App resumes it.
    public bool MonitoringActive { get; set; }

    public int BlockedAppAttempts { get; set; }

    // Empty until the user makes a code; the phone must send it to start or stop a session.
    public string PairingSecret { get; set; } = string.Empty;
}
