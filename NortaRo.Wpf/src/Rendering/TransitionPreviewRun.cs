/*
 * Plays a slide-transition preview as an overlay: a black, clipped canvas holding the old slide
 * visual and the new slide image is added on top of a host panel. A dispatcher timer reads a
 * stopwatch, turns the elapsed seconds into eased progress, and TransitionFrames supplies the
 * frame for that progress. Apply writes the frame's offsets, scale, opacity, clip and stacking
 * order onto the two layers. The run ends on its own after the duration plus Hold, or through
 * Stop, which removes the overlay and calls the completion callback. Tick is public so a caller
 * can step time directly.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NortaRo.Core.Animation;
using NortaRo.Core.Model;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace NortaRo.Wpf.Rendering;

/// <summary>A rendered transition run — public so embeddings can drive one too.</summary>
public sealed class TransitionPreviewRun
{
    /// <summary>
    /// Seconds the final frame stays on screen after the duration before the run stops.
    /// </summary>
    public const double Hold = 0.3;

    private readonly Panel _host;
    private readonly Canvas _layer;
    private readonly FrameworkElement _old;
    private readonly FrameworkElement _new;
    private readonly SlideTransition _transition;
    private readonly bool _forward;
    private readonly double _w, _h;
    private readonly Timer _timer;
    private readonly Action? _done;
    /// <summary>
    /// The transforms are created once and their values are changed on every frame rather than
    /// replaced.
    /// </summary>
    private readonly TranslateTransform _oldMove = new();
    private readonly TranslateTransform _newMove = new();
    private readonly ScaleTransform _newScale = new(1, 1);
    /// <summary>
    /// The clock starts when the run is constructed, so elapsed time counts from Start.
    /// </summary>
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    public bool IsRunning { get; private set; } = true;

    private TransitionPreviewRun(Panel host, Point at, FrameworkElement oldVisual, ImageSource newImage, double w, double h, SlideTransition transition, bool forward, Action? done)
    {
        _host = host;
        _w = w;
        _h = h;
        _transition = transition;
        _forward = forward;
        _done = done;
        _layer = new Canvas { Width = w, Height = h, ClipToBounds = true, IsHitTestVisible = false, Background = Brushes.Black };
        AutomationName(_layer, "Transition preview");
        _old = oldVisual;
        _old.Width = w;
        _old.Height = h;
        _old.RenderTransform = _oldMove;
        _new = new System.Windows.Controls.Image
        {
            Source = newImage, Width = w, Height = h,
            Stretch = Stretch.Fill,
        };
        RenderOptions.SetBitmapScalingMode(_new, BitmapScalingMode.HighQuality);
        // The new image scales around its centre; the group applies scale first and translation
        // second, so the offset is not itself scaled.
        _new.RenderTransformOrigin = new Point(0.5, 0.5);
        var group = new TransformGroup();
        group.Children.Add(_newScale);
        group.Children.Add(_newMove);
        _new.RenderTransform = group;
        _layer.Children.Add(_old);
        _layer.Children.Add(_new);
        // A Canvas host positions the overlay through Left/Top; any other panel gets top-left
        // alignment plus a margin.
        if (host is Canvas)
        {
            Canvas.SetLeft(_layer, at.X);
            Canvas.SetTop(_layer, at.Y);
        }
        else
        {
            _layer.HorizontalAlignment = HorizontalAlignment.Left;
            _layer.VerticalAlignment = VerticalAlignment.Top;
            _layer.Margin = new Thickness(at.X, at.Y, 0, 0);
        }
        // A high z-index keeps the overlay above the host's other children.
        Panel.SetZIndex(_layer, 1000);
        host.Children.Add(_layer);
        // Applying progress 0 before the first tick shows the starting frame immediately.
        Apply(0);
        // The timer runs on the host's dispatcher at Render priority, firing about every 15 ms.
        _timer = new Timer(DispatcherPriority.Render, host.Dispatcher) { Interval = TimeSpan.FromMilliseconds(15) };
        _timer.Tick += (_, _) => Tick(_clock.Elapsed.TotalSeconds);
        _timer.Start();
    }

    /// <summary>
    /// Start a run: the new slide is shown as an image; the old slide comes from an
    /// optional snapshot image, or is plain black without one.
    /// </summary>
    public static TransitionPreviewRun Start(Panel host, Point at, ImageSource? oldImage, ImageSource newImage,
        double w, double h, SlideTransition transition, bool forward = true, Action? done = null)
    {
        FrameworkElement oldVisual = oldImage != null
            ? new System.Windows.Controls.Image { Source = oldImage, Stretch = Stretch.Fill }
            : new Border { Background = Brushes.Black };
        return new TransitionPreviewRun(host, at, oldVisual, newImage, w, h, transition, forward, done);
    }

    /// <summary>Effective duration — the kind's default when unset.</summary>
    public double Duration => _transition.Duration > 0.05 ? _transition.Duration : 0.5;

    public TransitionFrame LastFrame { get; private set; }

    public FrameworkElement Layer => _layer;

    public FrameworkElement NewVisual => _new;

    /// <summary>Advance to a given elapsed time (seconds) — also useful in tests.</summary>
    public void Tick(double seconds)
    {
        if (!IsRunning)
            return;
        // During the hold, seconds/Duration is above 1 and is passed to Ease as it is.
        if (seconds >= Duration + Hold)
        {
            Stop();
            return;
        }
        Apply(TransitionFrames.Ease(seconds / Duration));
    }

    public void Stop()
    {
        // The guard makes Stop idempotent, so the overlay is removed and the callback runs at most
        // once, whether the run ends by itself or is stopped by a caller.
        if (!IsRunning)
            return;
        IsRunning = false;
        _timer.Stop();
        _host.Children.Remove(_layer);
        _done?.Invoke();
    }

    private void Apply(double u)
    {
        // A zero height would divide by zero, so 16:9 is used instead.
        var aspect = _h > 0 ? _w / _h : 16.0 / 9.0;
        var f = TransitionFrames.At(_transition.Kind, _transition.Direction, _forward, u, aspect);
        LastFrame = f;
        // Frame offsets are fractions of the size: a NewX of -1 at width 320 moves the image 320
        // px to the left.
        _newMove.X = f.NewX * _w;
        _newMove.Y = f.NewY * _h;
        _newScale.ScaleX = _newScale.ScaleY = f.NewScale;
        _new.Opacity = f.NewOpacity;
        _new.Clip = ToGeometry(f.Clip, _w, _h);
        _oldMove.X = f.OldX * _w;
        _oldMove.Y = f.OldY * _h;
        // OldOnTop is nullable; null and true both put the old slide on top, and only false raises
        // the new one.
        Panel.SetZIndex(_old, f.OldOnTop != false ? 1 : 0);
        Panel.SetZIndex(_new, f.OldOnTop == false ? 1 : 0);
    }

    /// <summary>Turn normalized polygons into a WPF geometry (null → no clip).</summary>
    public static Geometry? ToGeometry(IReadOnlyList<(double X, double Y)[]>? polygons, double w, double h)
    {
        // Null means no clip, so the whole image shows; an empty list gives an empty geometry,
        // which hides the image completely.
        if (polygons == null)
            return null;
        if (polygons.Count == 0)
            return Geometry.Empty;
        var geometry = new StreamGeometry { FillRule = FillRule.Nonzero };
        using (var ctx = geometry.Open())
        {
            foreach (var poly in polygons)
            {
                // Entries with fewer than three points are skipped, because they cannot enclose an
                // area.
                if (poly.Length < 3)
                    continue;
                // Normalized points are scaled by w and h into closed, filled, unstroked figures;
                // the Nonzero fill rule makes overlapping polygons add together.
                ctx.BeginFigure(new Point(poly[0].X * w, poly[0].Y * h), isFilled: true, isClosed: true);
                for (int i = 1; i < poly.Length; i++)
                    ctx.LineTo(new Point(poly[i].X * w, poly[i].Y * h), isStroked: false, isSmoothJoin: false);
            }
        }
        geometry.Freeze();
        return geometry;
    }

    private static void AutomationName(DependencyObject d, string name)
        => AutomationProperties.SetName(d, name);
}
