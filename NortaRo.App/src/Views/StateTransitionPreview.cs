using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>
/// Plays a quiz state transition against a hosted thumbnail <see cref="Image"/>.
/// A snapshot of the state as it currently looks rides above the live element
/// (which already shows the new state) and animates away to reveal it:
/// <para/>
/// - <see cref="StateTransitionKind.None"/>: nothing plays.<br/>
/// - <see cref="StateTransitionKind.Fade"/>: the snapshot's opacity 1&#8594;0.<br/>
/// - <see cref="StateTransitionKind.Pop"/>: the snapshot fades while the live
///   element scales up from 0.85 with a cubic ease-out.<br/>
/// - <see cref="StateTransitionKind.Wipe"/>: the snapshot's right edge is
///   clipped to collapse off, revealing the new state.<br/>
/// - <see cref="StateTransitionKind.Slide"/>: the snapshot fades while the
///   live element settles up into place from 8 px below.
/// <para/>
/// Callers that can't run WPF animations pass <c>animate</c> <c>false</c>.
/// </summary>
public static class StateTransitionPreview
{
    /// <summary>Name of the live snapshot overlay <see cref="Play"/> inserts,
    /// for callers/tests that want to locate it.</summary>
    public const string OverlayName = "StateTransitionOverlay";

    /// <summary>
    /// Starts <paramref name="t"/> over <paramref name="target"/>
    /// (<paramref name="from"/> being its current appearance) and returns the
    /// snapshot overlay (<c>null</c> if none was shown). <paramref name="done"/>
    /// fires when the move ends — possibly immediately when nothing can (or
    /// should) animate: <see cref="StateTransitionKind.None"/>, no
    /// <paramref name="from"/>, or Windows' "Animate controls and elements"
    /// off. <paramref name="animate"/> overrides that accessibility check.
    /// </summary>
    public static Image? Play(
        Grid host,
        FrameworkElement target,
        ImageSource? from,
        StateTransition t,
        Action? done = null,
        bool? animate = null)
    {
        // Clearing first means a rapid re-hover never stacks overlays or inherits a half-finished
        // Pop/Slide transform.
        Stop(host, target);

        // Even when nothing plays, done still fires, so the caller's continuation always runs
        // exactly once.
        if (from == null || t.Kind == StateTransitionKind.None
            || !(animate ?? SystemParameters.ClientAreaAnimation))
        {
            done?.Invoke();
            return null;
        }

        var overlay = new Image
        {
            Name = OverlayName,
            Source = from,
            // Layer it exactly where the thumbnail's image draws.
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            IsHitTestVisible = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            SnapsToDevicePixels = true,
        };
        // Added last to the Grid, the overlay shares the target's cell and draws on top of it.
        host.Children.Add(overlay);

        var duration = new Duration(TimeSpan.FromSeconds(StateTransition.ClampSeconds(t.Seconds)));
        var easeInOut = new CubicEase { EasingMode = EasingMode.EaseInOut };

        if (t.Kind == StateTransitionKind.Wipe)
        {
            // The snapshot collapses off its right edge, revealing the live
            // state underneath.
            host.UpdateLayout();
            // The floor of 1 keeps the clip rectangle non-empty if layout still yields zero size.
            double w = Math.Max(1, overlay.ActualWidth);
            double hh = Math.Max(1, overlay.ActualHeight);
            var geometry = new RectangleGeometry(new Rect(0, 0, w, hh));
            overlay.Clip = geometry;
            // The left edge slides to w while the width shrinks to 0. For w = 120, at the eased
            // midpoint the clip is (60, 0, 60, hh), so only the right half of the snapshot still
            // shows.
            var collapse = new RectAnimation(
                new Rect(0, 0, w, hh), new Rect(w, 0, 0, hh), duration)
            {
                EasingFunction = easeInOut,
            };
            // Only the overlay animation ends the move. Pop/Slide use the same duration, and
            // Finish snaps their transform back to identity.
            collapse.Completed += (_, _) => Finish(overlay, host, target, done);
            geometry.BeginAnimation(RectangleGeometry.RectProperty, collapse);
        }
        else
        {
            var fade = new DoubleAnimation(1, 0, duration) { EasingFunction = easeInOut };
            fade.Completed += (_, _) => Finish(overlay, host, target, done);
            overlay.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        // Pop and Slide act on the live element alongside the overlay's fade or wipe.
        if (t.Kind == StateTransitionKind.Pop)
        {
            var scale = new ScaleTransform(0.85, 0.85);
            // A centred origin makes the element grow from its middle rather than from the
            // top-left corner.
            target.RenderTransformOrigin = new Point(0.5, 0.5);
            target.RenderTransform = scale;
            var grow = new DoubleAnimation(0.85, 1, duration)
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
        }
        else if (t.Kind == StateTransitionKind.Slide)
        {
            // The element starts 8 px low and eases up to its resting place.
            var slide = new TranslateTransform(0, 8);
            target.RenderTransform = slide;
            slide.BeginAnimation(
                TranslateTransform.YProperty,
                new DoubleAnimation(8, 0, duration) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
        }
        return overlay;
    }

    /// <summary>
    /// Removes any leftover overlay and resets the target's render transform —
    /// restart cleanup before a new transition, and a safety net if a move is
    /// torn down midway.
    /// </summary>
    public static void Stop(Grid host, FrameworkElement target)
    {
        // ToList snapshots the matches first, because removing from Children while enumerating it
        // would throw.
        foreach (var old in host.Children.OfType<Image>()
            .Where(i => i.Name == OverlayName).ToList())
            host.Children.Remove(old);
        target.RenderTransform = Transform.Identity;
    }

    private static void Finish(UIElement overlay, Grid host, FrameworkElement target, Action? done)
    {
        // An overlay that Stop already removed belongs to a move a later Play replaced.
        if (!host.Children.Contains(overlay))
            return;
        host.Children.Remove(overlay);
        target.RenderTransform = Transform.Identity;
        done?.Invoke();
    }
}
