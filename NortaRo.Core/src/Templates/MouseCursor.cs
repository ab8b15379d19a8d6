using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using NortaRo.Core.Animation;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// The mouse-cursor overlays used in a work instruction or demo to show where the learner clicks: a
/// <b>pointer</b> that glides from where it is to where it is going, and a <b>click</b> ring that opens at the
/// end. The pointer is animated by a relative motion path through <see cref="TimelineInfo.Paths"/>.
/// <see cref="Create"/> both orders them in time and starts the click sound when the pointer lands.
/// </summary>
public static class MouseCursor
{
    /// <summary>The generated object names.</summary>
    public const string PointerName = "Mouse Pointer";
    public const string ClickName = "Mouse Click";
    public const string ClickSoundName = "Mouse Click Sound";

    /// <summary>The click ring's colour.</summary>
    public const string ClickColor = "#F97316";

    /// <summary>The click ring's diameter in pixels.</summary>
    public const double ClickDiameter = 40;

    /// <summary>How long the ring stays open.</summary>
    public const double ClickSeconds = 0.6;

    /// <summary>The pointer drawn for one of the two styles — the default arrow or the hand.</summary>
    public static FreeformOutline Outline(MouseCursorStyle style)
        => style == MouseCursorStyle.Hand ? HandOutline : SimulationBuilder.PointerOutline;

    /// <summary>Whether <paramref name="o"/> is a pointer this helper would have drawn itself — either of the two shapes counts.</summary>
    public static bool IsPointer(SlideObject o)
    {
        // A pointer is recognised only by its path data matching one of the two outlines exactly.
        // Resizing or recolouring keeps it recognised, but any other freeform shape never counts.
        if (o is ShapeObject { Shape: ShapeKind.Freeform, Freeform: { } f })
            return f.D == SimulationBuilder.PointerOutline.D || f.D == HandOutline.D;
        return false;
    }

    /// <summary>The hot spot of <paramref name="pointer"/>, as a proportion of its width and height — where the tip is for this shape.</summary>
    public static (double X, double Y) HotSpot(SlideObject pointer)
        => pointer is ShapeObject { Freeform: { } f } && f.D == HandOutline.D ? (5.0 / 16, 0) : (0, 0);

