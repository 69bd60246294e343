using System.Diagnostics;
using System.Text;
using Ixvilix.Core.Data;
using Vanara.PInvoke;

namespace Ixvilix.Core.Monitoring;

/// <summary>
/// While a session is on, closes every running process that the user chose to block. The
/// session's state and its count of blocked attempts live in the SettingsStore, so a session that
/// is on when the program stops resumes at the next start.
/// </summary>
public sealed class AppMonitoringService : IDisposable
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
    // APPLICATION_USER_MODEL_ID_MAX_LENGTH, in characters with the terminator.
    private const int AppUserModelIdMaxLength = 130;

    private readonly BlockedAppStore _blockedAppStore;
    private readonly SettingsStore _settingsStore;
    private readonly string _ownExecutableName;
    // Start and Stop come from the UI thread and the Bluetooth thread alike.
    private readonly object _gate = new();
    private CancellationTokenSource? _polling;

    /// <param name="ownExecutableName">This program's file name, which is never closed.</param>
    public AppMonitoringService(BlockedAppStore blockedAppStore, SettingsStore settingsStore, string ownExecutableName)
    {
        _blockedAppStore = blockedAppStore;
        _settingsStore = settingsStore;
        _ownExecutableName = ownExecutableName;
    }

    public bool IsRunning
    {
        get { lock (_gate) return _polling is not null; }
    }

    // Both events fire on the polling thread or the caller's, never under a lock: their handlers
    // wait for the UI thread.
    public event Action? StateChanged;

    /// <summary>
    /// Fires with the blocked identifier as it is stored, after its process was closed.
    /// </summary>
    public event Action<string>? BlockedAppDetected;

    public void Start()
    {
        lock (_gate)
        {
            if (_polling is not null) return;
            _settingsStore.Update(settings =>
            {
                // A session that was still on is resumed and keeps its count; a new one starts at 0.
                if (!settings.MonitoringActive) settings.BlockedAppAttempts = 0;
                settings.MonitoringActive = true;
            });
            _polling = new CancellationTokenSource();
            _ = PollUntilCancelledAsync(_polling.Token);
        }
        StateChanged?.Invoke();
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (!EndPolling()) return;
            _settingsStore.Update(settings => settings.MonitoringActive = false);
        }
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Ends polling but leaves MonitoringActive as it is, so a session that is on when the
    /// program exits resumes at the next start.
    /// </summary>
    public void Dispose()
    {
        lock (_gate) EndPolling();
    }

    private bool EndPolling()
    {
        if (_polling is null) return false;
        _polling.Cancel();
        _polling.Dispose();
        _polling = null;
        return true;
    }

    private async Task PollUntilCancelledAsync(CancellationToken token)
    {
        // PeriodicTimer never overlaps two polls, however long one takes. ConfigureAwait keeps
        // the polls off the UI thread, which App starts a resumed session from.
        using var timer = new PeriodicTimer(PollInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(token).ConfigureAwait(false)) Poll();
        }
        catch (OperationCanceledException)
        {
            // Stop or Dispose.
        }
    }

    /// <summary>
    /// Closes every running process that is blocked, counting and reporting each.
    /// </summary>
    internal void Poll()
    {
        HashSet<string> blocked = _blockedAppStore.All;
        if (blocked.Count == 0) return;

        foreach (Process process in Process.GetProcesses())
        {
            using (process)
            {
                string? matched = TryClose(process, blocked);
                if (matched is null) continue;
                _settingsStore.Update(settings => settings.BlockedAppAttempts++);
                BlockedAppDetected?.Invoke(matched);
                // MainWindow reads the new count only on StateChanged.
                StateChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Kills the process when its exe file name or its AppUserModelId is blocked, and returns the
    /// stored identifier; otherwise null. A process that can't be read or killed (gone, access
    /// denied) gives null, so a poll never throws.
    /// </summary>
    private string? TryClose(Process process, HashSet<string> blocked)
    {
        try
        {
            string? executableName = process.MainModule?.ModuleName;
            if (executableName is null
                || string.Equals(executableName, _ownExecutableName, StringComparison.OrdinalIgnoreCase))
                return null;
            if (!blocked.TryGetValue(executableName, out string? matched)
                && !(TryGetAppUserModelId(process) is { } appUserModelId && blocked.TryGetValue(appUserModelId, out matched)))
                return null;
            process.Kill();
            return matched;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The AppUserModelId of a packaged app's process; null for any other process, or where the
    /// call doesn't exist on this system.
    /// </summary>
    private static string? TryGetAppUserModelId(Process process)
    {
        try
        {
            uint length = AppUserModelIdMaxLength;
            var buffer = new StringBuilder(AppUserModelIdMaxLength);
            return Kernel32.GetApplicationUserModelId(process, ref length, buffer).Succeeded ? buffer.ToString() : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
