using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Editing a drag-and-drop question directly on the canvas: move, resize, delete and pair the drag items and
/// drop targets. Pure, so it is testable without WPF.
///
/// The interaction region sits below the task prompt, inset by <see cref="Padding"/> from the object's edges
/// and separated from the prompt by <see cref="PromptGap"/>. It spans the object's width and keeps the
/// question's area proportions.
/// </summary>
public static class DragDropAreaEdit
{
    /// <summary>Pixels of clear space between the object's edges and the interaction region.</summary>
    public const double Padding = 16;
    /// <summary>Pixels of clear space between the prompt and the interaction region below it.</summary>
    public const double PromptGap = 12;
    public const string MoveDescription = "Move Drag and Drop Part";
    public const string ResizeDescription = "Size Drag and Drop Part";
    /// <summary>The smallest a part can be made, so it always stays grabbable.</summary>
    public const double MinTargetSize = 20;
    public const string DeleteItemDescription = "Delete drag item";
    public const string DeleteTargetDescription = "Delete drop target";
    public const string PairDescription = "Set Correct Target";

    /// <summary>Which of a question's parts an edit addresses.</summary>
    public enum PartKind
    {
        Item,
        Target,
    }

    /// <summary>One addressable part of a drag-and-drop question.</summary>
    public readonly record struct Part(PartKind Kind, int Index);

    /// <summary>An axis-aligned rectangle in the question's pixel space.</summary>
    public readonly record struct Box(double X, double Y, double Width, double Height)
    {
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public bool Contains(double x, double y) => x >= X && x <= Right && y >= Y && y <= Bottom;
    }

    /// <summary>
    /// What a pointer at a question's space landed on. <see cref="Grip"/> means the bottom-right corner, which is
    /// how an element is resized; anywhere else on it is a move.
    /// </summary>
    public readonly record struct Hit(Part Part, bool Grip);

    /// <summary>The interaction region for an object this wide, in the proportions of the question's area.</summary>
    /// <param name="objectWidth">The canvas width the region is drawn into.</param>
    /// <param name="promptHeight">The prompt's height; zero when there is no prompt.</param>
    public static DragDropAreaEdit.Box Area(QuestionSpec s, double objectWidth, double promptHeight)
    {
        // The width is floored at 1, so a canvas narrower than the padding still gives a positive
        // region and a positive scale.
        var width = Math.Max(1, objectWidth - 2 * Padding);
        // The vertical offset counts the prompt and its gap only when a prompt exists. With no
        // prompt the region starts right below the top padding.
        return new Box(Padding, Padding + (promptHeight > 0 ? promptHeight + PromptGap : 0), width,
            width * s.AreaHeight / s.AreaWidth);
    }

    /// <summary>Screen pixels per pixel of model space at this size — the region is one uniform scale.</summary>
    public static double Scale(QuestionSpec s, double objectWidth)
        => Math.Max(1, objectWidth - 2 * Padding) / s.AreaWidth;

    /// <summary>The object height that fits this question's region and prompt.</summary>
    public static double NeededHeight(QuestionSpec s, double objectWidth, double promptHeight)
        => Area(s, objectWidth, promptHeight).Bottom + Padding;

    /// <summary>
    /// Targets are listed first and items after. HitTest walks this list in reverse, which gives
    /// items priority and makes later targets win over earlier ones.
    /// </summary>
    public static IEnumerable<Part> Parts(QuestionSpec s)
        => Enumerable.Range(0, s.DropTargets.Count).Select(i => new Part(PartKind.Target, i))
           .Concat(Enumerable.Range(0, s.DragItems.Count).Select(i => new Part(PartKind.Item, i)));

