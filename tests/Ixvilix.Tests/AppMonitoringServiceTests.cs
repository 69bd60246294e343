/*
 * Runs AppMonitoringService against real processes, with its stores on files in the test's own
 * folder. A test checks the service's writes by opening a second store on the same file, which
 * reads it back as after a restart. Each process a test starts is kept in _started, and Dispose
 * kills and waits for it before base.Dispose deletes the folder that holds its executable.
 */
using System.Diagnostics;
using Ixvilix.Core.Monitoring;

namespace Ixvilix.Tests;

public sealed class AppMonitoringServiceTests : TempFolderTest
{
    private readonly List<Process> _started = [];

    /// <summary>
    /// Runs a copy of sleep under a name that no other process on the machine has, so blocking
    /// that name can only close this test's own process.
    /// </summary>
    private Process StartUniqueProcess(out string executableName)
    {
        executableName = $"ixvilix-{Guid.NewGuid():N}.exe";
        string path = Path.Combine(Folder, executableName);
        // The copy's file name is what TryClose reads as MainModule.ModuleName, so the blocked
        // entry below matches this process and no other.
        File.Copy("/bin/sleep", path);
        var process = Process.Start(path, "60");
        _started.Add(process);
        return process;
    }

    private AppMonitoringService NewService(string ownExecutableName = "Ixvilix.App.exe") =>
        new(NewBlockedAppStore(), NewSettingsStore(), ownExecutableName);

    [Fact]
    public void BlockedProcessRunningDuringASessionIsKilledCountedOnceAndReported()
    {
        var process = StartUniqueProcess(out string executableName);
        // Stored upper case to show that matching ignores case and that the report carries the
        // identifier as stored, not the process's own name.
        NewBlockedAppStore().Add(executableName.ToUpperInvariant());
        using var service = NewService();
        var reported = new System.Collections.Concurrent.ConcurrentQueue<string>();
        using var detected = new ManualResetEventSlim();
        service.BlockedAppDetected += identifier =>
        {
            reported.Enqueue(identifier);
            detected.Set();
        };

        service.Start();
        // Polls come every second, so ten seconds leaves room for the first tick to find the
        // process.
        Assert.True(detected.Wait(TimeSpan.FromSeconds(10)));
        Assert.True(process.WaitForExit(5000));
        // A poll after the process is gone finds nothing more to count.
        service.Poll();

        Assert.Equal([executableName.ToUpperInvariant()], reported);
        Assert.Equal(1, NewSettingsStore().Current.BlockedAppAttempts);
    }

    [Fact]
    public void OwnExecutableIsNeverKilledEvenWhenBlocked()
    {
        var process = StartUniqueProcess(out string executableName);
        NewBlockedAppStore().Add(executableName);
        // The blocked name is also the service's own name, so TryClose returns before it looks at
        // the blocked list.
        using var service = NewService(ownExecutableName: executableName);

        // Poll is called directly, so no session and no timer are needed.
        service.Poll();

        Assert.False(process.HasExited);
        Assert.Equal(0, NewSettingsStore().Current.BlockedAppAttempts);
    }

    [Fact]
    public void NewSessionResetsTheCountAndAResumedOneKeepsIt()
    {
        // This is the state a session leaves when the program exits while it is on.
        NewSettingsStore().Update(settings =>
        {
            settings.MonitoringActive = true;
            settings.BlockedAppAttempts = 3;
        });
        using var service = NewService();

        service.Start();
        Assert.Equal(3, NewSettingsStore().Current.BlockedAppAttempts);
        // Stop clears MonitoringActive, so the next Start counts as a new session and sets the
        // count to 0.
        service.Stop();
        service.Start();
        Assert.Equal(0, NewSettingsStore().Current.BlockedAppAttempts);
    }

    [Fact]
    public void StopClearsMonitoringActiveAndDisposeLeavesIt()
    {
        var service = NewService();
        int stateChanges = 0;
        service.StateChanged += () => Interlocked.Increment(ref stateChanges);

        service.Start();
        service.Stop();
        Assert.False(service.IsRunning);
        Assert.False(NewSettingsStore().Current.MonitoringActive);

        service.Start();
        service.Dispose();
        Assert.True(NewSettingsStore().Current.MonitoringActive);
        // Start, Stop and Start each fire StateChanged once; Dispose fires none.
        Assert.Equal(3, stateChanges);
    }

    public override void Dispose()
    {
        foreach (Process process in _started)
        {
            // WaitForExit runs even for a process that had already exited.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
        base.Dispose();
    }
}
