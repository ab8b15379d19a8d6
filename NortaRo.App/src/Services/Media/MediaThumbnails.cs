using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.Services.Media;

/// <summary>
/// Frames for the panels working a media clip: one for the Sphere viewport, one for the Canvas panel's still.
///
/// <para>
/// Extraction runs off the UI thread (it waits on ffmpeg), so <see cref="TryGet"/> returns the picture
/// when it is ready and null while it is still being cut. The caller renders a fallback and waits for
/// <c>onReady</c>, which fires on the dispatcher once the picture is in. A frame never moves, so one
/// image answers every request for it.
/// </para>
/// </summary>
public sealed class MediaThumbnails
{
    /// <summary>Small enough to decode fast.</summary>
    public const int Width = 160;
    /// <summary>
    /// Seconds into the clip where the frame is cut.
    /// </summary>
    public const double FrameSeconds = 1.0;

    private static MediaThumbnails? s_canvas;
    private static MediaThumbnails? s_sphere;
    /// <summary>Width of the frame the Sphere viewport binds to its texture.</summary>
    public const int SphereWidth = 2048;

    private static MediaThumbnails? s_shared;
    /// <summary>The app-wide instance, rebuilt if the extractor behind it was swapped out.</summary>
    public static MediaThumbnails Shared
    {
        get
        {
            var runner = MediaServices.Current.Thumbnails;
            // A different extractor in MediaServices means a new instance with an empty cache, so
            // old frames are not served.
            if (s_shared is null || !ReferenceEquals(s_shared._extractor, runner))
                s_shared = new MediaThumbnails(runner);
            return s_shared;
        }
    }

    /// <summary>A wider frame than <see cref="Width"/>, for the Canvas panel's still.</summary>
    public static ImageSource? CanvasFrame(string file, Action onReady)
    {
        var runner = MediaServices.Current.Thumbnails;
        if (s_canvas is null || !ReferenceEquals(s_canvas._extractor, runner))
            s_canvas = new MediaThumbnails(runner, 640);
        return s_canvas.TryGet(file, onReady);
    }

    public static ImageSource? SphereFrame(string file, Action onReady)
    {
        var runner = MediaServices.Current.Thumbnails;
        if (s_sphere is null || !ReferenceEquals(s_sphere._extractor, runner))
            s_sphere = new MediaThumbnails(runner, SphereWidth);
        return s_sphere.TryGet(file, onReady);
    }

    /// <summary>Width of one extracted frame, in pixels, never below 16.</summary>
    private readonly int _width = Width;

    /// <summary>The extractor this instance was built with.</summary>
    private readonly IThumbnailExtractor _extractor;

    /// <summary>
    /// Failed extractions are stored as null too, so a file that yields no frame is not
    /// re-extracted while the key holds.
    /// </summary>
    private readonly Dictionary<string, ImageSource?> _cache = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _pending = new(StringComparer.OrdinalIgnoreCase);

    public MediaThumbnails(IThumbnailExtractor extractor) => _extractor = extractor;

    public MediaThumbnails(IThumbnailExtractor extractor, int width)
        : this(extractor) => _width = Math.Max(16, width);

    public ImageSource? TryGet(string file, Action onReady)
    {
        if (!File.Exists(file)) return null;
        // Size is in the key, so a file rewritten at a new length is extracted again; a
        // same-length rewrite still hits the old entry.
        var key = file + "|" + new FileInfo(file).Length;

        lock (_cache)
        {
            if (_cache.TryGetValue(key, out var hit)) return hit;
            // A key already in flight returns null without queuing a second extraction; only the
            // first caller's onReady is kept.
            if (!_pending.Add(key)) return null;
        }

        // Read on the calling thread, before the hop to the pool, where the result has to be
        // delivered.
        var dispatcher = Application.Current?.Dispatcher;
        _ = Task.Run(async () =>
        {
            // One second in skips the camera warming up. If a clip is shorter than that, the
            // first frame is what there is.
            var png = await _extractor.ExtractPngAsync(file, FrameSeconds, _width).ConfigureAwait(false)
                      ?? await _extractor.ExtractPngAsync(file, 0, _width).ConfigureAwait(false);

            void Land()
            {
                lock (_cache)
                {
                    _pending.Remove(key);
                    // Decoding happens here, on the dispatcher when there is one.
                    _cache[key] = png is null ? null : Decode(png);
                }
                // onReady is skipped on failure; the caller keeps its fallback and the null entry
                // answers later requests.
                if (png is not null) onReady();
            }

            // With no application, as in tests, the result lands on the worker thread.
            if (dispatcher is null) Land();
            else await dispatcher.InvokeAsync(Land);
        });
        return null;
    }

    /// <summary>A frozen picture off the caller's thread, or null if the bytes are not an image.</summary>
    public static ImageSource? Decode(byte[] png)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = new MemoryStream(png);
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            // Frozen so the image can be used from any thread and shared between every request for
            // the frame.
            bmp.Freeze();
            return bmp;
        }
        catch (Exception ex) when (ex is NotSupportedException or IOException or InvalidOperationException)
        {
            // Bytes that are not an image give null instead of an exception, which becomes a
            // cached miss.
            return null;
        }
    }
}
