/*
 * Builds undoable composite commands that restructure a fixed-layout slide: grouping top-level
 * objects of one layer into a static container, ungrouping, moving one object into or out of a
 * group, and editing ruler guides. Group converts member coordinates from absolute to percent of
 * the group box; Ungroup and Move convert them back from the group's box, and Ungroup also rotates
 * members about the group centre. Each public restructuring method checks its Can predicate first
 * and throws ArgumentException on failure, then queues removals, property sets and insertions into
 * one CompositeCommand. Values are computed from the model as it stands, so the command should run
 * before the model changes. Guide edits replace the whole guide list in one property set.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// Static-group creation and reversal. Both are fully undoable (composites of the existing granular
/// commands) and single-level by design.
/// </summary>
public static class GroupCommands
{
    /// <summary>>=2 objects, all top-level, all on the same layer.</summary>
    public static bool CanGroup(Slide slide, IReadOnlyCollection<SlideObject> objects)
    {
        // Fewer than two objects, including an empty set, or a non-fixed slide makes grouping
        // impossible.
        if (slide.Mode != SlideLayoutMode.Fixed || objects.Count < 2) return false;
        Layer layer = null;
        foreach (SlideObject o in objects)
        {
            // Objects not found on the slide get null; a non-null Parent means the object sits
            // inside a container, and nested objects are rejected.
            ObjectLocation loc = ObjectLocation.Find(slide, o);
            if (loc == null || loc.Parent != null) return false;
            // The layer seen first becomes the reference, compared by identity, so a set spanning
            // two layers fails on its first mismatch.
            if (layer != null && !ReferenceEquals(layer, loc.Layer)) return false;
            layer = loc.Layer;
        }
        return true;
    }

    /// <summary>
    /// Only a group container whose location has no parent qualifies, i.e. a top-level group on a
    /// fixed slide.
    /// </summary>
    public static bool CanUngroup(Slide slide, SlideObject obj) =>
        slide.Mode == SlideLayoutMode.Fixed && obj is ContainerObject { IsGroup: true } && ObjectLocation.Find(slide, obj)?.Parent == null;

    /// <summary>
    /// Groups the (non-empty) set. The group box is the set's absolute bounding box; each member's
    /// coordinates become a percent box of that group; the group is inserted at the topmost member's
    /// z-index and fit to the set's outer bounds. One undoable step.
    /// </summary>
    public static IModelCommand Group(Slide slide, IReadOnlyCollection<SlideObject> objects, out ContainerObject group, string name = null)
    {
        if (!CanGroup(slide, objects)) throw new ArgumentException("These objects cannot be grouped.", nameof(objects));
        Layer layer = ObjectLocation.Find(slide, objects.First()).Layer;
        // Sorting by current layer index keeps the members' relative stacking order inside the
        // group.
        List<SlideObject> ordered = objects.OrderBy(o => layer.Objects.IndexOf(o)).ToList();
        double minX = ordered.Min(o => o.X), minY = ordered.Min(o => o.Y);
        double maxX = ordered.Max(o => o.X + o.Width), maxY = ordered.Max(o => o.Y + o.Height);
        // Clamping to at least 1 keeps the percent divisions below finite; two zero-width objects
        // at the same X give gw = 1.
        double gw = Math.Max(1, maxX - minX), gh = Math.Max(1, maxY - minY);
        group = new ContainerObject { Name = name ?? NextName(slide), Mode = ContainerMode.Static, Preset = "group", X = minX, Y = minY, Width = gw, Height = gh };
        // Index where the topmost member lands once the lower members are gone; members at 2 and 5
        // give 4, so after both are removed the group goes where index 5 was.
        int topIndex = layer.Objects.IndexOf(ordered[^1]) - (ordered.Count - 1);
        List<IModelCommand> c = new();
        // Members leave the layer topmost first.
        foreach (SlideObject o in ordered.Reverse<SlideObject>()) c.Add(new RemoveItemCommand<SlideObject>(layer.Objects, o, "Group"));

        foreach (SlideObject o in ordered)
        {
            // Absolute offset becomes percent of the group box, e.g. minX 100, gw 400, X 200 gives
            // 25.
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.X), (o.X - minX) / gw * 100d));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Y), (o.Y - minY) / gh * 100d));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Width), o.Width / gw * 100d));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.WidthMode), SizeMode.Percent));
            // Objects that TextAutoFit resizes to fit keep their own height and height mode; only
            // the rest get a percent height.
            if (!TextAutoFit.ResizesToFit(o)) { c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Height), o.Height / gh * 100d)); c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.HeightMode), SizeMode.Percent)); }

            // Children are added in the sorted order, so child order mirrors the former stacking.
            c.Add(new InsertItemCommand<SlideObject>(group.Children, o, -1, "Group"));
        }

        c.Add(new InsertItemCommand<SlideObject>(layer.Objects, group, Math.Max(0, topIndex), "Group"));
        return new CompositeCommand("Group", c);
    }

    private static string NextName(Slide slide)
    {
        // Names are compared case-insensitively across all slide objects; the first free number
        // wins, e.g. "Group 1" and "group 2" taken gives "Group 3".
        System.Collections.Generic.HashSet<string> names = slide.AllObjects().Select(o => o.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        int n = 1; while (names.Contains($"Group {n}")) n++;
        return $"Group {n}";
    }

    /// <summary>Reverses Group: members return to the group's place as plain objects, at their absolute position/size (identity round-trip for fixed-coord members).</summary>
    public static IModelCommand Ungroup(Slide slide, ContainerObject group, out IReadOnlyList<SlideObject> children)
    {
        if (!CanUngroup(slide, group)) throw new ArgumentException("This object is not a group.", nameof(group));
        ObjectLocation loc = ObjectLocation.Find(slide, group);
        var kids = group.Children.ToList();
        children = kids;
        List<IModelCommand> c = new();
        // Group centre and rotation in radians, used only when the group is rotated.
        double cx = group.X + group.Width / 2, cy = group.Y + group.Height / 2;
        double theta = group.Rotation * Math.PI / 180d;
        // Position of the group in its owner; the children are later inserted here one after
        // another.
        int idx = loc.Index;
        // rotated groups pivot each member about the group's absolute centre
        foreach (SlideObject o in kids)
        {
            // Percent sizes scale by the group size; fixed sizes pass through unchanged.
            double w = o.WidthMode == SizeMode.Percent ? o.Width * group.Width / 100d : o.Width;
            double h = o.HeightMode == SizeMode.Percent ? o.Height * group.Height / 100d : o.Height;
            // X and Y are always read as percent of the group, the form Group writes them in.
            double ax = group.X + o.X * group.Width / 100d;
            double ay = group.Y + o.Y * group.Height / 100d;
            if (group.Rotation != 0)
            {
                // The member centre's offset from the group centre is rotated by theta and
                // converted back to a top-left corner; at 90 degrees an offset (10, 0) becomes (0,
                // 10).
                double dx = ax + w / 2 - cx, dy = ay + h / 2 - cy;
                double rox = dx * Math.Cos(theta) - dy * Math.Sin(theta), roy = dx * Math.Sin(theta) + dy * Math.Cos(theta);
                ax = cx + rox - w / 2; ay = cy + roy - h / 2;
                // Rotations add modulo 360, so 300 plus 90 gives 30.
                c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Rotation), (o.Rotation + group.Rotation) % 360d));
            }
            c.Add(new RemoveItemCommand<SlideObject>(group.Children, o, "Ungroup"));
            // Width mode is always reset, height mode only when it was percent, matching Group,
            // which leaves auto-fit heights alone.
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.WidthMode), SizeMode.Fixed));
            if (o.HeightMode == SizeMode.Percent) c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.HeightMode), SizeMode.Fixed));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.X), ax));

            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Y), ay));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Width), w));

            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Height), h));
            // A partly transparent group folds its opacity into each member, e.g. 0.5 times 0.8
            // gives 0.4.
            if (group.Opacity < 1) c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Opacity), o.Opacity * group.Opacity));
        }

        // These extra commands are queued while the group is still in its owner, ahead of its
        // removal.
        c.AddRange(UngroupCarryOver.For(slide, group, kids));

        c.Add(new RemoveItemCommand<SlideObject>(loc.Owner, group, "Ungroup"));
        // Children take consecutive slots from the group's old index, keeping their internal
        // order.
        for (int i = 0; i < kids.Count; i++) c.Add(new InsertItemCommand<SlideObject>(loc.Owner, kids[i], idx + i, "Ungroup"));

        return new CompositeCommand("Ungroup", c);
    }
}

/// <summary>Moving objects between static groups / in and out of a group, as ONE undoable step.</summary>
public static class GroupMembership
{
    /// <summary>
    /// True with a null group means o is top-level on this layer; a non-null group is a top-level
    /// group here that directly contains o; anything deeper or elsewhere gives false.
    /// </summary>
    public static bool TryFindGroup(Layer layer, SlideObject o, out ContainerObject group)
    {
        group = null;
        if (layer.Objects.Contains(o)) return true;
        group = layer.Objects.OfType<ContainerObject>().FirstOrDefault(g => g.IsGroup && g.Children.Contains(o));
        return group != null;
    }

    public static bool CanMove(Layer layer, SlideObject o, ContainerObject target)
    {
        // Layers with a ResponsiveRoot are excluded, as are objects not found by TryFindGroup.
        if (layer.ResponsiveRoot != null || !TryFindGroup(layer, o, out ContainerObject src)) return false;
        // Moving within the same container, or a group into itself, is refused.
        if (ReferenceEquals(src, target) || ReferenceEquals(o, target)) return false;
        // A target must be an unrotated top-level group on this layer, and containers are never
        // placed inside it.
        if (target != null && (o is ContainerObject || !target.IsGroup || !layer.Objects.Contains(target) || target.Rotation != 0)) return false;
        return src == null || src.Rotation == 0;   // leaving a rotated group: no transparent unrotation
    }

    /// <summary>Insert index <paramref name="index"/>: when moving out of a group that becomes empty and
    /// sits before the slot, the index shifts down by one.</summary>
    public static IModelCommand Move(Layer layer, SlideObject o, ContainerObject target, int index, string description = null)
    {
        if (!CanMove(layer, o, target)) throw new ArgumentException("The object cannot move there.", nameof(target));
        TryFindGroup(layer, o, out ContainerObject source);
        string desc = description ?? (target == null ? $"Move {o.Name} Out of Group" : $"Move {o.Name} Into {target.Name}");
        // The absolute box is taken from the source group before any of its geometry changes.
        Box abs = Abs(o, source);
        List<IModelCommand> c = new()
        {
            new RemoveItemCommand<SlideObject>(source?.Children ?? layer.Objects, o, desc),
        };
        if (source != null)
        {
            var rest = source.Children.Where(child => !ReferenceEquals(child, o)).ToList();
            // A group left with no members is deleted rather than refit.
            if (rest.Count == 0)
            {
                if (target == null && layer.Objects.IndexOf(source) < index) index--;   // removal shifts the slot
                c.Add(new RemoveItemCommand<SlideObject>(layer.Objects, source, desc));
            }
            else Refit(source, rest.Select(child => (child, Abs(child, source), false)), c);
        }
        if (target == null)
        {
            // Leaving a group, percent modes become fixed and the absolute box is written back.
            if (o.WidthMode == SizeMode.Percent) c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.WidthMode), SizeMode.Fixed));
            if (o.HeightMode == SizeMode.Percent) c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.HeightMode), SizeMode.Fixed));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.X), abs.X));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Y), abs.Y));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Width), abs.W));
            c.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Height), abs.H));
        }
        else
        {
            // The target is refit over its existing children plus the newcomer, whose fit flag is
            // true.
            Refit(target, target.Children.Select(child => (child, Abs(child, target), false)).Append((o, abs, true)), c);
        }

        // Negative indexes are clamped to 0.
        c.Add(new InsertItemCommand<SlideObject>(target?.Children ?? layer.Objects, o, Math.Max(0, index), desc));
        return new CompositeCommand(desc, c);
    }

    private readonly record struct Box(double X, double Y, double W, double H);

    private static Box Abs(SlideObject o, ContainerObject g)
    {
        // Rounding to six decimals limits floating residue from the percent-to-absolute
        // conversion, which the exact comparison in Refit depends on.
        static double R(double v) => Math.Round(v, 6);
        if (g == null) return new Box(o.X, o.Y, o.Width, o.Height);
        double w = o.WidthMode == SizeMode.Percent ? o.Width * g.Width / 100d : o.Width;
        double h = o.HeightMode == SizeMode.Percent ? o.Height * g.Height / 100d : o.Height;
        return new Box(R(g.X + o.X * g.Width / 100d), R(g.Y + o.Y * g.Height / 100d), R(w), R(h));
    }

    /// <summary>
    /// Recomputes the group box as the members' bounds (at least 1 by 1), writes it, then
    /// re-expresses each member in percent of the new box.
    /// </summary>
    private static void Refit(ContainerObject g, IEnumerable<(SlideObject o, Box b, bool fit)> members, List<IModelCommand> cmds)
    {
        List<(SlideObject o, Box b, bool fit)> list = members.ToList();
        double nx = list.Min(m => m.b.X), ny = list.Min(m => m.b.Y);
        double nw = Math.Max(1, list.Max(m => m.b.X + m.b.W) - nx), nh = Math.Max(1, list.Max(m => m.b.Y + m.b.H) - ny);

        // Queues a set only when the boxed value differs exactly, so unchanged properties add no
        // commands.
        void Set(SlideObject target, string prop, object value, object current) { if (!Equals(value, current)) cmds.Add(SetPropertyCommand.Create(target, prop, value)); }
        Set(g, nameof(SlideObject.X), nx, g.X);
        Set(g, nameof(SlideObject.Y), ny, g.Y);
        Set(g, nameof(SlideObject.Width), nw, g.Width);
        Set(g, nameof(SlideObject.Height), nh, g.Height);

        foreach ((SlideObject o, Box b, bool fit) in list)
        {
            // same conversion as GroupCommands.Group: x = (abs - group)/groupSize*100
            Set(o, nameof(SlideObject.X), (b.X - nx) / nw * 100d, o.X);
            Set(o, nameof(SlideObject.Y), (b.Y - ny) / nh * 100d, o.Y);
            Set(o, nameof(SlideObject.Width), b.W / nw * 100d, o.Width);
            Set(o, nameof(SlideObject.WidthMode), SizeMode.Percent, o.WidthMode);
            // The newcomer gets a percent height unless it auto-fits; existing members keep
            // percent height only if they already had it.
            if (fit ? !TextAutoFit.ResizesToFit(o) : o.HeightMode == SizeMode.Percent)
            {
                Set(o, nameof(SlideObject.Height), b.H / nh * 100d, o.Height);
                Set(o, nameof(SlideObject.HeightMode), SizeMode.Percent, o.HeightMode);
            }
        }
    }
}

/// <summary>Slide ruler guides as one whole-list, undoable edit. Positions are snapped to half a
/// pixel and clamped to the slide.</summary>
public static class GuideCommands
{
    /// <summary>
    /// Rounds to the nearest half unit, e.g. 12.3 becomes 12.5, then clamps vertical guides to the
    /// slide width and horizontal ones to its height.
    /// </summary>
    private static double Snap(Project p, bool vertical, double position) =>
        Math.Clamp(Math.Round(position * 2d) / 2d, 0d, vertical ? p.SlideWidth : p.SlideHeight);

    private static IModelCommand Set(Project p, IReadOnlyList<SlideGuide> guides, string description) =>
        SetPropertyCommand.Create(p, nameof(Project.Guides), guides.Count == 0 ? null : guides.ToList(), description);

    public static IModelCommand Add(Project p, bool vertical, double position)
    {
        var g = new SlideGuide(vertical, Snap(p, vertical, position));
        IReadOnlyList<SlideGuide> current = p.Guides ?? Array.Empty<SlideGuide>();
        // A guide equal to an existing one yields null, and callers get no command.
        if (current.Contains(g)) return null;
        return Set(p, current.Append(g).ToArray(), vertical ? "Add Vertical Guide" : "Add Horizontal Guide");
    }

    public static IModelCommand Move(Project p, int index, double position)
    {
        var list = p.Guides;
        if (list == null || index < 0 || index >= list.Count) return null;
        SlideGuide moved = list[index] with { Position = Snap(p, list[index].Vertical, position) };
        // A move that snaps to the same position returns null.
        if (moved == list[index]) return null;
        var next = list.ToList(); next[index] = moved;
        return Set(p, next, "Move Guide");
    }

    public static IModelCommand Remove(Project p, int index)
    {
        var list = p.Guides;
        if (list == null || index < 0 || index >= list.Count) return null;
        var next = list.ToList(); next.RemoveAt(index);
        return Set(p, next, "Delete Guide");
    }

    public static IModelCommand Clear(Project p) =>
        (p.Guides is { Count: > 0 }) ? Set(p, Array.Empty<SlideGuide>(), "Clear Guides") : null;
}
