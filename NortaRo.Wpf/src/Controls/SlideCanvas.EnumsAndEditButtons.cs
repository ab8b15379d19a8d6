using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Animation;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Core.Text;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using Geometry = System.Windows.Media.Geometry;
using Shape = System.Windows.Shapes.Shape;
using Size = System.Windows.Size;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>What a pointer gesture on the canvas is doing.</summary>
    private enum GestureKind
    {
        Pending,
        Marquee,
        Move,
        Resize,
        Rotate,
        FlowDrag,
    }

    /// <summary>Which part of a path node is being dragged.</summary>
    private enum PathPart
    {
        Anchor,
        InHandle,
        OutHandle,
    }

    /// <summary>What a shape handle drag changes.</summary>
    private enum ShapeDragKind
    {
        Adjust,
        ConnectorEnd,
    }

    /// <summary>How text flows across linked boxes.</summary>
    private enum TextFlow
    {
        None,
        Columns,
        Stacked,
    }
}

/// <summary>A comment marker shown on the canvas for a slide object.</summary>
/// <param name="ObjectId">The id of the slide object the comments are on.</param>
/// <param name="Count">How many comments the object has.</param>
/// <param name="AllResolved">True when every comment on the object is resolved.</param>
public sealed record CommentMarker(string ObjectId, int Count, bool AllResolved);

/// <summary>An edit button a slide-object kind supplies to the canvas, drawn on each instance of the kind.</summary>
/// <param name="Name">A short name for diagnostics.</param>
/// <param name="ToolTip">Its tooltip.</param>
/// <param name="Icon">The emoji glyph drawn on the pill.</param>
/// <param name="AutomationId">The name the button publishes over UIA, so a test can find it.</param>
/// <param name="Run">What it does: <c>(sender, the object it fired on)</c>.</param>
public sealed record CanvasEditButton(
    string Name,
    string ToolTip,
    string Icon,
    string AutomationId,
    Action<object, SlideObject> Run)
{
    /// <summary>Whether to fire from a double-click on the target rather than a single-click.</summary>
    public bool OnDoubleClick { get; init; }

    /// <summary>Optional per-instance visibility predicate. When provided, the button shows only for objects it
    /// accepts.</summary>
    public Func<SlideObject, bool>? AppliesTo { get; init; }
}

/// <summary>
/// The registry of canvas edit buttons, keyed by slide-object type. <see cref="Register"/> adds a button for a type;
/// <see cref="For"/> resolves an object to the button of its most-derived registered type.
/// </summary>
public static class CanvasEditButtons
{
    /// <summary>
    /// Lookups match exact Type keys only, so a button registered for an interface is never found
    /// by the base-type walk in For.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<System.Type, CanvasEditButton> s_entries = new();

    /// <summary>
    /// Registering a type a second time replaces its earlier button rather than adding another, so
    /// each type holds at most one button.
    /// </summary>
    public static void Register(System.Type kind, CanvasEditButton entry) => s_entries[kind] = entry;

    /// <summary>
    /// This returns null for an unregistered type and for an instance the matching button's
    /// predicate declines. A caller treats both the same, as no button to draw.
    /// </summary>
    public static CanvasEditButton? For(SlideObject obj)
    {
        // This walks from the runtime type through each base type, ending after System.Object,
        // whose BaseType is null. An object whose type and bases were never registered gets null.
        for (var type = obj.GetType(); type is not null; type = type.BaseType)
        {
            if (!s_entries.TryGetValue(type, out var entry)) continue;
            // The first registered type up the chain decides the result. When its predicate
            // rejects the object, the result is null and no base-type button is tried, so a
            // more-derived registration hides the base one even for the instances it declines.
            return entry.AppliesTo is null || entry.AppliesTo(obj) ? entry : null;
        }
        return null;
    }
}
