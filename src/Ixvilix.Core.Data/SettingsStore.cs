using System.Security.Cryptography;

namespace Ixvilix.Core.Data;

/// <summary>
/// The settings, loaded from their JSON file when the store is made and saved on every change.
/// The monitoring thread and the Bluetooth host write them while the windows read them, so each
/// change is made and saved under one lock.
/// </summary>
public sealed class SettingsStore
{
    // No 0/O or 1/I, so the code can't be mistyped on the phone.
    private const string PairingAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private const int PairingSecretLength = 8;

    private readonly object _lock = new();
    private readonly string _filePath;

    public AppSettings Current { get; }

    /// <param name="filePath">The settings file; the user's data folder when none is given.</param>
    public SettingsStore(string? filePath = null)
    {
        _filePath = filePath ?? AppPaths.SettingsFile;
        Current = JsonFile.Read<AppSettings>(_filePath) ?? new AppSettings();
    }

    public void Update(Action<AppSettings> change)
    {
        lock (_lock)
        {
            change(Current);
            JsonFile.Write(_filePath, Current);
        }
    }

    /// <summary>
    /// Replaces the pairing code with a new random one, which the old phone pairing no longer
    /// matches, and returns it.
    /// </summary>
    public string RegeneratePairingSecret()
    {
        string secret = RandomNumberGenerator.GetString(PairingAlphabet, PairingSecretLength);
        Update(settings => settings.PairingSecret = secret);
        return secret;
    }
}
