using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NortaRo.Wpf.Rendering;

/// <summary>The frame source for lesson video images and the editor's 3D viewer textures.
/// When no sphere provider is installed, the viewer falls back to the preview provider.</summary>
public static class VideoFrames
{
    private static readonly List<(WeakReference<Image> Image, string Path)> s_waiting = new();
    private static readonly List<(WeakReference<FrameworkElement> Element, string Path, Action<BitmapSource> Fill)> s_sphereWaiting = new();

    /// <summary>Supplies a file's frame, or null while it is still decoding; the
    /// action is called once frames become ready.</summary>
    public static Func<string, Action, ImageSource>? Provider { get; set; }

    public static Image? For(string path)
    {
        var provider = Provider;
        if (provider is null || string.IsNullOrEmpty(path)) { return null; }
        var image = new Image();
        (WeakReference<Image> Image, string Path) entry = (new(image), path);
        // The entry is added before the provider is asked, so a decode that completes in between
        // still finds it through the callback.
        lock (s_waiting) { s_waiting.Add(entry); }
        if (provider(path, Ready) is { } source)
        {
            image.Source = source;
            lock (s_waiting) { s_waiting.Remove(entry); }
        }
        return image;
    }

    private static void Ready()
    {
        var provider = Provider;
        if (provider is null) { return; }
        (WeakReference<Image> Image, string Path)[] waiting;
        // The snapshot lets the provider and the fill run outside the lock; entries added
        // meanwhile wait for the next callback.
        lock (s_waiting) { waiting = s_waiting.ToArray(); }
        var dead = new List<(WeakReference<Image> Image, string Path)>();
        foreach (var entry in waiting)
        {
            // Collected images leave the table, as do the ones filled here.
            if (!entry.Image.TryGetTarget(out var image)) { dead.Add(entry); continue; }
            // The entry is already waiting, so no further callback is needed.
            if (provider(entry.Path, static () => { }) is { } source)
            {
                image.Source = source;
                // The image only gets its source now, so the media visuals are told the frame has
                // arrived.
                MediaVisuals.FrameReady(image);
                dead.Add(entry);
            }
        }
        // Only entries seen in the snapshot are removed; an image added during this pass stays
        // waiting.
        lock (s_waiting) { s_waiting.RemoveAll(dead.Contains); }
    }

    /// <summary>Image source for the editor's 3D viewer,
    /// null when only the preview provider is installed.</summary>
    public static Func<string, Action, ImageSource?>? SphereProvider { get; set; }

    /// <summary>True when a provider is installed that can hand out frames.</summary>
    public static bool CanReadFrames => (SphereProvider ?? Provider) is not null;

    /// <summary>The viewer's frame for one sphere, or null while its file hasn't
    /// decoded; <see cref="SphereReady"/> is called back once it does.</summary>
    public static BitmapSource? SphereFrame(string path) =>
        (SphereProvider ?? Provider) is { } provider && !string.IsNullOrEmpty(path)
            ? provider(path, SphereReady) as BitmapSource
            : null;

    /// <summary>
    /// Registers a fill for an element and fires at once if the frame is already decoded, so a
    /// frame that finished before registration is not missed.
    /// </summary>
    public static void WhenSphereReady(FrameworkElement element, string path, Action<BitmapSource> fill)
    {
        ArgumentNullException.ThrowIfNull(element);
        ArgumentNullException.ThrowIfNull(fill);
        lock (s_sphereWaiting) { s_sphereWaiting.Add((new(element), path, fill)); }
        // The entry is added before the check, so a decode that completes in between still finds
        // it through the callback.
        if (SphereFrame(path) is not null) { SphereReady(); }
    }

    /// <summary>Fills every waiting element whose file has since decoded
    /// (consumed and collected entries are dropped).</summary>
    public static void SphereReady()
    {
        var provider = SphereProvider ?? Provider;
        if (provider is null) { return; }
        (WeakReference<FrameworkElement> Element, string Path, Action<BitmapSource> Fill)[] waiting;
        lock (s_sphereWaiting) { waiting = s_sphereWaiting.ToArray(); }
        var dead = new List<(WeakReference<FrameworkElement> Element, string Path, Action<BitmapSource> Fill)>();
        foreach (var entry in waiting)
        {
            if (!entry.Element.TryGetTarget(out var element)) { dead.Add(entry); continue; }
            // Only bitmap frames can fill a viewer texture; other image sources leave the entry
            // waiting.
            if (provider(entry.Path, static () => { }) is BitmapSource { } source)
            {
                // Fill runs on whatever thread raised the callback, outside the lock.
                entry.Fill(source);
                dead.Add(entry);
            }
        }
        lock (s_sphereWaiting) { s_sphereWaiting.RemoveAll(dead.Contains); }
    }
}
