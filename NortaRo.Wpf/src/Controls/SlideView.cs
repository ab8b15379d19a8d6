/*
 * Renders one slide read-only by passing the project, slide, breakpoint and asset resolver to
 * SlideRenderer, then shows the returned canvas in a bordered, shadowed frame scaled by a Viewbox.
 * Each of the four dependency properties calls Refresh when it changes, so a change to any of them
 * rebuilds the whole visual tree. Refresh clears Content while Project or Slide is null, so the
 * properties can be set in any order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Live rendering of one slide at the device width of one breakpoint. Read-only:
/// no editing overlay. Reuses the core renderer, shown framed in a Viewbox.
/// </summary>
public class SlideView : ContentControl
{
    public SlideView()
    {
        Focusable = false;
        // A transparent background keeps the whole control hit-testable;
        // a null background never hit-tests.
        Background = Brushes.Transparent;
    }

    public static readonly DependencyProperty ProjectProperty =
        DependencyProperty.Register(nameof(Project), typeof(Project), typeof(SlideView),
            new PropertyMetadata(null, (d, _) => ((SlideView)d).Refresh()));

    public Project? Project
    {
        get => (Project?)GetValue(ProjectProperty);
        set => SetValue(ProjectProperty, value);
    }

    public static readonly DependencyProperty SlideProperty =
        DependencyProperty.Register(nameof(Slide), typeof(Slide), typeof(SlideView),
            new PropertyMetadata(null, (d, _) => ((SlideView)d).Refresh()));

    public Slide? Slide
    {
        get => (Slide?)GetValue(SlideProperty);
        set => SetValue(SlideProperty, value);
    }

    /// <summary>
    /// Defaults to Desktop, so a view whose breakpoint is never set renders at the desktop width.
    /// </summary>
    public static readonly DependencyProperty BreakpointProperty =
        DependencyProperty.Register(nameof(Breakpoint), typeof(Breakpoint), typeof(SlideView),
            new PropertyMetadata(Breakpoint.Desktop, (d, _) => ((SlideView)d).Refresh()));

    public Breakpoint Breakpoint
    {
        get => (Breakpoint)GetValue(BreakpointProperty);
        set => SetValue(BreakpointProperty, value);
    }

    public static readonly DependencyProperty AssetPathResolverProperty =
        DependencyProperty.Register(nameof(AssetPathResolver), typeof(Func<Asset, string?>), typeof(SlideView),
            new PropertyMetadata(null, (d, _) => ((SlideView)d).Refresh()));

    /// <summary>Resolves an asset to a path on disk.</summary>
    public Func<Asset, string?>? AssetPathResolver
    {
        get => (Func<Asset, string?>?)GetValue(AssetPathResolverProperty);
        set => SetValue(AssetPathResolverProperty, value);
    }

    /// <summary>
    /// WPF runs a property's change callback only when the value is a different object, so editing
    /// the same Slide in place needs an explicit call here to redraw.
    /// </summary>
    public void Refresh()
    {
        // Returning early avoids calling the renderer with a missing slide or project and leaves
        // the view empty.
        if (Project is null || Slide is null)
        {
            Content = null;
            return;
        }

        var canvas = SlideRenderer.Render(Slide, new RenderContext
        {
            Project = Project,
            Breakpoint = Breakpoint,
            AssetPath = AssetPathResolver,
        });

        // The frame sits inside the Viewbox, so its 1-pixel border and shadow scale along with the
        // slide.
        var frame = new Border
        {
            Child = canvas,
            BorderBrush = new SolidColorBrush(Color.FromArgb(60, 0, 0, 0)),
            BorderThickness = new Thickness(1),
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.25 },
        };

        // Uniform stretch in both directions fits the frame to the available space, growing or
        // shrinking it while keeping the slide's aspect ratio.
        Content = new Viewbox { Child = frame, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both };
    }
}
