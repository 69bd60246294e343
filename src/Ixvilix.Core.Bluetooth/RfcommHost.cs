using System.Text;
using InTheHand.Net.Sockets;
using Ixvilix.Core.Data;
using Ixvilix.Core.Monitoring;

namespace Ixvilix.Core.Bluetooth;

/// <summary>
/// The Bluetooth RFCOMM service the phone connects to. The phone sends the pairing code as one
/// UTF-8 line; the right code toggles the session and is answered ACTIVE or INACTIVE, any other
/// line DENIED. Then the connection closes.
/// </summary>
public sealed class RfcommHost : IDisposable
{
    /// <summary>
    /// The service UUID the phone app looks for. It must never change, or paired phones stop
    /// finding the PC.
    /// </summary>
    public static readonly Guid ServiceUuid = new("5b7e2a1c-3d4f-4e8a-9c61-1f0a6d2b8e47");

    private readonly SettingsStore _settingsStore;
    private readonly AppMonitoringService _monitoringService;
    private BluetoothListener? _listener;
    private volatile bool _disposed;

    public RfcommHost(SettingsStore settingsStore, AppMonitoringService monitoringService)
    {
        _settingsStore = settingsStore;
        _monitoringService = monitoringService;
    }

    /// <summary>
    /// Starts listening. Throws where there is no usable Bluetooth adapter.
    /// </summary>
    public void Start()
    {
        var listener = new BluetoothListener(ServiceUuid) { ServiceName = "Ixvilix" };
        listener.Start();
        _listener = listener;
        // A thread of its own, as accepting blocks until a phone connects.
        new Thread(() => AcceptConnections(listener)) { IsBackground = true, Name = "Ixvilix RFCOMM" }.Start();
    }

    private void AcceptConnections(BluetoothListener listener)
    {
        while (!_disposed)
        {
            BluetoothClient client;
            try
            {
                client = listener.AcceptBluetoothClient();
            }
            catch (Exception)
            {
                // Dispose stopped the listener, or the adapter went away.
                return;
            }

            // One connection at a time; a failed one ends alone and the next phone is served.
            try
            {
                using (client) HandleConnection(client.GetStream());
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Serves one connection: reads the code, toggles the session when it is right, answers.
    /// </summary>
    internal void HandleConnection(Stream stream)
    {
        var utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        using var reader = new StreamReader(stream, utf8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
        using var writer = new StreamWriter(stream, utf8, leaveOpen: true) { NewLine = "\n" };

        string? code = reader.ReadLine();
        string secret = _settingsStore.Current.PairingSecret;
        // An empty secret means the PC was never paired, so no line can match it.
        string reply;
        if (secret.Length == 0 || code != secret)
        {
            reply = "DENIED";
        }
        else if (_monitoringService.IsRunning)
        {
            _monitoringService.Stop();
            reply = "INACTIVE";
        }
        else
        {
            _monitoringService.Start();
            reply = "ACTIVE";
        }
        writer.WriteLine(reply);
        writer.Flush();
    }

    public void Dispose()
    {
        _disposed = true;
        _listener?.Stop();
    }
}
