using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>Catalogue and defaults for the quiz question types.</summary>
public static class QuestionTypes
{
    /// <summary>The points group that graded questions are gathered into.</summary>
    public const string Graded = "Graded";

    /// <summary>The points group that surveys are gathered into: recorded, never scored.</summary>
    public const string Survey = "Survey";

    /// <summary>Preset family: "how many?", a survey counting numeric input.</summary>
    public const string HowMany = "HowMany";

    /// <summary>Preset family: "which word?", a survey counting typed words.</summary>
    public const string WhichWord = "WhichWord";

    /// <summary>The canned feedback a survey question gives the learner.</summary>
    public const string SurveyFeedback = "Thank you for your answer.";

    /// <summary>The entries on the question-type screen: the base types first, then the
    /// preset families.</summary>
    public static IReadOnlyList<QuestionTypeInfo> All { get; } =
    [
        new(QuestionType.MultipleChoice, "Multiple choice", "Pick the one correct answer.", Graded, "Icon.QuizMultipleChoice"),
        new(QuestionType.MultipleResponse, "Multiple response", "Pick all the correct answers.", Graded, "Icon.QuizMultipleResponse"),
        new(QuestionType.TrueFalse, "True / false", "Decide whether a statement is true.", Graded, "Icon.QuizTrueFalse"),
        new(QuestionType.FillIn, "Fill in the blank", "Type the answer.", Graded, "Icon.QuizFillIn"),
        new(QuestionType.MatchingDragDrop, "Matching (drag and drop)", "Drag each answer onto its prompt.", Graded, "Icon.QuizMatching"),
        new(QuestionType.MatchingDropDown, "Matching (drop-down)", "Choose each prompt's answer from a list.", Graded, "Icon.QuizMatching"),
        new(QuestionType.SequenceDragDrop, "Sequence (drag and drop)", "Drag the items into the right order.", Graded, "Icon.QuizSequence"),
        new(QuestionType.SequenceDropDown, "Sequence (drop-down)", "Choose the position of every item.", Graded, "Icon.QuizSequence"),
        new(QuestionType.Numeric, "Numeric", "Type a number: exact, within a range, or compared.", Graded, "Icon.QuizNumeric"),
        new(QuestionType.Hotspot, "Hotspot", "Click the correct area(s) of a picture.", Graded, "Icon.QuizHotspot"),
        new(QuestionType.WordBank, "Word bank", "Drag words into the blanks of a sentence.", Graded, "Icon.QuizWordBank"),
        new(QuestionType.FreeformDragDrop, "Freeform drag and drop", "Drag objects onto drop targets.", Graded, "Icon.QuizDragDrop"),
        new(QuestionType.Likert, "Likert scale", "Rate statements on a scale.", Survey, "Icon.QuizLikert"),
        new(QuestionType.PickOneSurvey, "Pick one (survey)", "Choose one option; not scored.", Survey, "Icon.QuizChoice"),
        new(QuestionType.PickManySurvey, "Pick many (survey)", "Choose several options; not scored.", Survey, "Icon.QuizChoice"),
        new(QuestionType.ShortAnswer, "Short answer", "A single line of free text; not scored.", Survey, "Icon.QuizFillIn"),
        new(QuestionType.Essay, "Essay", "A long free-text answer; not scored.", Survey, "Icon.QuizEssay"),
        new(QuestionType.Ranking, "Ranking", "Put the items in order of preference; not scored.", Survey, "Icon.QuizSequence"),
        new(QuestionType.Numeric, "How many", "Type a number, such as how many hours or people; not scored.", Survey, "Icon.QuizNumeric", HowMany),
        new(QuestionType.FillIn, "Which word", "Type one word that answers the question; not scored.", Survey, "Icon.QuizFillIn", WhichWord),
        new(QuestionType.LabeledGraphic, "Labeled graphic", "Open every marker on a picture to read about it; graded as visited all.", Graded, "Icon.LabeledGraphic"),
        new(QuestionType.ShortcutKeys, "Shortcut keys", "Press the right keyboard shortcut.", Graded, "Icon.ShortcutKeys"),
    ];

    /// <summary>The base types, without the preset families: what a question already
    /// on the slide may be switched between.</summary>
    public static IReadOnlyList<QuestionTypeInfo> Base { get; } =
        [.. All.Where(i => i.Preset is null)];

    /// <summary>The base catalogue entry for a type.</summary>
    public static QuestionTypeInfo Info(QuestionType t) => Base.First(i => i.Type == t);

