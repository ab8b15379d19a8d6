using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Turns a question's answer spec into real answer objects on the
/// slide. Each answer becomes its own ordinary free-floating slide
/// object, so the author can move it, restyle it, resize it, or even
/// delete it; whatever the author leaves behind is what the learner
/// sees and what scores. <see cref="QuizQuestionObject.AnswerObjects"/>
/// records whether the group exists at all.
/// </summary>
public static partial class AnswerObjects
{
    /// <summary>
    /// The commands that run before a question's type changes while
    /// its answer objects exist: deletions and the reset of the flag
    /// come first, then the fitting.
    /// </summary>
    public static IEnumerable<IModelCommand> BeforeTypeChange(Slide slide, QuizQuestionObject q)
    {
        if (!q.AnswerObjects)
        {
            yield break;
        }

        // Snapshot taken before any removal is yielded, so the later checks on the input object
        // and the fitted bounds still see every answer object that existed, even though the
        // removals run first.
        var present = Owned(slide, q).ToList();
        foreach (var obj in present)
        {
            var list = ChoiceObjects.FindList(slide, obj);
            // An owned object with no list holding it is skipped rather than failing, so nothing
            // is removed for it but the flag is still reset.
            if (list != null)
            {
                yield return new RemoveItemCommand<SlideObject>(list, obj, "Delete answer object");
            }
        }

        yield return SetPropertyCommand.Create(q, nameof(q.AnswerObjects), false, "Answer group");
        // The input pointer is cleared only when it points at one of the answer objects being
        // deleted; a pointer to any other object is left alone.
        if (q.InputObjectId != null && present.Any(o => o.Id == q.InputObjectId))
        {
            yield return SetPropertyCommand.Create(q, nameof(q.InputObjectId), null, "Answer group");
        }

        // On a fixed slide the question grows to cover the span its answers occupied, so the freed
        // space stays with the question. Example: question at Y 100, height 50, answers from 120
        // to 300 gives Y 100 and height 200.
        if (present.Count > 0 && slide.Mode == SlideLayoutMode.Fixed)
        {
            var top = Math.Min(q.Y, present.Min(o => o.Y));
            var bottom = Math.Max(q.Y + q.Height, present.Max(o => o.Y + o.Height));
            yield return SetPropertyCommand.Create(q, nameof(q.Y), top, "Answer group");
            yield return SetPropertyCommand.Create(q, nameof(q.Height), bottom - top, "Answer group");
        }
    }

    /// <summary>
    /// The command that runs when the answer group is thrown away and
    /// the question becomes an ordinary drawn one again: every answer
    /// object is removed, drawn hotspot areas are detached and kept,
    /// and the flag is reset, all as one undoable commit.
    /// </summary>
    public static IModelCommand? ToDrawn(Slide slide, QuizQuestionObject q)
    {
        if (!q.AnswerObjects)
        {
            return null;
        }

        // Reuses the same deletions, flag reset and fitting as a type change, so both paths leave
        // the question in the same shape.
        var commands = BeforeTypeChange(slide, q).ToList();
        var spec = q.Spec;
        if (spec != null)
        {
            // Only regions bound to an object this question owns are detached; regions bound to
            // anything else keep their binding. Owned is evaluated against the slide as it is now,
            // before any command runs.
            foreach (var region in spec.Regions.Where(r => r.ObjectId != null
                && Owned(slide, q).Any(o => o.Id == r.ObjectId)))
            {
                commands.Add(SetPropertyCommand.Create(region, nameof(region.ObjectId), null, "Answer group"));
            }
        }

        // Everything is wrapped in one composite so a single undo restores the answer objects, the
        // flag, the shape and the region bindings together.
        return new CompositeCommand("Use drawn answers", commands);
    }

    /// <summary>
    /// The commands that run after a question's type succeeds: when
    /// the new type builds a group and the slide has a home for it,
    /// the group is laid out there. The plan is built inside the
    /// commit, onto the fitted shape.
    /// </summary>
    public static IEnumerable<IModelCommand> AfterTypeChange(Slide slide, QuizQuestionObject q,
        QuestionType type, Project project)
    {
        // Nothing is yielded when the type has no answer group or the slide has nowhere to put it,
        // so the type change then leaves the question without answer objects.
        if (Supports(type) && HasHome(slide, q))
        {
            // Deferred so the plan is built when the command executes, after the earlier commands
            // in the same commit have reset the flag and fitted the shape, not from the state at
            // the time this is called.
            yield return new ChoiceObjects.LateCommand("Use answer objects", () => Convert(slide, q, project));
        }
    }

