// Stand-in for the Vanara.Windows.Shell package, which no registry here serves. It holds only what
// InstalledAppsScanner calls, and reads a shortcut's target from the .lnk file itself, as the
// Shell Link binary format lays it out, instead of asking the Windows shell.
using System.Globalization;
using System.Text;

namespace Vanara.Windows.Shell;

/// <summary>
/// How a link is resolved. This stand-in never searches for a moved target, so it never shows UI.
/// </summary>
public enum LinkResolution
{
    NoUI,
}

/// <summary>
/// A .lnk shortcut file, read when it is made.
/// </summary>
public sealed class ShellLink : IDisposable
{
    private const int HeaderSize = 0x4C;
    private const int LinkFlagsOffset = 20;
    private const uint HasLinkTargetIdList = 0x1;
    private const uint HasLinkInfo = 0x2;
    private const uint VolumeIdAndLocalBasePath = 0x1;
    // A LinkInfo header at least this long also holds the offsets of the Unicode paths.
    private const int LinkInfoHeaderSizeWithUnicode = 0x24;

    public ShellLink(string linkFile, LinkResolution resolution)
    {
        TargetPath = ReadTargetPath(File.ReadAllBytes(linkFile));
    }

    /// <summary>
    /// The local path the link points at, or null when it holds none (a network or shell-only
    /// target).
    /// </summary>
    public string? TargetPath { get; }

    // Nothing is held open: the file was read whole in the constructor.
    public void Dispose() { }

    private static string? ReadTargetPath(byte[] data)
    {
        if (data.Length < HeaderSize || BitConverter.ToUInt32(data, 0) != HeaderSize)
            throw new InvalidDataException("Not a shell link file.");

        uint linkFlags = BitConverter.ToUInt32(data, LinkFlagsOffset);
        int position = HeaderSize;
        // The ID list comes first when present; its size is a 16-bit count of the bytes after it.
        if ((linkFlags & HasLinkTargetIdList) != 0)
            position += 2 + BitConverter.ToUInt16(data, position);
        if ((linkFlags & HasLinkInfo) == 0) return null;

        int linkInfo = position;
        int headerSize = BitConverter.ToInt32(data, linkInfo + 4);
        uint linkInfoFlags = BitConverter.ToUInt32(data, linkInfo + 8);
        if ((linkInfoFlags & VolumeIdAndLocalBasePath) == 0) return null;

        // The target is the local base path followed by the common path suffix. The Unicode
        // copies, when present, keep characters that the ANSI code page can't hold.
        if (headerSize >= LinkInfoHeaderSizeWithUnicode)
        {
            return ReadUnicodeString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 28))
                + ReadUnicodeString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 32));
        }
        return ReadAnsiString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 16))
            + ReadAnsiString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 24));
    }

    private static string ReadAnsiString(byte[] data, int start)
    {
        int end = Array.IndexOf(data, (byte)0, start);
        Encoding ansi = CodePagesEncodingProvider.Instance.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage)
            ?? Encoding.Latin1;
        return ansi.GetString(data, start, end - start);
    }

    private static string ReadUnicodeString(byte[] data, int start)
    {
        int end = start;
        while (data[end] != 0 || data[end + 1] != 0) end += 2;
        return Encoding.Unicode.GetString(data, start, end - start);
    }
}
