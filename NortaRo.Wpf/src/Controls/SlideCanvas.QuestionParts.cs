/*
 * Handles keyboard nudging, deletion, in-place caption editing and overlay drawing for the parts
 * of a quiz question on the slide canvas: choices, hotspot areas, and drag & drop items and
 * targets. The key handlers act only when the selection holds exactly one unlocked quiz question
 * with a selected sub-item. They then pass the work to the hotspot or drag & drop edit helpers,
 * which build commands; the canvas executes those commands and then redraws the overlay. Deletions
 * and explicit nudges are wrapped in SealMerge calls. The caption editor is a TextBox placed in
 * the editor host over the part's rectangle, and only one is open at a time. The overlay draws
 * pair links, part outlines, resize corners and a live pairing preview, all clipped to the
 * question's stage.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using WLink = System.Windows.Documents.Hyperlink;
using WMedia = System.Windows.Media;
using WShapes = System.Windows.Shapes;

namespace NortaRo.Wpf.Controls;

/// <summary>The slide editing surface.</summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
    ITableTarget, ITablePenTarget, ITextEditTarget
{
    // Arrow keys nudge the selected question part; Shift moves it further.
    bool QuestionPartKeyDown(Key key)
    {
        // Only plain or Shift-modified arrow keys are handled; with Alt or Control held, the
        // method returns false and the key goes to other handlers.
        if (!(key is Key.Up or Key.Down or Key.Left or Key.Right)
            || (Mods & (ModifierKeys.Alt | ModifierKeys.Control)) != 0)
            return false;
        // The selection must be a single quiz question with a spec and a selected sub-item, and it
        // must not be locked.
        if (Selection is not { Count: 1 } sel || sel.Primary is not QuizQuestionObject { Spec: not null } q
            || sel.Primary.Locked || sel.SubItem is null)
            return false;
        // Shift gives a step of 10 and no Shift gives 1, so Shift+Left yields dx = -10 and dy = 0.
        int step = Mods.HasFlag(ModifierKeys.Shift) ? 10 : 1;
        int dx = key == Key.Right ? step : key == Key.Left ? -step : 0;
        int dy = key == Key.Down ? step : key == Key.Up ? -step : 0;
        if (q.QuestionType == QuestionType.Hotspot && sel.SubItem is HotspotRegion region)
            return NudgeHotspotArea(q, region, dx, dy);
        // Unlike NudgeDragDropPart, no SealMerge surrounds this move. If Move returns null,
        // nothing is executed, but the key is still consumed and the overlay redrawn.
        if (q.QuestionType == QuestionType.FreeformDragDrop && PartOf(q.Spec!, sel.SubItem) is { } part
            && DragDropAreaEdit.BoxOf(q.Spec!, part) is { } box)
        {
            PropertyBatchCommand? batch = DragDropAreaEdit.Move(q.Spec!, part, box, dx, dy);
            if (batch is not null) Execute(batch);
            _overlay.InvalidateVisual();
            return true;
        }
        // Other question types, and sub-items that map to no drag & drop part, leave the key
        // unhandled.
        return false;
    }

    bool QuestionPartDeleteKey(Key key)
    {
        // Only an unmodified Delete or Backspace counts, and never while a text box has focus, so
        // editing text cannot delete a part.
        if ((key is Key.Delete or Key.Back) && Mods == ModifierKeys.None
            && Keyboard.FocusedElement is not TextBoxBase
            && Selection is { Count: 1 } sel && sel.Primary is QuizQuestionObject { Locked: false } q
            && sel.SubItem is { } part)
            return DeleteQuestionPart(q, part) || part is QuizChoice;
        return false;
    }

    /// <summary>Delete question part selected on the stage: a choice, a hotspot
    /// area or a drag &amp; drop part. Returns whether anything was deleted.</summary>
    public bool DeleteQuestionPart(QuizQuestionObject q, object part)
    {
        // A choice can be removed only if it belongs to this question and at least one other
        // choice remains. A hotspot area needs a Hotspot question. Any other part is mapped
        // through PartOf for a drag & drop question, and every unmatched case yields null.
        IModelCommand? command = part switch
        {
            QuizChoice choice when Project is { } project
                && q.Choices.Contains(choice) && q.Choices.Count > 1 =>
                QuestionCommands.RemoveChoice(project, q.Choices, choice, true),
            HotspotRegion region when q.QuestionType == QuestionType.Hotspot
                && q.Spec is { } spec => HotspotAreaEdit.Remove(spec, region),
            _ when q.QuestionType == QuestionType.FreeformDragDrop && q.Spec is { } spec
                    && PartOf(spec, part) is { } p => DragDropAreaEdit.Remove(spec, p),
            _ => null,
        };
        if (command is null) return false;
        // Sealing before and after makes the deletion its own undo step, separate from the edits
        // on either side.
        Undo?.SealMerge();
        // The sub-item selection is cleared before the part is removed, so the selection never
        // refers to a deleted part.
        Selection?.SelectSubItem(null);
        Execute(command);
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    // Moves or resizes a drag & drop part as one separate undoable step.
    public bool NudgeDragDropPart(QuizQuestionObject q,
        DragDropAreaEdit.Part part, double dx, double dy, bool resize = false)
    {
        // Returns false when the question has no spec or the part has no box in it.
        if (q.Spec is not { } spec || DragDropAreaEdit.BoxOf(spec, part) is not { } box) return false;
        // The same deltas go to Resize or to Move, depending on the resize flag.
        PropertyBatchCommand? batch = resize ? DragDropAreaEdit.Resize(spec, part, box, dx, dy)
                                             : DragDropAreaEdit.Move(spec, part, box, dx, dy);
        if (batch is null) return false;
        Undo?.SealMerge();
        Execute(batch);
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    // What the stage shows of one drag & drop area, in slide coordinates.
    public Rect? DragDropPartRect(QuizQuestionObject q, DragDropAreaEdit.Part part)
    {
        // The question's scene node supplies the stage width and position. PartRect works relative
        // to the node, so its result is shifted: a part at (10,20) in a node at (100,50) becomes
        // (110,70).
        if (!_nodeMap.TryGetValue(q, out SceneNode? node)
            || DragDropVisual.PartRect(q, node.Rect.Width, part, EffectiveTheme) is not { } rect)
            return null;
        rect.Offset(node.Rect.X, node.Rect.Y);
        return rect;
    }

    /// <summary>The in-place editor for a drag & drop caption, if one is open.</summary>
    public TextBox? DragDropCaptionEditor => _dragDropCaption;

    /// <summary>Begin in-place editing of a drag item's text, a target's label
    /// or a hotspot's name over the stage. Returns false unless the point hits
    /// such a part.</summary>
    public bool BeginDragDropCaptionEditAt(QuizQuestionObject q, Point slidePoint)
    {
        // An undo stack is required because committing a caption goes through Undo.Execute.
        if (q.Spec is not { } spec || Undo is null) return false;
        object? model;
        Rect area;
        // For hotspot questions the hit area supplies the model and rectangle; for drag & drop
        // questions the hit part does. Any other case does not start an edit.
        if (q.QuestionType == QuestionType.Hotspot
            && HotspotAreaAt(q, slidePoint) is { } hit
            && HotspotAreaRect(q, hit.Index) is { } spot)
        {
            model = spec.Regions[hit.Index]; area = spot;
        }
        else if (q.QuestionType == QuestionType.FreeformDragDrop
            && DragDropHit(q, slidePoint) is { } part
            && DragDropPartRect(q, part.Part) is { } rect)
        {
            model = PartModel(spec, part.Part); area = rect;
        }
        else return false;

        // Any editor that is already open is committed first, so at most one caption editor
        // exists.
        EndDragDropCaptionEdit(commit: true);
        // The box is at least 80 wide, or as wide as the area if that is wider. The layout
        // transform scales it by the current zoom so it matches the stage.
        var box = new TextBox { Text = CaptionOf(model), FontSize = 16,
            BorderThickness = new Thickness(2), BorderBrush = AccentBrush,
            Width = Math.Max(80, area.Width), Tag = model,
            LayoutTransform = new ScaleTransform(Zoom, Zoom) };
        box.SetValue(AutomationProperties.NameProperty,
            model switch { DragItem => "Drag item text",
                           HotspotRegion => "Hotspot name", _ => "Drop target name" });
        // The box is placed at the part's top-left corner, converted from slide to surface
        // coordinates.
        Point top = ToSurface(area.TopLeft);
        Canvas.SetLeft(box, top.X); Canvas.SetTop(box, top.Y);
        // Escape discards and Enter commits; both are marked handled so the key does not reach the
        // canvas.
        box.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { EndDragDropCaptionEdit(commit: false); e.Handled = true; }
            else if (e.Key == Key.Enter) { EndDragDropCaptionEdit(commit: true); e.Handled = true; }
        };
        // Losing focus commits the edit, for example when the user clicks elsewhere.
        box.LostKeyboardFocus += (_, _) => EndDragDropCaptionEdit(commit: true);
        _dragDropCaption = box;
        _editorHost.Children.Add(box);
        // Focusing waits for Loaded, because the box cannot take focus before it is in the visual
        // tree.
        box.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
        return true;
    }

    /// <summary>
    /// Unknown model types give an empty caption.
    /// </summary>
    static string CaptionOf(object model) => model switch
    {
        DragItem item => item.Text,
        NortaRo.Core.Model.DropTarget target => target.Label,
        HotspotRegion region => region.Label,
        _ => string.Empty,
    };

    /// <summary>Finish the open caption edit, committing or discarding it.</summary>
    public void EndDragDropCaptionEdit(bool commit)
    {
        TextBox? box = _dragDropCaption;
        if (box is null) return;
        // The field is cleared before the box is removed, so a reentrant call stops at the null
        // check. Such a call can come from LostKeyboardFocus when the box leaves the tree.
        _dragDropCaption = null;
        _editorHost.Children.Remove(box);
        // Nothing is recorded when the text is unchanged, so the undo history gets no empty steps.
        if (commit && box.Tag is { } model && box.Text != CaptionOf(model))
        {
            IModelCommand? command = model switch
            {
                DragItem item => SetPropertyCommand.Create(item, nameof(DragItem.Text), box.Text, "Edit drag item"),
                NortaRo.Core.Model.DropTarget target => SetPropertyCommand.Create(target, nameof(NortaRo.Core.Model.DropTarget.Label), box.Text, "Edit drop target"),
                _ => SetPropertyCommand.Create((HotspotRegion)model, nameof(HotspotRegion.Label), box.Text, "Rename hotspot"),
            };
            Undo?.Execute(command);
        }
        // Returns keyboard focus to the canvas after the editor closes.
        Focus();
    }

    void DrawDragDropOverlay(System.Windows.Media.DrawingContext dc, Brush accent)
    {
        // The hotspot and object drag & drop overlays always draw first. The part editing overlay
        // below draws only for a single selected drag & drop question that is placed at root and
        // not rotated, so that its axis-aligned rectangles line up with the stage.
        DrawHotspotQuestionOverlay(dc, accent);
        DrawObjectDragDropOverlay(dc);
        if (Selection is not { Count: 1 } sel
            || sel.Primary is not QuizQuestionObject { QuestionType: QuestionType.FreeformDragDrop,
                Spec: { } spec } q
            || !_nodeMap.TryGetValue(q, out SceneNode? node)
            || node.Placement != PlacementKind.Root || q.Rotation != 0) return;

        // Where a part shows on the surface.
        Rect? Screen(DragDropAreaEdit.Part which) =>
            DragDropPartRect(q, which) is { } area
                ? new Rect(ToSurface(area.TopLeft), ToSurface(area.BottomRight)) : null;

        // Clip the handles and pair links to the rendered stage.
        dc.PushClip(new RectangleGeometry(new Rect(ToSurface(node.Rect.TopLeft),
            ToSurface(node.Rect.BottomRight))));
        // Pair links: a line from each drag item to its own target.
        for (int i = 0; i < spec.DragItems.Count; i++)
        {
            // The item currently being pair-dragged is skipped, because the preview at the end
            // draws its link.
            if (_pairDrag?.Item == i) continue;
            // Items without a paired target get no link.
            if (DragDropAreaEdit.PairOf(spec, spec.DragItems[i]) is not { } target) continue;
            if (Screen(new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Item, i)) is not { } from
                || Screen(new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Target, target)) is not { } dest)
                continue;
            // The link is colored by its target index, so it matches that target's pair color.
            var link = new Pen(new SolidColorBrush(DragDropVisual.PairColor(target)), 1.5)
            { DashStyle = DashStyles.Dash };
            Point center = new(from.X + from.Width / 2, from.Y + from.Height / 2);
            Point to = new(dest.X + dest.Width / 2, dest.Y + dest.Height / 2);
            // The line starts at the item's edge facing the target's centre. If that centre lies
            // inside the item's box, only the end dot is drawn.
            Point start = EdgeToward(from, center, to);
            if (!from.Contains(to)) dc.DrawLine(link, start, to);
            dc.DrawEllipse(link.Brush, null, to, 3, 3);
        }
        // Unfocused parts get a dotted outline; the resize corners use the thin solid pen.
        var dotted = new Pen(accent, 1) { DashStyle = DashStyles.Dot };
        var keyboard = new Pen(accent, 1.25);
        // This part is compared with each part below to decide which one gets the solid focus
        // outline.
        DragDropAreaEdit.Part? selected = PartOf(spec, Selection.SubItem);
        foreach (DragDropAreaEdit.Part part in DragDropAreaEdit.Parts(spec))
        {
            if (Screen(part) is not { } box) continue;
            // The dragged or selected part gets a solid outline.
            bool focused = _dragDropDrag?.Part == part
                || selected is { } s && s == part;
            dc.DrawRectangle(null, focused ? new Pen(accent, 2) : dotted, box);
            // Resize corner.
            dc.DrawRectangle(Brushes.White, keyboard, new Rect(box.Right - 3.5, box.Bottom - 3.5, 7, 7));
        }
        // Preview the pairing the drag would make.
        if (_pairDrag is { Question: var question, Item: var item, At: var at }
            && ReferenceEquals(question, q))
        {
            if (Screen(new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Item, item)) is { } from)
            {
                // PairTargetAt gives the index of the target under the pointer. A null result
                // fails the >= 0 test, so no target is highlighted and the link falls back to the
                // accent color.
                int? paired = PairTargetAt(q, at);
                if (paired >= 0
                    && Screen(new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Target, paired.Value)) is { } dest)
                    dc.DrawRectangle(null, new Pen(new SolidColorBrush(
                        DragDropVisual.PairColor(paired.Value)), 3), dest);
                var link = new Pen(paired >= 0
                    ? new SolidColorBrush(DragDropVisual.PairColor(paired.Value)) : accent, 2)
                { DashStyle = DashStyles.Dash };
                // The badge centre is the pairing point, so start there.
                Point start = ToSurface(DragDropVisual.BadgeCenter(DragDropPartRect(q,
                    new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Item, item))!.Value));
                // The preview line and its end dot follow the pointer position stored in the pair
                // drag.
                dc.DrawLine(link, start, ToSurface(at));
                dc.DrawEllipse(link.Brush, null, ToSurface(at), 4, 4);
            }
        }
        // This Pop matches the PushClip above. The early return happens before the push, so that
        // path needs no Pop.
        dc.Pop();
    }
}
