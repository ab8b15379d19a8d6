/*
 * Builds the WPF element tree that draws a quiz question on an authoring slide, then reuses that
 * same tree to answer layout questions. Create either hands certain freeform questions to a
 * dedicated visual, or stacks an optional prompt label above the rows from Rows, placing them in a
 * tagged grid when answer columns apply. MeasureHeight, HitChoice and ChoiceRow each build a fresh
 * visual through Create, lay it out at the requested size and read element positions back, so hit
 * targets follow any change to the drawing. ItemLabels lists the same items as plain lettered
 * text, and the only shared state is frozen brushes and constants.
 */
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// What a quiz question looks like when drawn natively on the slide.
///
/// <para>Shared here so the layers <i>measure</i> hits the same way they draw them —
/// change the drawing and the targets move with it instead of silently drifting.</para>
/// </summary>
internal static class QuizVisuals
{
    /// <summary>Authoring defaults.</summary>
    public const double AnswerFontSize = 22, PromptFontSize = 24;
    /// <summary>
    /// RowGap separates stacked rows and also sets the width of the gap columns between answer
    /// columns; ChoicePadding is the inner padding of each choice border.
    /// </summary>
    private const double RowGap = 10, Inset = 12, EntryHeight = 40, ChoicePadding = 4;

    /// <summary>Tags the answer-columns grid so <see cref="ChoiceElements"/> can find it.</summary>
    private const string ChoiceGridTag = "cf-answer-columns";

    /// <param name="columns">Answer columns, clamped by the shared view rules.</param>
    public static FrameworkElement Create(QuizQuestionObject q, Theme? theme = null, int columns = 1)
    {
        // A drag-and-drop whose items are not slide objects draws its own items and targets.
        if (q.QuestionType == QuestionType.FreeformDragDrop && !FreeformQuestion.IsObjectDragDrop(q)) return new DragDropVisual(q, theme: theme);
        // Likewise a hotspot whose areas are not slide objects.
        if (q.QuestionType == QuestionType.Hotspot && !FreeformQuestion.IsObjectHotspot(q)) return new HotspotVisual(q, null, pictureSize: (0, 0), theme: theme);

        var column = new StackPanel { Margin = new Thickness(Inset) };
        // The prompt is drawn here only when no separate prompt box holds it and it is non-empty;
        // the rows must stay the panel's last children, because ChoiceElements counts back from
        // the end.
        if (q.PromptBoxId == null && q.Prompt.Length > 0)
            column.Children.Add(Label(q.Prompt, PromptFontSize, System.Windows.FontWeights.SemiBold));
        // Whatever columns is passed, a question type that does not use answer columns always gets
        // a single column.
        var cols = ViewText.UsesAnswerColumns(q) ? ViewText.ClampColumns(columns) : 1;
        if (cols > 1)
            column.Children.Add(ChoiceGrid(Rows(q, theme ?? new Theme()).ToList(), cols));
        else foreach (var element in Rows(q, theme ?? new Theme())) column.Children.Add(element);
        return column;
    }

