using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;
using Serilog;

namespace NortaRo.App.Services;

/// <summary>
/// Draws ONE object in ONE named state to a small bitmap, through the same scene and renderer the
/// slide canvas uses, together with the state members that belong to it.
/// </summary>
public static class StateThumbnailRenderer
{
    /// Thumbnail box — small, because the grid shows one per state.
    public const int MaxWidth = 140;
    public const int MaxHeight = 84;

    /// <summary>
    /// Renders <paramref name="obj"/> as it is shown while <paramref name="stateName"/> is active.
    ///
    /// <para><paramref name="assetPath"/> resolves an asset to a path on disk.</para>
    ///
    /// <para>Returns null when the state has nothing to draw or the bitmap cannot be made.</para>
    /// </summary>
    public static BitmapSource? Render(Project project, Slide slide, SlideObject obj,
                                       string? stateName, Func<Asset, string?>? assetPath)
    {
        // Null and "Normal" in any case both mean the base appearance and become a null active
        // state.
        var active = stateName is null || string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase)
            ? null : stateName;

        // The theme the slide is drawn with.
        var theme = ThemeView.ForSlide(project, slide);
        var ctx = new RenderContext
        {
            Project = project,
            AssetPath = assetPath,
            // No design-time chrome: an outline around a design cannot be part of the design.
            ShowContainerOutlines = false,
            GhostHiddenObjects = false,
        }.WithTheme(theme);

        try
        {
            using var draw = Model3DVisuals.StaticScope();

            var (props, rect, arrowParent, arrowScroll, arrowSiblings) = Layout(project, slide, obj, active, theme);
            // A zero-size object gives no bitmap rather than an empty image.
            if (rect.Width < 1 || rect.Height < 1) return null;

            var visual = SlideRenderer.CreateVisual(obj, props, rect.Width, rect.Height, ctx, active, arrowParent, arrowScroll);
            if (visual is null) return null;

            // The frame covers the object and every member drawn with it.
            var union = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            // Members placed left of or above the object make the union start before it; the
            // offsets below use this new origin.
            foreach (var node in arrowSiblings)
                union.Union(node.Rect);
            // Positions are shifted so the union's top-left is 0,0 on the canvas; the object at
            // 50,40 in a union starting at 30,40 is drawn at 20,0.
            SlideRenderer.ApplyFrame(visual, new Rect(rect.X - union.X, rect.Y - union.Y, rect.Width, rect.Height), props, obj, false, theme, active);

            if (string.Equals(active, "Hidden", StringComparison.OrdinalIgnoreCase))
            {
                // Hidden is not absence: the designer needs to see what they drew, so it is shown faded.
                ((UIElement)visual).Opacity *= 0.35;
            }

            var visuals = new List<UIElement> { (UIElement)visual };
            foreach (var node in arrowSiblings)
            {
                // Members with no area are skipped, like the object itself above.
                if (node.Rect.Width < 1 || node.Rect.Height < 1) continue;

                var element = SlideRenderer.CreateVisual(node.Object, node.Props, node.Rect.Width, node.Rect.Height, ctx, node.State, node.Parent, node.Scroll);
                if (element is null) continue;
                SlideRenderer.ApplyFrame(element, new Rect(node.Rect.X - union.X, node.Rect.Y - union.Y, node.Rect.Width, node.Rect.Height),
                           node.Props, node.Object, false, theme, node.State);
                visuals.Add(element);
            }

            // From here the frame is the union, so the thumbnail is sized to the object plus its
            // members.
            rect = union;

            // Fits the union into 140×84 while keeping its aspect and never enlarging more than
            // 2×: a 700×300 union scales by min(0.2, 0.28) = 0.2, giving 140×60; a 20×10 one stops
            // at 2, giving 40×20.
            var scale = Math.Min(2.0, Math.Min(MaxWidth / rect.Width, MaxHeight / rect.Height));
            // Ceiling keeps the last partial pixel, and the minimum of 1 keeps the bitmap
            // constructor from getting a zero size.
            var bitmapWidth = Math.Max(1, (int)Math.Ceiling(rect.Width * scale));
            var bitmapHeight = Math.Max(1, (int)Math.Ceiling(rect.Height * scale));

            var stage = new Canvas { Width = rect.Width, Height = rect.Height, LayoutTransform = new ScaleTransform(scale, scale) };
            foreach (var element in visuals) stage.Children.Add(element);

            // Clip: anything overhanging belongs inside the frame.
            var host = new Border { Child = stage, Width = bitmapWidth, Height = bitmapHeight, ClipToBounds = true };

            // Measure/Arrange is required: RenderTargetBitmap.Render of an unarranged visual produces
            // the requested size of blank.
            host.Measure(new Size(bitmapWidth, bitmapHeight));
            host.Arrange(new Rect(0, 0, bitmapWidth, bitmapHeight));
            host.UpdateLayout();

            // 96 DPI makes one device-independent unit one pixel, so the bitmap is exactly
            // bitmapWidth×bitmapHeight.
            var bitmap = new RenderTargetBitmap(bitmapWidth, bitmapHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(host);
            // Frozen so the bitmap can be used from other threads and holds no further changes.
            bitmap.Freeze();
            return bitmap;
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or IOException or COMException)
        {
            // COMException is included because a bitmap comes from the COM imaging decoder.
            Log.Warning(ex, "State thumbnail render failed");
            return null;
        }
    }

