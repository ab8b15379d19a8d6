/*
 * Builds the authoring rows for a drag and drop question whose items and targets are slide
 * objects. It makes one row per drag item and one per drop target, an add button under each list,
 * and, when there is a slide, a button that adds missing drag and drop states. The candidate
 * objects are worked out once per Build and turned into one shared ObjectOption list that feeds
 * every combo, and the same list limits slide picks. Each combo choice, pick, edit, move, delete
 * or add becomes a model command passed to ctx.Run or ctx.Execute. The rows keep references to the
 * DragItem, the DropTarget and the spec lists. Without a slide the candidate list is empty and
 * edits that need the slide are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.App.Services;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// The slide-object authoring layout of drag and drop: drag items and drop targets are slide objects the
/// author chooses from a list of thumbnails or picks with a click on the slide. Which objects are pickable
/// is the engine's rule, <see cref="FreeformParts.Candidates"/>.
/// </summary>
public static class DragDropObjectRows
{
    /// <summary>
    /// Minimum widths of the row fields, in device-independent pixels.
    /// </summary>
    private const double ObjectComboWidth = 150;
    private const double TargetComboWidth = 170;
    private const double CapacityWidth = 44;
    private const double CaptionWidth = 140;

    /// <summary>
    /// Size of a rendered thumbnail; OptionTemplate also uses it for the fixed picture box, so
    /// every entry's text starts at the same x whether it shows a thumbnail or a 16×16 icon.
    /// </summary>
    public const double ThumbWidth = 40;
    public const double ThumbHeight = 26;

    /// <summary>One picker entry: an object's name, its id, its kind icon and a thumbnail rendered on demand.</summary>
    public sealed class ObjectOption
    {
        /// <summary>
        /// _rendered is tracked apart from _thumbnail so that a render that yields null is not
        /// retried on every access.
        /// </summary>
        private ImageSource _thumbnail;
        private bool _rendered;

        public ObjectOption(string text, string value, ImageSource icon, Func<ImageSource> render = null)
        {
            Text = text;
            Value = value;
            Icon = icon;
            Render = render;
        }

        public string Text { get; }
        public string Value { get; }
        public ImageSource Icon { get; }
        private Func<ImageSource> Render { get; }

        /// <summary>The object's look rendered to a thumbnail, the first time it is asked for.</summary>
        public ImageSource Thumbnail
        {
            // Render is optional, so an option built without one always reports a null thumbnail.
            get { if (!_rendered) { _rendered = true; _thumbnail = Render?.Invoke(); } return _thumbnail; }
        }

        /// <summary>
        /// Reading Picture or either size runs the render the first time, so the combo's data
        /// template is what triggers thumbnail rendering.
        /// </summary>
        public ImageSource Picture => Thumbnail ?? Icon;
        /// <summary>
        /// A thumbnail is drawn at 40×26; the fallback icon is drawn at 16×16.
        /// </summary>
        public double PictureWidth => Thumbnail != null ? ThumbWidth : 16;
        public double PictureHeight => Thumbnail != null ? ThumbHeight : 16;

        public override string ToString() => Text;
    }

    /// <summary>The drag items and the drop targets: each row is a letter, the object chooser, and
    /// a Pick that points at the object on the slide.</summary>
    public static void Build(QuestionFormContext ctx, QuestionSpec s, StackPanel panel, bool more)
    {
        var slide = ctx.Slide;
        // With no slide there are no candidates, so every object combo offers nothing and every
        // pick filter rejects everything.
        var objects = slide == null
            ? new List<SlideObject>()
            : FreeformParts.Candidates(slide, ctx.Question).ToList();
        var objectOptions = Options(ctx, objects);

        // Looks the id up in the candidate list only; an id that is not a candidate, or null from
        // the distractor entry, gives null.
        SlideObject ObjectFor(string id) => objects.FirstOrDefault(o => o.Id == id);

        panel.Children.Add(FormControls.Caption(
            "Pick a slide object for each drag item and the object it belongs on. Several items may share a " +
            "target; an item with no target is a distractor.", wrap: true));

        for (var i = 0; i < s.DragItems.Count; i++)
        {
            var d = s.DragItems[i];
            var letter = ChoiceLetters.For(i);
            // The target combo's starting value is the slide object of the item's first target. It
            // stays null when the item has no targets or that target id matches no drop target;
            // null then selects the distractor entry.
            var currentTargetId = d.TargetIds.Count > 0 ? s.DropTargets.FirstOrDefault(t => t.Id == d.TargetIds[0])?.ObjectId : null;
            // The "(none)" entry with a null value is only in the target list. The drag item combo
            // uses objectOptions without it, so an item's own object can be changed but not
            // cleared here.
            var objectOption = new List<ObjectOption>
            {
                new("(none: distractor)", null, null),
            };
            objectOption.AddRange(objectOptions);

            var rowChildren = new List<UIElement>
            {
                LetterBlock(letter),
                FormControls.Field("Drag item", ObjectCombo(
                    objectOptions, d.ObjectId,
                    v =>
                    {
                        // The item combo needs both a slide and a known candidate. The target
                        // combo further down passes ObjectFor's result straight on, so choosing
                        // the distractor entry sends null to SetItemTargetObject.
                        if (slide == null) return;
                        var picked = ObjectFor(v as string);
                        if (picked != null) ctx.Run(FreeformParts.SetItemObject(slide, d, picked), null);
                    }, ObjectComboWidth, "Slide object of drag item " + letter)),
                PickButton(ctx, "Pick drag item " + letter + " on the slide",
                    "Click the object the learner drags as item " + letter,
                    o => slide == null ? null : FreeformParts.SetItemObject(slide, d, o), objects),
                Arrow(),
                FormControls.Field("Drop target", ObjectCombo(
                    objectOption, currentTargetId,
                    v => ctx.Run(FreeformParts.SetItemTargetObject(s, d, ObjectFor(v as string)), null),
                    TargetComboWidth, "Correct target of " + letter)),
                PickButton(ctx, "Pick the drop target of " + letter + " on the slide",
                    "Click the object where item " + letter + " belongs",
                    o => FreeformParts.SetItemTargetObject(s, d, o), objects),
            };
            // Captions are only shown in the expanded form.
            if (more)
            {
                rowChildren.Add(FormControls.Field("Caption", FormControls.Text(d.Text,
                    v => ctx.Execute(SetPropertyCommand.Create(d, nameof(DragItem.Text), v, "Edit drag item")), minWidth: CaptionWidth, automationName: "Drag item " + letter)));
            }

            // The move-up button only exists when items are revealed one at a time, and never on
            // the first row. It uses the item's current index, not i, at the time of the click.
            if (s.RevealOneAtATime && i > 0)
            {
                rowChildren.Add(FormControls.SmallButton("↑", () =>
                    ctx.Run(new MoveItemCommand<DragItem>(s.DragItems, d, s.DragItems.IndexOf(d) - 1, "Move drag item up"), null),
                    tooltip: "Show drag item " + letter + " earlier"));
            }

            // Deletes the item through a command; its targets stay in DropTargets.
            rowChildren.Add(FormControls.SmallButton("✕", () =>
                ctx.Run(new RemoveItemCommand<DragItem>(s.DragItems, d, "Delete drag item"), null),
                tooltip: "Delete drag item " + letter));
            panel.Children.Add(FormControls.Wrap(rowChildren.ToArray()));
        }
        panel.Children.Add(FormControls.Row(FormControls.SmallButton("Add drag item", () =>
        {
            // Default text is numbered from the current count: with 2 items the new one is "Object
            // 3".
            var newItem = new DragItem { Text = "Object " + (s.DragItems.Count + 1) };
            // A slide that already has objects seeds the new row with one, preferring an object no row uses yet
            void AssignNewSeedObject()
            {
                // Takes the first candidate used by no item and no target, else the first
                // candidate. Example: candidates A, B, C, with A on an item and B on a target,
                // seed C; with all three used, seed A.
                var seed = objects.FirstOrDefault(o =>
                    !s.DragItems.Any(x => x.ObjectId == o.Id) && !s.DropTargets.Any(x => x.ObjectId == o.Id)) ?? objects.FirstOrDefault();
                // No candidates: the new item keeps its default text and has no object.
                if (seed == null)
                {
                    return;
                }
                newItem.ObjectId = seed.Id;
                // A null object name keeps the numbered default text.
                newItem.Text = seed.Name ?? newItem.Text;
            }
            if (slide != null)
            {
                AssignNewSeedObject();
            }

            ctx.Run(new InsertItemCommand<DragItem>(s.DragItems, newItem, -1, "Add drag item"), null);
        }, tooltip: "Add a drag item")));

        panel.Children.Add(BodyParts.SubHeading("Drop targets"));
        // Drop target rows are lettered from A again, separately from the drag items.
        for (var i = 0; i < s.DropTargets.Count; i++)
        {
            var t = s.DropTargets[i];
            var letter = ChoiceLetters.For(i);
            var rowChildren = new List<UIElement>
            {
                LetterBlock(letter),
                FormControls.Field("Slide object", ObjectCombo(
                    objectOptions, t.ObjectId,
                    v =>
                    {
                        // A target's object can only be replaced with a candidate; there is no
                        // empty entry for it.
                        if (slide == null) return;
                        var picked = ObjectFor(v as string);
                        if (picked != null) ctx.Run(FreeformParts.SetTargetObject(slide, t, picked), null);
                    }, ObjectComboWidth, "Slide object of drop target " + letter)),
                PickButton(ctx, "Pick drop target " + letter + " on the slide",
                    "Click the object that is drop target " + letter,
                    o => slide == null ? null : FreeformParts.SetTargetObject(slide, t, o), objects),
                FormControls.Field("Holds", WithTip(FormControls.Number(t.Capacity,
                        v => ctx.Execute(SetPropertyCommand.Create(t, nameof(DropTarget.Capacity), (int)Math.Round(v), "Drop target capacity")), 0, 99, width: CapacityWidth, name: "Capacity of drop target " + letter),
                    "How many items this target holds at once (0: the drag and drop option, one item or any number). A full target sends the item already there back.")),
            };
            // Captions here edit the target's Label.
            if (more)
            {
                rowChildren.Add(FormControls.Field("Caption", FormControls.Text(t.Label,
                    v => ctx.Execute(SetPropertyCommand.Create(t, nameof(DropTarget.Label), v, "Edit target")), minWidth: CaptionWidth, automationName: "Drop target " + letter)));
            }

            rowChildren.Add(FormControls.SmallButton("✕", () =>
            {
                // Removal goes through DragDropAreaEdit by the target's current index; when it
                // returns no command, nothing runs.
                var command = DragDropAreaEdit.Remove(s, new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Target, s.DropTargets.IndexOf(t)));
                if (command != null)
                {
                    ctx.Run(command, null);
                }
            }, tooltip: "Delete drop target " + letter));
            panel.Children.Add(FormControls.Wrap(rowChildren.ToArray()));
        }
        panel.Children.Add(FormControls.Row(FormControls.SmallButton("Add drop target", () =>
        {
            // Same seeding rule as for a new drag item, with "Target N" as the default label.
            var target = new DropTarget { Label = "Target " + (s.DropTargets.Count + 1) };
            void AssignNewSeedObject()
            {
                var seed = objects.FirstOrDefault(o =>
                    !s.DragItems.Any(x => x.ObjectId == o.Id) && !s.DropTargets.Any(x => x.ObjectId == o.Id)) ?? objects.FirstOrDefault();
                if (seed == null)
                {
                    return;
                }
                target.ObjectId = seed.Id;
                target.Label = seed.Name ?? target.Label;
            }
            if (slide != null)
            {
                AssignNewSeedObject();
            }

            ctx.Run(new InsertItemCommand<DropTarget>(s.DropTargets, target, -1, "Add drop target"), null);
        }, tooltip: "Add a drop target")));

        if (slide != null)
        {
            // The count is taken while the form is built, so the button state and caption show the
            // states missing at that moment.
            var missing = FreeformParts.MissingDropStates(slide, ctx.Question).Count;
            var add = IconButton("Icon.States", "Add drag and drop states", () =>
            {
                var command = FreeformParts.AddDropStates(slide, ctx.Question);
                if (command != null)
                {
                    ctx.Run(command, null);
                }
            }, "Add the missing Drag Over states to the drop targets and Drop Correct / Drop Incorrect states to the drag items");
            // Disabled when nothing is missing; the caption below then says every object has its
            // states.
            add.IsEnabled = missing > 0;
            panel.Children.Add(FormControls.Wrap(add, FormControls.Caption(
                missing > 0
                    ? missing + " drag and drop state(s) missing. Each starts as the object's look with a coloured outline; change it in the States panel."
                    : "Every drag item and drop target has its drag and drop states (edit them in the States panel).",
                wrap: true)));
        }
    }

    /// <summary>The pickable objects as selection entries. The thumbnail is rendered lazily, the first time
    /// the entry asks for it; without one the entry shows the object's kind icon.</summary>
    public static List<ObjectOption> Options(QuestionFormContext ctx, IEnumerable<SlideObject> objects)
    {
        // One entry per object, in the candidates' order; the render closure captures ctx and the
        // object and only runs when the entry's thumbnail is first read.
        return objects.Select(o => new ObjectOption(o.Name, o.Id, KindIcon(o), () => Thumbnail(ctx, o))).ToList();
    }

    /// <summary>The object drawn in its default look.</summary>
    private static ImageSource Thumbnail(QuestionFormContext ctx, SlideObject o)
    {
        // Passes null for the fourth argument of the renderer.
        return StateThumbnailRenderer.Render(ctx.Project, ctx.Slide, o, null, ctx.Document.AssetPath);
    }

    /// <summary>
    /// Parsed template shared by every object combo in the process.
    /// </summary>
    private static System.Windows.DataTemplate s_optionTemplate;

    private static DataTemplate OptionTemplate()
    {
        // Built from XAML text on the first call and reused after that. The bindings read Picture,
        // PictureWidth and PictureHeight from ObjectOption, which is what starts the lazy render.
        return s_optionTemplate ??= (DataTemplate)System.Windows.Markup.XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<StackPanel Orientation='Horizontal'>" +
            "<Border Width='" + ThumbWidth + "' Height='" + ThumbHeight + "' Margin='0,0,6,0' VerticalAlignment='Center'>" +
            "<Image Source='{Binding Picture}' Width='{Binding PictureWidth}' Height='{Binding PictureHeight}' " +
            "Stretch='Uniform' RenderOptions.BitmapScalingMode='HighQuality' HorizontalAlignment='Center' VerticalAlignment='Center' />" +
            "</Border>" +
            "<TextBlock Text='{Binding Text}' VerticalAlignment='Center' />" +
            "</StackPanel></DataTemplate>");
    }

    /// <summary>A combo over slide objects, each entry drawn with its thumbnail; found by typing its name, and
    /// it commits when a different entry is chosen.</summary>
    public static ComboBox ObjectCombo(IReadOnlyList<ObjectOption> options, string selected, Action<object> commit, double width, string name)
    {
        // The entries are added directly as items, so the combo shows them through ItemTemplate,
        // and SelectedItem and SelectionChanged deal in ObjectOption.
        var cb = new ComboBox
        {
            MinWidth = width,
            Padding = new Thickness(6, 3, 6, 3),
            ItemTemplate = OptionTemplate(),
        };
        foreach (var option in options)
        {
            cb.Items.Add(option);
        }
        // Selected by Value. A null selected value picks the distractor entry when the list has
        // one; a value not in the list leaves nothing selected.
        cb.SelectedItem = options.FirstOrDefault(o => o.Value == selected);
        System.Windows.Automation.AutomationProperties.SetName(cb, name);
        // Typing in the combo searches on each entry's Text.
        System.Windows.Controls.TextSearch.SetTextPath(cb, nameof(ObjectOption.Text));
        cb.SelectionChanged += (_, e) =>
        {
            // Changes raised while the combo is not loaded are ignored, and so is a choice equal
            // to the last committed value. Only real author changes reach commit.
            if (!cb.IsLoaded || !(e.AddedItems.Count > 0 && e.AddedItems[0] is ObjectOption o) || o.Value == selected)
            {
                return;
            }

            // Updates the captured value so that choosing the same entry again does not commit
            // twice.
            selected = o.Value;
            commit(o.Value);
        };
        return cb;
    }

    private static ImageSource KindIcon(SlideObject o)
    {
        var info = ObjectKinds.Of(o);
        // Null when the object has no known kind, the kind has no icon key, there is no current
        // Application, or the resource is not an ImageSource.
        return info != null && TimelineView.KindIconKeys.TryGetValue(info.Kind, out var key) ? System.Windows.Application.Current?.TryFindResource(key) as ImageSource : null;
    }

    /// <summary>One pick for an authoring slot: the author clicks a slide object, and the command made for it runs.</summary>
    internal static Button PickButton(QuestionFormContext ctx, string name, string prompt, Func<SlideObject, IModelCommand> make, IReadOnlyList<SlideObject> objects)
    {
        // objects.Contains is handed to ObjectPick.Begin as the test for a clickable object, so
        // picks are limited to the candidate list. A null command from make, such as when there is
        // no slide, is dropped.
        return IconButton("Icon.SelectObjects", null, () => ObjectPick.Begin(ctx.Document, ctx.Question, prompt, objects.Contains, o =>
        {
            var command = make(o);
            if (command != null)
            {
                ctx.Run(command, null);
            }
        }), name + ": " + prompt.ToLowerInvariant(), name);
    }

    /// <summary>A flat toolbar icon button with an optional text label.</summary>
    internal static Button IconButton(string iconKey, string text, Action click, string tooltip, string name = null)
    {
        // The icon is looked up by resource key; a missing resource leaves an empty 16×16 image.
        var stack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        stack.Children.Add(new System.Windows.Controls.Image
        {
            Source = System.Windows.Application.Current?.TryFindResource(iconKey) as ImageSource,
            Width = 16, Height = 16, VerticalAlignment = VerticalAlignment.Center,
        });
        if (text != null)
        {
            stack.Children.Add(new TextBlock { Text = text, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        }

        // The icon-only layout uses a top margin of 14, the same as LetterBlock.
        var button = new Button
        {
            Content = stack,
            Padding = new Thickness(6, 3, 6, 3),
            Margin = new Thickness(0, 14, 6, 0),
            ToolTip = tooltip,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // Buttons with a label get a different, symmetric margin.
        if (text != null)
        {
            button.Margin = new Thickness(0, 4, 8, 4);
        }

        // The automation name is the first non-null of name, text and tooltip.
        System.Windows.Automation.AutomationProperties.SetName(button, name ?? text ?? tooltip);
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>
    /// Sets the tooltip and returns the same element, so it can be used inline in a collection
    /// initializer.
    /// </summary>
    private static T WithTip<T>(T element, string tip) where T : FrameworkElement
    {
        element.ToolTip = tip;
        return element;
    }

    /// <summary>
    /// The fixed width of 24 keeps the fields after the letter aligned from row to row.
    /// </summary>
    private static TextBlock LetterBlock(string letter)
    {
        return new TextBlock
        {
            Text = letter,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Width = 24,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 14, 0, 0),
        };
    }

    /// <summary>
    /// Placed between the drag item fields and the drop target fields.
    /// </summary>
    private static TextBlock Arrow()
    {
        return new TextBlock
        {
            Text = "→",
            FontSize = 14,
            Margin = new Thickness(0, 16, 10, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
    }
}
