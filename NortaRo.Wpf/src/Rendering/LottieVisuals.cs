using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Media.Lottie;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Renders <see cref="LottieObject"/> as its poster frame with a duration badge.
/// Frames are evaluated by <see cref="LottieFrameRenderer"/> and converted to frozen drawings.
/// </summary>
public static class LottieVisuals
{
    /// <summary>Parsed files, keyed by path plus modified time so in-place replacement reloads.</summary>
    private static readonly ConcurrentDictionary<string, (LottieInfo Info, DrawingImage? Poster)?> s_cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys are queued in insertion order so the oldest entries are evicted first once the count
    /// goes over MaxCached; hits do not reorder them.
    /// </summary>
    private static readonly ConcurrentQueue<string> s_order = new();
    private const int MaxCached = 48;

    public static FrameworkElement Create(LottieObject l, Brush fill, double w, double h, RenderContext ctx)
    {
        var grid = new Grid { Background = fill, ClipToBounds = true, SnapsToDevicePixels = true };
        var asset = l.AssetId == null ? null : ctx.Project.FindAsset(l.AssetId);
        var loaded = Load(asset == null ? null : ctx.AssetPath?.Invoke(asset), l.PosterFrame);
        // A null result covers no asset, no path, a missing file and a file that failed to parse;
        // all show the placeholder text.
        if (loaded is not (var info, var poster))
        {
            // fill is non-nullable but can still arrive null, which the coalesce handles.
            grid.Background = fill ?? s_emptyFill;
            grid.Children.Add(new TextBlock
            {
                Text = l.AssetId == null ? "Animation" : "Animation file missing",
                Foreground = Brushes.DimGray, FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            });
            return grid;
        }
        if (poster != null)
        {
            grid.Children.Add(new Image { Source = poster, Stretch = Stretch.Fill });
        }
        // Boxes under 60x40 get no badge, since it would cover most of a small thumbnail.
        if (w >= 60 && h >= 40)
        {
            var badge = new Border
            {
                Background = s_badge, CornerRadius = new CornerRadius(3), Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom,
                IsHitTestVisible = false,
                Child = new TextBlock { Text = "▶ " + info.Duration.ToString("0.#", CultureInfo.InvariantCulture) + " s", Foreground = Brushes.White, FontSize = 10 },
            };
            grid.Children.Add(badge);
        }
        return grid;
    }

    /// <summary>
    /// Parses and rasterizes a Lottie file for the canvas, cached by path, modified time and poster frame;
    /// null when the file is missing or unreadable. The rendered drawing is frozen,
    /// so it is shared across threads.
    /// </summary>
    public static (LottieInfo Info, DrawingImage? Poster)? Load(string? path, double posterFrame)
    {
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
        DateTime time;
        // The file can be removed between the Exists check and this call; that case is treated as
        // missing.
        try { time = System.IO.File.GetLastWriteTimeUtc(path); }
        catch (System.IO.IOException) { return null; }

        // The write time in the key makes a replaced file miss the cache, and the poster frame is
        // rounded to 3 places so near-identical floats share an entry.
        string key = path + "|" + time.Ticks + "|" + Math.Round(posterFrame, 3);
        if (s_cache.TryGetValue(key, out var hit)) return hit;

        (LottieInfo Info, DrawingImage? Poster)? result = null;
        try
        {
            var info = LottieImport.Read(System.IO.File.ReadAllBytes(path));
            result = (info, Draw(info, LottieFrameRenderer.RenderAt(info.Json, posterFrame)));
        }
        catch (Exception e) when (e is System.IO.IOException or System.IO.InvalidDataException or UnauthorizedAccessException or JsonException or FormatException)
        {
            // Too large, malformed or animation-free: the poster path cannot show it.
        }
        // Failed parses are cached as null as well, so a broken file is not reread until its write
        // time changes.
        if (!s_cache.TryAdd(key, result)) return result;          // lost a race with another thread for the same key
        s_order.Enqueue(key);
        while (s_order.Count > MaxCached && s_order.TryDequeue(out string? old)) s_cache.TryRemove(old, out _);
        return result;
    }

    /// <summary>Converts one evaluated frame to a frozen, cacheable drawing.</summary>
    public static DrawingImage Draw(LottieInfo info, IReadOnlyList<LottieDrawItem> items)
    {
        var group = new DrawingGroup();
        // A transparent rectangle the size of the animation fixes the drawing bounds, so the
        // poster keeps its aspect and position even when shapes do not reach the edges.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, info.Width, info.Height))));
        group.ClipGeometry = new RectangleGeometry(new Rect(0, 0, info.Width, info.Height));
        foreach (var item in items)
        {
            Geometry geo;
            // F0 selects the even-odd fill rule and F1 non-zero; items whose path data does not
            // parse are skipped rather than failing the whole frame.
            try { geo = Geometry.Parse((item.EvenOdd ? "F0 " : "F1 ") + item.PathData); }
            catch (FormatException) { continue; }
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(item.Color)) { Opacity = Math.Clamp(item.Opacity, 0, 1) };
            brush.Freeze();
            group.Children.Add(item.IsStroke
                ? new GeometryDrawing(null, new Pen(brush, item.StrokeWidth) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, geo)
                : new GeometryDrawing(brush, null, geo));
        }
        // Freezing the group and image makes them immutable, so a cached poster can be used from
        // any thread.
        group.Freeze();
        var image = new DrawingImage(group);
        image.Freeze();
        return image;
    }

    private static Brush Frozen(Brush b) { b.Freeze(); return b; }

    private static readonly Brush s_emptyFill = Frozen(new SolidColorBrush(Color.FromArgb(28, 236, 72, 153)));   // pink wash, like an empty image box
    private static readonly Brush s_badge = Frozen(new SolidColorBrush(Color.FromArgb(200, 17, 24, 39)));
}
