using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// The quiz parts that are built from objects the author designed. Choices, hotspot areas, drag items
/// and drop targets point at an object by its id and do not draw controls of their own. Renaming an
/// object carries its captions along with it, and the states an object shows while it is picked or
/// dropped are the object's own.
/// </summary>
public static class FreeformParts
{
    public const string SelectedStroke = "#7C3AED";
    public const string DragOverStroke = "#2563EB";
    public const string DropCorrectStroke = "#16A34A";
    public const string DropIncorrectStroke = "#DC2626";

    /// <summary>
    /// What can be named as a choice or a drag part: the things on the slide. A responsive slide uses
    /// its own tree instead, without the root and without containers. The question's own prompt box
    /// is left out.
    /// </summary>
    public static IReadOnlyList<SlideObject> Candidates(Slide slide, QuizQuestionObject? question = null)
    {
        // On a responsive slide the root and its containers are layout, not things the learner can
        // pick.
        var root = slide.Mode == SlideLayoutMode.Responsive ? slide.ResponsiveRoot : null;
        var all = root is null ? (IEnumerable<SlideObject>)slide.AllObjects()
            : root.SelfAndDescendants().Where(o => o != root && o is not ContainerObject);
        return FreeformQuestion.Choosable(all)
            .Where(o => question is null || o.Id != question.PromptBoxId).ToList();
    }

    /// <summary>
    /// Where an object is, as a box in the slide's own coordinates. Inside a group, X and Y are
    /// percent of the group, and so are the sizes that use percent. That conversion is done here.
    /// With <paramref name="rotated"/> the result is the bounding box of the rotated shape. Without
    /// it, the result is the unrotated box.
    /// </summary>
    public static Box Bounds(Slide slide, SlideObject obj, string? state = null, bool rotated = false)
    {
        (Box placed, double angle) = Placed(slide, obj, state);
        return rotated ? placed.Rotated(angle) : placed;
    }

    /// <summary>Where an object is in the slide's coordinates, as an axis-aligned box and its angle.</summary>
    private static (Box Box, double Angle) Placed(Slide slide, SlideObject obj, string? state)
    {
        // "Normal", in any letter case, reads the object's own properties.
        var props = state is null || string.Equals(state, "Normal", StringComparison.OrdinalIgnoreCase)
            ? null : obj.FindState(state)?.Props;
        double angle = props?.Rotation ?? obj.Rotation;
        var container = ObjectLocation.Find(slide, obj)?.Parent;
        if (container is null || !container.IsGroup)
            return (new Box(props?.X ?? obj.X, props?.Y ?? obj.Y,
                props?.Width ?? obj.Width, props?.Height ?? obj.Height), angle);
        // Recursing on the container places nested groups one level at a time. The container
        // always uses its normal state, because only the asked object's state applies.
        var (region, regionAngle) = Placed(slide, container, null);
        // Inside a group, X and Y are percent of the group box, and Width and Height are percent
        // only when their mode says so. For a group at (100, 50, 200, 100) and a child at X=10,
        // Y=20 with a 50 by 20 point size, cx = 20 + 25 - 100 = -55 and cy = 20 + 10 - 50 = -20.
        // These are offsets of the child's centre from the group's centre.
        double w = obj.WidthMode == SizeMode.Percent ? (props?.Width ?? obj.Width) * region.Width / 100.0 : (props?.Width ?? obj.Width);
        double h = obj.HeightMode == SizeMode.Percent ? (props?.Height ?? obj.Height) * region.Height / 100.0 : (props?.Height ?? obj.Height);
        double cx = (props?.X ?? obj.X) * region.Width / 100.0 + w / 2.0 - region.Width / 2.0;
        double cy = (props?.Y ?? obj.Y) * region.Height / 100.0 + h / 2.0 - region.Height / 2.0;
        // The child's centre offset is turned about the group's centre by the group's angle. With
        // no turn, the example above gives the box (120, 70, 50, 20), which is the group's X plus
        // 20.
        if (Math.Abs(regionAngle % 360.0) > 1e-9)
        {
            double r = regionAngle * Math.PI / 180.0;
            double rx = cx * Math.Cos(r) - cy * Math.Sin(r);
            cy = cx * Math.Sin(r) + cy * Math.Cos(r);
            cx = rx;
        }
        var (centreX, centreY) = region.Centre;
        // The angles add, so a child turned 10 degrees inside a group turned 30 degrees reports
        // 40.
        return (new Box(centreX + cx - w / 2.0, centreY + cy - h / 2.0, w, h), angle + regionAngle);
    }