    /// <summary>The catalogue entry with this key, or <see langword="null"/>.</summary>
    public static QuestionTypeInfo? ByKey(string key) => All.FirstOrDefault(i => i.Key == key);

    /// <summary>The catalogue entry a question corresponds to: its preset family when it
    /// is marked with one, else the entry for its type.</summary>
    public static QuestionTypeInfo InfoFor(QuizQuestionObject q)
        => q.IsSurvey && !IsSurveyType(q.QuestionType)
            && All.FirstOrDefault(i => i.Preset is not null && i.Type == q.QuestionType && i.IsSurvey) is ({ } preset)
            ? preset : Info(q.QuestionType);

    /// <summary>Creates a question of this catalogue entry: its preset family's canned
    /// wording and spec, else its type's standard starter.</summary>
    public static QuizQuestionObject CreateDefault(QuestionTypeInfo info)
    {
        // Build the base type's starter first. Numeric and FillIn are not survey types, so the
        // base method's own survey step never runs for the preset families; this method has to do
        // it below.
        var q = CreateDefault(info.Type);
        if (info.Preset is null)
        {
            // Base entries get exactly the type's starter. Preset-only wording and the survey
            // conversion apply only below this point.
            return q;
        }
        // The base starter is named after its type's entry, for example "Numeric". A preset
        // question takes the family's own name, for example "How many".
        q.Name = info.Name;
        switch (info.Preset)
        {
            case HowMany:
                q.Prompt = "How many hours did you spend on this course?";
                // The Numeric starter already holds a spec with Comparison Equal and NumberValue
                // 42. Only the comparison is set here, so the number 42 is kept.
                q.EnsureSpec().Comparison = NumericComparison.Equal;
                break;
            case WhichWord:
                q.Prompt = "Which word best describes this course?";
                // Remove the FillIn starter's "answer" entry, so the preset question starts with
                // no accepted answers.
                q.AcceptedAnswers.Clear();
                break;
        }
        // Only survey entries are converted. Because the type is not a survey type, the conversion
        // sets IsSurvey, and that flag is what InfoFor uses to map the question back to this
        // preset family.
        if (info.IsSurvey)
        {
            MakeSurvey(q);
        }
        return q;
    }

    /// <summary>Turns a question into a survey that records an answer rather than
    /// scoring one: worth nothing, answered with a thank-you. A question whose type is not
    /// a survey type keeps its type and is flagged instead.</summary>
    public static void MakeSurvey(QuizQuestionObject q)
    {
        // Survey types are recognised by their type alone, so the flag is set only on other types.
        // A Likert or Essay question therefore keeps IsSurvey false.
        if (!IsSurveyType(q.QuestionType))
        {
            q.IsSurvey = true;
        }
        // With zero points and identical feedback for both outcomes, the learner sees the same
        // thank-you whether or not the answer would have matched.
        q.Points = 0;
        q.CorrectFeedback = SurveyFeedback;
        q.IncorrectFeedback = SurveyFeedback;
    }

    /// <summary>
    /// Whether the question's type is a survey type: recorded, never scored. A question
    /// of another type instead carries <see cref="QuizQuestionObject.IsSurvey"/>.
    /// </summary>
    public static bool IsSurveyType(QuestionType t) => t is
        QuestionType.Likert or QuestionType.PickOneSurvey or QuestionType.PickManySurvey or
        QuestionType.ShortAnswer or QuestionType.Essay or QuestionType.Ranking;

    /// <summary>Whether a question type is answered by dragging interactive parts around.</summary>
    public static bool UsesDragAndDrop(QuestionType t) => t is QuestionType.MatchingDragDrop
        or QuestionType.SequenceDragDrop or QuestionType.WordBank or QuestionType.FreeformDragDrop
        or QuestionType.Ranking;

    /// <summary>Whether a question type is built around answer choices.</summary>
    public static bool UsesChoices(QuestionType t) => t is
        QuestionType.MultipleChoice or QuestionType.MultipleResponse or QuestionType.TrueFalse
        or QuestionType.PickOneSurvey or QuestionType.PickManySurvey;

