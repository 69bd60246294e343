using Microsoft.Win32;

namespace Ixvilix.Core.Startup;

/// <summary>
/// Starts the program with Windows, in the tray only.
/// </summary>
public static class StartupManager
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "Ixvilix";

    /// <summary>
    /// Writes the current user's Run entry. App calls it at every start, so the entry follows an
    /// executable that was moved.
    /// </summary>
    public static void Enable(string executablePath)
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        // --minimized is the flag App.OnStartup reads to open no window.
        key.SetValue(ValueName, $"\"{executablePath}\" --minimized");
    }
}