    /// <summary>
    /// Where an object is in one of its own states, given its box in the normal state. A state may
    /// move, resize or rotate the object. The result is the bounding box of the rotated shape.
    /// </summary>
    public static Box InState(SlideObject obj, Box normal, string? state)
    {
        var props = state is null ? null : obj.FindState(state)?.Props;
        var box = normal;
        if (props is not null)
        {
            double width = props.Width ?? normal.Width, height = props.Height ?? normal.Height;
            var (cx, cy) = normal.Centre;
            // A state's X and Y are absolute values like the object's own, so only their
            // difference from the normal position moves the box. Without a state X or Y, the
            // resized box keeps the normal centre. For a normal box (100, 100, 40, 20) and a state
            // width of 60, x = 120 - 30 = 90.
            double x = props.X is double px ? normal.X + px - obj.X : cx - width / 2.0;
            double y = props.Y is double py ? normal.Y + py - obj.Y : cy - height / 2.0;
            box = new Box(x, y, width, height);
        }
        // The rotation is applied even without a state, so the result is always a rotated bounding
        // box.
        return box.Rotated(props?.Rotation ?? obj.Rotation);
    }

    /// <summary>
    /// Where the nth drag item would land in `target`. An item is centred on the target when it is
    /// the only one or when the tiling is Center. Otherwise the tiling mode spreads the items out.
    /// </summary>
    public static Box Slot(Box target, int index, int count, double itemWidth, double itemHeight,
        DropTiling tiling)
    {
        // This is the centred position, used by Center tiling, by a single item, and as the base
        // of the Random and fallback layouts.
        double x = target.X + (target.Width - itemWidth) / 2.0;
        double y = target.Y + (target.Height - itemHeight) / 2.0;
        if (count <= 1 || tiling == DropTiling.Center) return new Box(x, y, itemWidth, itemHeight);
        return tiling switch
        {
            // A fixed offset from the centre for each index, so the same items always land the same way.
            DropTiling.Random => new Box(x + RandomOffset(index).X, y + RandomOffset(index).Y, itemWidth, itemHeight),
            // A row or a column through the target's middle, with four points between items.
            DropTiling.Horizontal => new Box(target.X + (target.Width - (count * itemWidth + (count - 1) * 4.0)) / 2.0 + index * (itemWidth + 4.0), y, itemWidth, itemHeight),
            DropTiling.Vertical => new Box(x, target.Y + (target.Height - (count * itemHeight + (count - 1) * 4.0)) / 2.0 + index * (itemHeight + 4.0), itemWidth, itemHeight),
            _ => new Box(x + index * 10.0, y + index * 10.0, itemWidth, itemHeight),
        };
    }

    /// <summary>
    /// A scatter offset that is always the same for the same index. Each coordinate is a whole number
    /// of points between -12 and 12. Index zero and below stay on the centre.
    /// </summary>
    public static (double X, double Y) RandomOffset(int index) => index <= 0 ? (0, 0)
        : (index * 37 % 25 - 12, index * 61 % 25 - 12);