    /// <summary>
    /// The box an answer object lives in when its slide is Responsive:
    /// the flow container that directly holds it and is not a group
    /// wrapper.
    /// </summary>
    public static ContainerObject? FlowParent(Slide slide, SlideObject o)
    {
        var parent = slide.AllObjects().OfType<ContainerObject>().FirstOrDefault(c => c.Children.Contains(o));
        // A parent that is a group wrapper or not a flow container counts as no home, even when
        // the object sits inside it.
        return parent is { Mode: ContainerMode.Flow, IsGroup: false } ? parent : null;
    }

    internal static bool HasHome(Slide slide, QuizQuestionObject q) => slide.Mode == SlideLayoutMode.Responsive
        ? FlowParent(slide, q) != null
        : ChoiceObjects.HomeLayer(slide, q) != null;

    /// <summary>
    /// The owned container that holds the answer group.
    /// </summary>
    public static ContainerObject? GroupOf(Slide slide, QuizQuestionObject q) => Owned(slide, q)
        .OfType<ContainerObject>().FirstOrDefault(c => c.AnswerOf.Role == "aoGroup");

    /// <summary>
    /// Position is zeroed because in a flow container the layout places the object; a zero for minH
    /// or maxW is the default passed when no limit is given.
    /// </summary>
    private static Action<SlideObject> Sz(SizeMode wm, double w, SizeMode hm, double h,
        double minH = 0, double maxW = 0) => o =>
        {
            o.WidthMode = wm;
            o.Width = w;
            o.HeightMode = hm;
            o.Height = h;
            o.MinHeight = minH;
            o.MaxWidth = maxW;
            o.X = 0;
            o.Y = 0;
        };

    /// <summary>
    /// Percent values here are relative to the containing stage, with x and y as offsets inside it.
    /// </summary>
    private static Action<SlideObject> Pct(double x, double y, double w, double h) => o =>
    {
        o.WidthMode = SizeMode.Percent;
        o.Width = w;
        o.HeightMode = SizeMode.Percent;
        o.Height = h;
        o.X = x;
        o.Y = y;
    };

    private static ContainerObject Frame(string name, LayoutDirection dir, double gap,
        AlignItems align = AlignItems.Stretch, JustifyContent justify = JustifyContent.Start,
        WrapMode wrap = WrapMode.NoWrap) => new()
    {
        Name = name,
        Mode = ContainerMode.Flow,
        Direction = dir,
        Gap = gap,
        AlignItems = align,
        Justify = justify,
        WrapMode = wrap,
        WidthMode = SizeMode.Fill,
        Width = Full,
        HeightMode = SizeMode.Hug,
    };

    private static ContainerObject StackOnMobile(ContainerObject row)
    {
        row.Overrides.Mobile.Direction = LayoutDirection.Column;
        row.Overrides.Mobile.AlignItems = AlignItems.Stretch;
        row.Overrides.Mobile.Gap = 6;
        return row;
    }

