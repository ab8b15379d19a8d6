/*
 * Handles inserting copies, z-order arrangement, and alignment or distribution of slide objects,
 * wrapping each change in document commands. InsertCopies runs in one undo transaction. It first
 * imports symbol definitions and fresh variables for the copies, then places each copy in one of
 * three ways: right after its source, inside the responsive container tree, or on the target layer
 * with an offset. It then selects the copies. Arrange steps through the selection in a fixed index
 * order, and Align measures only top-level objects against either their shared bounding box or the
 * whole slide.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private void InsertCopies(
        Slide slide,
        List<SlideObject> objs,
        List<Trigger> triggers,
        double offset,
        string description,
        IReadOnlyList<SlideObject>? sourceObjects = null,
        double? sideStep = null,
        double offsetPerStep = 2)
    {
        // Vertical offset falls back to the horizontal one, so copies shift diagonally by default.
        // For example, offset 10 with sideStep 0 moves a copy right only.
        double offsetV = sideStep ?? offset;
        if (Document is null || objs.Count == 0) return;
        // The active layer is used only when it belongs to this slide; otherwise copies land on
        // the base layer.
        Layer target = Document.ActiveLayer is { } a && slide.AllLayers().Contains(a)
            ? a : slide.BaseLayer;
        // Snapshot taken before any insert, so name clashes are checked against the slide's
        // original objects plus the copies already handled earlier in this loop.
        List<SlideObject> existing = slide.AllObjects().ToList();
        using (Document.Undo.BeginTransaction(description))
        {
            // Linked symbol definitions are imported only outside master view.
            if (!Document.IsMasterView)
            {
                foreach (IModelCommand command in SymbolCommands.ImportDefinitions(
                    Document.Project, objs, Clipboard.LinkedDefinitions()))
                {
                    Document.Execute(command);
                }
            }
            foreach (IModelCommand command in VariableCommands.FreshVariablesForCopies(
                Document.Project, objs, triggers))
            {
                Document.Execute(command);
            }
            for (int i = 0; i < objs.Count; i++)
            {
                SlideObject o = objs[i];
                // On a case-insensitive clash, the trailing number is stripped and NextName picks
                // a free name. For example, "Box 2" is reduced to "Box" before a new number is
                // chosen.
                if (existing.Any(e => string.Equals(e.Name, o.Name, StringComparison.OrdinalIgnoreCase)))
                    o.Name = ObjectKinds.NextName(StripNumber(o.Name), existing.Concat(objs.Take(i)));
                // sourceObjects is paired with objs by index, so copy i is inserted directly after
                // source i in the same owner collection.
                SlideObject? after = sourceObjects is not null && i < sourceObjects.Count ? sourceObjects[i] : null;
                ObjectLocation? location = after is null ? null : ObjectLocation.Find(slide, after);
                if (location is not null)
                {
                    // Top-level copies shift by offset and offsetV, and copies inside flow
                    // containers shift by offsetPerStep. Copies in any other container mode keep
                    // their coordinates.
                    if (location.Parent is null || location.Parent.Mode == ContainerMode.Flow)
                    {
                        o.X += location.Parent is null ? offset : offsetPerStep;
                        o.Y += location.Parent is null ? offsetV : offsetPerStep;
                    }
                    Document.Execute(new InsertItemCommand<SlideObject>(location.Owner, o,
                        location.Index + 1, $"{description} {o.Name}"));
                    continue;
                }
                // On a responsive slide, a copy goes into the primary selected container when that
                // container sits on the target layer; otherwise it goes into the layer's
                // responsive root.
                if (slide.Mode == SlideLayoutMode.Responsive && target.ResponsiveRoot is ContainerObject root)
                {
                    ContainerObject? parent = Document.Selection.Primary as ContainerObject is { } c
                        && ObjectLocation.Find(slide, c)?.Layer == target ? c : null;
                    if (o is ContainerObject && parent is null) parent = root;
                    Document.Execute(ModelCommands.AddObject(parent ?? root, o));
                    continue;
                }
                // Fallback placement: offset on both axes and add the copy to the target layer.
                o.X += offset;
                o.Y += offsetV;
                Document.Execute(ModelCommands.AddObject(target, o));
            }
            // Triggers are added to the target layer only after every object has been inserted.
            foreach (Trigger trigger in triggers) Document.Execute(ModelCommands.AddTrigger(target, trigger));
        }
        // Copies whose StateOf points to another copy in this batch are left out of the new
        // selection.
        Document.Selection.Set(objs.Where(o =>
            o.StateOf is not { } membership
            || !objs.Any(p => p.Id == membership.ObjectId)).ToList());
        StatusText = objs.Count == 1 ? $"{description}: {objs[0].Name}" : $"{description}: {objs.Count} objects";
    }

    /// <summary>
    /// Drops a trailing space-separated integer: "Box 12" becomes "Box". "Box v2" and a name whose
    /// only space is at index 0 come back unchanged.
    /// </summary>
    private static string StripNumber(string name)
    {
        int space = name.LastIndexOf(' ');
        return space > 0 && int.TryParse(name[(space + 1)..], out _) ? name[..space] : name;
    }

    // --------------------------------------------------------- arrange

    [RelayCommand]
    private void Arrange(string order)
    {
        // Returns without effect when nothing editable is selected, there is no document, or the
        // order string doesn't parse as a ZOrder value.
        if (EditableSelection() is not var (slide, selected)
            || Document is null || !Enum.TryParse(order, out ModelCommands.ZOrder choice)) return;
        // Sorted by current index from bottom to top; BringForward and SendToBack then walk the
        // list from the top index down instead.
        List<SlideObject> sequence = selected.OrderBy(o => ObjectLocation.Find(slide, o).Index).ToList();
        if (choice is ModelCommands.ZOrder.BringForward or ModelCommands.ZOrder.SendToBack) sequence.Reverse();
        using (Document.Undo.BeginTransaction(ChoiceName(choice)))
        {
            foreach (SlideObject o in sequence)
            {
                // Only single steps try the overlap jump; a null result falls back to the ordinary
                // Arrange command.
                IModelCommand? stepped = choice is ModelCommands.ZOrder.BringForward or ModelCommands.ZOrder.SendBackward
                    ? StepPastOverlap(slide, o, choice == ModelCommands.ZOrder.BringForward, selected)
                    : null;
                Document.Execute(stepped ?? ModelCommands.Arrange(slide, o, choice));
            }
        }
        StatusText = ChoiceName(choice);
    }

    /// <summary>
    /// One click changes structure, not pixels: if stepping would leave
    /// the object on the same pixels as its neighbour, step past it
    /// instead of doing nothing the eye can see.
    /// </summary>
    private static IModelCommand? StepPastOverlap(Slide slide, SlideObject obj, bool forward, IReadOnlyList<SlideObject> selected)
    {
        // Uses strict comparisons, so touching edges don't count. For example, g at X 0 with width
        // 10 and h at X 10 fails 10 < 10, so they don't overlap.
        static bool Overlaps(SlideObject g, SlideObject h) =>
            g.X < h.X + h.Width && h.X < g.X + g.Width && g.Y < h.Y + h.Height && h.Y < g.Y + g.Height;
        // Only applies on fixed-layout slides to objects directly on a layer, not inside a
        // container.
        if (slide.Mode != SlideLayoutMode.Fixed || ObjectLocation.Find(slide, obj) is not { Parent: null } location)
            return null;
        ObservableCollection<SlideObject> siblings = location.Owner;
        int? overlapping = null;
        if (forward)
        {
            // Searches upward for the nearest unselected sibling that overlaps. Selected siblings
            // are skipped because they are moved in their own turn.
            for (int i = location.Index + 1; i < siblings.Count && overlapping is null; i++)
                if (!selected.Contains(siblings[i]) && Overlaps(obj, siblings[i])) overlapping = i;
        }
        else
        {
            for (int i = location.Index - 1; i >= 0 && overlapping is null; i--)
                if (!selected.Contains(siblings[i]) && Overlaps(obj, siblings[i])) overlapping = i;
        }
        // Moves the object straight to the overlapping sibling's index, putting it past that
        // neighbour in one command.
        return overlapping is { } target
            ? new MoveItemCommand<SlideObject>(siblings, obj, target, forward ? "BringForward" : "SendBackward")
            : null;
    }

    private static string ChoiceName(ModelCommands.ZOrder z) => ChoiceEditor.Humanize(z.ToString());

    // ------------------------------------------------- align / distribute

    public bool AlignSelectedObjects => !AlignToSlide;

    /// <summary>
    /// Only the exact string "true" turns Align to Slide on; any other value turns it off.
    /// </summary>
    [RelayCommand]
    private void SetAlignToSlide(string on) => AlignToSlide = on == "true";

    private bool CanAlign(string how) => HasEditableSelection();

    /// <summary>
    /// With two or more objects selected, align them to their collective
    /// bounding box (or to the slide with Align to Slide). Distribute
    /// spaces objects so the gaps between them are equal: with just one
    /// object it is centered on the slide; with two and no slide
    /// reference there is nothing to distribute a pair against.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAlign))]
    private void Align(string how)
    {
        if (EditableSelection() is not var (sel, selected) || Document is null || how is null) return;
        // Responsive slides use their own alignment path.
        if (sel.Mode == SlideLayoutMode.Responsive)
        {
            AlignResponsive(sel, selected, how);
            return;
        }
        // Objects nested inside containers are dropped; only top-level objects take part.
        var sameLevel = selected.Where(o => ObjectLocation.Find(sel, o)?.Parent is null).ToList();
        if (sameLevel.Count == 0)
        {
            StatusText = "Select objects directly on the slide to align them";
            return;
        }
        double left, top, right, bottom;
        // A single object or Align to Slide uses the full slide rectangle, from 0,0 to SlideWidth
        // and SlideHeight, as the reference.
        if (sameLevel.Count == 1 || AlignToSlide)
        {
            left = 0; top = 0;
            right = Document.Project.SlideWidth;
            bottom = Document.Project.SlideHeight;
        }
        else
        {
            // Otherwise the reference is the bounding box of all top-level selected objects.
            left = sameLevel.Min(o => o.X);
            top = sameLevel.Min(o => o.Y);
            right = sameLevel.Max(o => o.X + o.Width);
            bottom = sameLevel.Max(o => o.Y + o.Height);
        }
        var moves = new List<EditorCommands.Bounds>();
        switch (how)
        {
            case "DistributeH":
                // Distributing two objects inside their own bounding box would leave both at its
                // ends, so no object would move.
                if (sameLevel.Count == 2 && !AlignToSlide)
                {
                    StatusText = "Select at least three objects to distribute (or turn on Align to Slide)";
                    return;
                }
                // A lone object is centred horizontally on the slide and keeps its Y. For example,
                // on a slide 960 wide, an object 200 wide gets X (960 − 200) / 2 = 380.
                if (sameLevel.Count == 1)
                {
                    moves.Add(new(sameLevel[0], Math.Round(left + (right - left - sameLevel[0].Width) / 2, 2), sameLevel[0].Y,
                        sameLevel[0].Width, sameLevel[0].Height));
                    break;
                }
                var byX = sameLevel.OrderBy(o => o.X).ToList();
                double columnWidth = byX.Sum(o => o.Width);
                // Count is at least 2 here, so the division is safe. Example: a span from 0 to 600
                // with three 100-wide objects gives a gap of (600 − 300) / 2 = 150 and X positions
                // 0, 250 and 500. The gap is negative when the widths exceed the span.
                double gap = (right - left - columnWidth) / (byX.Count - 1);
                double x = left;
                foreach (SlideObject o in byX)
                {
                    moves.Add(new(o, Math.Round(x, 2), o.Y, o.Width, o.Height));
                    x += o.Width + gap;
                }
                break;
            case "DistributeV":
                if (sameLevel.Count == 2 && !AlignToSlide)
                {
                    StatusText = "Select at least three objects to distribute (or turn on Align to Slide)";
                    return;
                }
                if (sameLevel.Count == 1)
                {
                    moves.Add(new(sameLevel[0], sameLevel[0].X, Math.Round(top + (bottom - top - sameLevel[0].Height) / 2, 2),
                        sameLevel[0].Width, sameLevel[0].Height));
                    break;
                }
                var byY = sameLevel.OrderBy(o => o.Y).ToList();
                double rowHeight = byY.Sum(o => o.Height);
                // Same scheme as DistributeH, applied vertically and ordered by Y.
                double vGap = (bottom - top - rowHeight) / (byY.Count - 1);
                double y = top;
                foreach (SlideObject o in byY)
                {
                    moves.Add(new(o, o.X, Math.Round(y, 2), o.Width, o.Height));
                    y += o.Height + vGap;
                }
                break;
            default:
                foreach (SlideObject o in sameLevel)
                {
                    (double nx, double ny) = how switch
                    {
                        "Left" => (left, o.Y),
                        "Center" => ((left + right - o.Width) / 2, o.Y),
                        "Right" => (right - o.Width, o.Y),
                        "Top" => (o.X, top),
                        "Middle" => (o.X, (top + bottom - o.Height) / 2),
                        "Bottom" => (o.X, bottom - o.Height),
                        _ => (o.X, o.Y),
                    };
                    // Positions are rounded to two decimals. An unrecognised alignment name leaves
                    // objects where they are.
                    moves.Add(new(o, Math.Round(nx, 2), Math.Round(ny, 2), o.Width, o.Height));
                }
                break;
        }
        // All moves go into one SetBoundsMany command, labelled "Distribute" or "Align" plus the
        // alignment name.
        Document.Execute(EditorCommands.SetBoundsMany(moves,
            how.StartsWith("Distribute", StringComparison.Ordinal) ? "Distribute" : $"Align {how}"));
        Document.Undo.SealMerge();
        // The status wording reflects which reference rectangle was used.
        StatusText = sameLevel.Count == 1 ? $"Aligned to slide ({how})"
            : AlignToSlide ? $"Aligned {sameLevel.Count} objects to the slide ({how})"
            : $"Aligned {sameLevel.Count} objects ({how})";
    }
}
