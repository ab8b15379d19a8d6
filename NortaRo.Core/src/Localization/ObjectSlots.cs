using System.Linq;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// The translation slots on everything that lives *on* a slide rather than in a
/// project-level list: textboxes, buttons, images and so on, shapes, the alternative (screen
/// reader) text every object carries, the cells of a table, and the text inside a quiz.
/// Question banks are covered as well.
/// </summary>
internal sealed class ObjectSlots : ITextSlotProvider
{
    /// <summary>
    /// Lists every slot on every slide and bank slide, then the questions held in question banks;
    /// the key of each slot is built from object ids, so it stays stable when slides are reordered.
    /// </summary>
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // Counts slides in enumeration order, bank slides included, so the number in a note is a
        // position in that combined sequence, not a slide id.
        var number = 0;

        foreach (var slide in p.AllSlidesAndBankSlides())
        {
            // Zero-based here; the note adds one, so the first slide reads "Slide 1".
            var slideNumber = number++;

            // A textbox that shows a question's prompt is translated through the question:
            // writing the prompt writes the box as well.
            var promptBoxes = LinkedPromptBoxes(slide);

            // The same arrangement for the labels of a native choice question: a choice's
            // text is written through to its label.
            var choiceLabels = ChoiceLabels(slide);

            // Objects that mirror the parts of a question's answer are found by their slot
            // key and updated whenever that part is translated.
            var answerTexts = new AnswerTexts(slide, TextSlots.AnswerTextObjects(slide));

            // The three lookups built above are per slide: an object on one slide is never linked
            // to a question on another.
            foreach (var o in slide.AllObjects())
                foreach (var slot in ForObject(o, $"Slide {slideNumber + 1} \"{slide.Name}\" > {o.Name}",
                                               promptBoxes, choiceLabels, answerTexts))
                    yield return slot;
        }