    private static RNode? PlanResponsive(QuizQuestionObject q, Project project)
    {
        // A question with no spec still plans from an empty spec, so types that need items simply
        // get no rows.
        var s = q.Spec ?? new QuestionSpec();
        var kids = new List<RNode>();
        switch (q.QuestionType)
        {
            case var type when IsText(type):
            {
                var essay = q.QuestionType == QuestionType.Essay;
                kids.Add(Item("entry", null, null, () => Entry(q.QuestionType),
                    Sz(SizeMode.Fill, Full, SizeMode.Fixed, essay ? 160 : RowHeight, 0,
                        essay ? 0 : 480)));
                break;
            }

            case QuestionType.Hotspot:
            {
                // Falls back to 4:3 when the asset is missing or reports a zero size, which also
                // avoids dividing by zero. Example: a 1600 by 900 picture gives a ratio of about
                // 1.7778.
                var ratio = 4.0 / 3.0;
                string? id = s.ImageAssetId;
                var asset = id != null ? project?.FindAsset(id) : null;
                if (asset is { PixelWidth: > 0, PixelHeight: > 0 })
                {
                    ratio = (double)asset.PixelWidth / asset.PixelHeight;
                }

                var kids2 = new List<RNode>();
                if (id != null)
                {
                    kids2.Add(Item("image", null, null,
                        () => new ImageObject { AssetId = id, Name = "Hotspot picture" },
                        Pct(0, 0, Full, Full)));
                }

                foreach (var region in s.Regions)
                {
                    // Region fractions become percents rounded to two places, with width and
                    // height kept at least 1 so a tiny region stays clickable. Example: X 0.12345
                    // becomes 12.35, and width 0.004 becomes 1.
                    kids2.Add(Item("area", region.Id, null, () => Area(region),
                        Pct(Math.Round(region.X * Full, 2), Math.Round(region.Y * Full, 2),
                            Math.Max(1, Math.Round(region.Width * Full, 2)),
                            Math.Max(1, Math.Round(region.Height * Full, 2)))));
                }

                kids.Add(Dock("aoStage", null, null, () => new ContainerObject
                {
                    Name = "Hotspot picture area",
                    Mode = ContainerMode.Static,
                    WidthMode = SizeMode.Fill,
                    Width = Full,
                    HeightMode = SizeMode.Hug,
                    AspectRatio = Math.Round(ratio, 4),
                }, kids2));
                break;
            }

            case QuestionType.Likert:
            {
                var head = new List<RNode>
                {
                    // The spacer is as wide as the statement column, so
                    // the labels line up over the cells under them.
                    Item("aoSpacer", null, null, () => new ContainerObject
                        { Name = "Spacer", Mode = ContainerMode.Flow },
                        Sz(SizeMode.Percent, WordHeight, SizeMode.Fixed, 1)),
                };
                foreach (var c in s.Scale)
                {
                    head.Add(Item("scale", c.Id, null, () => Label(c.Text, "Scale " + c.Text, TextAlign.Center),
                        Sz(SizeMode.Fill, Full, SizeMode.Hug, WordHeight, WordHeight)));
                }

                kids.Add(Dock("aoHead", null, null, () => Frame("Scale labels",
                    LayoutDirection.Row, 0, AlignItems.End), head));

                foreach (var statement in s.Items)
                {
                    var row = new List<RNode>
                    {
                        Item("statement", statement.Id, null, () => Label(statement.Text, "Statement " + statement.Text),
                            Sz(SizeMode.Percent, WordHeight, SizeMode.Hug, RowHeight, RowHeight)),
                    };
                    foreach (var c in s.Scale)
                    {
                        // The cell box and the cell inside it share a role-specific key of
                        // statement and scale, so each pair is matched on its own when the plan is
                        // rebuilt.
                        row.Add(Dock("aoCellBox", statement.Id, c.Id, () => Cell(statement, c, s),
                            [
                                Item("cell", statement.Id, c.Id, () => Cell(statement, c, s),
                                    Sz(SizeMode.Fixed, 32, SizeMode.Fixed, RowHeight)),
                            ]));
                    }

                    kids.Add(Dock("aoRow", statement.Id, null, () => Frame("Statement row",
                        LayoutDirection.Row, 0, AlignItems.Center), row));
                }

                break;
            }

            case QuestionType.MatchingDropDown:
            {
                // One row per prompt: prompt on the left, the learner's
                // dropdown on the right.
                foreach (var pair in s.Pairs)
                {
                    kids.Add(Dock("aoRow", pair.Id, null, () => Frame("Match row", LayoutDirection.Row, 16,
                        AlignItems.Center),
                        [
                            Item("matchPrompt", pair.Id, null, () => Label(pair.Prompt, "Prompt: " + pair.Prompt),
                                Sz(SizeMode.Fill, Full, SizeMode.Hug, RowHeight, RowHeight)),
                            Item("matchChoice", pair.Id, null, () => Dropdown(MatchOptions(s).Select(o => o.Text), "Choice for " + pair.Prompt),
                                Sz(SizeMode.Fill, Full, SizeMode.Fixed, RowHeight)),
                        ]));
                }

                break;
            }

            case QuestionType.MatchingDragDrop:
            {
                // Prompts and their drop targets stack in the same
                // order; everything dragged sits together in one box
                // below, so the order the targets are declared in
                // cannot give away the answer.
                foreach (var pair in s.Pairs)
                {
                    // IndexOf finds the first equal pair, so numbering assumes each pair occurs
                    // once in the list.
                    var n = s.Pairs.IndexOf(pair) + 1;
                    kids.Add(Dock("aoRow", pair.Id, null, () => StackOnMobile(Frame("Item " + n,
                        LayoutDirection.Row, 16, AlignItems.Center)),
                        [
                            Item("matchPrompt", pair.Id, null,
                                () => Label(pair.Prompt, "Item " + n, TextAlign.Left, FontSize),
                                Sz(SizeMode.Fill, Full, SizeMode.Hug, RowHeight, RowHeight)),
                            Item("matchTarget", pair.Id, null, () => Target("Drop target " + n),
                                Sz(SizeMode.Fill, Full, SizeMode.Fixed, RowHeight)),
                        ]));
                }

                var dragged = new List<RNode>();
                // The dragged matches are laid out in a reordered sequence rather than the order
                // of the pairs, so their position does not reveal which target each belongs to.
                foreach (var (id, text) in Turned(MatchOptions(s)))
                {
                    dragged.Add(Item("matchItem", id, null, () => DragItem(text, "Match: " + text),
                        Sz(SizeMode.Fixed, DragItemWidth, SizeMode.Fixed, RowHeight)));
                }

                kids.Add(Dock("aoPool", null, null, () => Frame("Matches to drag", LayoutDirection.Row, RowGap,
                    wrap: WrapMode.Wrap), dragged));
                break;
            }

            case QuestionType.SequenceDropDown:
            {
                for (var i = 0; i < s.Items.Count; i++)
                {
                    // A copy of the position is captured so each row's lambdas keep their own
                    // number instead of the loop variable.
                    var n = i + 1;
                    kids.Add(Dock("aoRow", s.Items[i].Id, null, () => Frame("Sequence row",
                        LayoutDirection.Row, 16, AlignItems.Center),
                        [
                            Item("seqNumber", s.Items[i].Id, null, () => Label($"{n}.", "Position " + n, TextAlign.Right),
                                Sz(SizeMode.Fixed, 48, SizeMode.Fixed, RowHeight)),
                            Item("seqChoice", s.Items[i].Id, null, () => Dropdown(s.Items.Select(c => c.Text), "Position for " + n),
                                Sz(SizeMode.Fill, Full, SizeMode.Fixed, RowHeight, 0, 480)),
                        ]));
                }

                break;
            }

            case QuestionType.SequenceDragDrop:
            case QuestionType.Ranking:
            {
                // Slots first, so the learner can read the order the
                // slots are in; what they drag sits together in one box
                // beneath.
                for (var i = 0; i < s.Items.Count; i++)
                {
                    // A copy of the position is captured so each row's lambdas keep their own
                    // number instead of the loop variable.
                    var n = i + 1;
                    kids.Add(Dock("aoRow", s.Items[i].Id, null, () => Frame("Position " + n,
                        LayoutDirection.Row, RowGap, AlignItems.Center),
                        [
                            Item("seqNumber", s.Items[i].Id, null,
                                () => Label(n + ".", "Position " + n, TextAlign.Right, FontSize),
                                Sz(SizeMode.Fixed, 48, SizeMode.Fixed, RowHeight)),
                            Item("seqSlot", s.Items[i].Id, null, () => Target("Position " + n + " target"),
                                Sz(SizeMode.Fill, Full, SizeMode.Fixed, RowHeight)),
                        ]));
                }

                var dragged = new List<RNode>();
                foreach (var item in Turned(s.Items))
                {
                    dragged.Add(Item("seqItem", item.Id, null, () => DragItem(item.Text, "Item: " + item.Text),
                        Sz(SizeMode.Fixed, DragItemWidth, SizeMode.Fixed, RowHeight)));
                }

                kids.Add(Dock("aoPool", null, null, () => Frame("Items to drag", LayoutDirection.Row, RowGap,
                    wrap: WrapMode.Wrap), dragged));
                break;
            }

            case QuestionType.WordBank:
                kids.AddRange(PlanWordBankResponsive(s, project));
                break;

            default:
                return null;
        }

        // An empty plan returns null, so no empty answer group is created.
        return kids.Count == 0 ? null : new(new("aoGroup", null, null), () =>
            Frame("Answers", LayoutDirection.Column, RowGap), Keep, kids);
    }

