/*
 * Builds the editing forms for two question kinds: a sentence with bracketed blanks plus extra
 * wrong words, and a numeric answer checked against one or more conditions. Each body is a shared
 * instance with no fields, and its Build reads the question's spec and returns WPF controls whose
 * edits go back to the spec as commands passed to the context. When the question has no spec, both
 * bodies return a note instead of a form. The numeric body builds one row for the spec's own
 * condition and one row for each extra condition, all through the same row builder.
 */
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// The sentence with blanks that the learner completes from a bank of words.
/// </summary>
public sealed class WordBankBody : IQuestionFormBody
{
    /// <summary>The shared instance.</summary>
    public static WordBankBody Instance { get; } = new();

    /// <inheritdoc />
    public string? Heading(QuizQuestionObject question) => "Enter the sentence and the words";

    /// <inheritdoc />
    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => new() { SupportsShuffle = true };

    /// <inheritdoc />
    public FrameworkElement Build(QuestionFormContext ctx)
    {
        // Without a spec there is nothing to bind the controls to, so a note takes the form's
        // place.
        if (ctx.Question.Spec is not { } spec)
        {
            return MissingSpec.Note();
        }

        // Typed edits are wrapped by ctx.Synced before being run, while the wrap button below runs
        // its command directly after it has changed the text box itself.
        var sentence = FormControls.Text(
            spec.Template,
            value => ctx.Run(ctx.Synced(SetPropertyCommand.Create(spec, nameof(QuestionSpec.Template), value, "Edit sentence"))),
            multiLine: true,
            automationName: "Sentence with blanks");
        sentence.MinHeight = 70;
        SpellCheck.SetIsEnabled(sentence, ctx.SpellCheck);

        var wrap = FormControls.SmallButton("Make selection a blank", () =>
        {
            // With nothing selected there is no text to turn into a blank.
            if (sentence.SelectionLength == 0)
            {
                return;
            }

            // Spaces at the edges of the selection stay outside the brackets, so selecting "cat "
            // in "the cat sat" gives "the [[cat]] sat". A selection of only spaces does nothing.
            var selected = sentence.SelectedText;
            var word = selected.Trim();
            if (word.Length == 0)
            {
                return;
            }
            // lead is the selection's leading whitespace, found by comparing lengths. For " cat ",
            // TrimStart gives "cat " (4 characters), so the first 5 - 4 = 1 character " " is kept;
            // trail likewise takes what follows the 4-character TrimEnd result, which is also " ".
            var lead = selected.Substring(0, selected.Length - selected.TrimStart().Length);
            var trail = selected.Substring(selected.TrimEnd().Length);
            // Replacing SelectedText edits the box in place, and the command then stores the box's
            // whole Text, so the template matches what is shown.
            sentence.SelectedText = lead + "[[" + word + "]]" + trail;
            ctx.Run(SetPropertyCommand.Create(spec, nameof(QuestionSpec.Template), sentence.Text, "Make blank"));
        }, "Wrap the selected words in [[ ]]");

        // The count of parts flagged IsBlank is taken once, from the template as it is when the
        // form is built, and appears only in the caption.
        var count = InteractionScoring.ParseTemplate(spec.Template).Count(part => part.IsBlank);
        return BodyParts.Stack(
            FormControls.Caption("Sentence: write each blank as [[answer]]; separate alternative answers with |, e.g. [[colour|color]].", small: true),
            sentence,
            FormControls.Row(wrap, FormControls.Check("Case sensitive", spec.CaseSensitive, value => ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.CaseSensitive), value, "Case sensitive")))),
            FormControls.Caption($"{count} blank(s). The answers of the blanks are the correct words.", small: true),
            BodyParts.SubHeading("Extra words (wrong answers)"),
            BodyParts.Grid(ctx, GridSources.Choices(spec.Distractors), new EntryGridOptions(new[] { "Extra word" }, CorrectMarker.None, false, "Click to enter a word")));
    }
}