    /// <summary>
    /// Lays each answer at its own column slot, one auto-height row per line of answers.
    /// </summary>
    private static Grid ChoiceGrid(IReadOnlyList<UIElement> rows, int cols)
    {
        // The tag is how ChoiceElements tells this grid apart from a plain stack of rows.
        var grid = new Grid { Tag = ChoiceGridTag };
        for (var c = 0; c < cols; c++)
        {
            // Gap columns are interleaved with the answer columns, so three columns become star,
            // gap, star, gap, star: five definitions, with answers only in the even ones.
            if (c > 0) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(RowGap) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        // ViewText.Rows supplies the number of lines for this many answers at this column count;
        // each line is sized to its tallest answer.
        for (var r = 0; r < ViewText.Rows(rows.Count, cols); r++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (var i = 0; i < rows.Count; i++)
        {
            // Answers fill left to right and then wrap: with cols = 2, answer i = 3 lands in row 3
            // / 2 = 1 and grid column 2 * (3 % 2) = 2, the second star column.
            Grid.SetRow(rows[i], i / cols);
            Grid.SetColumn(rows[i], 2 * (i % cols));
            grid.Children.Add(rows[i]);
        }
        return grid;
    }

    /// <summary>One element per answer — the tagged grid's children, or the panel's last <paramref name="count"/> children.</summary>
    private static List<FrameworkElement> ChoiceElements(StackPanel panel, int count)
        => panel.Children.Count > 0
            && panel.Children[^1] is Grid { Tag: string tag } grid && tag == ChoiceGridTag
            ? grid.Children.OfType<FrameworkElement>().ToList()
            : Enumerable.Range(panel.Children.Count - count, count).Select(i => (FrameworkElement)panel.Children[i]).ToList();

    /// <summary>The height the question wants at <paramref name="width"/>.</summary>
    public static double MeasureHeight(QuizQuestionObject q, double width, int columns = 1)
    {
        // No theme is passed, so a default Theme is used; infinite height yields the question's
        // natural height, and a negative width is treated as zero.
        var visual = Create(q, columns: columns);
        visual.Measure(new Size(Math.Max(0, width), double.PositiveInfinity));
        return visual.DesiredSize.Height;
    }

    /// <summary>The answer row under a point inside a <paramref name="width"/>×<paramref name="height"/> region.</summary>
    public static (int Index, Rect Region)? HitChoice(QuizQuestionObject q, double width, double height, Point local, int columns = 1)
    {
        if (FreeformQuestion.IsFreeform(q)) return null; // the objects carry their own targets — nothing to measure here
        var rows = LayOut(q, width, height, columns);
        if (rows is null) return null;
        // The first row whose whole region contains the point wins, but the rect returned is that
        // row's mark rather than the full region.
        for (var i = 0; i < rows.Count; i++)
            if (rows[i].Region.Contains(local)) return (i, rows[i].Mark);
        return null;
    }

    /// <summary>The on-screen row of choice/scale option <paramref name="index"/> at the current layout, for the canvas's colour preview.</summary>
    public static Rect? ChoiceRow(QuizQuestionObject q, double width, double height, int index, int columns = 1)
    {
        // A negative index skips layout entirely, and an index past the last row gives null rather
        // than throwing.
        var rows = index >= 0 ? LayOut(q, width, height, columns) : null;
        return rows is not null && index < rows.Count ? rows[index].Region : null;
    }

    /// <summary>
    /// Each answer's full region plus its mark rect, both in the question visual's own coordinates;
    /// null when the type has no choices or its answers are slide objects drawn as one summary
    /// label.
    /// </summary>
    private static List<(Rect Region, Rect Mark)>? LayOut(QuizQuestionObject q, double width, double height, int columns)
    {
        if (!QuestionTypes.UsesChoices(q.QuestionType)) return null;
        // Answers that are slide objects draw one summary label, not one row per answer.
        if (FreeformQuestion.IsFreeform(q) || AnswerObjects.IsNative(q) || ChoiceObjects.IsNative(q)) return null;
        var visual = Create(q, columns: columns);
        // The arrange height is at least the desired height, so rows that overflow the given
        // region still receive real positions below it.
        visual.Measure(new Size(Math.Max(0, width), Math.Max(0, height)));
        visual.Arrange(new Rect(0, 0, Math.Max(0, width), Math.Max(visual.DesiredSize.Height, height)));
        // q.Choices.Count is only used when no answer grid is present, to take that many children
        // from the end of the panel.
        var rows = ChoiceElements((StackPanel)visual, q.Choices.Count);
        return rows.Select(r =>
        {
            // The pattern matches a Choice row (a border around a dock panel holding exactly a
            // glyph and a text block) and uses the text block as the mark; any other row is its
            // own mark.
            var mark = r is Border { Child: DockPanel { Children: [_, TextBlock t] } } ? t : r;
            // TranslatePoint maps each element into the visual's coordinates, the same space as
            // the point HitChoice tests.
            return (new Rect(r.TranslatePoint(new Point(0, 0), visual), r.RenderSize),
                    new Rect(mark.TranslatePoint(new Point(0, 0), visual), mark.RenderSize));
        }).ToList();
    }

    /// <summary>The question's items as lettered text lines.</summary>
    public static IEnumerable<string> ItemLabels(QuizQuestionObject q)
    {
        var spec = q.Spec;
        // Choice-based types list their choices, lettered by ChoiceLetters.For from index 0.
        if (QuestionTypes.UsesChoices(q.QuestionType))
            return q.Choices.Select((c, i) => ChoiceLetters.For(i) + ". " + c.Text);
        // Without a spec, only the accepted answers can be listed, each prefixed with "Answer: ".
        if (spec is null)
            return q.AcceptedAnswers.Select(a => "Answer: " + a);
        switch (q.QuestionType)
        {
            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                return spec.Pairs.Select((p, i) => $"{ChoiceLetters.For(i)}. {p.Prompt} → {p.Answer}");
            case QuestionType.Hotspot:
                return spec.Regions.Select((r, i) => ChoiceLetters.For(i) + ". " + r.Label);
            case QuestionType.LabeledGraphic:
                return spec.Markers.Select((m, i) => ChoiceLetters.For(i) + ". " + m.Label);
            case QuestionType.FreeformDragDrop:
                return spec.DragItems.Select((d, i) => ChoiceLetters.For(i) + ". " + d.Text);
            default:
                return spec.Items.Select((c, i) => ChoiceLetters.For(i) + ". " + c.Text);
        }
    }

    /// <summary>
    /// Lower-cases just the first character, culture-invariantly: "Abc" becomes "abc", and an empty
    /// string is returned unchanged.
    /// </summary>
    private static string LowerFirst(string s)
        => s.Length == 0 ? s : string.Concat(char.ToLowerInvariant(s[0]).ToString(), s[1..]);

    /// <summary>The question's rows — the drawing and the hit targets are both this sequence.</summary>
    private static IEnumerable<UIElement> Rows(QuizQuestionObject q, Theme theme)
    {
        var spec = q.Spec;
        // These object-based cases are checked before the type switch, because each collapses the
        // question to a single summary label instead of one row per answer.
        if (AnswerObjects.IsNative(q))
            return [Label("Feedback · " + LowerFirst(AnswerObjects.Note(q.QuestionType)), 13.2, System.Windows.FontWeights.Normal)];
        // Each drag item lists its targets' labels joined by " / ", shows "(stays)" when it has no
        // targets, and "?" for a target id missing from DropTargets.
        if (FreeformQuestion.IsObjectDragDrop(q) && spec is not null)
            return [Label("Drag the objects on the slide: " + string.Join(", ", spec.DragItems.Select(d => d.Text + " → "
                + (d.TargetIds.Count == 0 ? "(stays)" : string.Join(" / ", d.TargetIds.Select(id => spec.DropTargets.FirstOrDefault(t => t.Id == id)?.Label ?? "?"))))), 16.5, System.Windows.FontWeights.Normal)];
        if (FreeformQuestion.IsObjectHotspot(q) && spec is not null)
            return [Label("Areas are the objects on the slide: " + string.Join(", ",
                spec.Regions.Select(r => (r.IsCorrect ? "✓ " : "") + r.Label)), 16.5, System.Windows.FontWeights.Normal)];
        if (FreeformQuestion.IsTextEntry(q))
            return [Label("Typed in the Text Entry field on the slide. Accepted: "
                + (q.AcceptedAnswers.Count == 0 ? "(none yet)" : string.Join(", ", q.AcceptedAnswers)), 16.5, System.Windows.FontWeights.Normal)];
        if (ChoiceObjects.IsNative(q))
            return [Label(ChoiceObjects.IsMulti(q.QuestionType) ? "Feedback · the answers are the checkboxes on the slide" : "Feedback · the answers are the radio buttons on the slide", 13.2, System.Windows.FontWeights.Normal)];
        if (FreeformQuestion.IsFreeformPick(q))
            return [Label("Choices are the objects on the slide: " + string.Join(", ",
                q.Choices.Select(c => (c.IsCorrect ? "✓ " : "") + c.Text)), 16.5, System.Windows.FontWeights.Normal)];
        switch (q.QuestionType)
        {
            case QuestionType.MultipleChoice:
            case QuestionType.TrueFalse:
            case QuestionType.PickOneSurvey:
                return q.Choices.Select(c => Choice(c, radio: true, theme));
            case QuestionType.MultipleResponse:
            case QuestionType.PickManySurvey:
                return q.Choices.Select(c => Choice(c, radio: false, theme));
            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                // With no spec, the case breaks out to the fallback label that shows only the type
                // name.
                if (spec is not null) return spec.Pairs.Select(p => Pair(p.Prompt));
                break;
            case QuestionType.SequenceDragDrop:
            case QuestionType.SequenceDropDown:
            case QuestionType.Ranking:
                if (spec is not null) return spec.Items.Select((c, i) => Label($"{i + 1}.  {c.Text}", AnswerFontSize, System.Windows.FontWeights.Normal));
                break;
            case QuestionType.Likert:
                if (spec is not null)
                {
                    // One "○ " per scale step, with at least one even when the scale is empty; a
                    // 5-step scale appends five circles after every item's text.
                    var steps = string.Concat(Enumerable.Repeat("○ ", System.Math.Max(1, spec.Scale.Count)));
                    return spec.Items.Select(c => Label($"{c.Text}   {steps}", AnswerFontSize, System.Windows.FontWeights.Normal));
                }
                break;
            case QuestionType.FillIn:
            case QuestionType.ShortAnswer:
            case QuestionType.Numeric:
            case QuestionType.WordBank:
                // These types are drawn as a single entry box; essays use a box three times as
                // tall, 120 units.
                return [Entry(EntryHeight)];
            case QuestionType.Essay:
                return [Entry(EntryHeight * 3)];
        }
        // Reached for types the switch does not cover and for spec-based types that have no spec.
        return [Label(QuestionTypes.Info(q.QuestionType).Name, AnswerFontSize, System.Windows.FontWeights.Normal)];
    }

    /// <summary>
    /// A frozen brush cannot be modified, so the shared static brushes can safely back every
    /// element built here.
    /// </summary>
    private static Brush Frozen(SolidColorBrush brush)
    {
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The glyph size is derived once from the answer font size, so marks scale together with the
    /// answer text.
    /// </summary>
    private static readonly double MarkSize = ChoiceGlyph.NominalSize(AnswerFontSize);

    private static readonly Brush s_text =
        Frozen(new SolidColorBrush(Color.FromRgb(31, 41, 55))),
        s_mark = Frozen(new SolidColorBrush(Color.FromRgb(107, 114, 128))),
        s_entry = Frozen(new SolidColorBrush(Color.FromRgb(249, 250, 251)));

    /// <summary>
    /// Every label carries a bottom margin of RowGap; callers that need different spacing overwrite
    /// Margin afterwards.
    /// </summary>
    private static TextBlock Label(string text, double size, FontWeight weight) => new()
    {
        Text = text, FontSize = size, FontWeight = weight,
        Foreground = s_text,
        TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, RowGap),
    };

    private static UIElement Choice(QuizChoice choice, bool radio, Theme theme)
    {
        var content = choice.Text;
        // Only the "Normal" state styles the authoring view; when no such state exists, every
        // styled property below keeps its default.
        var state = ChoiceStates.Find(choice, "Normal");
        var kind = radio ? ChoiceGlyphKind.Radio : ChoiceGlyphKind.CheckBox;
        var mark = ChoiceGlyphVisual.Create(ChoiceGlyph.Resolve(kind, MarkSize, null, false), theme);
        mark.VerticalAlignment = VerticalAlignment.Top;
        mark.Margin = new Thickness(0, 4, RowGap, 0);
        // Text is bold only when the state explicitly sets Bold to true.
        var text = Label(content, AnswerFontSize, state?.Bold == true ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal);
        text.Margin = new Thickness(0); // the border carries the row's spacing
        // The text colour is replaced only when the state names one and it resolves to a brush
        // through the theme.
        if (state?.TextColor is { } tc && WpfColors.ToBrush(tc, theme) is { } tb) text.Foreground = tb;
        var row = new DockPanel();
        DockPanel.SetDock(mark, Dock.Left);
        row.Children.Add(mark);
        row.Children.Add(text);
        // The border is drawn (1 unit) only when a border colour is set; otherwise fill and border
        // brush stay null, and the row is spaced by a fixed 6-unit bottom margin.
        var border = new Border
        {
            Child = row,
            Padding = new Thickness(ChoicePadding),
            Margin = new Thickness(0, 0, 0, 6),
            CornerRadius = new CornerRadius(4),
            Background = state?.Fill is { } fill ? WpfColors.ToBrush(fill, theme) : null,
            BorderBrush = state?.BorderColor is { } bc ? WpfColors.ToBrush(bc, theme) : null,
            BorderThickness = new Thickness(state?.BorderColor != null ? 1 : 0),
        };
        return border;
    }

    // A matching pair: prompt text beside a box for the part to be typed into.
    private static UIElement Pair(string prompt)
    {
        // The two columns share the width equally, with the prompt on the left and the entry box
        // on the right.
        var row = new Grid { Margin = new Thickness(0, 0, 0, RowGap) };
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition());
        var text = Label(prompt, AnswerFontSize, System.Windows.FontWeights.Normal);
        text.Margin = new Thickness(0, 0, RowGap, 0);
        // The entry box keeps its own RowGap bottom margin inside the row, on top of the row's own
        // margin.
        var box = Entry(EntryHeight);
        Grid.SetColumn(box, 1);
        row.Children.Add(text);
        row.Children.Add(box);
        return row;
    }

    /// <summary>The illustrative answer box the learner types into.</summary>
    private static FrameworkElement Entry(double height) => new Border
    {
        Height = height,
        BorderBrush = s_mark, BorderThickness = new Thickness(1.5),
        CornerRadius = new CornerRadius(4),
        Background = s_entry,
        Margin = new Thickness(0, 0, 0, RowGap),
    };
}