    /// <summary>
    /// Puts each element of a plan into the tree, matching what the
    /// caller kept as the user's objects and building the rest. One
    /// object where there was one before, a container where a
    /// container was before, a container with its children matched by
    /// key at every level; anything else builds fresh.
    /// </summary>
    private static SlideObject Build(RNode node, QuizQuestionObject q,
        IDictionary<Key, SlideObject>? reuse, List<(Key, SlideObject)> made)
    {
        SlideObject obj;
        // A kept object is taken out of the reuse map whether or not it is used, so one object can
        // never be matched twice; a leaf kept where a container is now wanted is dropped and a
        // fresh container built.
        if (reuse != null && reuse.Remove(node.Key, out var kept)
            && (node.Kids == null || kept is ContainerObject))
        {
            obj = kept;
            // Size is applied to reused objects too, so the plan's sizing always wins over what
            // the author had set.
            node.Size(obj);
        }
        else
        {
            obj = node.Make();
            node.Size(obj);
        }

        // Ownership is restamped on every object, reused or new, so later lookups find it by
        // question, role, item and scale.
        obj.AnswerOf = new() { QuestionId = q.Id, Role = node.Key.Role, ItemId = node.Key.ItemId, ScaleId = node.Key.ScaleId };
        made.Add((node.Key, obj));
        if (node.Kids != null && obj is ContainerObject container)
        {
            // Children are cleared and rebuilt in plan order; any old child not matched by key is
            // no longer attached here.
            container.Children.Clear();
            foreach (var k in node.Kids)
            {
                container.Children.Add(Build(k, q, reuse, made));
            }
        }

        return obj;
    }
}
