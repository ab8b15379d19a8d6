/*
 * QuestionValidator inspects quiz questions and returns lists of ValidationIssue records, each
 * holding a severity, a message and the id of the offending question, bank or slide. Check looks
 * at one question. It runs a shared prompt check, then returns early for choice, fill-in and
 * shortcut types, and otherwise runs a switch over the type-specific Spec. CheckBanks walks each
 * bank of a project. It reruns Check on every bank question with the bank name in front, inspects
 * each bank slide for its question and answer objects, then checks every slide that has a Draw
 * against its bank. MissingFreeformObjects separately lists the display names of objects a
 * question links to that are absent from a slide. Each call builds a fresh list, and no state is
 * kept between calls.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Validation;

/// <summary>
/// Checks for what a single question would warn about at runtime ("text
/// entry field missing", "drag object ... not found", and so on) at build
/// time, so an author sees it in Validation rather than in a published
/// course. A question buried in a bank is checked the same way, each
/// prefixed with its bank's name.
/// </summary>
public static class QuestionValidator
{
    public static IReadOnlyList<ValidationIssue> Check(QuizQuestionObject q,
        Project? project = null)
    {
        var issues = new List<ValidationIssue>();
        // Err and Warn put the question's name in front of each message and tag the issue with
        // q.Id, so every issue from Check points back to this question.
        void Err(string m) => issues.Add(new ValidationIssue(
            IssueSeverity.Error, $"Question '{q.Name}': {m}", q.Id));
        void Warn(string m) => issues.Add(new ValidationIssue(
            IssueSeverity.Warning, $"Question '{q.Name}': {m}", q.Id));

        var spec = q.Spec;
        var type = q.QuestionType;
        if (string.IsNullOrWhiteSpace(q.Prompt)) Warn("the prompt is empty.");

        // Choice types leave at the return below, so a choice question never reaches the null-Spec
        // check or the switch, whatever its Spec holds.
        if (QuestionTypes.UsesChoices(type))
        {
            if (q.Choices.Count < 2) Warn("needs at least two choices.");
            // The correct-answer rule is skipped both for survey question types and for questions
            // individually flagged IsSurvey.
            if (!QuestionTypes.IsSurveyType(type) && !q.IsSurvey
                && !q.Choices.Any(c => c.IsCorrect))
                Warn("has no correct answer.");
            // Only MultipleChoice forbids several correct choices. Three choices with two marked
            // correct give this warning, while none marked correct gives the earlier "no correct
            // answer" warning instead.
            if (type == QuestionType.MultipleChoice
                && q.Choices.Count(c => c.IsCorrect) > 1)
                Warn("is single choice but marks several choices correct.");
            return issues; // choice types have no type-specific spec below
        }
        if (type == QuestionType.FillIn)
        {
            if (q.AcceptedAnswers.Count == 0) Warn("has no correct answer.");
            return issues;
        }
        if (type == QuestionType.ShortcutKeys)
        {
            if (q.AcceptedAnswers.Count == 0) Warn("has no correct shortcut.");
            // Each accepted shortcut whose normalized form comes out empty produces its own
            // warning, so two incomplete entries give two issues.
            foreach (var answer in q.AcceptedAnswers
                         .Where(a => Interactions.ShortcutKeys.Normalize(a).Length == 0))
                Warn($"the shortcut '{answer}' is not complete (write it like Ctrl+Shift+S).");
            return issues;
        }
        // FillIn and ShortcutKeys have already returned, so a missing Spec is an error here for
        // every remaining type except ShortAnswer and Essay.
        if (spec == null)
        {
            if (type is not (QuestionType.ShortAnswer or QuestionType.Essay))
                Err("has no type-specific content.");
            return issues;
        }

        switch (type)
        {
            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                if (spec.Pairs.Count < 2) Err("needs at least two matching pairs.");
                if (spec.Pairs.Any(p => string.IsNullOrWhiteSpace(p.Prompt)
                                        || string.IsNullOrWhiteSpace(p.Answer)))
                    Err("has a pair with an empty side.");
                break;
            case QuestionType.SequenceDragDrop:
            case QuestionType.SequenceDropDown:
            case QuestionType.Ranking:
                if (spec.Items.Count < 2) Err("needs at least two items.");
                if (spec.Items.Any(i => string.IsNullOrWhiteSpace(i.Text)))
                    Warn("has an empty item.");
                break;
            case QuestionType.Numeric:
                // For Between and NotBetween, NumberValue acts as the lower bound and NumberMax as
                // the upper. A value of 10 with a max of 5 triggers the warning, while equal
                // bounds do not.
                if (spec.Comparison is NumericComparison.Between or NumericComparison.NotBetween
                    && spec.NumberMax < spec.NumberValue)
                    Warn("the range maximum is below its minimum (they are swapped).");
                break;
            case QuestionType.Hotspot:
                if (spec.Regions.Count == 0) Err("needs at least one region.");
                else if (!spec.Regions.Any(r => r.IsCorrect)) Warn("has no correct region.");
                // The asset lookup needs a project, so without one a set ImageAssetId is never
                // reported as missing, only a null one is.
                if (spec.ImageAssetId == null)
                    Warn("has no picture (regions are drawn on a blank area).");
                else if (project != null && project.FindAsset(spec.ImageAssetId) == null)
                    Err("references a missing picture.");
                break;
            case QuestionType.WordBank:
                // The template is parsed into parts, and at least one part must be a blank; text
                // with no [[...]] markers fails.
                if (!InteractionScoring.ParseTemplate(spec.Template).Any(p => p.IsBlank))
                    Err("the text has no blank; write blanks as [[answer]].");
                break;
            case QuestionType.FreeformDragDrop:
                if (spec.DragItems.Count == 0) Err("needs at least one draggable object.");
                if (spec.DropTargets.Count == 0) Err("needs at least one drop target.");
                // Drop target ids go into a set for lookup. A drag item gets one error even if
                // several of its target ids are unknown, because Any stops at the first.
                var targetIds = spec.DropTargets.Select(t => t.Id).ToHashSet();
                foreach (var d in spec.DragItems)
                    if (d.TargetIds.Any(t => !targetIds.Contains(t)))
                        Err($"object '{d.Text}' refers to a missing drop target.");
                // The Count guard matters because All is true on an empty list; without it an
                // item-less question would also get this warning on top of the earlier error.
                if (spec.DragItems.Count > 0 && spec.DragItems.All(d => d.TargetIds.Count == 0))
                    Warn("no object has a correct target.");
                foreach (var t in spec.DropTargets)
                {
                    // Only items whose single correct target is t are counted; items with several
                    // allowed targets could go elsewhere. For example, three items that each have
                    // only target T, with a capacity of 2, give "correct target of 3 objects but
                    // holds only 2". When Capacity is 0 or below, the stacking message is used
                    // instead.
                    int wanted = spec.DragItems.Count(
                        d => d.TargetIds.Count == 1 && d.TargetIds[0] == t.Id);
                    if (wanted > 1 && wanted > spec.CapacityOf(t))
                        Warn(t.Capacity > 0
                            ? $"target '{t.Label}' is the correct target of {wanted} objects but holds only {t.Capacity}."
                            : $"target '{t.Label}' is the correct target of several objects but stacking is off.");
                }
                break;
            case QuestionType.LabeledGraphic:
                if (spec.Markers.Count == 0) Err("needs at least one marker.");
                if (spec.Markers.Any(m => string.IsNullOrWhiteSpace(m.Label))) Warn("has a marker without a label.");
                if (spec.Markers.Any(m => string.IsNullOrWhiteSpace(m.Info))) Warn("has a marker without information.");
                if (spec.ImageAssetId == null)
                    Warn("has no picture (markers are drawn on a blank area).");
                else if (project != null && project.FindAsset(spec.ImageAssetId) == null)
                    Err("references a missing picture.");
                break;
            case QuestionType.Likert:
                // Likert reuses Items as its statements, and Scale holds the answer points.
                if (spec.Items.Count == 0) Err("needs at least one statement.");
                if (spec.Scale.Count < 2) Err("the scale needs at least two points.");
                break;
        }
        return issues;
    }

    /// <summary>The Check done, plus what only <b>banks</b> have in them: two
    /// banks with one name, a draw asking for more questions than the bank
    /// holds that its filter admits, a locked or excused question that no
    /// longer exists, a bank that is empty. Heavier than <c><see cref="Check">Check</see></c>.</summary>
    public static IReadOnlyList<ValidationIssue> CheckBanks(Project project)
    {
        var issues = new List<ValidationIssue>();
        // Names are compared ignoring case, so "Quiz A" and "quiz a" collide. The first bank keeps
        // the name, and each later one warns.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var bank in project.Banks)
        {
            if (!names.Add(bank.Name))
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    $"Two question banks are named '{bank.Name}'.", bank.Id));
            // An empty bank is reported only when at least one slide draws from it; an empty,
            // unused bank stays silent.
            if (bank.AllQuestions().Count == 0
                && project.AllSlides().Any(s => s.Draw?.BankId == bank.Id))
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    $"Question bank '{bank.Name}' is empty.", bank.Id));

            // Check gets the project so picture assets are looked up. The with expression copies
            // each issue with the bank name bracketed in front of its message.
            foreach (var q in bank.AllQuestions())
                issues.AddRange(Check(q, project).Select(
                    i => i with { Message = $"[{bank.Name}] {i.Message}" }));
            // A bank question can lose its answer objects when its bank slide
            // is edited as loose objects. Say so in the ordinary banks check
            // instead of leaving the author to discover the problem through a
            // graded attempt.
            foreach (var slide in bank.Slides)
            {
                // All quiz questions anywhere in the slide's objects are gathered. A slide without
                // one is an error, and the rest of that slide's checks are skipped.
                var all = slide.AllObjects().OfType<QuizQuestionObject>().ToList();
                if (all.Count == 0)
                {
                    issues.Add(new ValidationIssue(IssueSeverity.Error,
                        $"[{bank.Name}] Bank slide '{slide.Name}' has no question.", slide.Id));
                    continue;
                }
                // Several questions only warn; as the message says, the remaining checks look only
                // at all[0], the question a draw would use.
                if (all.Count > 1)
                    issues.Add(new ValidationIssue(IssueSeverity.Warning,
                        $"[{bank.Name}] Bank slide '{slide.Name}' has {all.Count} questions; a draw uses the first.",
                        slide.Id));
                var question = all[0];
                var missing = Interactions.AnswerObjects.MissingParts(slide, question);
                // The pattern needs a non-null list with at least one entry, so a null result is
                // treated like nothing missing.
                if (missing is { Count: > 0 })
                    issues.Add(new ValidationIssue(IssueSeverity.Warning,
                        $"[{bank.Name}] Question '{question.Name}' is missing answer objects on its bank slide ({string.Join(", ", missing)}); edit the question in the Form View to put them back.",
                        question.Id));
                foreach (var problem in Interactions.AnswerObjects.ResponsiveProblems(slide, question))
                    issues.Add(new ValidationIssue(IssueSeverity.Warning,
                        $"[{bank.Name}] Question '{question.Name}': {problem}.",
                        question.Id));
            }
        }

        foreach (var slide in project.AllSlides().Where(s => s.Draw != null))
        {
            var draw = slide.Draw!;
            // A draw naming an unknown bank is an error, and the later checks are skipped because
            // they all need the bank.
            var bank = project.Banks.FirstOrDefault(b => b.Id == draw.BankId);
            if (bank == null)
            {
                issues.Add(new ValidationIssue(IssueSeverity.Error,
                    $"Draw slide '{slide.Name}' has no question bank.", slide.Id));
                continue;
            }
            // Eligible gives the questions this draw can pick. Drawing 5 from 3 eligible warns,
            // and HasFilter decides whether the message blames the tag or difficulty filter or the
            // bank's size.
            int eligible = bank.Eligible(draw).Count;
            if (draw.Count > eligible)
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    draw.HasFilter
                        ? $"Draw slide '{slide.Name}' draws {draw.Count} questions but only {eligible} in the bank match its tag / difficulty filter."
                        : $"Draw slide '{slide.Name}' draws {draw.Count} questions but the bank offers {eligible}.",
                    slide.Id));
            // A question the draw excuses has to be in the bank; if the
            // bank was edited afterwards the exclusion silently does
            // nothing, which an author will not discover by playing.
            foreach (var missingRef in draw.LockedQuestionIds.Concat(draw.ExcludedQuestionIds)
                         .Where(id => bank.Find(id) == null))
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    $"Draw slide '{slide.Name}' refers to a question that is no longer in the bank.",
                    slide.Id));
            // This compares only counts; it is a separate check from the lookup of locked ids
            // above.
            if (draw.LockedQuestionIds.Count > draw.Count)
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    $"Draw slide '{slide.Name}' locks more questions than it draws.", slide.Id));
        }
        return issues;
    }

    /// <summary>The names of the objects this question refers to that are
    /// not on its slide.</summary>
    public static List<string> MissingFreeformObjects(QuizQuestionObject q, Slide slide)
    {
        // Check2 adds a display name only when an id is set and no object on the slide has it; a
        // null id means nothing is linked, so it is skipped.
        var ids = slide.AllObjects().Select(o => o.Id).ToHashSet();
        var missing = new List<string>();
        void Check2(string? id, string name) { if (id != null && !ids.Contains(id)) missing.Add(name); }
        foreach (var c in q.Choices) Check2(c.ObjectId, c.Text);
        var spec = q.Spec;
        if (spec != null)
        {
            foreach (var it in spec.DragItems) Check2(it.ObjectId, it.Text);
            foreach (var tg in spec.DropTargets) Check2(tg.ObjectId, tg.Label);
            foreach (var r in spec.Regions) Check2(r.ObjectId, r.Label);
        }
        // The text entry field has no display name of its own, so it is reported under a fixed
        // phrase.
        Check2(q.InputObjectId, "the text entry field");
        return missing;
    }
}