/// <summary>
/// The acceptable-number conditions of a numeric question. With extra conditions, the chosen match (any/all)
/// decides whether the learner's number is correct.
/// </summary>
public sealed class NumericBody : IQuestionFormBody
{
    /// <summary>The shared instance.</summary>
    public static NumericBody Instance { get; } = new();

    // Fixed widths so the rows line up.
    private const double NumberBoxWidth = 90;
    private const double ComparisonWidth = 210;       // fits "greater than or equal to"
    private const double ToleranceWidth = 70;
    private const double MatchWidth = 80;

    /// <summary>
    /// Names the control a row edits. Each row's set callback maps it to a property name on either
    /// the spec or an extra condition, so one row builder serves both.
    /// </summary>
    private enum Field { Comparison, Value, Max, Tolerance }

    /// <summary>The comparisons, in the order shown.</summary>
    public static IReadOnlyList<(string Label, object Value)> Comparisons { get; } = new[]
    {
        ("equal to", (object)NumericComparison.Equal),
        ("not equal to", NumericComparison.NotEqual),
        ("between", NumericComparison.Between),
        ("not between", NumericComparison.NotBetween),
        ("greater than", NumericComparison.Greater),
        ("greater than or equal to", NumericComparison.GreaterOrEqual),
        ("less than", NumericComparison.Less),
        ("less than or equal to", NumericComparison.LessOrEqual),
    };

    /// <summary>
    /// Choices for the any/all combo, which is shown only once at least one extra condition exists.
    /// </summary>
    private static readonly (string Label, object Value)[] s_matches =
    {
        ("Any", NumericMatch.Any),          // the learner's number need only match one of the conditions
        ("All", NumericMatch.All),          // every condition must match
    };

    /// <inheritdoc />
    public string? Heading(QuizQuestionObject question) => "Enter the acceptable numeric values";

    /// <inheritdoc />
    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => QuestionFormCapabilities.Basic;

    /// <inheritdoc />
    public FrameworkElement Build(QuestionFormContext ctx)
    {
        if (ctx.Question.Spec is not { } spec)
        {
            return MissingSpec.Note();
        }

        var stack = new StackPanel();
        // The first row edits the spec's own Comparison, NumberValue, NumberMax and
        // NumberTolerance. It passes no remove action, so it never gets a remove button.
        stack.Children.Add(ConditionRow(ctx, ChoiceLetters.For(0), spec.Comparison, spec.NumberValue, spec.NumberMax, spec.NumberTolerance,
            (prop, value) => SetPropertyCommand.Create(spec, prop switch
            {
                Field.Comparison => nameof(QuestionSpec.Comparison),
                Field.Value => nameof(QuestionSpec.NumberValue),
                Field.Max => nameof(QuestionSpec.NumberMax),
                _ => nameof(QuestionSpec.NumberTolerance),
            }, value, "Numeric condition"), remove: null));

        for (var index = 0; index < spec.ExtraConditions.Count; index++)
        {
            var condition = spec.ExtraConditions[index];
            // Extra rows take letters from index + 1, after the first row's letter. condition is
            // declared inside the loop body, so each lambda keeps its own condition and not the
            // last one.
            stack.Children.Add(ConditionRow(ctx, ChoiceLetters.For(index + 1), condition.Comparison, condition.Value, condition.Max, condition.Tolerance,
                (prop, value) => SetPropertyCommand.Create(condition, prop switch
                {
                    Field.Comparison => nameof(NumericCondition.Comparison),
                    Field.Value => nameof(NumericCondition.Value),
                    Field.Max => nameof(NumericCondition.Max),
                    _ => nameof(NumericCondition.Tolerance),
                }, value, "Numeric condition"),
                () => ctx.Run(new RemoveItemCommand<NumericCondition>(spec.ExtraConditions, condition, "Remove condition"))));
        }

        // A new condition starts as "equal to" the spec's current main value.
        stack.Children.Add(FormControls.Row(FormControls.SmallButton("Add condition", () => ctx.Run(new InsertItemCommand<NumericCondition>(
            spec.ExtraConditions, new NumericCondition { Comparison = NumericComparison.Equal, Value = spec.NumberValue }, -1, "Add condition")), "Add another condition")));

        // With no extra conditions there is only one condition to meet, so a plain caption
        // replaces the any/all choice.
        if (spec.ExtraConditions.Count > 0)
        {
            stack.Children.Add(FormControls.Row(Label("Answer is correct if"),
                FormControls.Combo(s_matches, spec.NumericMatch, value => ctx.Execute(SetPropertyCommand.Create(spec, nameof(QuestionSpec.NumericMatch), value, "Condition match")), MatchWidth, "Conditions match"),
                Label("of the above is true")));
        }
        else
        {
            stack.Children.Add(FormControls.Caption("The answer is correct when the number the learner types meets this condition.", small: true));
        }

        return stack;
    }

