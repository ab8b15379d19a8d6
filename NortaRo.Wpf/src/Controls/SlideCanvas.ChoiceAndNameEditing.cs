using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// In-place editing of document content: choice text in a quiz tile and object names.
/// </summary>
public partial class SlideCanvas
{
    // ------------------------------------------------------------------
    // Quiz choice text
    // ------------------------------------------------------------------

    /// <summary>Hit-tests a click against choice text; true when a choice was hit (selected, editor open).</summary>
    public bool BeginChoiceEditAt(QuizQuestionObject q, Point slidePoint)
    {
        // Only one inline editor at a time: while a text view is open, or with no undo stack to
        // record the edit, no choice edit starts.
        if (TextView is not null || Undo is null || !_nodeMap.TryGetValue(q, out var node)) return false;
        var local = new Point(slidePoint.X - node.Rect.X, slidePoint.Y - node.Rect.Y);

        // The same column count the renderer uses, so a click lands on the choice that is drawn there.
        var hit = QuizVisuals.HitChoice(q, node.Rect.Width, node.Rect.Height, local,
                                         QuizMetrics.ColumnsFor(q, node.Props));
        if (hit is not (var index, var textRect)) return false;

        BeginChoiceEdit(q, index, textRect, node.Rect);
        return true;
    }

    private void BeginChoiceEdit(QuizQuestionObject q, int index, Rect textRect, Rect objectRect)
    {
        // Any open choice edit is committed before the new one opens, so switching choices never
        // loses typed text.
        EndChoiceEdit(true);
        var c = q.Choices[index];
        var box = new TextBox
        {
            Text = c.Text,
            FontSize = 13,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(2),
            BorderBrush = AccentBrush,
            Width = Math.Max(60, objectRect.Width - textRect.X - 8),
            LayoutTransform = new ScaleTransform(Zoom, Zoom),
            Tag = c,
        };
        AutomationProperties.SetName(box, "Choice text");

        // The editor lives on top of the canvas, at the choice's screen position. The zoom is applied by the
        // layout transform above, not by the position.
        var p = ToSurface(new Point(objectRect.X + textRect.X - 2, objectRect.Y + textRect.Y - 2));
        Canvas.SetLeft(box, p.X);
        Canvas.SetTop(box, p.Y);

        box.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { EndChoiceEdit(commit: true); e.Handled = true; }
            else if (e.Key == Key.Escape) { EndChoiceEdit(commit: false); e.Handled = true; }
        };
        // Clicking away commits. When Enter has already ended the edit, this runs again but finds
        // no editor and returns.
        box.LostKeyboardFocus += (_, _) => EndChoiceEdit(commit: true);

