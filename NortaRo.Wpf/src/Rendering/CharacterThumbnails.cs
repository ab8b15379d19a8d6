using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Characters;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Cropped bitmaps for native image controls. A list can ask for dozens of crops, so each crop is
/// drawn once from the prepared Open Peeps geometry into a frozen source that Image can cache and
/// scroll. A bounded most-recently-used cache keeps the drawn crops.
/// </summary>
public static class CharacterThumbnails
{
    /// <summary>
    /// Logical size in device-independent units; the bitmap is drawn at Dpi, so its pixel size is
    /// larger.
    /// </summary>
    public const int Width = 92;
    public const int Height = 100;
    /// <summary>
    /// At 144 dpi a 92×100 crop becomes a 138×150 pixel bitmap (1.5 times the 96 dpi units).
    /// </summary>
    private const double Dpi = 144;
    private const int MaxCached = 600;

    /// <summary>
    /// The dictionary and the list hold the same entries: the dictionary finds a node, the list
    /// keeps use order with the newest first.
    /// </summary>
    private static readonly Dictionary<(CharacterLook, CharacterThumbnailCrop),
        LinkedListNode<KeyValuePair<(CharacterLook, CharacterThumbnailCrop), ImageSource>>> s_cache = new();

    private static readonly LinkedList<KeyValuePair<(CharacterLook, CharacterThumbnailCrop), ImageSource>> s_recent = new();

    /// <summary>How many crops have been drawn rather than served from the cache.</summary>
    public static int DrawCount { get; private set; }

    /// <summary>The cached crop, if any, marked as most recently used.</summary>
    public static ImageSource? TryGet(CharacterLook look, CharacterThumbnailCrop crop)
    {
        // A hit moves its node to the front so the eviction in Get drops the least recently used
        // entry, not the oldest inserted one.
        if (!s_cache.TryGetValue((look, crop), out var node)) return null;
        s_recent.Remove(node);
        s_recent.AddFirst(node);
        return node.Value.Value;
    }

    /// <summary>The crop from the cache, or drawn and cached; the least recently used one is dropped.</summary>
    public static ImageSource Get(CharacterLook look, CharacterThumbnailCrop crop)
    {
        if (TryGet(look, crop) is { } cached) return cached;

        var bitmap = Draw(look, crop, OpenPeeps.Default);
        // The new entry goes first; when the count passes MaxCached only one entry is evicted, so
        // the cache never holds more than MaxCached.
        var node = s_recent.AddFirst(
            new KeyValuePair<(CharacterLook, CharacterThumbnailCrop), ImageSource>((look, crop), bitmap));
        s_cache[(look, crop)] = node;
        if (s_cache.Count > MaxCached && s_recent.Last is { } oldest)
        {
            // The key is removed from the dictionary before its node leaves the list, while
            // oldest.Value can still be read.
            s_cache.Remove(oldest.Value.Key);
            s_recent.RemoveLast();
        }
        return bitmap;
    }

    private static BitmapSource Draw(CharacterLook look, CharacterThumbnailCrop crop, OpenPeeps library)
    {
        // This counts every draw, including crops that are drawn again after being evicted.
        DrawCount++;
        // Any crop other than Full drops the body parts, so its bounds cover only the remaining
        // parts.
        var parts = library.Compose(look)
            .Where(p => crop == CharacterThumbnailCrop.Full || p.Part.Slot != CharacterSlot.Body)
            .ToList();

        var (frameW, frameH) = library.FrameSize(look);
        var bounds = crop == CharacterThumbnailCrop.Full ? new Rect(0, 0, frameW, frameH) : BoundsOf(parts);
        // When no part has usable geometry the crop falls back to the whole frame, so the scale
        // below never divides by a zero size.
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            bounds = new Rect(0, 0, frameW, frameH);
        // The head crop gets 4% extra on each side so strokes at the edge are not cut by the clip.
        if (crop == CharacterThumbnailCrop.Head)
            bounds.Inflate(bounds.Width * 0.04, bounds.Height * 0.04);

        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // Fit the crop uniformly and centre it in the thumbnail.
            double scale = System.Math.Min(Width / bounds.Width, Height / bounds.Height);
            // The pushes apply from the outside in, so points are offset by -bounds first, then
            // scaled, then centred; e.g. bounds 46×100 give scale 1 and a left margin of 23.
            dc.PushTransform(new TranslateTransform((Width - bounds.Width * scale) / 2, (Height - bounds.Height * scale) / 2));
            dc.PushTransform(new ScaleTransform(scale, scale));
            dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
            // The clip is in frame coordinates because it is pushed after the offset by -bounds.
            dc.PushClip(new RectangleGeometry(bounds));
            foreach (var placed in parts)
            {
                dc.PushTransform(new TranslateTransform(placed.X, placed.Y));
                foreach (var path in placed.Part.Paths)
                {
                    if (CharacterVisuals.GeometryOf(path.Data) is { } geometry)
                        dc.DrawGeometry(CharacterVisuals.BrushOf(OpenPeeps.ColorOf(placed.Part, path, look)), null, geometry);
                }
                // Pops the part offset so the next part starts from the frame's origin again.
                dc.Pop();
            }
            // There are four pops, one for each push made before the loop: the clip and the three
            // transforms.
            dc.Pop();
            dc.Pop();
            dc.Pop();
            dc.Pop();
        }

        var bitmap = new RenderTargetBitmap(
            (int)System.Math.Ceiling(Width * Dpi / 96), (int)System.Math.Ceiling(Height * Dpi / 96),
            Dpi, Dpi, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Frozen so the bitmap can be shared by every Image that shows this crop and reused from
        // the cache.
        bitmap.Freeze();
        return bitmap;
    }

    private static Rect BoundsOf(IEnumerable<PlacedPeepPart> placed)
    {
        // Starts at Rect.Empty, so if nothing is unioned the result stays empty and Draw falls
        // back to the frame.
        var bounds = Rect.Empty;
        foreach (var part in placed)
        {
            foreach (var path in part.Part.Paths)
            {
                if (CharacterVisuals.GeometryOf(path.Data) is { } geometry && !geometry.Bounds.IsEmpty)
                    bounds.Union(Rect.Offset(geometry.Bounds, part.X, part.Y));
            }
        }
        return bounds;
    }
}