    /// <summary>A part's box at full size. Targets carry their own; items are all the drag-item size.</summary>
    public static Box? BoxOf(QuestionSpec s, Part p) => p.Kind == PartKind.Item
        ? p.Index < 0 || p.Index >= s.DragItems.Count ? null
            : new Box(s.DragItems[p.Index].X, s.DragItems[p.Index].Y, s.ItemWidth, s.ItemHeight)
        : p.Index < 0 || p.Index >= s.DropTargets.Count ? null
            : new Box(s.DropTargets[p.Index].X, s.DropTargets[p.Index].Y, s.DropTargets[p.Index].Width, s.DropTargets[p.Index].Height);

    /// <summary>
    /// The topmost part under a point in the question's space, or whose grip lies within the grip radius. Items
    /// are drawn above targets, so they win an exact tie; among targets the later one is drawn on top.
    /// </summary>
    public static Hit? HitTest(QuestionSpec s, double x, double y, double gripRadius)
    {
        // The walk goes from last to first, so the first match found is the part drawn on top.
        foreach (Part p in Parts(s).Reverse())
        {
            if (BoxOf(s, p) is not { } box)
            {
                continue;
            }

            // The grip is a square of ±gripRadius around the bottom-right corner and may reach
            // outside the box. A pointer just past the corner still counts as a resize.
            bool grip = Math.Abs(x - box.Right) <= gripRadius && Math.Abs(y - box.Bottom) <= gripRadius;
            if (grip || box.Contains(x, y))
            {
                return new Hit(p, grip);
            }
        }

        return null;
    }

    /// <summary>Move a part so it has been dragged by (<paramref name="dx"/>, <paramref name="dy"/>), held on the surface.</summary>
    public static PropertyBatchCommand? Move(QuestionSpec s, Part p, Box start, double dx, double dy)
    {
        // A whole pixel, and on the question's surface.
        double x = Math.Round(Math.Clamp(start.X + dx, 0, Math.Max(0, s.AreaWidth - start.Width)));
        // The upper bound is floored at 0, so a part wider or taller than the area is pinned to
        // the origin rather than making Clamp throw on min > max.
        double y = Math.Round(Math.Clamp(start.Y + dy, 0, Math.Max(0, s.AreaHeight - start.Height)));

        // DragItem.X and DragItem.Y are the property names used for targets as well, so either
        // kind is written through the same names.
        object target = p.Kind == PartKind.Item ? s.DragItems[p.Index] : s.DropTargets[p.Index];
        (double currentX, double currentY) = p.Kind == PartKind.Item
            ? (s.DragItems[p.Index].X, s.DragItems[p.Index].Y)
            : (s.DropTargets[p.Index].X, s.DropTargets[p.Index].Y);
        // A drag that snaps back to the current pixel yields no command, which keeps empty moves
        // off the undo stack.
        if (x == currentX && y == currentY)
        {
            return null;
        }

        return new PropertyBatchCommand(MoveDescription, [
            ShapeCommands.PlainWrite(target, nameof(DragItem.X), x),
            ShapeCommands.PlainWrite(target, nameof(DragItem.Y), y)]);
    }

    /// <summary>
    /// Resize a part to (<paramref name="dx"/>, <paramref name="dy"/>) more than its start size, clamped so it stays on the
    /// surface and never shrinks below a workable size. An item changes the size shared by all drag items;
    /// a target only its own.
    /// </summary>
    public static PropertyBatchCommand? Resize(QuestionSpec s, Part p, Box start, double dx, double dy)
    {
        double minimum = MinTargetSize;
        // The size is limited by the room left from the part's start position to the area's far
        // edge. When that room is less than MinTargetSize, the minimum still wins. At X 90 in a
        // 100-wide area, the width is 20 even though it overruns.
        double width = Math.Round(Math.Clamp(start.Width + dx, minimum, Math.Max(minimum, s.AreaWidth - start.X)));
        double height = Math.Round(Math.Clamp(start.Height + dy, minimum, Math.Max(minimum, s.AreaHeight - start.Y)));

        if (p.Kind == PartKind.Item)
        {
            // Item size is shared by the whole question, so it is compared against and written to
            // the spec, not to one item.
            if (width == s.ItemWidth && height == s.ItemHeight)
            {
                return null;
            }

            return new PropertyBatchCommand(ResizeDescription, [
                ShapeCommands.PlainWrite(s, nameof(s.ItemWidth), width),
                ShapeCommands.PlainWrite(s, nameof(s.ItemHeight), height)]);
        }

        DropTarget target = s.DropTargets[p.Index];
        if (width == target.Width && height == target.Height)
        {
            return null;
        }

        return new PropertyBatchCommand(ResizeDescription, [
            ShapeCommands.PlainWrite(target, nameof(DropTarget.Width), width),
            ShapeCommands.PlainWrite(target, nameof(DropTarget.Height), height)]);
    }

