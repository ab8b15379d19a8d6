using System;
using System.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Commands
{
    /// <summary>
    /// Turns a selection and a structure action (add, duplicate, delete, move) into an undoable command,
    /// so every editing surface shares one copy of the enabled-state and execution logic.
    /// </summary>
    public static class StructureEditing
    {
        /// <summary>Where a selected object sits in the row/column/grid structure, resolved through ObjectLocation.</summary>
        public readonly record struct Context(ContainerObject? Column, ContainerObject? Row, ContainerObject? Grid)
        {
            /// <summary>
            /// False for the default context, which Find returns when the selection has no place in
            /// the structure.
            /// </summary>
            public bool Any => Column != null || Row != null || Grid != null;
        }

        public static Context Find(Slide slide, SlideObject? selected)
        {
            // Anything that is not a container, or a container not found on the slide, resolves to
            // the empty context, and every action then reports itself unavailable.
            if (selected is not ContainerObject c) return default;
            var loc = ObjectLocation.Find(slide, c);
            if (loc is null) return default;

            var p = loc.Parent;
            return StructureQueries.RoleOf(c, p) switch
            {
                ContainerRole.Column => new Context(c,
                    p is { Role: ContainerRole.Row } r ? r : null,
                    p is { Role: ContainerRole.Row } r2 && ObjectLocation.Find(slide, r2)?.Parent is { Role: ContainerRole.Grid } g ? g : null),
                ContainerRole.Row => new Context(null, c,
                    p is { Role: ContainerRole.Grid } g ? g : null),
                ContainerRole.Grid => new Context(null, null, c),
                _ => default,
            };
        }

        /// <summary>The row the selection lives in, or null.</summary>
        public static ContainerObject? RowOf(Slide slide, SlideObject? selected) => Find(slide, selected).Row;

        // ---------------------------------------------------------------------- enabled states

        /// <summary>
        /// Whether <paramref name="action"/> can do anything for the current selection.
        /// </summary>
        public static bool CanRun(Slide slide, SlideObject? selected, StructureAction action)
        {
            var x = Find(slide, selected);
            return action switch
            {
                // A row holds at most 12 columns.
                StructureAction.AddColumnLeft or StructureAction.AddColumnRight => x.Row is { Children.Count: < 12 },

                StructureAction.AddRowAbove or StructureAction.AddRowBelow =>
                    x.Row != null || (x.Grid != null && x.Grid.Children.OfType<ContainerObject>().Any(k => k.Role == ContainerRole.Row)),

                // A duplicated column lands in its own row, which must still have room.
                StructureAction.Duplicate => x.Any && (x.Column is null || (x.Row?.Children.Count ?? 0) < 12),
                StructureAction.Delete => x.Any,

                StructureAction.MoveLeft => x.Column is { } c && IndexIn(slide, c) > 0,
                StructureAction.MoveRight => x.Column is { } c && IndexIn(slide, c) >= 0 && IndexIn(slide, c) < CountIn(slide, c) - 1,
                StructureAction.MoveUp => (x.Row ?? x.Grid) is { } c2 && IndexIn(slide, c2) > 0,
                StructureAction.MoveDown => (x.Row ?? x.Grid) is { } c3 && IndexIn(slide, c3) >= 0 && IndexIn(slide, c3) < CountIn(slide, c3) - 1,
                _ => false,
            };
        }

        // ---------------------------------------------------------------------- execution

        /// <summary>
        /// Runs <paramref name="action"/> on the selection.
        /// A selection that cannot support the action returns an unsuccessful result carrying the reason,
        /// rather than throwing, so every caller can treat it as "nothing happened".
        /// </summary>
        public static StructureResult Run(UndoManager undo, Slide slide, SlideObject? selected, StructureAction action,
            StructureOptions? options = null)
        {
            // CanRun holds every precondition the switch below relies on, including the non-null
            // Row or Grid behind each null-forgiving operator, so it must be checked first.
            if (!CanRun(slide, selected, action))
                return new StructureResult(false, selected, Why(slide, selected, action));

            var x = Find(slide, selected);
            // Sealed so this structural change becomes its own undo step and is never merged into
            // the previous edit.
            undo.SealMerge();
            switch (action)
            {
                case StructureAction.AddColumnLeft:
                case StructureAction.AddColumnRight:
                {
                    bool right = action == StructureAction.AddColumnRight;
                    var cmd = x.Column is { } col
                        ? StructureCommands.AddColumnNextTo(slide, col, right, options, out var added)
                        : StructureCommands.AddColumn(x.Row!, right ? -1 : 0, options, out added);
                    undo.Execute(cmd);
                    return new StructureResult(true, added);
                }

                case StructureAction.AddRowAbove:
                case StructureAction.AddRowBelow:
                {
                    bool below = action == StructureAction.AddRowBelow;
                    // With no row selected, CanRun guaranteed the grid holds at least one row, so
                    // First and Last cannot throw. A row added below goes after the grid's last
                    // row, and one added above goes before its first.
                    var anchor = x.Row ?? (below
                        ? x.Grid!.Children.OfType<ContainerObject>().Last(k => k.Role == ContainerRole.Row)
                        : x.Grid!.Children.OfType<ContainerObject>().First(k => k.Role == ContainerRole.Row));
                    undo.Execute(StructureCommands.AddRowNextTo(slide, anchor, below, out var added));
                    return new StructureResult(true, added);
                }

                case StructureAction.Duplicate:
                {
                    // The innermost selected container: column, else row, else grid.
                    var c = x.Column ?? x.Row ?? x.Grid!;
                    undo.Execute(StructureCommands.Duplicate(slide, c, out var made));
                    return new StructureResult(true, made);
                }

                case StructureAction.Delete:
                {
                    // The node to select afterwards is found before the container is removed.
                    var c = x.Column ?? x.Row ?? x.Grid!;
                    // Must run before the remove command executes, because afterwards the
                    // container no longer has a location to climb from.
                    var survivor = SurvivorAfterDelete(slide, c);
                    if (x.Column is { } col)
                        undo.Execute(StructureCommands.RemoveColumn(slide, col));
                    else if (x.Row is { } row)
                        undo.Execute(StructureCommands.RemoveRow(slide, row));
                    else
                        undo.Execute(ModelCommands.DeleteObject(slide, x.Grid!));
                    return new StructureResult(true, survivor);
                }

                default:
                {
                    // Left and up both step toward a lower index (-1); right and down step toward
                    // a higher one (+1).
                    int dir = action is StructureAction.MoveLeft or StructureAction.MoveUp ? -1 : 1;
                    var c = action is StructureAction.MoveLeft or StructureAction.MoveRight
                        ? x.Column
                        : (x.Row ?? x.Grid);
                    undo.Execute(StructureCommands.Move(slide, (ContainerObject)c!, dir));
                    // A move keeps the same object selected, so the original selection is
                    // returned.
                    return new StructureResult(true, selected);
                }
            }
        }

        /// <summary>
        /// The message shown when an action cannot run for the selection.
        /// </summary>
        private static string Why(Slide slide, SlideObject? selected, StructureAction a)
        {
            var x = Find(slide, selected);
            if (!x.Any) return "Select a row or column first.";
            if (a is StructureAction.AddColumnLeft or StructureAction.AddColumnRight
                && x.Row is { Children.Count: >= 12 })
                return "A row holds at most 12 columns.";
            // The fallback for every other blocked action, such as a move at the first or last
            // position.
            return "That is not possible here.";
        }

        /// <summary>
        /// The container to select once <paramref name="o"/> is deleted: its parent, climbing past any row or
        /// grid that would be left holding only this one child. May be null.
        /// </summary>
        private static SlideObject SurvivorAfterDelete(Slide slide, ContainerObject o)
        {
            var container = ObjectLocation.Find(slide, o)?.Parent;
            // Climbs while the parent holds exactly one child and is a row or grid, since deleting
            // that child would leave it empty. The loop stops at a null parent, so the result can
            // be null despite the non-nullable return type.
            while (container?.Children is { Count: 1 } && container is { } k
                && (StructureQueries.IsRow(k) || k.Role == ContainerRole.Grid))
                container = ObjectLocation.Find(slide, k)?.Parent;
            return container!;
        }

        private static int IndexIn(Slide slide, ContainerObject o) => ObjectLocation.Find(slide, o)?.Index ?? -1;
        /// <summary>
        /// Returns 0 for an unlocated container, so the move-right and move-down checks cannot pass
        /// for it.
        /// </summary>
        private static int CountIn(Slide slide, ContainerObject o) => ObjectLocation.Find(slide, o)?.Owner.Count ?? 0;
    }
}