    /// <summary>
    /// Resolves the object's properties and the state members drawn with it, as the slide scene lays
    /// them out. When the object is not in the scene it is resolved on its own, at the origin.
    /// </summary>
    private static (ResolvedProps Props, Rect Rect, ContainerObject? ArrowParent, ScrollExtent? ArrowScroll,
        IReadOnlyList<SceneNode> Siblings) Layout(Project project, Slide? slide, SlideObject obj, string? active, Theme theme)
    {
        // Only the layer holding the object is built, with the object in the requested state and
        // everything else in its initial state.
        if (slide is not null && slide.AllLayers().FirstOrDefault(l => l.AllObjects().Contains(obj)) is { } layer)
        {
            // Filled in by Build; only the returned nodes are used here.
            var sceneSize = default(Size);
            var arrowNodes = SlideScene.Build(slide, new SlideScene.Options
            {
                Project = project,
                LayerFilter = l => ReferenceEquals(l, layer),
                IncludeEditorHidden = true,
                StateFor = o => ReferenceEquals(o, obj) ? active : SlideScene.InitialStateOf(o),
                Measurer = new WpfContentMeasurer(theme, id =>
                {
                    var a = project.FindAsset(id);
                    // Assets without positive pixel sizes report no size, so the measurer does not
                    // lay out against a zero dimension.
                    return a is null || a.PixelWidth <= 0 || a.PixelHeight <= 0 ? null : (a.PixelWidth, a.PixelHeight);
                }),
            }, out sceneSize);
            var node = arrowNodes.FirstOrDefault(n => ReferenceEquals(n.Object, obj));
            if (node is not null)
            {
                // The members drawn with the object: those belonging to this object's state.
                return (node.Props, node.Rect, node.Parent, node.Scroll,
                    arrowNodes.Where(n => n.Object.StateOf is { } membership
                        && string.Equals(membership.ObjectId, obj.Id, StringComparison.Ordinal)
                        && StateObjects.BelongsTo(n.Object, active)).ToArray());
            }
        }

        // Off-canvas object: draw it alone at its own resolved size, through the slide's layout
        // cascade when it has one.
        var cascade = slide?.LayoutId is null ? null : CascadeContext.For(project, slide);
        var props = cascade is null
            ? PropertyCascade.Resolve(obj, Breakpoint.Desktop, active)
            : LayeredCascade.Resolve(cascade, obj, Breakpoint.Desktop, active);
        // Negative resolved sizes become 0, which Render then turns into a null result.
        return (props, new Rect(0, 0, Math.Max(0, props.Width), Math.Max(0, props.Height)), null, null,
            Array.Empty<SceneNode>());
    }
}
