/*
 * Draws small preview bitmaps for a theme: a sample slide, a palette strip, a font specimen, an
 * effect strip and a miniature of a slide layout. Most methods look up color roles through a
 * ThemeResolver and draw with pixel coordinates onto a DrawingVisual. They then pass the visual to
 * ToBitmap, which rasterizes it at 96 dpi and freezes the bitmap. Fill turns a role into a brush
 * and uses gray when the resolver returns nothing. LayoutThumbnail instead builds a WPF element
 * tree at full slide size, lays it out, and scales it into the thumbnail through a VisualBrush.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Renders theme THUMBNAILS — the placeholder slide, a color-scheme swatch sheet,
/// a font specimen, an effect strip. Thumbnails are offscreen DrawingVisuals
/// rendered to bitmaps.
/// </summary>
public static class ThemePreview
{
    private static Typeface Face(string family, bool bold = false)
        => new(new FontFamily(family), FontStyles.Normal,
            bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);

    /// <summary>
    /// Uses invariant culture, left-to-right flow and one pixel per dip, which matches the 96 dpi
    /// bitmaps that ToBitmap produces.
    /// </summary>
    private static FormattedText Text(string s, string family, double size, Brush brush, bool bold = false)
        => new(s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Face(family, bold), size, brush, 1);

    /// <summary>
    /// A role with no color becomes gray, so a missing role still shows as a visible chip instead
    /// of vanishing; alpha is carried over along with the RGB channels.
    /// </summary>
    private static Brush Fill(ThemeResolver r, string role)
    {
        var c = r.Role(role);
        return new SolidColorBrush(c is { } a ? Color.FromArgb(a.A, a.R, a.G, a.B) : Colors.Gray);
    }

    /// <summary>Render a visual offscreen at a pixel size (96 dpi).</summary>
    public static BitmapSource ToBitmap(Visual v, int w, int h)
    {
        // At 96 dpi one device-independent unit is one pixel, so the w and h used for drawing map
        // one-to-one onto bitmap pixels.
        var bmp = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(v);
        // Freezing makes the bitmap immutable, so it can be handed to other threads.
        bmp.Freeze();
        return bmp;
    }

    /// <summary>Placeholder-slide thumbnail: palette-tinted title, body block,
    /// accent bars and a button — shows color + fonts at a glance.</summary>
    public static BitmapSource ThemeThumbnail(CourseTheme theme, ThemeScheme scheme = ThemeScheme.Light, int w = 160, int h = 90)
    {
        var r = new ThemeResolver(theme, scheme);
        var v = new DrawingVisual();
        using (var dc = v.RenderOpen())
        {
            dc.DrawRectangle(Fill(r, "background"), null, new Rect(0, 0, w, h));
            var major = theme.Fonts.Major.Latin;
            var minor = theme.Fonts.Minor.Latin;
            // Text sizes follow the height: at the default h of 90 the "Aa" is 27 px and the
            // caption is 9.9 px.
            dc.DrawText(Text("Aa", major, h * 0.30, Fill(r, "text"), true), new Point(8, 4));
            dc.DrawText(Text("Title and body", minor, h * 0.11, Fill(r, "muted")), new Point(8, h * 0.40));
            dc.DrawRoundedRectangle(Fill(r, "surface"), new Pen(Fill(r, "border"), 1),
                new Rect(8, h * 0.58, w * 0.42, h * 0.30), 3, 3);
            // Lays the six accents out as a 3×2 grid: (i-1)%3 picks the column and (i-1)/3 picks
            // the row. For i=5 that is column 1, row 1, so x=0.71w and y=0.34h, which is 113.6 and
            // 30.6 at 160×90.
            for (int i = 1; i <= 6; i++)
                dc.DrawRoundedRectangle(Fill(r, "accent" + i), null,
                    new Rect(w * 0.58 + (i - 1) % 3 * (w * 0.13), h * 0.12 + (i - 1) / 3 * (h * 0.22), w * 0.11, h * 0.18), 2, 2);
            dc.DrawRoundedRectangle(Fill(r, "primary"), null, new Rect(w * 0.58, h * 0.66, w * 0.34, h * 0.20), 4, 4);
            dc.DrawText(Text("Button", minor, h * 0.10, Fill(r, "onprimary")), new Point(w * 0.64, h * 0.69));
            // The half-pixel offset and the size reduced by one put the 1 px border on pixel
            // centres inside the bitmap; drawing it last keeps it on top.
            dc.DrawRectangle(null, new Pen(Fill(r, "border"), 1), new Rect(0.5, 0.5, w - 1, h - 1));
        }
        return ToBitmap(v, w, h);
    }

    /// <summary>Color-scheme swatch sheet — a text bar over the six accent chips.</summary>
    public static BitmapSource PaletteThumbnail(ColorScheme colors, ColorMap map, int w = 120, int h = 40)
    {
        // The resolver works on a temporary theme that holds clones of the scheme and map, not the
        // caller's instances.
        var r = new ThemeResolver(new CourseTheme { Colors = colors.Clone(), Map = map.Clone() });
        var v = new DrawingVisual();
        using (var dc = v.RenderOpen())
        {
            dc.DrawRectangle(Fill(r, "background"), null, new Rect(0, 0, w, h));
            dc.DrawRectangle(Fill(r, "text"), null, new Rect(4, 4, w - 8, h * 0.22));
            // Splits the inner width into six cells, each chip 2 px narrower than its cell to
            // leave a gap. At w=120 a cell is 18.67 px and the chips span x 4 to 116.
            double cell = (w - 8) / 6.0;
            for (int i = 1; i <= 6; i++)
                dc.DrawRectangle(Fill(r, "accent" + i), null, new Rect(4 + (i - 1) * cell, h * 0.35, cell - 2, h * 0.55));
            dc.DrawRectangle(null, new Pen(Fill(r, "border"), 1), new Rect(0.5, 0.5, w - 1, h - 1));
        }
        return ToBitmap(v, w, h);
    }

    /// <summary>Font specimen — the major and minor faces in sample.</summary>
    public static BitmapSource FontThumbnail(FontScheme fonts, int w = 120, int h = 40)
    {
        var v = new DrawingVisual();
        using (var dc = v.RenderOpen())
        {
            // Only the fonts are shown, so the background and text use fixed neutral colors
            // instead of theme roles.
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
            dc.DrawText(Text("Aa", fonts.Major.Latin, 22, Brushes.Black, true), new Point(6, 2));
            dc.DrawText(Text("Aa", fonts.Minor.Latin, 16, Brushes.DimGray), new Point(52, 8));
            // The caption names the major family but renders it in the minor font at 8 px, 12 px
            // above the bottom edge.
            dc.DrawText(Text(fonts.Major.Latin, fonts.Minor.Latin, 8, Brushes.Gray), new Point(6, h - 12));
            dc.DrawRectangle(null, new Pen(Brushes.LightGray, 1), new Rect(0.5, 0.5, w - 1, h - 1));
        }
        return ToBitmap(v, w, h);
    }

    /// <summary>Effect-strip specimen — three swatches at increasing effect level on
    /// the theme background.</summary>
    public static BitmapSource EffectThumbnail(FormatScheme formats, CourseTheme theme, int w = 120, int h = 40)
    {
        var r = new ThemeResolver(theme);
        var v = new DrawingVisual();
        using (var dc = v.RenderOpen())
        {
            dc.DrawRectangle(Fill(r, "background"), null, new Rect(0, 0, w, h));
            // Three cells with 4 px gaps: at w=120 each cell is 34.67 px and the boxes start at x
            // 4, 42.67 and 81.33.
            double cell = (w - 16) / 3.0;
            // Caps the strip at three boxes and at the number of fill styles, so a scheme with
            // fewer fills draws fewer boxes, and with none only the background is drawn.
            for (int level = 0; level < 3 && level < formats.FillStyles.Count; level++)
            {
                // Style levels are 1-based, while the loop counts from 0.
                var resolved = formats.Resolve(new ShapeStyle
                {
                    FillLevel = level + 1,
                    LineLevel = level + 1,
                    EffectLevel = level + 1,
                    ColorRole = "accent1",
                });
                var fillCss = r.ResolveFill(resolved.Fill);
                // A fill that resolves but does not parse falls back to accent1; the next line
                // then turns a fill that did not resolve into transparent.
                var fill = fillCss != null && Rgba.TryParse(fillCss, out var fc)
                    ? (Brush)new SolidColorBrush(Color.FromArgb(fc.A, fc.R, fc.G, fc.B))
                    : Fill(r, "accent1");
                if (fillCss == null) fill = Brushes.Transparent;
                var strokeCss = r.ResolveColor(resolved.Stroke);
                // A pen is drawn only if the stroke color resolves and parses and the width is
                // positive; the width is capped at 3 so a heavy line does not swamp the small box.
                Pen? pen = strokeCss != null && Rgba.TryParse(strokeCss, out var sc) && resolved.StrokeWidth > 0
                    ? new Pen(new SolidColorBrush(Color.FromArgb(sc.A, sc.R, sc.G, sc.B)), Math.Min(3, resolved.StrokeWidth))
                    : null;
                // Boxes start 6 px down and are h-14 tall, which is 26 px at h=40.
                var box = new Rect(4 + level * (cell + 4), 6, cell, h - 14);
                // Approximate the shadow with a faint drop.
                if (resolved.ShadowCss != null)
                    dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)), null,
                        new Rect(box.X + 1, box.Y + 3, box.Width, box.Height), resolved.CornerRadius, resolved.CornerRadius);
                // The corner radius is capped at 10 so a large radius does not turn the small box
                // into a pill.
                dc.DrawRoundedRectangle(fill, pen, box, Math.Min(10, resolved.CornerRadius), Math.Min(10, resolved.CornerRadius));
            }
        }
        return ToBitmap(v, w, h);
    }

    /// <summary>
    /// The placeholder gallery thumbnail for a slide LAYOUT: for a skeleton-driven layout
    /// its rendered skeleton; otherwise the background, master decorations, the layout's
    /// decorations and its visible placeholders.
    /// </summary>
    public static BitmapSource LayoutThumbnail(Project project, SlideMaster master, SlideLayout layout, int w = 120, int h = 68)
    {
        // Uses the theme that the master's ThemeId points to, or the project's primary theme when
        // the library has no match; both branches render with this view.
        var theme = ThemeView.Build(project.ThemeLibrary.Find(master.ThemeId)
            ?? ProjectThemes.Primary(project));
        // The sheet is measured in slide units; it is scaled down to thumbnail pixels only at the
        // end.
        var sheet = new Size(project.SlideWidth, project.SlideHeight);
        FrameworkElement root;
        // A responsive layout with a skeleton is drawn by rendering a clone of the skeleton, with
        // new ids, as the only object of a throwaway slide, inside a throwaway project with one
        // scene. This gives the renderer the slide-in-project structure it needs without adding
        // anything to the real project.
        if (layout.Mode == SlideLayoutMode.Responsive && layout.Skeleton != null)
        {
            var probe = new Slide { Mode = SlideLayoutMode.Responsive, HeightMode = SlideHeightMode.Content };
            probe.BaseLayer.Objects.Add(ModelCloner.CloneObject(layout.Skeleton, newIds: true));
            var probeProject = new Project { SlideWidth = project.SlideWidth, SlideHeight = project.SlideHeight, Responsive = project.Responsive, Theme = theme };
            probeProject.Scenes.Add(new Scene { Name = "t" });
            probeProject.Scenes[0].Slides.Add(probe);
            root = SlideRenderer.Render(probe, new RenderContext
            {
                Project = probeProject, Theme = theme,
                ShowContainerOutlines = true, MeasureText = false, Breakpoint = Breakpoint.Desktop,
            });
            // The sheet takes the rendered width, and its height is at least the slide height:
            // taller content grows the sheet, while shorter content keeps the slide height.
            sheet = new Size(root.Width, Math.Max(root.Height, sheet.Height));
        }
        else
        {
            var canvas = new Canvas { Width = sheet.Width, Height = sheet.Height, ClipToBounds = true };
            // Background precedence is layout, then master, then the "@background" role; if no
            // brush results, white is used.
            canvas.Background = WpfColors.ToBrush(layout.Background ?? master.Background ?? "@background", theme)
                ?? Brushes.White;
            var ctx = new RenderContext { Project = project, Theme = theme, MeasureText = false };
            // The layout's real decoration stack — master decorations (behind everything) then layout
            // decorations in order — rendered through the shared pipeline.
            System.Collections.ObjectModel.ObservableCollection<SlideObject> structural = master.Decorations;
            // Master decorations come first; because a Canvas paints children in the order they
            // are added, they end up behind the layout's own decorations.
            var objects = structural.Concat(layout.Decorations);
            foreach (var o in objects)
            {
                // Each object is resolved through the property cascade, built at its resolved
                // size, skipped when no visual is produced, and placed by ApplyFrame at its
                // resolved position.
                var props = PropertyCascade.Resolve(o);
                var element = SlideRenderer.CreateVisual(o, props, props.Width, props.Height, ctx, null, null, null);
                if (element == null) continue;
                SlideRenderer.ApplyFrame(element, new Rect(props.X, props.Y, props.Width, props.Height), props, o, ghostHidden: false);
                canvas.Children.Add(element);
            }
            // A semi-transparent color (alpha 150) shared by the placeholder outlines and prompts;
            // the outline fill uses the same RGB at alpha 22.
            var pink = new SolidColorBrush(Color.FromArgb(150, 99, 102, 241));
            // The layout's own visible placeholders: a dashed outline with the name as prompt.
            foreach (var ph in layout.Placeholders.Where(p => p.Visible && p.Template != null))
            {
                var tmpl = ph.Template!;
                var outline = new Rectangle { Width = tmpl.Width, Height = tmpl.Height, Stroke = pink, StrokeThickness = 3,
                    StrokeDashArray = new DoubleCollection { 4, 3 }, Fill = new SolidColorBrush(Color.FromArgb(22, 99, 102, 241)) };
                Canvas.SetLeft(outline, tmpl.X);
                Canvas.SetTop(outline, tmpl.Y);
                canvas.Children.Add(outline);
                // The prompt is limited to the template's width and trimmed with an ellipsis; the
                // 28 px font is in slide units and shrinks with the final scale.
                var prompt = new TextBlock { Text = ph.Name, FontSize = 28, Foreground = pink, Width = tmpl.Width,
                    TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(8) };
                Canvas.SetLeft(prompt, tmpl.X);
                Canvas.SetTop(prompt, tmpl.Y);
                canvas.Children.Add(prompt);
            }
            root = canvas;
        }
        // The tree is detached from any window, so measuring and arranging it here gives it a
        // layout before the VisualBrush paints it.
        root.Measure(sheet);
        root.Arrange(new Rect(sheet));
        // Uniform scale by the tighter axis keeps the aspect ratio. For a 1280×720 sheet into
        // 120×68 the scale is min(0.09375, 0.0944) = 0.09375, giving 120×67.5 with a white strip
        // left over.
        var scale = Math.Min(w / sheet.Width, h / sheet.Height);
        var v = new DrawingVisual();
        using (var dc = v.RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
            dc.PushTransform(new ScaleTransform(scale, scale));
            // The brush is not stretched and is pinned to the top-left, so the sheet-sized
            // rectangle shows the tree at 1:1 in slide units before the scale is applied.
            dc.DrawRectangle(new VisualBrush(root) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, new Rect(sheet));
            // Popping the scale before the border draws the border at pixel size instead of
            // scaling it down.
            dc.Pop();
            dc.DrawRectangle(null, new Pen(Brushes.LightGray, 1), new Rect(0.5, 0.5, w - 1, h - 1));
        }
        return ToBitmap(v, w, h);
    }

}
