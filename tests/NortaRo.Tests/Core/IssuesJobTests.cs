/*
 * Checks a dangling jump reference from detection through repair, save, reopening and undo, and
 * checks that a cached validation still reports the issue after its slide is marked as touched.
 * Both tests add a trigger whose jump target names no slide, and they look for the issue by the
 * trigger's id rather than by message text.
 */
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Validation;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 59: the issues list reports a broken reference, Fix References removes it as one
/// undoable step, and the fixed project saves.</summary>
public sealed class IssuesJobTests : CoreTestFiles
{
    [Fact]
    public async Task BrokenJumpIsReportedFixedAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var first = doc.Project.Scenes[0].Slides[0];
        // No slide has this id, so the jump dangles from the start.
        var jump = Trigger.Create(new JumpToSlideAction { SlideId = "gone" }, new TimelineEndsEvent());
        doc.Execute(ModelCommands.AddTrigger(first.BaseLayer, jump));
        Assert.Contains(ProjectValidator.Validate(doc.Project), i => i.ElementId == jump.Id);

        doc.Execute(IntegrityCommands.FixDanglingReferences(doc.Project));
        Assert.DoesNotContain(ProjectValidator.Validate(doc.Project), i => i.ElementId == jump.Id);

        var path = PathOf("fixed.cfproj");
        await doc.SaveAsync(path);
        using var reopened = await ProjectDocument.OpenAsync(path);
        Assert.DoesNotContain(ProjectValidator.Validate(reopened.Project), i => i.ElementId == jump.Id);

        // Undo runs after the save, so the file on disk keeps the fix while the model in memory
        // gets the broken jump back.
        doc.Undo.Undo();
        Assert.Contains(ProjectValidator.Validate(doc.Project), i => i.ElementId == jump.Id);
    }

    [Fact]
    public void IssueOnASlideWithHiddenObjectsKeepsItsIdAfterAnEdit()
    {
        using var doc = ProjectDocument.CreateNew();
        var first = doc.Project.Scenes[0].Slides[0];
        // The hidden text box sits on the same slide as the broken trigger, and the test expects
        // it not to disturb the id under which the cached issue is reported.
        AddText(doc, "Hidden").EditorHidden = true;
        var jump = Trigger.Create(new JumpToSlideAction { SlideId = "gone" }, new TimelineEndsEvent());
        doc.Execute(ModelCommands.AddTrigger(first.BaseLayer, jump));
        var cache = new ValidationCache();
        Assert.Contains(ProjectValidator.Validate(doc.Project, cache), i => i.ElementId == jump.Id);

        // This tells the cache that the slide was edited; the second validation must still find
        // the issue under the trigger's id.
        cache.Touched(new HashSet<string> { first.Id });
        Assert.Contains(ProjectValidator.Validate(doc.Project, cache), i => i.ElementId == jump.Id);
    }
}
