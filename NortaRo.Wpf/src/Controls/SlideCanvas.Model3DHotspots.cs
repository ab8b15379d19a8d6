/*
 * Handles keyboard input, the hover cursor, overlay drawing and inline label editing for hotspots
 * on the single model returned by SingleModel. Delete or Backspace removes the selected hotspot.
 * Escape first clears the selection and, on a later press, leaves hotspot mode. Arrow keys nudge
 * the selected hotspot. UpdateHotspotLabel keeps one MarkerLabelEditor in _editorHost, placed at
 * the selected hotspot's screen point, and its edits go through WriteHotspot onto the undo stack
 * as property commands.
 */
using System;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    private bool Model3DHotspotKeyDown(Key key)
    {
        // While keyboard focus is inside the hotspot label editor, keys are left to the editor, so
        // typing Delete, Backspace or arrows edits text instead of deleting or moving the hotspot.
        if (System.Windows.Input.Keyboard.FocusedElement is DependencyObject focused &&
            _hotspotLabel?.IsAncestorOf(focused) == true) return false;

        switch (key)
        {
            case Key.Delete:
            case Key.Back:
                // With no selection this returns false, so the key stays unhandled and can act
                // elsewhere.
                return _selectedHotspot != null && DeleteSelectedModel3DHotspot();
            case Key.Escape:
                // Escape unwinds one level per press: the first press clears the selection, and a
                // later press turns hotspot mode off.
                if (_selectedHotspot != null) { SelectedModel3DHotspot = null; return true; }
                if (Model3DHotspotMode) { SetCurrentValue(Model3DHotspotModeProperty, false); return true; }
                return false;
            case Key.Left:
            case Key.Right:
            case Key.Up:
            case Key.Down:
                if (_selectedHotspot == null) return false;
                // Shift takes the DividerHit step and wins over Control, Control gives a fine 0.5
                // step, and the default is 1.
                var step = System.Windows.Input.Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? DividerHit
                    : System.Windows.Input.Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? 0.5
                    : 1;
                // For example, Control+Up gives dx 0 and dy -0.5, while Shift+Right gives dx equal
                // to DividerHit and dy 0.
                double dx = key == Key.Left ? -step : key == Key.Right ? step : 0;
                double dy = key == Key.Up ? -step : key == Key.Down ? step : 0;
                NudgeSelectedModel3DHotspot(dx, dy);
                return true;
        }
        return false;
    }

    private bool Model3DHotspotHoverCursor(Point screen)
    {
        if (SingleModel() is not var (_, node)) return false;
        // A hotspot under the pointer takes priority over the placement cross, which shows only in
        // hotspot mode inside the rotated model bounds.
        if (HitHotspot(screen) != null) { _surface.Cursor = System.Windows.Input.Cursors.Hand; return true; }
        if (Model3DHotspotMode && InsideRotated(node, screen)) { _surface.Cursor = System.Windows.Input.Cursors.Cross; return true; }
        return false;
    }

    private void DrawModel3DHotspotOverlay(DrawingContext dc, Brush accent)
    {
        if (SingleModel() is not var (_, node)) return;
        if (Model3DHotspotMode)
        {
            var r = ToSurface(node.Rect);
            // The dotted outline is inset by 2 on each side; Math.Max keeps the size non-negative
            // for a rect narrower or shorter than 4.
            DrawRotatedRect(dc, null, new Pen(accent, 1.5) { DashStyle = DashStyles.Dot },
                new Rect(r.X + 2, r.Y + 2, Math.Max(0, r.Width - 4), Math.Max(0, r.Height - 4)),
                node.Rotation);
        }
        if (_selectedHotspot is { } sel && Model3DHotspotScreenPoint(sel) is { } p)
        {
            // The ring scales with zoom: at Zoom 1 the radius is 19, at 2 it is 35. The white
            // stroke under the accent stroke keeps it visible on any background.
            var radius = 16 * Zoom + 3;
            dc.DrawEllipse(null, new Pen(Brushes.White, 4), p, radius, radius);
            dc.DrawEllipse(null, new Pen(accent, 2), p, radius, radius);
        }
    }

    private void UpdateHotspotLabel()
    {
        // Drops a selection whose hotspot no longer belongs to the current single model and tells
        // listeners that the state changed.
        if (_selectedHotspot is { } sel
            && (SingleModel() is not var (owner, _) || !owner.Hotspots.Contains(sel)))
        {
            _selectedHotspot = null; // selection changed under us: deleted / undone / other model
            Model3DHotspotStateChanged?.Invoke(this, EventArgs.Empty);
        }
        // The label is hidden when nothing is selected, when the hotspot has no screen point, or
        // while a model drag is running.
        if (_selectedHotspot is not { } h || Model3DHotspotScreenPoint(h) is not { } point
            || _modelDrag != null) { RemoveHotspotLabel(); return; }
        // The editor is rebuilt only when the selected hotspot changes; otherwise the existing one
        // is repositioned and refreshed.
        if (!ReferenceEquals(_hotspotLabel?.Marker, h))
        {
            RemoveHotspotLabel();
            // The callback captures h, so edits always target the hotspot this editor was built
            // for.
            _hotspotLabel = new MarkerLabelEditor(h, EffectiveTheme, changes => WriteHotspot(h, changes));
            _editorHost.Children.Add(_hotspotLabel);
        }
        Canvas.SetLeft(_hotspotLabel, point.X);
        Canvas.SetTop(_hotspotLabel, point.Y);
        _hotspotLabel.ButtonRadius = 16;
        _hotspotLabel.Scale = Zoom;
        _hotspotLabel.Refresh();
    }

    private void RemoveHotspotLabel()
    {
        if (_hotspotLabel == null) return;
        // The field is cleared before CommitPending, so code run by that commit already sees no
        // active label. Pending text is still written before the editor leaves the host.
        var label = _hotspotLabel;
        _hotspotLabel = null;
        label.CommitPending();
        _editorHost.Children.Remove(label);
    }

    private void WriteHotspot(Model3DHotspot h, IReadOnlyList<(string Name, object? Value)> changes)
    {
        // Without an undo stack, or with an empty change list, nothing is written.
        if (Undo == null || changes.Count == 0) return;
        var commands = changes.Select(c => SetPropertyCommand.Create(
            h, MarkerDefaults.ModelProperty(h, c.Name), c.Value)).ToList();
        // A single change becomes one command. Several changes are wrapped in one composite, so a
        // single undo reverts them together.
        Undo.Execute(commands.Count == 1
            ? commands[0]
            : new CompositeCommand("Edit 3D Hotspot Label", commands));
        // Sealing the merge keeps the next edit from joining this undo entry.
        Undo.SealMerge();
    }
}