    // One condition: "Value is [comparison] [value] and [max]" (between rows) or "Value is [comparison] [value] within ±[tolerance]"
    // (equal rows).
    private static UIElement ConditionRow(QuestionFormContext ctx, string letter, NumericComparison comparison, double value, double max, double tolerance,
        Func<Field, object?, IModelCommand> set, Action? remove)
    {
        // "equal to"/"not equal to" show the value and a tolerance; "between"/"not between" show a minimum and a maximum; the
        // rest show the value only.
        var isBetween = comparison is NumericComparison.Between or NumericComparison.NotBetween;
        // For example, a "between" row shows Minimum A, "and", Maximum A; an "equal to" row shows
        // Value A and "within ±" Tolerance A; a "greater than" row shows only Value A.
        var showsTolerance = comparison is NumericComparison.Equal or NumericComparison.NotEqual;
        // A WrapPanel lets a long row flow onto a second line when the form is narrow.
        var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        row.Children.Add(new TextBlock { Text = letter, FontWeight = FontWeights.SemiBold, Width = 24, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(Label("Value is"));
        row.Children.Add(FormControls.Combo(Comparisons, comparison, v => ctx.Run(set(Field.Comparison, v)), ComparisonWidth, "Comparison " + letter));
        // An 8-DIP gap between the comparison and the value.
        row.Children.Add(new Border { Width = 8 });
        // In between rows this box holds the lower bound, so its automation name says Minimum
        // instead of Value.
        row.Children.Add(FormControls.Number(value, v => ctx.Execute(set(Field.Value, v)), double.MinValue, double.MaxValue, NumberBoxWidth, (isBetween ? "Minimum " : "Value ") + letter));
        if (isBetween)
        {
            row.Children.Add(Label("and"));
            row.Children.Add(FormControls.Number(max, v => ctx.Execute(set(Field.Max, v)), double.MinValue, double.MaxValue, NumberBoxWidth, "Maximum " + letter));
        }
        if (showsTolerance)
        {
            row.Children.Add(Label("within ±"));
            // Tolerance is kept at zero or above twice: the box's range starts at 0, and Math.Max
            // clamps the value before the command, so -0.5 would be stored as 0.
            row.Children.Add(FormControls.Number(tolerance, v => ctx.Execute(set(Field.Tolerance, Math.Max(0, v))), 0, double.MaxValue, ToleranceWidth, "Tolerance " + letter));
        }
        // Only extra rows receive a remove action, so the spec's own condition always stays.
        if (remove is not null)
        {
            row.Children.Add(FormControls.SmallButton("✕", remove, "Remove condition " + letter));
        }
        return row;
    }

    /// <summary>
    /// Labels centre vertically and have an 8-DIP margin on each side, so they line up with the
    /// combos and number boxes beside them in a row.
    /// </summary>
    private static TextBlock Label(string text) => new() { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
}
