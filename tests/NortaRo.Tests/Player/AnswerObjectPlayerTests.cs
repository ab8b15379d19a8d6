using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Answer objects as the ribbon makes them, in a course published to the web folder and played in headless
/// Chromium with pointer clicks sent as a browser sends them.</summary>
public sealed class AnswerObjectPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder to publish into, and Dispose deletes it
    /// with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-answerobjects-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Answer_objects_show_the_pick_both_ways_keep_a_picked_radio_and_run_a_click_trigger_once()
    {
        var project = Project.CreateNew("Answers");
        var (many, manyQ, addMany) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleResponse, -1, project);
        addMany.Execute();
        var (one, oneQ, addOne) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleChoice, -1, project);
        addOne.Execute();
        project.Variables.Add(new Variable { Name = "clicks", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        one.BaseLayer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = "clicks", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
            new ClickEvent { ObjectId = oneQ.Choices[0].ObjectId! }));
        // The choice object ids are read only after both commands have executed, which is when the
        // question slides exist in the project.
        string a = manyQ.Choices[0].ObjectId!, b = manyQ.Choices[1].ObjectId!, oneA = oneQ.Choices[0].ObjectId!;

        // press sends what a real pointer sends: enter, down, up, click, leave. Enter and leave
        // don't bubble, as in a browser.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), QuizPlayerTests.Helpers + $$"""
            var press = function (id) {
              var e = obj(id), s = e.querySelector('span'), m = function (type, on) { on.dispatchEvent(new (w().MouseEvent)(type, { bubbles: !/enter|leave/.test(type) })); };
              m('mouseenter', e); m('mousedown', s); m('mouseup', s); s.click(); m('mouseleave', e);
            };
            var shown = function (id) { return P().states[id] + ' ' + obj(id).classList.contains('cf-picked') + ' ' + obj(id).getAttribute('aria-checked'); };
            go('{{many.Id}}');
            return after(300, function () {
              press('{{a}}'); press('{{b}}'); press('{{a}}');
              log('many: ' + shown('{{a}}') + ', ' + shown('{{b}}') + ', picked ' + quiz()._picked.length);
              go('{{one.Id}}');
            }).then(function () { return after(300, function () {
              press('{{oneA}}'); press('{{oneA}}');
              log('one: ' + shown('{{oneA}}') + ', picked ' + quiz()._picked.length + ', clicks ' + w().NortaRoPlayer.getVar('clicks'));
            }); });
            """, budgetMs: 20_000);

        // Pressing a twice unpicks it, so only b stays picked.
        Assert.Contains("many: Normal false false, Selected true true, picked 1", log);
        // A radio pressed twice stays picked. The click trigger still runs on each press, so
        // clicks reaches 2.
        Assert.Contains("one: Selected true true, picked 1, clicks 2", log);
    }
}