    /// <summary>
    /// Where a match question's drag items would land when nothing has been dropped yet. Each item is
    /// shown on the target it is first correct for, up to as many as that target holds. The caller
    /// supplies each object and its box by id.
    /// </summary>
    public static IReadOnlyList<Landing> DropPreview(QuizQuestionObject q,
        Func<string, (SlideObject Obj, Box Box)?> boxOf)
    {
        var list = new List<Landing>();
        var spec = q.Spec;
        if (spec is null || !spec.SnapToTarget || !FreeformQuestion.IsObjectDragDrop(q)) return list;
        var tiling = spec.Tiling;
        for (int ti = 0; ti < spec.DropTargets.Count; ti++)
        {
            var target = spec.DropTargets[ti];
            var placed = boxOf(target.ObjectId);
            if (placed is not var (obj, normal)) continue;
            // Only an item's first correct target counts, so an item with several correct targets
            // is previewed once.
            var items = spec.DragItems.Where(d => d.TargetIds.Count > 0 && d.TargetIds[0] == target.Id).ToList();
            int cap = spec.CapacityOf(target);
            // When more items name a target than it holds, the last ones in list order are kept.
            if (items.Count > cap) items = items.Skip(items.Count - cap).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                if (boxOf(items[i].ObjectId) is not var (listed, berth)) continue;
                // Sized as the drop would leave it: a drop that is marked shows the item's DropCorrect state.
                string? reads = spec.MarkOnDrop && listed.HasState("DropCorrect") ? "DropCorrect" : null;
                // The item's size comes from its rotated bounding box, read in DropCorrect when
                // marking applies and in its normal state otherwise.
                berth = InState(listed, berth, reads);
                // The target's box is also its rotated bounding box, so slots are laid out over
                // the space the target appears to fill.
                list.Add(new Landing(items[i], ti, Slot(InState(obj, normal, null), i, items.Count,
                    berth.Width, berth.Height, tiling)));
            }
        }
        return list;
    }

    /// <summary>Each drop target whose object is on the slide, and whether that object has a DragOver state.</summary>
    public static IReadOnlyList<(DropTarget Target, bool Authored)> DragOverStates(QuizQuestionObject q,
        Slide slide)
    {
        var spec = q.Spec;
        if (spec is null || !FreeformQuestion.IsObjectDragDrop(q)) return Array.Empty<(DropTarget, bool)>();
        var byId = slide.AllObjects().ToDictionary(o => o.Id);
        return spec.DropTargets.Where(t => byId.ContainsKey(t.ObjectId))
            .Select(t => (t, Authored: byId[t.ObjectId].FindState("DragOver") is not null)).ToList();
    }

    /// <summary>A fill question's possible boxes: the text entry objects among the slide's candidates.</summary>
    public static IReadOnlyList<TextEntryObject> TextEntryFields(Slide slide) =>
        Candidates(slide).OfType<TextEntryObject>().ToList();

    /// <summary>
    /// Adds a hotspot area made from an object. For an object hotspot, an area takes the whole picture
    /// and names the object. Otherwise the area is where the object's bounding box overlaps the
    /// question, measured as fractions of the question's box. Null when the question is not a hotspot,
    /// when the object is already an area, or when the two boxes do not overlap.
    /// </summary>
    public static IModelCommand? AddAreaFromObject(Slide slide, QuizQuestionObject q, SlideObject obj)
    {
        if (q is not { QuestionType: QuestionType.Hotspot } || q.Spec is not { } spec) return null;
        string label = string.IsNullOrWhiteSpace(obj.Name) ? "Hotspot " + (spec.Regions.Count + 1) : obj.Name;
        // Only the first area added to a question with no correct area is marked correct. Later
        // ones are not.
        bool correct = !spec.Regions.Any(r => r.IsCorrect);
        HotspotRegion region;
        if (FreeformQuestion.IsObjectHotspot(q)
            || slide.Mode == SlideLayoutMode.Responsive && spec.Regions.Count == 0)
        {
            // Each object is at most one area of an object hotspot.
            if (spec.Regions.Any(r => r.ObjectId == obj.Id)) return null;
            // The area covers the whole picture. The object says what the learner picks.
            region = new HotspotRegion { Label = label, ObjectId = obj.Id,
                X = 0, Y = 0, Width = 1, Height = 1, IsCorrect = correct };
        }
        else
        {
            // The rectangle where the question's box and the object's rotated bounding box cross.
            var image = Bounds(slide, q);
            var shape = Bounds(slide, obj, null, rotated: true);
            double left = Math.Max(image.X, shape.X), top = Math.Max(image.Y, shape.Y);
            double right = Math.Min(image.X + image.Width, shape.X + shape.Width);
            double bottom = Math.Min(image.Y + image.Height, shape.Y + shape.Height);
            // Overlaps thinner than one point are refused. The size checks also keep the fraction
            // divisions below from dividing by zero.
            if (right - left < 1 || bottom - top < 1 || image.Width <= 0 || image.Height <= 0) return null;
            // For an image at (100, 100, 200, 100) and an object at (150, 120, 50, 50), the area
            // is X=0.25, Y=0.2, W=0.25, H=0.5.
            region = new HotspotRegion { Label = label, IsCorrect = correct,
                X = Round((left - image.X) / image.Width), Y = Round((top - image.Y) / image.Height),
                Width = Round((right - left) / image.Width), Height = Round((bottom - top) / image.Height) };
        }
        double Round(double v) => Math.Round(v, 4);
        return new InsertItemCommand<HotspotRegion>(spec.Regions, region, description: "Add hotspot area from object");
    }

    /// <summary>
    /// Links a choice to an object, so that the object becomes the option. The link is the object's
    /// id. The choice's text follows the object's name while the text is empty or still names the
    /// object it was linked to before.
    /// </summary>
    public static IModelCommand SetChoiceObject(Slide slide, QuizChoice choice, SlideObject obj)
    {
        // The old object is looked up before the command runs, so its name is the one the text may
        // still follow.
        var before = choice.ObjectId is { } oldId
            ? slide.AllObjects().FirstOrDefault(o => o.Id == oldId) : null;
        var items = new List<IModelCommand> { SetPropertyCommand.Create(choice, nameof(QuizChoice.ObjectId), obj.Id) };
        if (string.IsNullOrWhiteSpace(choice.Text) || before is not null && choice.Text == before.Name)
            items.Add(SetPropertyCommand.Create(choice, nameof(QuizChoice.Text), obj.Name));
        return new CompositeCommand("Choice object", items);
    }

    /// <summary>
    /// Adds a choice standing on an object that is not one yet, named after the object. No highlight
    /// is written here. Null when the question is not a freeform pick or the object is already a choice.
    /// </summary>
    public static IModelCommand? AddChoiceFromObject(QuizQuestionObject q, SlideObject obj)
    {
        if (!FreeformQuestion.IsFreeformPick(q) || q.Choices.Any(c => c.ObjectId == obj.Id)) return null;
        var choice = new QuizChoice { Text = string.IsNullOrWhiteSpace(obj.Name) ? "Choice " + (q.Choices.Count + 1) : obj.Name,
            ObjectId = obj.Id };
        return new InsertItemCommand<QuizChoice>(q.Choices, choice, description: "Add choice from object");
    }

    public static IModelCommand? SetRegionObject(Slide slide, QuestionSpec spec, HotspotRegion region,
        SlideObject obj)
    {
        // Comparing by reference lets a region be relinked to the object it already has, while
        // keeping two regions off one object.
        if (spec.Regions.Any(r => !ReferenceEquals(r, region) && r.ObjectId == obj.Id)) return null;
        var before = region.ObjectId is { } oldId
            ? slide.AllObjects().FirstOrDefault(o => o.Id == oldId) : null;
        var items = new List<IModelCommand> { SetPropertyCommand.Create(region, nameof(HotspotRegion.ObjectId), obj.Id) };
        if (string.IsNullOrWhiteSpace(region.Label) || before is not null && region.Label == before.Name)
            items.Add(SetPropertyCommand.Create(region, nameof(HotspotRegion.Label), obj.Name));
        return new CompositeCommand("Hotspot area object", items);
    }

    /// <summary>
    /// The choice objects that have no "Selected" state. Without one, the learner sees nothing happen
    /// when such an option is chosen.
    /// </summary>
    public static IReadOnlyList<SlideObject> MissingSelectedStates(Slide slide,
        QuizQuestionObject q)
    {
        if (!FreeformQuestion.IsFreeformPick(q)) return Array.Empty<SlideObject>();
        // GroupBy keeps the first object when ids repeat, where ToDictionary would throw.
        var byId = slide.AllObjects().GroupBy(o => o.Id).ToDictionary(g => g.Key, g => g.First());
        return q.Choices.Select(c => c.ObjectId is { } id && byId.TryGetValue(id, out var o) ? o : null)
            .OfType<SlideObject>().Distinct().Where(o => !o.HasState("Selected")).ToList();
    }

    /// <summary>One composite adding the Selected state to each object lacking it.</summary>
    public static IModelCommand? AddSelectedStates(Slide slide, QuizQuestionObject q)
    {
        var missing = MissingSelectedStates(slide, q);
        // Returns null when nothing is missing, so no empty command is recorded.
        if (missing.Count == 0) return null;
        return new CompositeCommand("Add Selected states", [
            ..missing.Select(o => ModelCommands.AddState(o, new ObjectState
            {
                Name = "Selected",
                Props = { Stroke = SelectedStroke, StrokeWidth = 3 },
            }))]);
    }

    /// <summary>
    /// Sets which object is the question's text entry field. Null clears it, and the question then
    /// uses its own entry box.
    /// </summary>
    public static IModelCommand SetTextEntryField(QuizQuestionObject q, TextEntryObject? field) =>
        SetPropertyCommand.Create(q, nameof(QuizQuestionObject.InputObjectId), field?.Id,
            field is null ? "Use the question's entry box" : "Text entry field");

    /// <summary>
    /// Links a drag item to an object by the object's id. The item's text follows the object's name
    /// while the text is empty or still names the object it was linked to before.
    /// </summary>
    public static IModelCommand SetItemObject(Slide slide, DragItem item, SlideObject obj)
    {
        var items = new List<IModelCommand> { SetPropertyCommand.Create(item, nameof(DragItem.ObjectId), obj.Id) };
        // Follows reads the old ObjectId, because the new one is only set when the command runs.
        if (Follows(slide, item.ObjectId, item.Text))
            items.Add(SetPropertyCommand.Create(item, nameof(DragItem.Text), obj.Name));
        return new CompositeCommand("Drag item object", items);
    }

    /// <inheritdoc cref="SetItemObject"/>
    public static IModelCommand SetTargetObject(Slide slide, DropTarget target, SlideObject obj)
    {
        var items = new List<IModelCommand> { SetPropertyCommand.Create(target, nameof(DropTarget.ObjectId), obj.Id) };
        if (Follows(slide, target.ObjectId, target.Label))
            items.Add(SetPropertyCommand.Create(target, nameof(DropTarget.Label), obj.Name));
        return new CompositeCommand("Drop target object", items);
    }

    /// <summary>
    /// Sets the drop target an item is correctly dropped on, or clears it when
    /// <paramref name="targetObj"/> is null. If the object is not a target yet, the target is created.
    /// Clearing it makes the item a distractor.
    /// </summary>
    public static IModelCommand SetItemTargetObject(QuestionSpec spec, DragItem item, SlideObject? targetObj)
    {
        var items = new List<IModelCommand>();
        string? targetId = null;
        if (targetObj is not null)
        {
            // An object is at most one target: the target already made from it is reused.
            var existing = spec.DropTargets.FirstOrDefault(t => t.ObjectId == targetObj.Id);
            if (existing is null)
            {
                // An unnamed object gets a numbered label from the count of targets before it is
                // added.
                existing = new DropTarget { Label = string.IsNullOrWhiteSpace(targetObj.Name)
                    ? "Target " + (spec.DropTargets.Count + 1) : targetObj.Name, ObjectId = targetObj.Id };
                // The new target is inserted before the link is set, so undo removes the link
                // first and the target after it.
                items.Add(new InsertItemCommand<DropTarget>(spec.DropTargets, existing, description: "Add drop target"));
            }
            targetId = existing.Id;
        }
        // The old targets are copied now, so undo restores them even after later edits to the
        // list.
        var before = item.TargetIds.ToList();
        items.Add(new DelegateCommand("Set correct target",
            () => { item.TargetIds.Clear(); if (targetId is not null) item.TargetIds.Add(targetId); },
            () => { item.TargetIds.Clear(); foreach (var t in before) item.TargetIds.Add(t); }));
        return new CompositeCommand(targetObj is null ? "Make distractor" : "Set correct target", items);
    }

    /// <summary>
    /// True while the caption is empty or still says what the linked object is called.
    /// </summary>
    private static bool Follows(Slide slide, string? objectId, string? caption) =>
        string.IsNullOrWhiteSpace(caption) || objectId is { } id
        && slide.AllObjects().FirstOrDefault(o => o.Id == id) is { } o && caption == o.Name;

    /// <summary>
    /// Renames an object as a command, so that the rename can be undone. Each caption on this slide's
    /// questions that equals the old name changes along with it.
    /// </summary>
    public static IModelCommand Rename(Slide slide, SlideObject obj, string name) =>
        Rename(slide?.AllObjects().OfType<QuizQuestionObject>() ?? [], obj, name);

    /// <summary>
    /// Every question in the project, including those on its transient slides, together with the
    /// questions on the given slide.
    /// </summary>
    public static IEnumerable<QuizQuestionObject> QuestionsIn(Project? project, Slide? slide)
    {
        var slides = (project is null ? Enumerable.Empty<Slide>()
            : project.AllSlides().Concat(project.TransientSlides)).ToList();
        // A slide outside the project is still searched, and a slide inside it is not searched
        // twice.
        if (slide is not null && !slides.Contains(slide)) slides.Add(slide);
        // Distinct keeps a question found through two slides from adding the same caption changes
        // twice.
        return slides.SelectMany(s => s.AllObjects()).OfType<QuizQuestionObject>().Distinct();
    }

    /// <summary>A rename that carries along the captions in every question of the project and of the slide.</summary>
    public static IModelCommand Rename(Project? project, Slide? slide, SlideObject obj, string name) =>
        Rename(QuestionsIn(project, slide), obj, name);

    public static IModelCommand Rename(System.Collections.Generic.IEnumerable<QuizQuestionObject> questions,
        SlideObject obj, string name)
    {
        var rename = SetPropertyCommand.Create(obj, nameof(SlideObject.Name), name, "Rename");
        // A rename to the same name only sets the name and touches no captions.
        if (obj.Name == name) return rename;
        // The old name is captured now, because the rename changes it once it runs.
        var old = obj.Name;
        var items = new List<IModelCommand> { rename };
        foreach (var q in questions)
        {
            // Only captions that still equal the old name follow. A caption the author changed is
            // left alone.
            foreach (var c in q.Choices.Where(c => c.ObjectId == obj.Id && c.Text == old))
                items.Add(SetPropertyCommand.Create(c, nameof(QuizChoice.Text), name));
            if (q.Spec is { } spec)
            {
                foreach (var d in spec.DragItems.Where(d => d.ObjectId == obj.Id && d.Text == old))
                    items.Add(SetPropertyCommand.Create(d, nameof(DragItem.Text), name));
                foreach (var t in spec.DropTargets.Where(t => t.ObjectId == obj.Id && t.Label == old))
                    items.Add(SetPropertyCommand.Create(t, nameof(DropTarget.Label), name));
                foreach (var r in spec.Regions.Where(r => r.ObjectId == obj.Id && r.Label == old))
                    items.Add(SetPropertyCommand.Create(r, nameof(HotspotRegion.Label), name));
            }
        }
        // A rename that carries no caption along stays a single command and is not wrapped.
        return items.Count == 1 ? rename : new CompositeCommand("Rename", items);
    }

    /// <summary>The drag and drop states a question needs, listed for the objects that do not have them yet.</summary>
    public static IReadOnlyList<(SlideObject Obj, string State)> MissingDropStates(Slide slide,
        QuizQuestionObject q)
    {
        var list = new List<(SlideObject, string)>();
        var spec = q.Spec;
        if (spec is null || !FreeformQuestion.IsObjectDragDrop(q)) return list;
        var byId = slide.AllObjects().GroupBy(o => o.Id).ToDictionary(g => g.Key, g => g.First());
        void Need(string? id, string state)
        {
            // The Contains check keeps one entry when an object is used by several items or
            // targets, or by both.
            if (id is not null && byId.TryGetValue(id, out var o) && !o.HasState(state) && !list.Contains((o, state)))
                list.Add((o, state));
        }
        foreach (var t in spec.DropTargets) Need(t.ObjectId, "DragOver");
        foreach (var d in spec.DragItems)
        {
            // Only items that have a correct target need DropCorrect. Decoys only need
            // DropIncorrect.
            if (d.TargetIds.Count > 0) Need(d.ObjectId, "DropCorrect");
            Need(d.ObjectId, "DropIncorrect");
        }
        return list;
    }

    /// <summary>
    /// Returns null when nothing is missing, so no empty command reaches the undo history.
    /// </summary>
    public static IModelCommand? AddDropStates(Slide slide, QuizQuestionObject q)
    {
        var missing = MissingDropStates(slide, q);
        if (missing.Count == 0) return null;
        return new CompositeCommand("Add drag and drop states", [
            ..missing.Select(m => ModelCommands.AddState(m.Obj, new ObjectState
            {
                Name = m.State,
                Props = { Stroke = m.State == "DragOver" ? DragOverStroke : m.State == "DropCorrect" ? DropCorrectStroke : DropIncorrectStroke, StrokeWidth = 3 },
            }))]);
    }

    /// <summary>
    /// Which part of the question an object is, for labelling it in the object lists. Null when it
    /// is not one.
    /// </summary>
    public static string? RoleOf(QuizQuestionObject q, string objectId)
    {
        var spec = q.Spec;
        if (spec is null || !FreeformQuestion.IsObjectDragDrop(q)) return null;
        var roles = new List<string>();
        for (int i = 0; i < spec.DragItems.Count; i++)
            if (spec.DragItems[i].ObjectId == objectId)
                roles.Add("Drag item " + ChoiceLetters.For(i) + (spec.DragItems[i].TargetIds.Count == 0 ? " (decoy)" : ""));
        for (int i = 0; i < spec.DropTargets.Count; i++)
            if (spec.DropTargets[i].ObjectId == objectId) roles.Add("Drop target " + ChoiceLetters.For(i));
        return roles.Count == 0 ? null : string.Join(", ", roles);
    }

    /// <summary>An axis-aligned box in slide coordinates.</summary>
    public readonly record struct Box(double X, double Y, double Width, double Height)
    {
        public (double X, double Y) Centre => (X + Width / 2.0, Y + Height / 2.0);

        /// <summary>The bounding box of this box after it is turned by <paramref name="degrees"/> about its centre.</summary>
        public Box Rotated(double degrees)
        {
            // Turning by any multiple of 180 degrees leaves the bounding box unchanged, so the box
            // is returned as it is. The tolerance absorbs floating error in angles such as
            // 360.0000000001.
            if (Math.Abs(degrees % 180.0) < 1e-9) return this;
            double r = degrees * Math.PI / 180.0;
            double cos = Math.Abs(Math.Cos(r)), sin = Math.Abs(Math.Sin(r));
            // Taking absolute values of the sine and cosine gives the enclosing box for any
            // quadrant. A 40 by 20 box turned 90 degrees becomes 20 by 40 about the same centre.
            double width = Width * cos + Height * sin, height = Width * sin + Height * cos;
            var (cx, cy) = Centre;
            return new Box(cx - width / 2.0, cy - height / 2.0, width, height);
        }
    }

    /// <summary>Where a drag item lands: the index of its target and the box it takes there.</summary>
    public readonly record struct Landing(DragItem Item, int Target, Box At);
}