    /// <summary>
    /// Remove one part. A target can go while an item is assigned to it; that item is taken off it in the same
    /// step.
    /// </summary>
    public static IModelCommand? Remove(QuestionSpec s, Part p)
    {
        if (p.Kind == PartKind.Item)
        {
            return p.Index < 0 || p.Index >= s.DragItems.Count
                ? null
                : new RemoveItemCommand<DragItem>(s.DragItems, s.DragItems[p.Index], DeleteItemDescription);
        }

        // An index out of range gives no command rather than throwing.
        if (p.Index < 0 || p.Index >= s.DropTargets.Count)
        {
            return null;
        }

        var target = s.DropTargets[p.Index];
        var steps = new List<IModelCommand> { new RemoveItemCommand<DropTarget>(s.DropTargets, target, DeleteTargetDescription) };

        // Every item that lists the removed target loses that id inside the same composite
        // command. Undo then restores the target and the pairings together.
        foreach (DragItem item in s.DragItems.Where(d => d.TargetIds.Contains(target.Id)))
        {
            steps.Add(new RemoveItemCommand<string>(item.TargetIds, target.Id));
        }

        return new CompositeCommand(DeleteTargetDescription, steps);
    }

    /// <summary>
    /// Assign an item to a target, or clear the assignment with no target. Without <paramref name="add"/> it replaces
    /// the previous choice, so assigning it anywhere takes it off the rest. With <paramref name="add"/> it is added
    /// to the assignment — unless already assigned there, where it is taken off it again (the editor's Shift+click).
    /// </summary>
    public static IModelCommand? SetPair(DragItem item, string? targetId, bool add = false)
    {
        // Both lists are copied before anything changes, so the undo delegate restores the exact
        // prior order even after TargetIds is mutated.
        var old = item.TargetIds.ToList();
        // A null targetId clears every pairing. Otherwise, with add, the id is toggled on or off.
        // Without add, the list becomes just that one id.
        var next = targetId is null ? [] : add
            ? old.Contains(targetId) ? old.Where(id => id != targetId).ToList() : [.. old, targetId]
            : new List<string> { targetId };
        // An unchanged assignment produces no command.
        if (old.SequenceEqual(next))
        {
            return null;
        }

        // The list is rewritten in place rather than replaced, so any holder of TargetIds sees the
        // change.
        void Apply(List<string> ids)
        {
            item.TargetIds.Clear();
            foreach (string id in ids)
            {
                item.TargetIds.Add(id);
            }
        }

        return new DelegateCommand(PairDescription, () => Apply(next), () => Apply(old));
    }

    /// <summary>The index of the target an item is currently assigned to, or null.</summary>
    public static int? PairOf(QuestionSpec s, DragItem item)
    {
        // The first listed id that matches an existing target wins. Ids with no matching target
        // are skipped.
        foreach (string targetId in item.TargetIds)
        {
            for (int i = 0; i < s.DropTargets.Count; i++)
            {
                if (s.DropTargets[i].Id == targetId)
                {
                    return i;
                }
            }
        }

        return null;
    }
}