    /// <summary>
    /// The objects one cursor click adds: the pointer (animated along its travel with a
    /// <see cref="MotionPathSpec"/>), the click ring drawn where it landed, and the click sound.
    /// </summary>
    public static IReadOnlyList<SlideObject> Create(MouseCursorOptions o, (double X, double Y) from, (double X, double Y) to, double slideWidth, double slideHeight, Asset? clickSound = null)
    {
        var pointerStyle = Outline(o.Style);
        var pointerHeight = Math.Round(o.Size);
        // The width follows the outline's own proportions. For example, the hand (16×20) at size
        // 30 is 30 high and round(30 × 16 / 20) = 24 wide.
        var pointerWidth = Math.Round(pointerHeight * pointerStyle.Width / pointerStyle.Height);
        var pointer = (ShapeObject)ObjectKinds.Create("shape", PointerName);
        pointer.Shape = ShapeKind.Freeform;
        pointer.Freeform = pointerStyle;
        pointer.Fill = "#FFFFFF";
        pointer.Stroke = "#111827";
        pointer.StrokeWidth = 1.5;
        pointer.Accessibility.HiddenFromScreenReaders = true;

        pointer.Width = pointerWidth;
        pointer.Height = pointerHeight;

        // The top-left of the box at rest sits so that the pointer's tip is on `from` — the motion path then
        // carries the tip to the click point with nothing to correct.
        var (hx, hy) = HotSpot(pointer);
        // The hot-spot offset is applied before the path is built. For the hand at width 24, hx =
        // 5/16, so X = from.X − 7.5. The arrow's hot spot is (0, 0), so its box corner is the tip.
        pointer.X = Math.Round(from.X - hx * pointerWidth, 2);
        pointer.Y = Math.Round(from.Y - hy * pointerHeight, 2);
        // This is the moment the pointer lands. The ring and the sound both begin here, so they
        // line up with the end of the travel.
        var end = o.Start + o.Travel;
        var dx = to.X - from.X;
        var dy = to.Y - from.Y;
        // A move under one pixel on both axes gets no path at all. The pointer then stays at
        // `from`, while the ring is still drawn at `to`.
        if (Math.Abs(dx) >= 1 || Math.Abs(dy) >= 1)
            pointer.Timeline.Paths = new List<MotionPathSpec>
            {
                new()
                {
                    // The path is relative, so its nodes are offsets from the rest position set
                    // above. Changing X/Y shifts the whole move with it.
                    Name = "Move to the click", Kind = o.Curved ? MotionPathKind.Curve : MotionPathKind.Line, Relative = true,
                    Nodes = Nodes(dx, dy, o.Curved, slideWidth, slideHeight), Start = o.Start, Duration = o.Travel,
                    Easing = EasingKind.EaseInOut,
                },
            };
        var objects = new List<SlideObject> { pointer };
        if (o.ClickEffect)
        {
            var ring = (ShapeObject)ObjectKinds.Create("shape", ClickName);
            ring.Shape = ShapeKind.Ellipse;
            ring.Fill = "#F9731626";
            ring.Stroke = ClickColor;
            ring.StrokeWidth = 3;
            // Centred on the click point (the entrance is a grow) and does not move.
            ring.Width = ring.Height = ClickDiameter;
            ring.X = Math.Round(to.X - ClickDiameter / 2, 2); ring.Y = Math.Round(to.Y - ClickDiameter / 2, 2);
            ring.Accessibility.HiddenFromScreenReaders = true;
            // The ring lasts 0.6 s from the landing. The 0.25 s grow and 0.3 s fade add up to 0.55
            // s, so both fit inside that span.
            ring.Timeline.Spans = [TimelineSpan.Of(end, ClickSeconds)];
            ring.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.25 };
            ring.Timeline.Exit = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 0.3 };
            objects.Add(ring);
        }
        if (clickSound is not null)
        {
            var sound = (AudioObject)ObjectKinds.Create("audio", ClickSoundName);
            sound.AssetId = clickSound.Id; sound.AutoPlay = true; sound.ShowControls = false; sound.Volume = 0.8;
            sound.X = sound.Y = 0; sound.Width = sound.Height = 32;
            sound.Accessibility.HiddenFromScreenReaders = true;
            // The sound's span runs from the landing to the slide's end, and AutoPlay starts it
            // when it appears.
            sound.Timeline.Spans = [TimelineSpan.ToEnd(end)];
            objects.Add(sound);
        }
        // The pointer is there for the whole slide: it is the demo's actor, introduced before the first thing
        // it does.
        pointer.Timeline.Spans = [TimelineSpan.ToEnd(0)];
        return objects;
    }

    /// <summary>The path the renderers walk, in percentages of the slide — relative to where the object starts.</summary>
    public static IReadOnlyList<PathNode> Nodes(double dxPx, double dyPx, bool curved, double slideWidth, double slideHeight)
    {
        // Offsets become percentages of the slide, so a 480 px move on a 960 px slide is 50.
        double Px(double v) => Math.Round(v / slideWidth * 100, 4);
        double Py(double v) => Math.Round(v / slideHeight * 100, 4);
        // A straight move is two nodes with zero control handles.
        if (!curved) return new[] { new PathNode(0, 0, 0, 0, 0, 0), new PathNode(Px(dxPx), Py(dyPx), 0, 0, 0, 0) };

        // The control points are pushed off the straight line, perpendicular to it, by a quarter of its
        // length, so the move bows to one side.
        var len = Math.Sqrt(dxPx * dxPx + dyPx * dyPx);
        // The offset is the movement rotated a quarter turn and scaled to a quarter of its length.
        // For dx = 400, dy = 0 this gives (0, 100), so the move bows by 100 px. The length guard
        // keeps a zero move from dividing by zero.
        var (ox, oy) = len < 1e-9 ? (0.0, 0.0) : (-dyPx / len * len * 0.25, dxPx / len * len * 0.25);
        return new[]
        {
            new PathNode(0, 0, 0, 0, Px(dxPx / 3 + ox), Py(dyPx / 3 + oy)),
            new PathNode(Px(dxPx), Py(dyPx), Px(-dxPx / 3 + ox), Py(-dyPx / 3 + oy), 0, 0),
        };
    }

    /// <summary>
    /// The hand cursor — a pointing finger, drawn on a 16×20 grid. The tip (index finger) sits at the hot spot
    /// <c>x = 5/16, y = 0</c>, which is how <see cref="Create"/> aims it at the point it is moving to. The path
    /// is one closed outline with no holes.
    /// </summary>
    public static readonly FreeformOutline HandOutline = new FreeformOutline(
        "M 5 0" +
        " C 6.2 0 7 0.8 7 2" +
        " L 7 8" +
        " C 8 7.3 9.4 7.6 9.8 8.6" +
        " C 10.8 8 12.2 8.4 12.5 9.5" +
        " C 13.6 9.1 16 9.8 16 11" +
        " L 16 15" +
        " C 16 18 14 20 11 20" +
        " L 8 20" +
        " C 5.5 20 4.2 18.6 3 17" +
        " L 0.4 13" +
        " C -0.2 12 0.5 10.8 1.6 11" +
        " C 2.2 11.1 2.7 11.5 3 12" +
        " L 3 2" +
        " C 3 0.8 3.8 0 5 0 Z",
        16, 20);
}