        _choiceEditor = box;
        _editorHost.Children.Add(box);
        box.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
    }

    public void EndChoiceEdit(bool commit)
    {
        if (_choiceEditor is not { } box || box.Tag is not QuizChoice c) return;
        // The field is cleared before the box is removed, because removing a focused box raises
        // LostKeyboardFocus and would enter this method again.
        _choiceEditor = null;
        _editorHost.Children.Remove(box);
        // An unchanged text adds no undo step.
        if (commit && box.Text != c.Text)
            Undo?.Execute(SetPropertyCommand.Create(c, nameof(QuizChoice.Text), box.Text, "Edit choice"));
        Focus();
    }

    public bool IsEditingChoice => _choiceEditor is not null;

    /// <summary>
    /// Hit-tests a click against the selected quiz's choices (no edit). True when a choice was
    /// hit: that choice becomes the selection's subitem, so the timeline's auto-add then targets it (5af712aea183).
    /// </summary>
    public bool TrySelectChoice(Point slidePoint)
    {
        if (Selection is not { Count: 1 } sel || sel.Primary is not QuizQuestionObject q) return false;
        if (!_nodeMap.TryGetValue(q, out var node) || !node.Rect.Contains(slidePoint)) return false;

        var local = new Point(slidePoint.X - node.Rect.X, slidePoint.Y - node.Rect.Y);

        // The same column count the renderer uses, so a click picks the choice that is drawn there.
        var hit = QuizVisuals.HitChoice(q, node.Rect.Width, node.Rect.Height, local,
                                         QuizMetrics.ColumnsFor(q, node.Props));
        // A miss clears the subitem but leaves the quiz selected.
        sel.SelectSubItem(hit is (var index, _) ? q.Choices[index] : null);
        return hit is not null;
    }

    /// <summary>
    /// Thin dashed accent outline around the TILE of the selected quiz's selected choice — the
    /// cue for which choice the next action element is timed to (5af712aea183). Hidden whenever
    /// those aren't all true; repositioned on selection/layout change.
    /// </summary>
    private void UpdateChoiceOutline()
    {
        if (Selection is { Primary: QuizQuestionObject q, SubItem: QuizChoice ch } &&
            _nodeMap.TryGetValue(q, out var node) &&
            QuizVisuals.ChoiceRow(q, node.Rect.Width, node.Rect.Height, q.Choices.IndexOf(ch),
                                   QuizMetrics.ColumnsFor(q, node.Props)) is { } row)
        {
            if (_choiceOutline is null)
            {
                _choiceOutline = new Rectangle
                {
                    StrokeThickness = 2,
                    StrokeDashArray = [3, 2],
                    IsHitTestVisible = false,
                };
                // The outline is placed at index 0, beneath any open editor boxes on the same
                // host.
                _editorHost.Children.Insert(0, _choiceOutline);
            }
            _choiceOutline.Stroke = AccentBrush;
            var p = ToSurface(new Point(node.Rect.X + row.X - 3, node.Rect.Y + row.Y - 3));
            Canvas.SetLeft(_choiceOutline, p.X);
            Canvas.SetTop(_choiceOutline, p.Y);
            // The 3-unit margin on each side is in slide units, scaled by the zoom, matching the
            // offset of -3 used for the position.
            _choiceOutline.Width = (row.Width + 6) * Zoom;
            _choiceOutline.Height = (row.Height + 6) * Zoom;
        }
        else if (_choiceOutline is not null)
        {
            _editorHost.Children.Remove(_choiceOutline);
            _choiceOutline = null;
        }
    }

    /// <summary>The choice the inline editor is editing, or null.</summary>
    public QuizChoice? EditingChoice => _choiceEditor?.Tag as QuizChoice;

    /// <summary>
    /// Drops the slide-object-model subscriptions for good and closes the playback media — for a host
    /// discarding this canvas.
    /// </summary>
    public void ReleaseModelSubscriptions()
    {
        Unsubscribe();
        DropParkedSlides();
        ClosePlaybackMedia();
    }

    // ------------------------------------------------------------------
    // Object renaming
    // ------------------------------------------------------------------

    /// <summary>Exposed for tests.</summary>
    public TextBox? RenameBox => _renameBox;

    /// <summary>Starts inline renaming of the object's name.</summary>
    public void BeginRename(SlideObject obj)
    {
        if (!_nodeMap.TryGetValue(obj, out var node)) return;
        // Pending text edits and any earlier rename are committed first, so only one inline editor
        // is open at a time.
        CommitTextEdit();
        EndRename(true);

        var box = new TextBox
        {
            Text = obj.Name,
            Tag = obj,
            FontSize = 12,
            MinWidth = 140,
            Padding = new Thickness(2, 1, 2, 1),
            BorderThickness = new Thickness(2),
            BorderBrush = AccentBrush,
            ToolTip = "Object name: Enter to keep, Esc to cancel",
        };
        AutomationProperties.SetName(box, "Object name");

        var p = ToSurface(node.Rect.TopLeft);
        Canvas.SetLeft(box, p.X);
        // The box sits 26 units above the object, clamped to the top of the surface for objects
        // near the top.
        Canvas.SetTop(box, Math.Max(0, p.Y - 26));

        box.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { EndRename(true); e.Handled = true; }
            else if (e.Key == Key.Escape) { EndRename(false); e.Handled = true; }
        };
        box.LostKeyboardFocus += (_, _) => EndRename(true);

        _renameBox = box;
        _editorHost.Children.Add(box);
        box.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
    }

    public void EndRename(bool commit)
    {
        if (_renameBox is not { } box || box.Tag is not SlideObject o) return;
        // The field is cleared before removal for the same reentrancy reason as in EndChoiceEdit.
        _renameBox = null;
        _editorHost.Children.Remove(box);
        var v = box.Text.Trim();
        // Blank or whitespace-only names and unchanged names are dropped without a change.
        if (commit && v.Length > 0 && v != o.Name)
        {
            // SealMerge keeps the next undoable edit from merging into this rename.
            if (Undo is { } u) { u.Execute(FreeformParts.Rename(Project, Slide, o, v)); u.SealMerge(); }
            else o.Name = v;     // headless fallback
        }
        Focus();
    }
}
