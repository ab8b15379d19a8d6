using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Export;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Export;

/// <summary>Renders the slide frames for a follow-the-cursor presentation.</summary>
///
/// <remarks>
/// The tool's rendering engine (<see cref="SlideImageExporter"/>) draws whatever is on the
/// slide into a bitmap. A follow-cursor presentation is therefore produced the same way: the
/// slide is drawn with the pointer and its ring hidden, so the slide itself carries all the
/// constant objects; that image is the still, and the time it spans is cut at exactly the
/// moments the animation needs. For each piece the pointer (and the click ring while it is in
/// flight) is drawn over the still, and the result is encoded. There is no per-still cache:
/// a cache held through the whole render can exhaust memory on a long presentation.
/// </remarks>
public static class CursorFrames
{
    /// <summary>The orange <c>#f97316</c> fill of the click ring, at its 15% opacity.</summary>
    private static readonly Brush s_ringFill = Freeze(new SolidColorBrush(Color.FromArgb(0x26, 0xf9, 0x73, 0x16)));

    private static readonly Pen s_ringPen = Freeze(new Pen(Freeze(new SolidColorBrush(Color.FromRgb(0xf9, 0x73, 0x16))), 3));

    /// <summary>Renders every bitmap one slide's cursor presentation is made of.</summary>
    /// <param name="track">The slide's authored animation (<see cref="VideoCursorTrack"/>).</param>
    /// <param name="project">The project the slide belongs to.</param>
    /// <param name="assetPath">Resolves an asset's media file.</param>
    /// <param name="options">The course video's options (output size and frame rate).</param>
    /// <param name="slideSeconds">The slide's on-screen duration.</param>
    /// <param name="folder">The working folder the still frames are written to.</param>
    /// <param name="prefix">Filename prefix, unique across slides and presentations.</param>
    /// <param name="frames">The list each frame is appended to, with the seconds it is shown for.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The size, in pixels, of the rendered background — the space the pointer moves over.</returns>
    public static (int Width, int Height) Render(VideoCursorTrack track, Project project,
        Func<Asset, string?> assetPath, CourseVideoOptions options, double slideSeconds,
        string folder, string prefix, List<(string Path, double Seconds)> frames,
        CancellationToken ct)
    {
        // The slide's objects are mutated temporarily by RenderWithout, so the slide must not be
        // rendered elsewhere at the same time.
        var slide = track.Slide;

        // The pointer's own drawing — and its ring, which exists only while the pointer is
        // clicking — are not slide content: they are drawn over whatever the slide
        // looks like at that moment.
        var hide = new List<SlideObject> { track.Pointer };
        // The ring is hidden only when the track has one, because a track with no ring never draws
        // a click circle.
        if (track.Ring is not null)
            hide.Add(track.Ring);

        // Objects whose entrance starts at or after the pointer's arrival are held back
        // until the pointer has arrived, so each entrance is seen.
        var due = slide.BaseLayer.AllObjects()
            .Where(o => !hide.Contains(o)
                     && o.Timeline.Start > 0.001
                     && o.Timeline.Start >= track.Arrival - 0.001)
            .ToList();

        // The slide with the pointer and its ring hidden.
        var background = RenderWithout(slide, project, assetPath, options, hide);
        // The slide with the held-back entrances hidden as well, when there are any;
        // otherwise it is the same image.
        var atRest = due.Count == 0
            ? background
            : RenderWithout(slide, project, assetPath, options, hide.Concat(due).ToList());

        // The pointer moves over the background at authored-point scale.
        var baseScale = (double)background.PixelWidth / project.SlideWidth;
        var drawing = PointerDrawing(track.Pointer);
        var frame = 0;
        // The cap of 900 passed to Pieces limits how the slide's time is split at the given fps.
        // Each piece becomes one PNG, shown for its duration.
        foreach (var (start, duration, isStill) in track.Pieces(slideSeconds, options.Fps, 900))
        {
            ct.ThrowIfCancellationRequested();

            // Before the pointer has arrived the held-back entrances are not shown yet.
            var sample = isStill ? start : start + 1e-6;
            // A still is sampled at its start, while a moving piece is sampled just after its
            // start. Any frame sampled before the arrival (within 1e-6) uses atRest, so held-back
            // entrances stay hidden until the pointer lands.
            var bitmap = Compose(sample < track.Arrival - 1e-6 ? atRest : background, track, drawing, baseScale, sample);
            // ++frame numbers the files from 0001 upward, so the D4 names sort in playback order
            // up to 9999 frames per prefix.
            var path = Path.Combine(folder, $"{prefix}-{++frame:D4}.png");
            File.WriteAllBytes(path, SlideImageExporter.Encode(bitmap, ImageFormat.Png));
            frames.Add((path, duration));
        }

        return (background.PixelWidth, background.PixelHeight);
    }

