/*
 * Builds the WPF editing form for a drag and drop question and sends every edit to the model as a
 * command through ctx.Execute or ctx.Run. Build chooses between two layouts. For object drag and
 * drop, DragDropObjectRows fills the rows and only the shared Options group follows them.
 * Otherwise Build lays out one row per drag item and one per drop target, then a background
 * picker, then a collapsible More options section holding the working area and the Options group.
 * The static MoreOptionsOpen flag is read by both layouts. Toggling the section stores the new
 * state and calls ctx.Rebuild, which recreates the form with or without the position and size
 * fields.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// Drag and Drop. Each drag item is one row left to right (letter, text, correct target, then in More
/// options its start point, then its delete), followed by the drop target rows (letter, label, then in
/// More options position, size and capacity, then its delete). The background picture sits under the
/// lists; the working area, snapping, one item per target, returning drops, delayed marking and revealing
/// one at a time stay in More options. "Snap dropped items" is written back as SnapToTarget plus Tiling.
/// </summary>
public sealed class DragDropBody : IQuestionFormBody
{
    /// <summary>
    /// Besides placing new rows, NewTargetSpacing, NewObjectSpacing and FirstOffset also serve as
    /// the lower limits of the working area fields below. Changing them moves new items and also
    /// changes the smallest area and item sizes the form accepts.
    /// </summary>
    private const double FieldWidth = 64, NameWidth = 140, TargetComboWidth = 170, NewTargetSpacing = 100,
        NewObjectSpacing = 60, FirstOffset = 20;

    /// <summary>The drag items and drop targets are the body.</summary>
    public string Heading(QuizQuestionObject question) => "Enter the drag items and drop targets";

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) =>
        QuestionFormCapabilities.Basic;

    // Whether More options stays open when the form rebuilds.
    public static bool MoreOptionsOpen { get; set; }

    public static DragDropBody Instance { get; } = new();

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        var spec = ctx.Question.Spec;
        // With no Spec there is nothing to bind to, so only the MissingSpec note is shown.
        if (spec is null) return MissingSpec.Note();
        // The flag is read once, so every row in this build agrees on whether the extra fields
        // appear; a toggle takes effect only through the Rebuild that follows it.
        bool open = MoreOptionsOpen;
        var panel = new StackPanel();
        // Drag and drop objects have their own rows; only the shared options follow them.
        if (FreeformQuestion.IsObjectDragDrop(ctx.Question))
        {
            // DragDropObjectRows appends to the same panel, so its rows come before the options.
            // Passing true to Options only changes the wording of the delay checkbox.
            DragDropObjectRows.Build(ctx, spec, panel, open);
            panel.Children.Add(FormControls.MoreOptions(Options(ctx, spec, true), open, on =>
            {
                MoreOptionsOpen = on; ctx.Rebuild();
            }, "Captions, snapping, items per target, returning drops, drop states, reveal one at a time",
               "More drag and drop options"));
            return panel;
        }

        panel.Children.Add(BodyParts.SubHeading("Drag items"));
        // The first choice has a null key, meaning the item is a decoy; the other choices use
        // target ids as keys and are built once per Build, so renamed or added targets show up
        // after a rebuild.
        var targetChoices = new List<(string Label, object? Key)> { ("(decoy: no target)", null) };
        targetChoices.AddRange(spec.DropTargets.Select(t => ("Target: " + t.Label, (object?)t.Id)));
        for (int index = 0; index < spec.DragItems.Count; index++)
        {
            var item = spec.DragItems[index];
            string letter = ChoiceLetters.For(index);
            // The combo shows only TargetIds[0]. Picking a choice replaces the whole TargetIds
            // list through SetTargets, so an item with several ids keeps just one.
            var row = new List<UIElement>
            {
                LetterBlock(letter),
                FormControls.Text(item.Text, v => ctx.Execute(
                    SetPropertyCommand.Create(item, nameof(DragItem.Text), v, "Edit drag item")),
                    false, NameWidth, "Drag item " + letter),
                Gap(),
                FormControls.Field("Correct target", FormControls.Combo(targetChoices, item.TargetIds.Count > 0 ? item.TargetIds[0] : null,
                    v => ctx.Run(SetTargets(item, v as string)), TargetComboWidth,
                    "Correct target of " + letter))
            };
            // Start X and Y accept values from -10000 to 10000 and are shown only while More
            // options is open.
            if (open)
            {
                row.Add(FormControls.Field("Start X", FormControls.Number(item.X, v => ctx.Execute(
                    SetPropertyCommand.Create(item, nameof(DragItem.X), v, "Move drag item")),
                    -10000, 10000, FieldWidth, "Start X of " + letter)));
                row.Add(FormControls.Field("Start Y", FormControls.Number(item.Y, v => ctx.Execute(
                    SetPropertyCommand.Create(item, nameof(DragItem.Y), v, "Move drag item")),
                    -10000, 10000, FieldWidth, "Start Y of " + letter)));
            }
            // A drag item is deleted straight from DragItems, whereas a drop target goes through
            // DragDropAreaEdit.Remove.
            row.Add(FormControls.SmallButton("✕", () => ctx.Run(new RemoveItemCommand<DragItem>(
                spec.DragItems, item, "Delete drag item")), "Delete drag item " + letter));
            panel.Children.Add(FormControls.Wrap(row.ToArray()));
        }
        // The new name and position come from the count at click time. With two items, the new one
        // is "Object 3" at X 20, Y 20 + 60 × 2 = 140. After a deletion the count shrinks, so a
        // name can repeat.
        panel.Children.Add(FormControls.Row(FormControls.SmallButton("Add drag item", () => ctx.Run(
            new InsertItemCommand<DragItem>(spec.DragItems, new DragItem
            {
                Text = "Object " + (spec.DragItems.Count + 1),
                X = FirstOffset, Y = FirstOffset + NewObjectSpacing * spec.DragItems.Count
            }, -1, "Add drag item")), "Add a drag item")));

        panel.Children.Add(BodyParts.SubHeading("Drop targets"));
        for (int index = 0; index < spec.DropTargets.Count; index++)
        {
            var target = spec.DropTargets[index];
            string letter = ChoiceLetters.For(index);
            var row = new List<UIElement>
            {
                LetterBlock(letter),
                FormControls.Text(target.Label, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.Label), v, "Edit target")),
                    false, NameWidth, "Drop target " + letter),
                Gap()
            };
            // Width and height have a floor of 1, while X and Y may be negative.
            if (open)
            {
                row.Add(FormControls.Field("X", FormControls.Number(target.X, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.X), v, "Move target")),
                    -10000, 10000, FieldWidth, "Target X of " + letter)));
                row.Add(FormControls.Field("Y", FormControls.Number(target.Y, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.Y), v, "Move target")),
                    -10000, 10000, FieldWidth, "Target Y of " + letter)));
                row.Add(FormControls.Field("Width", FormControls.Number(target.Width, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.Width), v, "Resize target")),
                    1, 10000, FieldWidth, "Target width of " + letter)));
                row.Add(FormControls.Field("Height", FormControls.Number(target.Height, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.Height), v, "Resize target")),
                    1, 10000, FieldWidth, "Target height of " + letter)));
                // The number box yields a double, which is rounded to an int before it is stored.
                // For example, 2.5 rounds to 2 under banker's rounding. The allowed range is 0 to
                // 99.
                row.Add(FormControls.Field("Holds", FormControls.Number(target.Capacity, v => ctx.Execute(
                    SetPropertyCommand.Create(target, nameof(DropTarget.Capacity), (int)Math.Round(v), "Drop target capacity")),
                    0, 99, FieldWidth, "Capacity of drop target " + letter)));
            }
            row.Add(FormControls.SmallButton("✕", () =>
            {
                // The index is looked up when the button is clicked rather than taken from the
                // loop. Remove may return null, and in that case nothing runs.
                var cmd = DragDropAreaEdit.Remove(spec, new DragDropAreaEdit.Part(
                    DragDropAreaEdit.PartKind.Target, spec.DropTargets.IndexOf(target)));
                if (cmd is not null) ctx.Run(cmd);
            }, "Delete drop target " + letter));
            panel.Children.Add(FormControls.Wrap(row.ToArray()));
        }
        // Only Y is set, so X keeps the DropTarget default. With two targets, the new one is
        // "Target 3" at Y 20 + 100 × 2 = 220.
        panel.Children.Add(FormControls.Row(FormControls.SmallButton("Add drop target", () => ctx.Run(
            new InsertItemCommand<DropTarget>(spec.DropTargets, new DropTarget
            {
                Label = "Target " + (spec.DropTargets.Count + 1),
                Y = FirstOffset + NewTargetSpacing * spec.DropTargets.Count
            }, -1, "Add drop target")), "Add a drop target")));

        // The choices come from ctx.ImageAssets(), and the selection is written to ImageAssetId.
        panel.Children.Add(FormControls.Wrap(
            FormControls.Field("Background", FormControls.Combo(ctx.ImageAssets(), spec.ImageAssetId,
                v => ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.ImageAssetId), v, "Background")),
                150, "Background picture"))));

        // The working area lives in More options; the snapping and the checkboxes are the shared Options
        // group, also used for drag and drop objects.
        var moreOptions = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
        moreOptions.Children.Add(BodyParts.SubHeading("Working area"));
        // The area is limited to 100–4000 wide and 60–4000 high, and item sizes to 20–1000,
        // because the limits reuse the spacing constants.
        moreOptions.Children.Add(FormControls.Wrap(
            FormControls.Field("Width", FormControls.Number(spec.AreaWidth, v => ctx.Execute(
                SetPropertyCommand.Create(spec, nameof(QuestionSpec.AreaWidth), v, "Area width")),
                NewTargetSpacing, 4000, FieldWidth, "Area width")),
            FormControls.Field("Height", FormControls.Number(spec.AreaHeight, v => ctx.Execute(
                SetPropertyCommand.Create(spec, nameof(QuestionSpec.AreaHeight), v, "Area height")),
                NewObjectSpacing, 4000, FieldWidth, "Area height")),
            FormControls.Field("Item width", FormControls.Number(spec.ItemWidth, v => ctx.Execute(
                SetPropertyCommand.Create(spec, nameof(QuestionSpec.ItemWidth), v, "Item width")),
                FirstOffset, 1000, FieldWidth, "Item width")),
            FormControls.Field("Item height", FormControls.Number(spec.ItemHeight, v => ctx.Execute(
                SetPropertyCommand.Create(spec, nameof(QuestionSpec.ItemHeight), v, "Item height")),
                FirstOffset, 1000, FieldWidth, "Item height"))));
        // false selects the wording about right and wrong marks for the delay checkbox.
        moreOptions.Children.Add(Options(ctx, spec, false));
        panel.Children.Add(FormControls.MoreOptions(moreOptions, open, on =>
        {
            MoreOptionsOpen = on; ctx.Rebuild();
        }, "Positions and sizes, working area, snapping, several items per target, returning drops, reveal one at a time",
           "More drag and drop options"));
        return panel;

        // These are local static helpers, so they cannot capture ctx or spec.
        static TextBlock LetterBlock(string letter) => new()
        {
            Text = letter, FontWeight = FontWeights.SemiBold, Width = 24,
            VerticalAlignment = VerticalAlignment.Center
        };

        static Border Gap() => new() { Width = 6 };
    }

    /// <summary>Snapping choices: 0 = stack offset, 1 = columns (tile side by side), 2 = rows,
    /// 3 = stack randomly, 4 = snap to the target's centre. The last choice is free drag: the item stays
    /// wherever the learner lets go.</summary>
    public static IReadOnlyList<(string Label, bool Snap, DropTiling Tiling)> SnapChoices { get; } =
    [
        ("Snap to center", true, DropTiling.Center),
        ("Stack offset", true, DropTiling.Stack),
        ("Stack random (pile up)", true, DropTiling.Random),
        ("Tile side by side", true, DropTiling.Horizontal),
        ("Tile one under the other", true, DropTiling.Vertical),
        ("Free (stays where dropped)", false, DropTiling.Stack)
    ];

    /// <summary>
    /// When snapping is off, the result is the last entry, Free. Otherwise it is the first snapping
    /// entry whose Tiling matches. If none matches, FindIndex returns -1 and Math.Max turns that
    /// into 0. For example, SnapToTarget true with Horizontal gives 3.
    /// </summary>
    public static int SnapChoiceOf(QuestionSpec s) => !s.SnapToTarget
        ? SnapChoices.Count - 1
        : Math.Max(0, SnapChoices.ToList().FindIndex(c => c.Snap && c.Tiling == s.Tiling));

    /// <summary>
    /// Builds the group shared by both layouts. fromObjects changes only one checkbox label.
    /// </summary>
    private static StackPanel Options(QuestionFormContext ctx, QuestionSpec spec, bool fromObjects)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
        panel.Children.Add(BodyParts.SubHeading("Drag and drop options"));
        // The keys are boxed positions in SnapChoices, which is why the handler below expects an
        // int.
        var snapChoices = SnapChoices.Select((c, i) => (c.Label, (object)i)).ToList();
        // The one-item checkbox is the inverse of StackItems: ticking it stores StackItems false.
        panel.Children.Add(FormControls.Wrap(
            FormControls.Field("Snap dropped items to drop target", FormControls.Combo(
                snapChoices, SnapChoiceOf(spec), v =>
                {
                    // Any selection that is not an int index is ignored.
                    if (v is not int index) return;
                    var choice = SnapChoices[index];
                    var commands = new List<IModelCommand>
                    {
                        SetPropertyCommand.Create(spec, nameof(QuestionSpec.SnapToTarget), choice.Snap)
                    };
                    // Tiling is written only for snapping choices. Picking Free sets SnapToTarget
                    // false and leaves the earlier Tiling in place, so the Stack value in the Free
                    // entry is never stored. Choosing "Tile side by side" writes true and
                    // Horizontal together in one composite command.
                    if (choice.Snap)
                        commands.Add(SetPropertyCommand.Create(spec, nameof(QuestionSpec.Tiling), choice.Tiling));
                    ctx.Run(new CompositeCommand("Snap dropped items", commands));
                }, 190, "Layout of several items on one target")),
            FormControls.Check("Allow only one item in each drop target", !spec.StackItems, v => ctx.Execute(
                SetPropertyCommand.Create(spec, nameof(QuestionSpec.StackItems), !v, "Only one item per drop target")))));
        panel.Children.Add(FormControls.Wrap(
            FormControls.Check("Return item to start point if dropped outside any drop target", spec.ReturnIfOutside, v =>
                ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.ReturnIfOutside), v, "Return if outside"))),
            FormControls.Check("Return item to start point if dropped on a wrong target", spec.ReturnIfIncorrect, v =>
                ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.ReturnIfIncorrect), v, "Return if incorrect")))));
        // The delay checkbox is the inverse of MarkOnDrop: ticking it stores MarkOnDrop false.
        panel.Children.Add(FormControls.Wrap(
            FormControls.Check(fromObjects ? "Delay item drop states until the question is submitted" : "Delay right / wrong marks until the question is submitted",
                !spec.MarkOnDrop, v =>
                    ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.MarkOnDrop), !v, "Delay drop states"))),
            FormControls.Check("Reveal drag items one at a time", spec.RevealOneAtATime, v =>
                ctx.Run(SetPropertyCommand.Create(spec, nameof(QuestionSpec.RevealOneAtATime), v, "Reveal one at a time")))));
        // The caption text is chosen from ReturnIfOutside when the panel is built.
        panel.Children.Add(FormControls.Caption(spec.ReturnIfOutside
            ? "Items dropped outside every target go back to where they started."
            : "Free drop: an item dropped outside every target stays where the learner let go of it.", true));
        return panel;
    }

    /// <summary>
    /// The old list is copied when the command is created, which is when the combo changes, so undo
    /// restores exactly what the item held before. Doing the command clears the list and adds the
    /// chosen id, or leaves the list empty when the choice is the decoy with a null key.
    /// </summary>
    private static IModelCommand SetTargets(DragItem item, string? targetId)
    {
        var before = item.TargetIds.ToList();
        return new DelegateCommand("Set correct target", () =>
        {
            item.TargetIds.Clear();
            if (targetId is not null) item.TargetIds.Add(targetId);
        }, () =>
        {
            item.TargetIds.Clear();
            foreach (string t in before) item.TargetIds.Add(t);
        });
    }
}
