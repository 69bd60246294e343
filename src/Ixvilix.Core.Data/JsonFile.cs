using System.Text.Json;

namespace Ixvilix.Core.Data;

/// <summary>
/// Reads and writes the stores' files, so both keep them in one format.
/// </summary>
internal static class JsonFile
{
    // No file yet (first start) gives null, and the store falls back to its defaults.
    public static T? Read<T>(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : default;

    public static void Write<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(value));
    }
}