    /// <summary>The slide drawn with <paramref name="hidden"/> invisible.</summary>
    private static BitmapSource RenderWithout(Slide slide, Project project,
        Func<Asset, string?> assetPath, CourseVideoOptions options,
        IReadOnlyList<SlideObject> hidden)
    {
        // Opacities are saved up front so that the finally block can restore every hidden object,
        // even when rendering throws, and the shared slide model is not left altered.
        var saved = hidden.Select(o => o.Opacity).ToList();
        try
        {
            foreach (var o in hidden)
                o.Opacity = 0;

            return SlideImageExporter.Render(slide, project, assetPath,
                breakpoint: default, scale: 1.0, targetWidth: options.EffectiveWidth,
                opaque: true);
        }
        finally
        {
            // Restoring by index relies on saved having been built from the same list in the same
            // order.
            for (var i = 0; i < hidden.Count; i++)
                hidden[i].Opacity = saved[i];
        }
    }

    /// <summary>
    /// The pointer's own drawing, in slide-unit space with its top-left at the origin: the
    /// authored vector shape, filled and stroked as authored.
    /// </summary>
    private static Drawing PointerDrawing(SlideObject pointer)
    {
        // The cast assumes the pointer is a ShapeObject with a freeform outline. Any other object
        // type throws an InvalidCastException here.
        var shape = (ShapeObject)pointer;
        var outline = shape.Freeform;
        // The parsed geometry is cloned so that its Transform can be set before the drawing is
        // frozen.
        var geometry = Geometry.Parse(outline.D).Clone();
        // The path is scaled from its authored outline size to the pointer's size. For example, a
        // 20-unit outline on a 40-unit pointer is scaled by 2.
        geometry.Transform = new ScaleTransform(pointer.Width / outline.Width, pointer.Height / outline.Height);

        var drawing = new GeometryDrawing(
            Brush(shape.Fill, Brushes.White),
            new Pen(Brush(shape.Stroke, Brushes.Black), Math.Max(0.5, shape.StrokeWidth))
            {
                LineJoin = PenLineJoin.Round,
            },
            geometry);
        // Freezing the drawing lets it be reused for every frame without being copied.
        drawing.Freeze();
        return drawing;
    }

    /// <summary>A colour from an authored hex string, or the fallback when there is none.</summary>
    private static Brush Brush(string? color, Brush fallback)
    {
        try
        {
            // Blank, unparsable or non-colour strings all fall back to the given brush.
            // ConvertFromString reports a bad format by throwing FormatException.
            if (!string.IsNullOrWhiteSpace(color)
                && ColorConverter.ConvertFromString(color) is Color authored)
            {
                var brush = new SolidColorBrush(authored);
                brush.Freeze();
                return brush;
            }
        }
        catch (FormatException) { }

        return fallback;
    }

    private static T Freeze<T>(T f) where T : Freezable
    {
        f.Freeze();
        return f;
    }

    /// <summary>
    /// One frame: the background with the click ring (when one is in flight) and the pointer
    /// at <paramref name="seconds"/>.
    /// </summary>
    public static BitmapSource Compose(BitmapSource background, VideoCursorTrack track, Drawing pointer,
        double scale, double seconds)
    {
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            context.DrawImage(background, new Rect(0, 0, background.PixelWidth, background.PixelHeight));
            // Everything drawn after this push is in slide units. The final Pop undoes this push,
            // so the pushes and pops must stay paired.
            context.PushTransform(new ScaleTransform(scale, scale));

            if (track.ClickProgress(seconds) is { } click && track.Ring is { } ring)
            {
                var (scaleFactor, alpha) = VideoCursorTrack.RingLook(click);
                // When the track has a path, the ring is centred on the tip at arrival. Otherwise
                // it is centred on the ring object's own bounds.
                var (tipX, tipY) = track.Path is null ? (ring.X + ring.Width / 2, ring.Y + ring.Height / 2) : track.TipAt(track.Arrival);
                context.PushOpacity(alpha);
                context.DrawEllipse(s_ringFill, s_ringPen, new Point(tipX, tipY), ring.Width / 2 * scaleFactor, ring.Height / 2 * scaleFactor);
                context.Pop();
            }

            var (x, y) = track.TopLeftAt(seconds);
            context.PushTransform(new TranslateTransform(x, y));
            context.DrawDrawing(pointer);
            context.Pop();

            context.Pop();
        }

        // The bitmap is created at 96 DPI, so one device-independent unit is one pixel and the
        // output matches the background's pixel size.
        var bitmap = new RenderTargetBitmap(background.PixelWidth, background.PixelHeight,
            96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }
}
