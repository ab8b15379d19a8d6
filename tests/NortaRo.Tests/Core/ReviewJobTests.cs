using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Review;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 58: review comments added, answered, resolved, walked through and saved.</summary>
public sealed class ReviewJobTests : CoreTestFiles
{
    [Fact]
    public async Task CommentsAnsweredResolvedAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        // Comments only join the project through Add, and each Execute below is its own undo step.
        var first = CommentCommands.Create(slide.Id, null, "Ana", "Typo in the title");
        var second = CommentCommands.Create(slide.Id, null, "Ben", "Picture too dark");
        doc.Execute(CommentCommands.Add(doc.Project, first));
        doc.Execute(CommentCommands.Add(doc.Project, second));
        doc.Execute(CommentCommands.Reply(first, "Author", "Fixed"));
        doc.Execute(CommentCommands.SetResolved(first, true));

        // Resolving the first comment leaves one open comment on the slide.
        Assert.Equal(1, CommentCommands.OpenCountBySlide(doc.Project)[slide.Id]);
        // Navigation skips the resolved comment; stepping forward from the last open one stays on
        // it.
        Assert.Same(second, CommentNavigation.Step(doc.Project, slide.Id, null, forward: true));
        Assert.Same(second, CommentNavigation.Step(doc.Project, slide.Id, second, forward: true));

        var path = PathOf("review.cfproj");
        await doc.SaveAsync(path);
        var saved = (await ProjectDocument.OpenAsync(path)).Project.Comments;
        // Saved comments keep the order in which they were added.
        Assert.Equal(["Typo in the title", "Picture too dark"], saved.Select(c => c.Text));
        Assert.Equal("Fixed", saved[0].Replies.Single().Text);

        doc.Execute(CommentNavigation.DeleteAll(doc.Project, slide.Id)!);
        Assert.Empty(doc.Project.Comments);
        // One Undo brings back both deleted comments.
        Assert.True(doc.Undo.Undo());
        Assert.Equal(2, doc.Project.Comments.Count);
    }

    [Fact]
    public void CommentsOnDeletedSlidesAreOrphans()
    {
        var p = Project.CreateNew();
        // The command runs directly, with no document or undo history; "gone" matches no slide,
        // which makes the comment an orphan.
        CommentCommands.Add(p, CommentCommands.Create("gone", null, "Ana", "Where is this?")).Execute();
        Assert.Single(CommentCommands.Orphans(p));
        // The existing slide has no comments, so DeleteAll returns null.
        Assert.Null(CommentNavigation.DeleteAll(p, p.Scenes[0].Slides[0].Id));
    }
}
