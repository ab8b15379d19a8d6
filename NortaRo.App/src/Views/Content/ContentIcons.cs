using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Shapes.Icons;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views.Content;

/// <summary>
/// Icons for the Level 3 Insert > Content galleries.
///
/// Every icon is a glyph stroked in the accent colour, drawn on the
/// 24-design-unit grid through the shared icon catalog (<see cref="IconOutline"/>)
/// and rendered by the same pipeline as the shape icons.
/// </summary>
public static class ContentIcons
{
    // The 24-unit icon grid is rendered at 32 device-independent pixels.
    private const double Size = 32.0;

    /// <summary>Accent stroke colour (medium blue, #2A74D9).</summary>
    private const string AccentColor = "#2A74D9";

    /// <summary>2 units on the 24-unit grid - the design system's glyph stroke width.</summary>
    private const double StrokeInGrid = 2.0;

    /// <summary>
    /// Resource keys mapped to icon catalog names: a tile binds to
    /// <c>ContentIcon.&lt;id&gt;</c>.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Map =
        new Dictionary<string, string>
        {
            ["ContentIcon.Icons"]      = "shapes",       // Shape groups
            ["ContentIcon.Character"]  = "person-standing",       // People
            ["ContentIcon.Equation"]   = "sigma",           // Equations
            ["ContentIcon.Diagram"]    = "git-branch",        // Diagrams

            ["ContentIcon.Diagram.ProcessHorizontal"] = "arrow-right",
            ["ContentIcon.Diagram.ProcessVertical"] = "arrow-down",
            ["ContentIcon.Diagram.ProcessChevron"] = "chevrons-right",
            ["ContentIcon.Diagram.Cycle"] = "refresh-cw",
            ["ContentIcon.Diagram.Hierarchy"] = "git-branch",
            ["ContentIcon.Diagram.ListBulleted"] = "list",
            ["ContentIcon.Diagram.ListCards"] = "layout-dashboard",
            ["ContentIcon.Diagram.Timeline"] = "route",
            ["ContentIcon.Diagram.Pyramid"] = "triangle-alert",
            ["ContentIcon.Diagram.Venn"] = "circle-dot",
            ["ContentIcon.Diagram.Matrix"] = "layout-grid",

            ["ContentIcon.ReplaceMedia"] = "refresh-cw",          // Replace Media
            ["ContentIcon.ReplaceFont"] = "type",   // Replace Font
            ["ContentIcon.ExportImages"] = "images",   // Export Images
            ["ContentIcon.ExportDocument"] = "file-text",   // Export Transcript
            ["ContentIcon.ExportVideo"] = "film",  // Export Video
            ["ContentIcon.Tools"] = "wrench",   // Language & Tools
        };

    /// <summary>The full resource dictionary for the window XAML to merge.</summary>
    public static ResourceDictionary CreateResources()
    {
        // A fresh dictionary on every call, so each caller gets its own frozen images; keys that
        // share an icon id, such as Cycle and ReplaceMedia, still build separate images.
        var resources = new ResourceDictionary();
        foreach (var (key, iconId) in Map)
            resources[key] = Create(iconId);
        return resources;
    }

    /// <summary>
    /// Builds the action icon: the glyph for <paramref name="iconId"/> stroked in
    /// the accent colour. The icon is designed on the 24-unit grid and rendered
    /// at <see cref="Size"/>.
    /// </summary>
    public static DrawingImage Create(string iconId)
    {
        // The glyph comes from the shared catalog, so the id must be a name that catalog knows.
        IconDefinition icon = IconOutline.Resolve(iconId);
        // The stroke width is in grid units because the pen is scaled with the glyph below: 2
        // units at 32/24 give about 2.67 pixels on screen.
        var accent = new Pen(new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(AccentColor)), StrokeInGrid)
        {
            // Round caps and joins keep short strokes and sharp corners from looking clipped once
            // they are scaled up.
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round,
        };
        // Freezing lets the pen be shared by frozen drawings and read off the UI thread.
        accent.Freeze();

        var glyph = new GeometryDrawing(null, accent,
            ShapeVisuals.ToGeometry(IconOutline.Native(icon)));

        var moved = new DrawingGroup();
        // The transparent 24x24 square fills the whole cell, so clicks land on empty areas of the
        // icon and every glyph keeps the same bounds whatever its shape.
        moved.Children.Add(new GeometryDrawing(Brushes.Transparent, null,
            new RectangleGeometry(new Rect(0, 0, 24, 24))));   // hit target
        moved.Children.Add(glyph);
        // This maps the 24-unit grid onto Size: 24 × 32/24 = 32 pixels.
        moved.Transform = new ScaleTransform(Size / 24.0, Size / 24.0);

        // The outer clip at Size cuts off round caps or strokes that overhang the grid edge, so
        // the image never grows past 32x32.
        var group = new DrawingGroup
        {
            ClipGeometry = new RectangleGeometry(new Rect(0, 0, Size, Size)),
        };
        group.Children.Add(moved);
        group.Freeze();

        // Freezing the group and image lets a single instance back every tile bound to the same
        // resource key.
        var image = new DrawingImage(group);
        image.Freeze();
        return image;
    }
}
