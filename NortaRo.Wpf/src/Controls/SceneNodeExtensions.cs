using System;
using System.Windows;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

// Shared helpers for the GUI's hit-testing over a layout SceneNode tree.

internal static class SceneNodeExtensions
{
    /// <summary>
    /// The parent's own rectangle for laying out its children — the frame less
    /// its border for a Floating container, or the frame less the content inset
    /// for an embedded one. Returns slide coordinates.
    /// </summary>
    public static Rect ParentBoxOf(this SceneNode containerNode, ContainerObject c)
    {
        // Both branches clamp width and height at zero, so a border or inset wider than the frame
        // yields an empty box, never a negative size.
        var props = containerNode.Props;
        double borderW = LayoutRules.Border(props);
        Rect box = containerNode.Rect;
        // A Floating container only loses its border on each side; for example, a 200 by 100 frame
        // with a 4 border gives a 192 by 92 box.
        if (props.Mode == ContainerMode.Static)
            return new Rect(box.X + borderW, box.Y + borderW,
                Math.Max(0, box.Width - 2 * borderW), Math.Max(0, box.Height - 2 * borderW));
        // An embedded container uses its content inset instead, which may differ per side.
        Insets p = LayoutRules.ContentInset(props);
        return new Rect(box.X + p.Left, box.Y + p.Top,
            Math.Max(0, box.Width - p.Horizontal), Math.Max(0, box.Height - p.Vertical));
    }
}