    /// <summary>A fresh question of a given type, sized and pre-filled so the author has
    /// something to edit straight away.</summary>
    public static QuizQuestionObject CreateDefault(QuestionType type)
    {
        // The width and height give a 640 by 360 starting box. HeightMode Hug applies to the
        // height.
        var q = new QuizQuestionObject
        {
            QuestionType = type,
            Width = 640,
            Height = 360,
            HeightMode = SizeMode.Hug,
            Name = Info(type).Name,
            Prompt = "Enter the question",
        };
        // Every type starts with a spec. Types whose content lives on the question itself (choices
        // or accepted answers) set Spec back to null, so they do not carry an empty spec.
        var spec = q.EnsureSpec();
        switch (type)
        {
            case QuestionType.MultipleChoice:
            case QuestionType.MultipleResponse:
                // Choice-based types keep their options in Choices on the question, not in the
                // spec.
                q.Spec = null;
                // Exactly one choice is marked correct, which suits both the single-answer and the
                // several-answer type as a starter.
                q.Choices.Add(new QuizChoice { Text = "Correct choice", IsCorrect = true });
                q.Choices.Add(new QuizChoice { Text = "Incorrect choice" });
                break;
            case QuestionType.TrueFalse:
                q.Spec = null;
                q.Prompt = "The statement is true.";
                q.Choices.Add(new QuizChoice { Text = "True", IsCorrect = true });
                q.Choices.Add(new QuizChoice { Text = "False" });
                break;
            case QuestionType.FillIn:
                // Fill-in answers are kept in AcceptedAnswers on the question, so no spec is
                // needed.
                q.Spec = null;
                q.AcceptedAnswers.Add("answer");
                break;
            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                q.Prompt = "Match each item with its description.";
                spec.Pairs.Add(new MatchPair { Prompt = "Item 1", Answer = "Match 1" });
                spec.Pairs.Add(new MatchPair { Prompt = "Item 2", Answer = "Match 2" });
                spec.Pairs.Add(new MatchPair { Prompt = "Item 3", Answer = "Match 3" });
                // Matching is set to partial credit, the same as sequence, word bank, freeform and
                // labeled graphic.
                q.PartialCredit = true;
                break;
            case QuestionType.SequenceDragDrop:
            case QuestionType.SequenceDropDown:
                q.Prompt = "Put the steps in the correct order.";
                // Items are added in the correct order, so the list order is the answer order of
                // the starter.
                foreach (string text in new[] { "First step", "Second step", "Third step" })
                {
                    spec.Items.Add(new QuizChoice { Text = text });
                }
                q.PartialCredit = true;
                break;
            case QuestionType.Numeric:
                q.Prompt = "Enter the number.";
                // Comparison Equal with NumberValue 42 means the starter accepts exactly 42.
                spec.Comparison = NumericComparison.Equal;
                spec.NumberValue = 42;
                break;
            case QuestionType.Hotspot:
                q.Prompt = "Click the correct area of the picture.";
                spec.Regions.Add(new HotspotRegion { Label = "Correct area", IsCorrect = true });
                break;
            case QuestionType.WordBank:
                q.Prompt = "Complete the sentence.";
                // Each [[...]] in the template marks a blank and its correct word. "Berlin" is
                // added as a distractor, giving three words for two blanks.
                spec.Template = "The capital of France is [[Paris]] and of Italy is [[Rome]].";
                spec.Distractors.Add(new QuizChoice { Text = "Berlin" });
                q.PartialCredit = true;
                break;
            case QuestionType.FreeformDragDrop:
                q.Prompt = "Drag each object onto its target.";
                // Targets are created before the items, because each item records its target's Id.
                var target1 = new DropTarget { Label = "Target A", X = 400, Y = 20 };
                var target2 = new DropTarget { Label = "Target B", X = 400, Y = 140 };
                spec.DropTargets.Add(target1);
                spec.DropTargets.Add(target2);
                var item1 = new DragItem { Text = "Object A", X = 20, Y = 20 };
                // Item A belongs on Target A and item B on Target B. Each pair shares a Y value
                // (20 and 140), so every object starts level with its target.
                item1.TargetIds.Add(target1.Id);
                var item2 = new DragItem { Text = "Object B", X = 20, Y = 140 };
                item2.TargetIds.Add(target2.Id);
                spec.DragItems.Add(item1);
                spec.DragItems.Add(item2);
                spec.ReturnIfIncorrect = false;
                spec.SnapToTarget = true;
                q.PartialCredit = true;
                break;
            case QuestionType.Likert:
                q.Prompt = "How much do you agree?";
                spec.Items.Add(new QuizChoice { Text = "The course was useful." });
                spec.Items.Add(new QuizChoice { Text = "The course was clear." });
                // The scale runs in list order from "Strongly disagree" to "Strongly agree", five
                // points in all.
                foreach (string text in new[] { "Strongly disagree", "Disagree", "Neutral",
                    "Agree", "Strongly agree" })
                {
                    spec.Scale.Add(new QuizChoice { Text = text });
                }
                break;
            case QuestionType.PickOneSurvey:
            case QuestionType.PickManySurvey:
                // Survey pick types use Choices like the graded choice types. None of them is
                // marked correct.
                q.Spec = null;
                q.Choices.Add(new QuizChoice { Text = "Option 1" });
                q.Choices.Add(new QuizChoice { Text = "Option 2" });
                break;
            case QuestionType.ShortAnswer:
            case QuestionType.Essay:
                // Both free-text types share this branch and differ only in the prompt.
                q.Prompt = type == QuestionType.Essay
                    ? "Describe your thoughts." : "Your answer in a few words.";
                break;
            case QuestionType.Ranking:
                q.Prompt = "Rank the items from most to least important.";
                foreach (string text in new[] { "Item 1", "Item 2", "Item 3" })
                {
                    spec.Items.Add(new QuizChoice { Text = text });
                }
                break;
            case QuestionType.LabeledGraphic:
                q.Prompt = "Open every label to learn about the picture.";
                q.Attempts = 0;
                q.PartialCredit = true;
                q.CorrectFeedback = "You have opened every label.";
                q.IncorrectFeedback = "Keep exploring: open every label.";
                spec.Markers.Add(new GraphicMarker { Label = "Label 1",
                    Info = "Information about the first part.", X = 0.25, Y = 0.3 });
                spec.Markers.Add(new GraphicMarker { Label = "Label 2",
                    Info = "Information about the second part.", X = 0.5, Y = 0.6 });
                spec.Markers.Add(new GraphicMarker { Label = "Label 3",
                    Info = "Information about the third part.", X = 0.75, Y = 0.35 });
                break;
            case QuestionType.ShortcutKeys:
                // The accepted shortcut is stored as text in AcceptedAnswers, for example
                // "Ctrl+S".
                q.Spec = null;
                q.Prompt = "Press the keyboard shortcut that saves a file.";
                q.AcceptedAnswers.Add("Ctrl+S");
                break;
        }
        // This runs after the switch, so for survey types the thank-you feedback and zero points
        // replace whatever the branches set. None of the survey branches sets feedback.
        if (IsSurveyType(type))
        {
            MakeSurvey(q);
        }
        return q;
    }
}

