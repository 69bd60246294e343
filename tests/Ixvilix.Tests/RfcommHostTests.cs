/*
 * Drives RfcommHost.HandleConnection through a MemoryStream in place of a Bluetooth connection.
 * The host shares its settings store with the monitoring service, so a right code toggles the same
 * session that the assertions read.
 */
using System.Text;
using Ixvilix.Core.Bluetooth;
using Ixvilix.Core.Data;
using Ixvilix.Core.Monitoring;

namespace Ixvilix.Tests;

public sealed class RfcommHostTests : TempFolderTest
{
    private readonly SettingsStore _settingsStore;
    private readonly AppMonitoringService _monitoringService;
    private readonly RfcommHost _host;

    public RfcommHostTests()
    {
        _settingsStore = NewSettingsStore();
        _monitoringService = new AppMonitoringService(NewBlockedAppStore(), _settingsStore, "Ixvilix.App.exe");
        _host = new RfcommHost(_settingsStore, _monitoringService);
    }

    /// <summary>
    /// Plays the phone over one connection: sends a line and returns the PC's reply.
    /// </summary>
    private string Send(string line)
    {
        byte[] request = Encoding.UTF8.GetBytes(line + "\n");
        using var stream = new MemoryStream();
        stream.Write(request);
        // The host's reader consumes the request, and its writer appends the reply after it, so
        // the reply starts at request.Length.
        stream.Position = 0;

        _host.HandleConnection(stream);

        return Encoding.UTF8.GetString(stream.ToArray(), request.Length, (int)stream.Length - request.Length);
    }

    [Fact]
    public void RightCodeStartsAndThenStopsTheSession()
    {
        string code = _settingsStore.RegeneratePairingSecret();

        // The writer's NewLine is "\n", so each reply ends with one.
        Assert.Equal("ACTIVE\n", Send(code));
        Assert.True(_monitoringService.IsRunning);
        Assert.Equal("INACTIVE\n", Send(code));
        Assert.False(_monitoringService.IsRunning);
    }

    [Fact]
    public void WrongCodeIsDeniedAndChangesNothing()
    {
        string code = _settingsStore.RegeneratePairingSecret();

        // The comparison is ordinal and case-sensitive, so the lowered code doesn't match.
        Assert.Equal("DENIED\n", Send(code.ToLowerInvariant()));
        Assert.False(_monitoringService.IsRunning);
        Assert.False(NewSettingsStore().Current.MonitoringActive);
    }

    [Fact]
    public void NeverPairedPcDeniesAnEmptyLine()
    {
        // Without the length check, an empty line would equal the empty secret of a PC that was
        // never paired.
        Assert.Equal("DENIED\n", Send(string.Empty));
        Assert.False(_monitoringService.IsRunning);
    }

    public override void Dispose()
    {
        // Ends any polling that a test left running.
        _monitoringService.Dispose();
        base.Dispose();
    }
}