        // Question banks hold quiz questions the player draws from at random.
        foreach (var bank in p.Banks)
            foreach (var q in bank.Questions)
                foreach (var slot in ForObject(q, $"Bank \"{bank.Name}\" > {q.Name}", EmptyBoxes))
                    yield return slot;
    }

    /// <summary>No prompt boxes: used for bank questions, which sit on no slide.</summary>
    private static readonly IReadOnlyDictionary<string, TextBoxObject> EmptyBoxes =
        new Dictionary<string, TextBoxObject>();

    /// <summary>
    /// Stands in when a caller passes no choice labels, so the lookups below need no null checks.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, SlideObject> NoLabels =
        new Dictionary<string, SlideObject>();

    /// <summary>
    /// The objects on a slide that mirror parts of a question's answer, grouped by the slot key
    /// of the part they show.  Covered objects get no slot of their own; a write to the part
    /// is passed on to them.
    /// </summary>
    private sealed class AnswerTexts(
        Slide? slide, Dictionary<string, List<SlideObject>> byKey)
    {
        /// <summary>No mirroring: every text stands for itself.</summary>
        public static readonly AnswerTexts None =
            new(null, new Dictionary<string, List<SlideObject>>());

        /// <summary>
        /// Built once from the key groups; an object listed under several keys is still covered
        /// only once.
        /// </summary>
        private readonly HashSet<SlideObject> _covered = byKey.Values.SelectMany(l => l).ToHashSet();

        public bool Covers(SlideObject o) => _covered.Contains(o);

        /// <summary>The write for a slot: the question field, then every object carrying the
        /// same key, then one refresh of the answer lists on the slide.</summary>
        public Action<string> Mirror(string key, QuizQuestionObject q, Action<string> set)
        {
            // Without a slide, or for a question the answer objects do not handle natively, the
            // plain field write is returned unchanged and nothing is mirrored.
            if (slide is null || !AnswerObjects.IsNative(q))
                return set;
            // Captures the slide as non-null for the closure below.
            var sl = slide;
            // A key with no mirroring objects still writes the field and refreshes the lists.
            var objects = byKey.GetValueOrDefault(key) ?? [];
            return value =>
            {
                set(value);
                // Runs after the field write, so TextFor reads the new value for the part just
                // written.
                foreach (var o in objects)
                {
                    // An object tied to one part of the answer takes that part's text; the
                    // others take the written value.
                    var the = o.AnswerOf is { } part
                        ? AnswerObjects.TextFor(q, AnswerObjects.Key.Of(part)) ?? value
                        : value;
                    // Objects without text are skipped, and an unchanged text is not reassigned,
                    // which keeps the existing formatting untouched.
                    var plain = o.Text;
                    if (plain is not null && plain.PlainText != the)
                        o.Text = plain.WithPlainText(the);
                }
                // Refreshes once per write, after all objects are updated, rather than once per
                // object.
                AnswerObjects.RefreshLists(sl, q);
            };
        }
    }

    /// <summary>
    /// Maps a question id to the textbox showing its prompt; a prompt id that points at no object,
    /// or at an object that is not a textbox, is ignored.
    /// </summary>
    private static IReadOnlyDictionary<string, TextBoxObject> LinkedPromptBoxes(Slide slide)
    {
        var map = new Dictionary<string, TextBoxObject>();

        // Searches the whole slide for each question, so the cost grows with questions times
        // objects.
        foreach (var q in slide.AllObjects().OfType<QuizQuestionObject>())
            if (q.PromptBoxId is { } boxId
                && slide.AllObjects().FirstOrDefault(o => o.Id == boxId) is TextBoxObject box)
                map[q.Id] = box;

        // A box shared by two questions appears under both ids and gets no slot of its own.
        return map;
    }

    /// <summary>
    /// The label objects of the native choice questions on a slide, keyed by the choice id.
    /// Only labels that carry text are listed.
    /// </summary>
    private static IReadOnlyDictionary<string, SlideObject> ChoiceLabels(Slide slide)
    {
        var map = new Dictionary<string, SlideObject>();

        // Only native choice questions have labels that follow their choices.
        foreach (var q in slide.AllObjects().OfType<QuizQuestionObject>().Where(ChoiceObjects.IsNative))
        {
            // Labels are matched to choices by position; the code assumes the label list is at
            // least as long as the choice list.
            var labels = ChoiceObjects.ObjectsOf(slide, q);
            for (var i = 0; i < q.Choices.Count; i++)
                if (labels[i] is { Text: not null } label)
                    map[q.Choices[i].Id] = label;
        }

        return map;
    }

    /// <summary>
    /// Yields the text, alternative text and state slots every object has, then the extra slots of
    /// entry boxes, tables and quiz questions. Bank questions pass no labels or answer texts.
    /// </summary>
    private static IEnumerable<TextSlot> ForObject(
        SlideObject o, string where, IReadOnlyDictionary<string, TextBoxObject> promptBoxes,
        IReadOnlyDictionary<string, SlideObject>? choiceLabels = null,
        AnswerTexts? answerTexts = null)
    {
        var id = o.Id;
        choiceLabels ??= NoLabels;
        answerTexts ??= AnswerTexts.None;

        // Text that mirrors a prompt, a choice or an answer part is translated through its
        // source instead.
        var linked = (o is TextBoxObject && promptBoxes.Values.Any(b => ReferenceEquals(b, o)))
                     || choiceLabels.Values.Any(b => ReferenceEquals(b, o))
                     || answerTexts.Covers(o);

        // A linked object gets no text slot, so its text is not offered twice; its alternative
        // text and states still are.
        if (o.Text is not null && !linked)
            yield return TextSlot.Rich($"obj:{id}:text", TextSlotKind.Text, where,
                                       () => o.Text!, v => o.Text = v);

        // Alternative text is what a screen reader speaks for the object.  Every object has
        // one.
        yield return TextSlot.Plain($"obj:{id}:alt", TextSlotKind.AltText,
                                    $"{where} (alternative text)",
                                    () => o.Accessibility.AltText,
                                    v => o.Accessibility.AltText = v);

        // A state can carry rich text of its own; each state is a separate slot.
        foreach (var state in o.States)
            if (state.Text is not null)
                yield return TextSlot.Rich($"obj:{id}:state:{TextSlots.KeyPart(state.Name)}:text",
                                           TextSlotKind.Text, $"{where} ({state.Name} state)",
                                           () => state.Text!, v => state.Text = v);

        // Only the first matching type contributes extra slots.
        switch (o)
        {
            // Placeholder text is shown in an empty entry box, so it is worth translating.
            case TextEntryObject entry:
                yield return TextSlot.Plain($"obj:{id}:placeholder", TextSlotKind.Placeholder,
                                            $"{where} (placeholder)",
                                            () => entry.Placeholder, v => entry.Placeholder = v);
                break;

            // Cells are keyed by their index in the flat cell list, so inserting a row or column
            // changes the keys of every later cell.
            case TableObject table:
                for (var i = 0; i < table.Grid.Cells.Count; i++)
                {
                    var cell = table.Grid.Cells[i];
                    if (cell.Text is null)
                        continue;

                    // With 3 columns, cell 4 is row 2, column 2. A grid with no columns reports
                    // every cell as row 1, column 1.
                    var row = table.Grid.Columns > 0 ? i / table.Grid.Columns + 1 : 1;
                    var col = table.Grid.Columns > 0 ? i % table.Grid.Columns + 1 : 1;

                    yield return TextSlot.Rich($"obj:{id}:cell:{i}", TextSlotKind.TableCell,
                                               $"{where} (row {row}, column {col})",
                                               () => cell.Text!, v => cell.Text = v);
                }
                break;

            // The prompt box found for this question, if any, is written together with its prompt.
            case QuizQuestionObject q:
                foreach (var slot in QuizSlots(q, where,
                                               promptBoxes.GetValueOrDefault(q.Id), choiceLabels,
                                               answerTexts))
                    yield return slot;
                break;
        }
    }

    /// <summary>
    /// Yields the question's own texts; the feedback, review and prompt slots appear even when
    /// their text is empty.
    /// </summary>
    private static IEnumerable<TextSlot> QuizSlots(QuizQuestionObject q, string where,
                                                   TextBoxObject? promptBox,
                                                   IReadOnlyDictionary<string, SlideObject> choiceLabels,
                                                   AnswerTexts answerTexts)
    {
        var id = q.Id;

        // Writing the prompt writes the linked prompt box as well, so the question and the
        // box never show two different wordings.
        yield return TextSlot.Plain($"obj:{id}:prompt", TextSlotKind.QuizPrompt,
                                    $"{where} (question)",
                                    () => q.Prompt,
                                    v =>
                                    {
                                        q.Prompt = v;
                                        // The box's formatting is kept; only its plain text is
                                        // replaced, and only when it differs.
                                        if (promptBox?.Text is { } inBox && inBox.PlainText != v)
                                            promptBox.Text = inBox.WithPlainText(v);
                                    });

        // A choice's text is written through to its label, where it has one.
        foreach (var choice in q.Choices)
        {
            // Null when the choice has no label with text; the write then touches the choice
            // alone.
            var label = choiceLabels.GetValueOrDefault(choice.Id);

            yield return TextSlot.Plain($"obj:{id}:choice:{choice.Id}", TextSlotKind.QuizAnswer,
                                        $"{where} (choice)",
                                        () => choice.Text,
                                        v =>
                                        {
                                            choice.Text = v;
                                            // As with the prompt box, an equal text is left alone
                                            // so its formatting is kept.
                                            if (label?.Text is { } onLabel && onLabel.PlainText != v)
                                                label.Text = onLabel.WithPlainText(v);
                                        });

            yield return TextSlot.Plain($"obj:{id}:choice:{choice.Id}:feedback",
                                        TextSlotKind.QuizFeedback,
                                        $"{where} (choice feedback)",
                                        () => choice.Feedback,
                                        v => choice.Feedback = v);
        }

        // Accepted answers are addressed by position; a list that has since shrunk is left
        // alone.
        for (var i = 0; i < q.AcceptedAnswers.Count; i++)
        {
            // Copies the loop variable for the getter and setter closures.
            var index = i;
            yield return TextSlot.Plain($"obj:{id}:accepted:{index}", TextSlotKind.QuizAnswer,
                                        $"{where} (accepted answer)",
                                        () => index < q.AcceptedAnswers.Count
                                            ? q.AcceptedAnswers[index] : null,
                                        v =>
                                        {
                                            // Writes past the current end are dropped rather than
                                            // grown, so a translation never adds answers.
                                            if (index < q.AcceptedAnswers.Count)
                                                q.AcceptedAnswers[index] = v;
                                        });
        }

        yield return TextSlot.Plain($"obj:{id}:feedback:correct", TextSlotKind.QuizFeedback,
                                    $"{where} (correct feedback)",
                                    () => q.CorrectFeedback, v => q.CorrectFeedback = v);

        yield return TextSlot.Plain($"obj:{id}:feedback:incorrect", TextSlotKind.QuizFeedback,
                                    $"{where} (incorrect feedback)",
                                    () => q.IncorrectFeedback, v => q.IncorrectFeedback = v);

        yield return TextSlot.Plain($"obj:{id}:feedback:tryagain", TextSlotKind.QuizFeedback,
                                    $"{where} (try again feedback)",
                                    () => q.TryAgainFeedback, v => q.TryAgainFeedback = v);

        // Offered only when a time limit is set or a timeout text already exists.
        if (q.TimeLimitSeconds > 0 || q.TimeoutFeedback is not null)
            yield return TextSlot.Plain($"obj:{id}:feedback:timeout", TextSlotKind.QuizFeedback,
                                        $"{where} (time-out feedback)",
                                        () => q.TimeoutFeedback, v => q.TimeoutFeedback = v);

        // No slot for a question without a hint, so translating never creates one.
        if (q.HintText is not null)
            yield return TextSlot.Plain($"obj:{id}:hint", TextSlotKind.QuizFeedback,
                                        $"{where} (hint)",
                                        () => q.HintText, v => q.HintText = v);

        // The post-quiz review note.
        yield return TextSlot.Plain($"obj:{id}:feedback:review", TextSlotKind.QuizFeedback,
                                    $"{where} (post-quiz review note)",
                                    () => q.ReviewFeedback, v => q.ReviewFeedback = v);

        // Matching pairs, item lists and the word bank text are mirrored to the answer objects
        // on the slide; hotspot labels, drag items and drop targets are written directly.
        if (q.Spec is { } spec)
        {
            // Each side of a pair has its own key, so a mirroring object can follow either the
            // prompt or the answer.
            foreach (var pair in spec.Pairs)
            {
                yield return TextSlot.Plain($"obj:{id}:pair:{pair.Id}:prompt",
                    TextSlotKind.QuizAnswer, $"{where} (matching prompt)",
                    () => pair.Prompt,
                    answerTexts.Mirror($"obj:{id}:pair:{pair.Id}:prompt",
                        q, v => pair.Prompt = v));
                yield return TextSlot.Plain($"obj:{id}:pair:{pair.Id}:answer",
                    TextSlotKind.QuizAnswer, $"{where} (matching answer)",
                    () => pair.Answer,
                    answerTexts.Mirror($"obj:{id}:pair:{pair.Id}:answer",
                        q, v => pair.Answer = v));
            }
            // The list name forms part of the key, so a distractor and an item with the same id
            // stay distinct.
            foreach (var (list, answerKey) in new[]
                     {
                         (spec.Distractors, "distractor"),
                         (spec.Items, "item"),
                         (spec.Scale, "scale"),
                     })
                foreach (var choice in list)
                {
                    var todayItemKey = $"obj:{id}:{answerKey}:{choice.Id}";
                    yield return TextSlot.Plain(todayItemKey,
                        TextSlotKind.QuizAnswer, $"{where} ({answerKey})",
                        () => choice.Text,
                        answerTexts.Mirror(todayItemKey, q,
                            v => choice.Text = v));
                }
            // Hotspot labels, drag items and drop targets are written to the question alone;
            // nothing on the slide mirrors them.
            foreach (var region in spec.Regions)
                yield return TextSlot.Plain($"obj:{id}:region:{region.Id}",
                    TextSlotKind.QuizAnswer, $"{where} (hotspot label)",
                    () => region.Label, v => region.Label = v);

            const string bankKey = "template";
            const string tokenKeyPrefix = "drag:";
            yield return TextSlot.Plain($"obj:{id}:{bankKey}", TextSlotKind.QuizAnswer,
                $"{where} (word bank text)", () => spec.Template,
                answerTexts.Mirror($"obj:{id}:{bankKey}", q,
                    v => spec.Template = v));

            foreach (var item in spec.DragItems)
                yield return TextSlot.Plain($"obj:{id}:{tokenKeyPrefix}{item.Id}",
                    TextSlotKind.QuizAnswer, $"{where} (drag item)",
                    () => item.Text,
                    v => item.Text = v);
            foreach (var target in spec.DropTargets)
                yield return TextSlot.Plain($"obj:{id}:drop:{target.Id}",
                    TextSlotKind.QuizAnswer, $"{where} (drop target)",
                    () => target.Label, v => target.Label = v);
        }
    }
}
