using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace NortaRo.App.Services;

/// <summary>
/// Front door to the OS clipboard.
///
/// <para>A failed read (<see cref="COMException"/> / <see cref="ExternalException"/> — another process
/// holds the clipboard open) is reported as "nothing there" rather than thrown.</para>
/// </summary>
public interface ISystemClipboard
{
    /// <summary>
    /// Monotonic write counter — changes when clipboard content changes; 0 when unavailable.
    /// </summary>
    uint Sequence { get; }

    /// <summary>
    /// Files on the clipboard, in copy order. Empty when none, or when the read momentarily failed.
    /// </summary>
    IReadOnlyList<string> FileDropList();

    /// <summary>Clipboard text, or null when there is none or it is only whitespace.</summary>
    string? Text();

    /// <summary>
    /// The clipboard's raw <c>CF_HTML</c>, or null. Null unless an implementation reads it.
    /// </summary>
    string? Html() => null;

    /// <summary>
    /// Clipboard raster image as PNG bytes, or null.
    ///
    /// <para>Reads the raw "PNG" data format first and returns its bytes verbatim; otherwise the
    /// decoded clipboard image is encoded as PNG.</para>
    /// </summary>
    byte[]? ImagePng();
}

/// <summary>
/// The real <see cref="ISystemClipboard"/>: WPF <see cref="Clipboard"/> for content, and user32 for
/// the sequence probe.
/// </summary>
public sealed class WindowsSystemClipboard : ISystemClipboard
{
    /// <summary>
    /// One shared instance; it keeps no state of its own.
    /// </summary>
    public static WindowsSystemClipboard Instance { get; } = new();

    public uint Sequence
    {
        get
        {
            // The sequence number changes on every clipboard write, so callers can tell whether
            // content changed without opening the clipboard.
            try { return GetClipboardSequenceNumber(); }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) { return 0; }
        }
    }

    [DllImport("user32.dll")]
    private static extern uint GetClipboardSequenceNumber();

    public IReadOnlyList<string> FileDropList()
    {
        try
        {
            // The result is copied into a list, so later clipboard changes do not alter what the
            // caller holds.
            return Clipboard.ContainsFileDropList()
                ? Clipboard.GetFileDropList().Cast<string>().ToList()
                : new List<string>();
        }
        catch (Exception ex) when (ex is COMException or ExternalException)
        {
            // The clipboard is held open elsewhere: the caller must see exactly "no files",
            // same as when nothing was copied.
            return Array.Empty<string>();
        }
    }

    public string? Text()
    {
        try
        {
            // Whitespace-only text counts as no text, but text that is returned keeps its original
            // spacing.
            return Clipboard.ContainsText() && Clipboard.GetText() is { } t && t.Trim() != "" ? t : null;
        }
        catch (Exception ex) when (ex is COMException or ExternalException)
        {
            // The clipboard is held open elsewhere: the caller must see exactly "no text".
            return null;
        }
    }

    public string? Html()
    {
        try
        {
            // Non-string HTML data is reported as null rather than thrown.
            return Clipboard.ContainsData(DataFormats.Html) ? Clipboard.GetData(DataFormats.Html) as string : null;
        }
        catch (Exception ex) when (ex is COMException or ExternalException)
        {
            return null;
        }
    }

    public byte[]? ImagePng()
    {
        try
        {
            // A raw "PNG" stream keeps transparency that the decoded bitmap path can lose; an
            // empty stream falls through to that path.
            if (Clipboard.ContainsData("PNG") && Clipboard.GetData("PNG") is MemoryStream { Length: > 0 } pngStream)
                return pngStream.ToArray();

            if (!Clipboard.ContainsImage() || Clipboard.GetImage() is not { } image) return null;
            // Re-encoding produces PNG bytes whatever form the clipboard image had.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using var ms = new MemoryStream();
            encoder.Save(ms);
            return ms.ToArray();
        }
        catch (Exception ex) when (ex is COMException or ExternalException or NotSupportedException or InvalidOperationException)
        {
            // Busy clipboards and formats that cannot be decoded or encoded all return "no image".
            return null;
        }
    }
}
