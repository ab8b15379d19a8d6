using System.Globalization;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Quizzes published to the web folder and played in headless Chromium: questions graded on their own slide
/// objects, scores equal to Core's, bank draws, every question type, the quiz timer and review mode.</summary>
public sealed class QuizPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance publishes into its own temp folder. Dispose deletes it with all output.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-quiz-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Scenario helpers: the player's state, slide objects by id, picking a choice object by its label text,
    /// typing, choosing in a drop-down, dragging, pressing a key, and clicking the slide's own Submit button.</summary>
    internal const string Helpers = """
        var P = function () { return w().NortaRoPlayer.state; };
        var go = function (id) { w().NortaRoPlayer.goToSlide(id); };
        var obj = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        var pick = function (id) { obj(id).querySelector('span').click(); };
        var type = function (id, text) { var i = obj(id).querySelector('input,textarea'); i.value = text; i.dispatchEvent(new Event('input')); };
        var choose = function (id, value) { var s = obj(id).querySelector('select'); s.value = value; s.dispatchEvent(new Event('change')); };
        var drag = function (from, to) {
          var f = from.getBoundingClientRect(), t = to.getBoundingClientRect();
          from.dispatchEvent(new PointerEvent('pointerdown', { bubbles: true, pointerId: 1, clientX: f.left + 2, clientY: f.top + 2 }));
          from.dispatchEvent(new PointerEvent('pointerup', { bubbles: true, pointerId: 1, clientX: t.left + t.width / 2, clientY: t.top + t.height / 2 }));
        };
        var key = function (node, k) { node.dispatchEvent(new KeyboardEvent('keydown', { key: k, bubbles: true })); };
        var submit = function () {
          var t = [].concat.apply([], P().slide.layers.map(function (l) { return l.triggers || []; }))
            .filter(function (t) { return t.action.type === 'submitInteraction'; })[0];
          obj(t.event.objectId).click();
        };
        var quiz = function () { var k = Object.keys(P().objects).filter(function (k) { return P().objects[k].kind === 'quiz'; })[0]; return P().objects[k]; };
        """;

    /// <summary>
    /// The drag helper sends only pointerdown, 2 px inside the source's top-left corner, and
    /// pointerup at the target's centre, with no pointermove between. The submit helper clicks the
    /// object of the first submitInteraction trigger on any layer of the current slide, so it fails
    /// on a slide without one.
    /// </summary>
    private string Play(Project project, string scenario, int budgetMs = 20_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    /// <summary>
    /// Running the generator's command adds the question slide, with its answer objects and Submit
    /// trigger, to the first scene.
    /// </summary>
    private static (Slide Slide, QuizQuestionObject Question) AddQuestion(Project project, QuestionType type)
    {
        var (slide, question, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], type, -1, project);
        command.Execute();
        return (slide, question);
    }

    /// <summary>A slide holding a question of <paramref name="type"/> without answer objects.</summary>
    internal static (Slide Slide, QuizQuestionObject Question) AddPlain(Project project, QuestionType type)
    {
        var slide = Slide.CreateFixed("Plain " + type);
        var q = QuestionTypes.CreateDefault(type);
        q.X = 80; q.Y = 60; q.Width = 1000; q.Height = 500;
        slide.BaseLayer.Objects.Add(q);
        project.Scenes[0].Slides.Add(slide);
        return (slide, q);
    }

    /// <summary>
    /// The slide becomes the quiz's result slide and is also appended last to the first scene.
    /// </summary>
    private static Slide AddResults(Project project, string text)
    {
        var results = Slide.CreateFixed("Results");
        results.BaseLayer.Objects.Add(new TextBoxObject { Name = "Score", X = 80, Y = 80, Width = 900, Height = 80, Text = RichText.FromPlain(text, 28) });
        project.Scenes[0].Slides.Add(results);
        project.Quiz.ResultSlideId = results.Id;
        return results;
    }

    [Fact]
    public void A_question_answered_on_its_own_choice_objects_is_graded_and_the_result_slide_shows_the_score()
    {
        var project = Project.CreateNew("Choice objects");
        var (slide, q) = AddQuestion(project, QuestionType.MultipleChoice);
        // The doubled % is a literal percent sign after the variable, read below as "100%".
        AddResults(project, "Your score: %Quiz.ScorePercent%%");
        var right = q.Choices.First(c => c.IsCorrect);

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              log('drawn lists: ' + d().querySelectorAll('.cf-answer').length + ', own submits: ' + d().querySelectorAll('.cf-submit-answer').length);
              pick('{{right.ObjectId}}');
              submit();
            }).then(function () { return after(1500, function () {
              log('outcome: ' + P().quiz.results['{{q.Id}}'].outcome);
              d().querySelector('.cf-next').click();
            }); }).then(function () { return after(500, function () {
              log('slide: ' + P().slide.name + ' / ' + d().querySelector('.cf-slide').textContent.trim());
            }); });
            """);

        // The published output must include the answer-object module.
        Assert.True(File.Exists(Path.Combine(_dir, "Web", "modules", "answerobjects.js")));
        // No drawn answer list and no Submit of the question's own: the slide's objects are used
        // instead.
        Assert.Contains("drawn lists: 0, own submits: 0", log);
        Assert.Contains("outcome: correct", log);
        Assert.Contains("slide: Results / Your score: 100%", log);
    }

    [Fact]
    public void The_player_scores_a_quiz_with_partial_credit_a_penalty_a_hint_and_points_by_choice_as_core_does()
    {
        var project = Project.CreateNew("Scoring");
        var (mcSlide, mc) = AddQuestion(project, QuestionType.MultipleChoice);
        // A wrong answer to this question costs 5 points.
        mc.IncorrectPoints = -5;
        var mrSlide = Slide.CreateFixed("Pick all");
        var mr = new QuizQuestionObject
        {
            Name = "Pick all", X = 80, Y = 60, Width = 900, Height = 400, QuestionType = QuestionType.MultipleResponse, Prompt = "Which are prime?",
            PartialCredit = true, Points = 10,
            Choices = { new QuizChoice { Text = "2", IsCorrect = true }, new QuizChoice { Text = "3", IsCorrect = true }, new QuizChoice { Text = "5", IsCorrect = true }, new QuizChoice { Text = "9" } },
        };
        mrSlide.BaseLayer.Objects.Add(mr);
        // Convert returns a command that turns the choices into slide objects; it is run at once.
        ChoiceObjects.Convert(mrSlide, mr)!.Execute();
        var button = QuestionBankCommands.SubmitButton(980, 600);
        mrSlide.BaseLayer.Objects.Add(button);
        mrSlide.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction { ObjectId = mr.Id }, new ClickEvent { ObjectId = button.Id }));
        project.Scenes[0].Slides.Add(mrSlide);
        // The third pair is later matched to the first pair's answer, so two of the three pairs
        // are right.
        var (matchSlide, match) = AddQuestion(project, QuestionType.MatchingDropDown);
        var pairs = match.Spec!.Pairs;
        var (hintSlide, hinted) = AddQuestion(project, QuestionType.TrueFalse);
        hinted.HintText = "Think of the sun.";
        // The scenario opens the hint, so 3 points come off this question even though it is
        // answered right.
        hinted.HintPenalty = 3;
        var hintedRight = hinted.Choices.First(c => c.IsCorrect);
        var (byChoiceSlide, byChoice) = AddQuestion(project, QuestionType.MultipleChoice);
        // Under ByChoice the picked choice's own points count, and the wrong choice picked here is
        // worth 2.
        byChoice.ScoreMode = ScoreMode.ByChoice;
        byChoice.Choices.First(c => c.IsCorrect).Points = 10;
        var partly = byChoice.Choices.First(c => !c.IsCorrect);
        partly.Points = 2;

        var wrong = mc.Choices.First(c => !c.IsCorrect);
        // Two of the three primes plus the non-prime, to exercise partial credit.
        var mrPicked = new[] { mr.Choices[0], mr.Choices[1], mr.Choices[3] };
        // Core scores the same answers the scenario gives, and the player's totals must match it.
        var core = Scoring.ComputeResult(
        [
            Scoring.ScoreQuestion(mc, new QuestionAnswer([wrong.Id])),
            Scoring.ScoreQuestion(mr, new QuestionAnswer(mrPicked.Select(c => c.Id).ToList())),
            Scoring.ScoreQuestion(match, new QuestionAnswer([], Map: new Dictionary<string, string> { [pairs[0].Id] = pairs[0].Id, [pairs[1].Id] = pairs[1].Id, [pairs[2].Id] = pairs[0].Id })),
            Scoring.ScoreQuestion(hinted, new QuestionAnswer([hintedRight.Id])) is var h ? h with { Points = Scoring.WithHintPenalty(hinted, h.Points, hintUsed: true) } : null!,
            Scoring.ScoreQuestion(byChoice, new QuestionAnswer([partly.Id])),
        ], project.Quiz);

        var log = Play(project, $$"""
            go('{{mcSlide.Id}}');
            return after(300, function () { pick('{{wrong.ObjectId}}'); submit(); go('{{mrSlide.Id}}'); })
            .then(function () { return after(300, function () { {{string.Concat(mrPicked.Select(c => $"pick('{c.ObjectId}'); "))}} submit(); go('{{matchSlide.Id}}'); }); })
            .then(function () { return after(300, function () {
              var ao = quiz().answerObjects;
              choose(ao['matchChoice:{{pairs[0].Id}}'], '{{pairs[0].Answer}}');
              choose(ao['matchChoice:{{pairs[1].Id}}'], '{{pairs[1].Answer}}');
              choose(ao['matchChoice:{{pairs[2].Id}}'], '{{pairs[0].Answer}}');
              submit();
              go('{{hintSlide.Id}}');
            }); })
            .then(function () { return after(300, function () {
              d().querySelector('.cf-hint').click();
              log('hint: ' + d().querySelector('.cf-feedback').textContent);
              pick('{{hintedRight.ObjectId}}');
              submit();
              go('{{byChoiceSlide.Id}}');
            }); })
            .then(function () { return after(300, function () {
              pick('{{partly.ObjectId}}');
              submit();
              var s = w().NortaRoPlayer.score();
              log('player: ' + s.points.toFixed(6) + ' of ' + s.max + ' = ' + s.percent + '% passed ' + s.passed);
            }); });
            """);

        // Six decimals and invariant culture let fractional partial-credit points compare exactly.
        // The bool is lowercased to match the JavaScript output.
        Assert.Contains(FormattableString.Invariant($"player: {core.ScorePoints:F6} of {core.MaxPoints} = {core.ScorePercent}% passed {core.Passed.ToString().ToLowerInvariant()}"), log);
        Assert.Contains("hint: Think of the sun.", log);
        // Pinning the value itself means a fault shared by Core and the player still fails.
        Assert.Equal(28, core.ScorePercent);
    }

    [Fact]
    public void A_draw_slide_shows_and_counts_the_questions_it_draws_from_its_bank()
    {
        var project = Project.CreateNew("Bank");
        var (bank, create) = QuestionBankCommands.CreateBank(project, "Capitals");
        create.Execute();
        var questions = new List<QuizQuestionObject>();
        foreach (var name in new[] { "Q one", "Q two", "Q three", "Q four" })
        {
            var (question, add) = QuestionSlideGenerator.CreateBankQuestion(bank, QuestionType.MultipleChoice);
            question.Prompt = name;
            add.Execute();
            questions.Add(question);
        }
        // Draws 2 of the bank's 4 questions.
        var (draw, insert) = QuestionBankCommands.CreateDrawSlide(project.Scenes[0], bank, 2);
        insert.Execute();
        // Q one is always drawn and Q two never, so the second draw is Q three or Q four. The
        // regex below accepts either.
        draw.Draw!.LockedQuestionIds.Add(questions[0].Id);
        draw.Draw.ExcludedQuestionIds.Add(questions[1].Id);
        var results = Slide.CreateFixed("Results");
        // Scores only this bank, broken down by bank, under the key Final used by the text
        // variables.
        results.ResultScope = new ResultSlideScope { Key = "Final", Calculates = ResultCalculation.Banks, BankIds = [bank.Id], Breakdown = ResultBreakdown.ByBank };
        results.BaseLayer.Objects.Add(new TextBoxObject { Name = "Score", X = 80, Y = 80, Width = 900, Height = 80,
            Text = RichText.FromPlain("Capitals %Results.Final.Bank.Capitals.ScorePercent%% %Results.Final.Bank.Capitals.Status%, all %Results.Final.ScoreMax%", 28) });
        project.Scenes[0].Slides.Add(results);

        var log = Play(project, $$"""
            go('{{draw.Id}}');
            return after(300, function () {
              var drawn = P().story.slides.filter(function (s) { return s.drawOf === '{{draw.Id}}'; });
              log('drawn: ' + drawn.map(function (s) { return s.name; }).join(', '));
              log('first shows: ' + d().querySelector('.cf-prompt').textContent + ' with ' + d().querySelectorAll('.cf-answer').length + ' answers, own submits ' + d().querySelectorAll('.cf-submit-answer').length);
              log('prompts: ' + drawn.map(function (s) { go(s.id); return d().querySelector('.cf-prompt').textContent; }).sort().join(', '));
              go(drawn[0].id);
              var right = quiz().choices.filter(function (c) { return c.correct; })[0];
              d().querySelector('.cf-answer input[value="' + right.id + '"]').click();
              submit();
              var s = w().NortaRoPlayer.score();
              log('score: ' + s.points + ' of ' + s.max);
              go('{{results.Id}}');
              log('results: ' + d().querySelector('.cf-slide').textContent.trim());
            });
            """);

        Assert.Contains("drawn: Draw from Capitals (1), Draw from Capitals (2)", log);
        Assert.Contains(" with 2 answers, own submits 0", log);
        Assert.Matches("prompts: Q (four|three), Q one|prompts: Q one, Q (four|three)", log);
        Assert.DoesNotContain("Q two", log);
        // One of the two drawn questions is answered right: 10 of 20.
        Assert.Contains("score: 10 of 20", log);
        // The second drawn question is left unanswered, hence 50% and incomplete.
        Assert.Contains("results: Capitals 50% incomplete, all 20", log);
    }

    [Fact]
    public void Every_question_type_plays_on_its_slide_and_grades()
    {
        var project = Project.CreateNew("Every type");
        var types = Enum.GetValues<QuestionType>();
        foreach (var type in types)
        {
            var (_, question) = AddQuestion(project, type);
            // A wrong freeform drop is marked at once and sent back; the scenario checks the item
            // is not left placed.
            if (type == QuestionType.FreeformDragDrop) { question.Spec!.ReturnIfIncorrect = true; question.Spec.MarkOnDrop = true; }
        }
        // Likert and word bank are also played without answer objects. AddPlain gives no Submit
        // trigger, so one is added for submit() to click.
        foreach (var type in new[] { QuestionType.Likert, QuestionType.WordBank })
        {
            var (plain, q) = AddPlain(project, type);
            var button = QuestionBankCommands.SubmitButton(980, 600);
            plain.BaseLayer.Objects.Add(button);
            plain.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction { ObjectId = q.Id }, new ClickEvent { ObjectId = button.Id }));
        }

        // Every slide after the first is visited in turn with 300 ms to draw, then answered by
        // type, submitted and logged. Types not listed are answered by dragging each item onto its
        // first target.
        var log = Play(project, """
            var slides = P().story.slides.slice(1), chain = Promise.resolve();
            var answer = function (q) {
              var s = q.spec || {}, ao = q.answerObjects || {}, t = q.questionType;
              var byObject = function (it) { return obj(it.objectId); };
              if (/multipleChoice|trueFalse|multipleResponse/.test(t)) q.choices.forEach(function (c) { if (c.correct) pick(c.objectId); });
              else if (/Survey/.test(t)) pick(q.choices[0].objectId);
              else if (/fillIn|shortAnswer|essay/.test(t)) type(q.inputObjectId, (q.acceptedAnswers || [])[0] || 'Some words');
              else if (t === 'numeric') type(q.inputObjectId, String(s.value));
              else if (t === 'matchingDropDown') s.pairs.forEach(function (p) { choose(ao['matchChoice:' + p.id], p.answer); });
              else if (t === 'sequenceDropDown') s.items.forEach(function (it) { choose(ao['seqChoice:' + it.id], it.text); });
              else if (t === 'hotspot') s.regions.forEach(function (r) { if (r.correct) obj(r.objectId).click(); });
              else if (t === 'likert' && !q.answerObjects) [].forEach.call(d().querySelectorAll('.cf-likert tbody tr'), function (tr) { tr.querySelector('input').click(); });
              else if (t === 'wordBank' && !q.answerObjects) s.drag.items.forEach(function (it) { if (it.targets.length) drag(q._dragNodes[it.id], q._targetEls[it.targets[0]]); });
              else if (t === 'likert') Object.keys(ao).filter(function (k) { return /^cell:/.test(k); }).forEach(function (k) { obj(ao[k]).querySelector('input').click(); });
              else if (t === 'labeledGraphic') [].forEach.call(d().querySelectorAll('.cf-labeled-marker'), function (b) { b.click(); });
              else if (t === 'shortcutKeys') d().querySelector('.cf-shortcut').dispatchEvent(new KeyboardEvent('keydown', { key: 's', code: 'KeyS', ctrlKey: true, bubbles: true }));
              else if (t === 'freeformDragDrop') {
                var chips = d().querySelectorAll('.cf-drag-item'), spots = d().querySelectorAll('.cf-drop-target');
                drag(chips[0], spots[1]);
                log('wrong drop kept: ' + !!q._placed[s.drag.items[0].id]);
                s.drag.items.forEach(function (it, i) { drag(chips[i], spots[s.drag.targets.map(function (x) { return x.id; }).indexOf(it.targets[0])]); });
              } else s.drag.items.forEach(function (it) {
                if (!it.targets.length) return;
                var target = s.drag.targets.filter(function (x) { return x.id === it.targets[0]; })[0];
                drag(byObject(it), byObject(target));
              });
            };
            slides.forEach(function (slide) {
              chain = chain.then(function () { go(slide.id); return after(300, function () {
                var q = quiz();
                answer(q);
                submit();
                var r = P().quiz.results[q.id] || {};
                log((q.answerObjects || q.choiceObjects || !/likert|wordBank/.test(q.questionType) ? '' : 'plain ') + q.questionType + ': ' + (r.outcome || 'not graded') + ' ' + r.points + '/' + r.max);
              }); });
            });
            return chain;
            """, budgetMs: 30_000);

        // Every type's default question must come out correct for full points, or 0/0 when it is a
        // survey.
        foreach (var type in types)
        {
            var q = QuestionTypes.CreateDefault(type);
            var name = JsonNamingPolicyCamel(type);
            Assert.Contains(q.IsEffectiveSurvey ? $"{name}: correct 0/0" : FormattableString.Invariant($"{name}: correct {q.Points}/{q.Points}"), log);
        }
        Assert.Contains("wrong drop kept: false", log);
        Assert.Contains("plain likert: correct 0/0", log);
        Assert.Contains("plain wordBank: correct 10/10", log);
    }

    /// <summary>
    /// Lowercases only the first letter, as the player's type names do: MultipleChoice gives
    /// multipleChoice.
    /// </summary>
    private static string JsonNamingPolicyCamel(QuestionType type)
    {
        var s = type.ToString();
        return char.ToLowerInvariant(s[0]) + s[1..];
    }

    [Fact]
    public void A_question_times_out_and_the_quiz_timer_warns_gives_extra_time_then_runs_out_submits_the_answer_and_shows_the_results()
    {
        var project = Project.CreateNew("Timer");
        var (slide, q) = AddQuestion(project, QuestionType.MultipleChoice);
        var (limitedSlide, limited) = AddQuestion(project, QuestionType.TrueFalse);
        // This question's 10 s limit has passed by the check at 11 s.
        limited.TimeLimitSeconds = 10;
        limited.TimeoutFeedback = "Out of time.";
        AddResults(project, "Score %Quiz.ScorePercent%%");
        project.Quiz.TimerEnabled = true;
        // The quiz timer allows 60 s, and the warning is answered with Extend time for 10 s more.
        // So at 61 s the question still shows, and by 71 s time is up, the picked answer is
        // submitted and the results show.
        project.Quiz.TimeLimitSeconds = 60;
        project.Quiz.TimeUpAction = QuestionTimeoutAction.SubmitAnswer;
        project.Quiz.ExtendTimeAllowed = true;
        project.Quiz.ExtendTimeSeconds = 10;
        var right = q.Choices.First(c => c.IsCorrect);

        var log = Play(project, $$"""
            go('{{limitedSlide.Id}}');
            return after(11000, function () {
              log('at 11s: ' + P().quiz.results['{{limited.Id}}'].outcome + ', ' + d().querySelector('.cf-feedback').textContent + ', layer ' + P().shownLayers.length);
              go('{{slide.Id}}');
            }).then(function () { return after(19000, function () {
              log('at 30s: ' + P().slide.name + ' ' + d().querySelector('.cf-quiz-timer').textContent);
              pick('{{right.ObjectId}}');
            }); }).then(function () { return after(15000, function () {
              var warning = d().querySelector('.cf-time-warning');
              log('at 45s: ' + warning.textContent);
              warning.querySelector('button').click();
            }); }).then(function () { return after(16000, function () {
              log('at 61s: ' + P().slide.name + ' ' + d().querySelector('.cf-quiz-timer').textContent);
            }); }).then(function () { return after(10000, function () {
              log('at 71s: ' + P().slide.name + ', ' + P().quiz.results['{{q.Id}}'].outcome + ', ' + w().NortaRoPlayer.score().percent + '%, timed out ' + P().quiz.timedOut);
            }); });
            """, budgetMs: 90_000);

        Assert.Contains("at 30s: Multiple choice 0:3", log);
        // The warning's texts run together because textContent joins its children with no spaces.
        Assert.Contains("at 45s: Time is almost up.0:20 left. Do you need more time?Extend timeNot now", log);
        Assert.Contains("at 61s: Multiple choice 0:0", log);
        Assert.Contains("at 11s: timeout, Out of time., layer 1", log);
        // The time-limited question timed out and the other was right, giving 50%.
        Assert.Contains("at 71s: Results, correct, 50%, timed out true", log);
    }

    [Fact]
    public void Review_mode_shows_the_learners_answer_and_the_correct_one()
    {
        var project = Project.CreateNew("Review");
        var (slide, q) = AddQuestion(project, QuestionType.MultipleChoice);
        var results = AddResults(project, "Score %Quiz.ScorePercent%%");
        var review = new ButtonObject { Name = "Review", X = 80, Y = 300, Width = 220, Height = 60, Text = RichText.FromPlain("Review", 20) };
        results.BaseLayer.Objects.Add(review);
        results.BaseLayer.Triggers.Add(Trigger.Create(new ReviewQuizAction(), new ClickEvent { ObjectId = review.Id }));
        var print = new ButtonObject { Name = "Print", X = 380, Y = 300, Width = 220, Height = 60, Text = RichText.FromPlain("Print", 20) };
        results.BaseLayer.Objects.Add(print);
        results.BaseLayer.Triggers.Add(Trigger.Create(new PrintResultsAction { Title = "My results", IncludeQuestions = true, ShowCorrectAnswers = true }, new ClickEvent { ObjectId = print.Id }));
        var right = q.Choices.First(c => c.IsCorrect);
        var wrong = q.Choices.First(c => !c.IsCorrect);

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () { pick('{{wrong.ObjectId}}'); submit(); go('{{results.Id}}'); })
            .then(function () { return after(300, function () {
              obj('{{print.Id}}').click();
              log('printed: ' + [].map.call(d().querySelectorAll('.cf-print > *'), function (p) { return p.textContent; }).join(' | '));
              obj('{{review.Id}}').click();
            }); })
            .then(function () { return after(300, function () {
              log('slide: ' + P().slide.name);
              log('note: ' + [].map.call(d().querySelectorAll('.cf-review p'), function (p) { return p.textContent; }).join(' | '));
              log('picked: ' + obj('{{wrong.ObjectId}}').classList.contains('cf-picked') + ' ' + obj('{{wrong.ObjectId}}').querySelector('input').checked
                + ', key: ' + obj('{{right.ObjectId}}').classList.contains('cf-key') + ', locked: ' + d().querySelector('.cf-question').classList.contains('cf-locked'));
            }); });
            """);

        // The table cells run together because the table's textContent is logged as one piece.
        Assert.Contains($"| Score: 0 of 10 points (0%) | Passing score: 80% | Result: Not passed | QuestionYour answerCorrect answerResult{q.Prompt}{wrong.Text}{right.Text}Incorrect", log);
        Assert.Contains("slide: Multiple choice", log);
        Assert.Contains($"note: Incorrect | Your answer: {wrong.Text} | Correct answer: {right.Text} | Your attempts | Attempt 1: {wrong.Text}", log);
        // In review the wrong pick stays ticked and marked, the right choice is marked as the key,
        // and the question is locked.
        Assert.Contains("picked: true true, key: true, locked: true", log);
    }
}