/// <summary>
/// Which slides a results slide reports on, and the settings of the attempt it scores.
/// </summary>
public sealed record ResultSlideScope
{
    /// <summary>Which slides this results slide reports on.</summary>
    public ResultCalculation Calculates { get; init; } = ResultCalculation.SelectedQuestions;

    /// <summary>The question slides this results slide reports on, by identifier.</summary>
    public IReadOnlyList<string> QuestionSlideIds { get; init; } = [];

    /// <summary>The results slides this results slide reports on, by identifier.</summary>
    public IReadOnlyList<string> ResultSlideIds { get; init; } = [];

    /// <summary>The question banks this results slide reports on, by identifier.</summary>
    public IReadOnlyList<string> BankIds { get; init; } = [];

    /// <summary>The tags this results slide reports on.</summary>
    public IReadOnlyList<string> Tags { get; init; } = [];

    /// <summary>Which questions this results slide reports on.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public ResultBreakdown Breakdown { get; init; } = ResultBreakdown.None;

    /// <summary>The number of attempts allowed, or <see langword="null"/> when not set.</summary>
    public int? Attempts { get; init; }

    /// <summary>The time limit of the attempt, in seconds.</summary>
    public double TimeLimitSeconds { get; init; }

    /// <summary>Whether the correct answers are shown, or <see langword="null"/> when not
    /// set.</summary>
    public bool? ShowsCorrectAnswers { get; init; }

    /// <summary>The percentage the learner needs to pass, or <see langword="null"/> when
    /// not set.</summary>
    public double? PassingPercent { get; init; }

    /// <summary>The key this results slide's outcome is tracked under.</summary>
    public string Key { get; init; } = "Results1";

    /// <summary>A results slide key reduced to letters, digits and underscores;
    /// <c>Results</c> when nothing remains.</summary>
    public static string CleanKey(string? key)
    {
        // Every character except letters, digits and '_' is dropped; char.IsLetterOrDigit also
        // keeps non-Latin letters. For example, "Quiz 1-b" becomes "Quiz1b" and null is treated as
        // empty.
        string clean = new((key ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        // An empty, null or all-symbol key such as "--" falls back to "Results". The property
        // default "Results1" is a separate value and is not used here.
        return clean.Length == 0 ? "Results" : clean;
    }
}
