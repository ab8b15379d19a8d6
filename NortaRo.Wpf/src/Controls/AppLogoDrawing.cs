using System.Windows;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// NortaRo app logo: a rounded course-card with headline/paragraph strokes, a tall
/// media slab with a play dot, a tilted block, and a green spark — all editable code.
/// </summary>
public static class AppLogoDrawing
{
    // 32x32 authoring size.
    public const double Size = 32.0;

    /// <summary>
    /// Each thread gets its own cache, so Create needs no lock. A frozen drawing could cross
    /// threads anyway, but this way each thread builds its own copy once.
    /// </summary>
    [ThreadStatic] private static System.Windows.Media.Drawing? t_cached;

    /// <summary>Full-color logo drawing (frozen).</summary>
    public static System.Windows.Media.Drawing Create() => t_cached ??= Build();

    /// <summary>Convenience image source for <c>Image.Source</c>.</summary>
    public static System.Windows.Media.ImageSource CreateImage()
    {
        // A new wrapper is made on every call around the shared cached drawing. Freezing it lets
        // it be used from other threads.
        var img = new DrawingImage(Create());
        img.Freeze();
        return img;
    }

    private static System.Windows.Media.Drawing Build()
    {
        var g = new DrawingGroup();
        // A single frozen white pen is shared by every line on the card, slab and block.
        Pen pen = Pen("#FFFFFF", 1.4);
        // Transparent rect so the drawing always spans the full logo bounds.
        g.Children.Add(new GeometryDrawing(Brushes.Transparent, null,
            new RectangleGeometry(new Rect(0, 0, Size, Size))));

        // Card: blue rounded rect with headline/paragraph strokes.
        Add(g, Gradient("#6DB6FF", "#2A74D9"), Pen("#1D5BB0", 1.5),
            "F1 M5.3,7 H8.2 A1.8,1.8 0 0 1 10,8.8 V25.2 A1.8,1.8 0 0 1 8.2,27 H5.3 A1.8,1.8 0 0 1 3.5,25.2 V8.8 A1.8,1.8 0 0 1 5.3,7 Z");
        // The strokes drawn after each shape paint over its fill; order decides stacking.
        Add(g, null, pen, "M5.5,11 L8,11");
        Add(g, null, pen, "M5.5,23 L8,23");

        // Media slab.
        Add(g, Gradient("#FFC266", "#F28A0F"), Pen("#C26A00", 1.5),
            "F1 M12.8,4 H16.2 A1.8,1.8 0 0 1 18,5.8 V25.2 A1.8,1.8 0 0 1 16.2,27 H12.8 A1.8,1.8 0 0 1 11,25.2 V5.8 A1.8,1.8 0 0 1 12.8,4 Z");
        Add(g, null, pen, "M13,8.5 L16,8.5");
        // Play dot.
        Add(g, Brushes.White, null, "M12.9,15.5 A1.6,1.6 0 1 1 16.1,15.5 A1.6,1.6 0 1 1 12.9,15.5 Z");
        Add(g, null, pen, "M13,23 L16,23");

        // Assessment block.
        Add(g, Gradient("#C3A0FF", "#8453E0"), Pen("#5E33B0", 1.5),
            "F1 M19.2,9.6 L24.6,8.2 L29.4,25.4 L24,26.8 Z");
        Add(g, null, pen, "M20.6,12.6 L25.3,11.4");
        Add(g, null, pen, "M23.5,23.1 L28.2,21.9");

        // Spark.
        Add(g, Gradient("#7BDC82", "#2FA043"), Pen("#1F7A31", 0.9),
            "F1 M25.5,1.8 L26.3,4.2 L28.7,5 L26.3,5.8 L25.5,8.2 L24.7,5.8 L22.3,5 L24.7,4.2 Z");

        // Slide floor.
        Add(g, Gradient("#6B7A90", "#38455A"), Pen("#26303F", 1.2),
            "F1 M3.7,27 H28.3 A1.7,1.7 0 0 1 30,28.7 A1.7,1.7 0 0 1 28.3,30.4 H3.7 A1.7,1.7 0 0 1 2,28.7 A1.7,1.7 0 0 1 3.7,27 Z");

        // Freezing makes the cached group read-only and usable from any thread.
        g.Freeze();
        return g;
    }

    private static void Add(DrawingGroup g, Brush? fill, Pen? pen, string data)
    {
        var geo = Geometry.Parse(data);
        geo.Freeze();
        g.Children.Add(new GeometryDrawing(fill, pen, geo));
    }

    private static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    private static Brush Gradient(string top, string bottom)
    {
        // The gradient runs in relative units, so each shape fades from top to bottom across its
        // own bounds.
        var b = new LinearGradientBrush(C(top), C(bottom), new Point(0, 0), new Point(0, 1));
        b.Freeze();
        return b;
    }

    private static Pen Pen(string hex, double thickness)
    {
        var brush = new SolidColorBrush(C(hex));
        brush.Freeze();
        // Round caps and joins keep short strokes soft at this small size.
        var pen = new Pen(brush, thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round,
        };
        pen.Freeze();
        return pen;
    }
}
