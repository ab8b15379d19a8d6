using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Review;

/// <summary>
/// A reviewer's own comments, offered back to the project's author as a review file.
/// </summary>
/// <remarks>
/// Carries the project's id because a set of comments pinned to ids in one project is not
/// meaningful in another, so the file says what it is about instead of relying on a filename.
/// </remarks>
public sealed record ReviewFile(string Reviewer, string ProjectId, IReadOnlyList<ReviewComment> Comments);

/// <summary>The outcome of offering one review file to a project.</summary>
/// <remarks>
/// Counted separately so the author is told how much of a colleague's review actually landed.
/// "Wrong project" and "already had it" are the same command shape but very different
/// conversations.
/// </remarks>
public sealed record ReviewImport(
    IModelCommand Command, int Added, int Duplicates, int UnknownSlide, bool WrongProject);

/// <summary>
/// Undoable edits to a project's review comments and replies, and the queries the Review
/// surface reads.
/// </summary>
/// <remarks>
/// Separate from <see cref="CommentNavigation"/> on purpose: every method here builds a command
/// for the caller to run through the history, so editing a comment joins the same undo stack as
/// editing a slide. <see cref="CommentNavigation"/> is plain reading over the collection.
/// </remarks>
public static class CommentCommands
{
    /// <summary>Adds a comment, appended so the thread keeps creation order.</summary>
    public static IModelCommand Add(Project project, ReviewComment comment)
        => new InsertItemCommand<ReviewComment>(project.Comments, comment, -1, "Add Comment");

    /// <summary>A new comment, timestamped now.</summary>
    public static ReviewComment Create(string slideId, string? objectId, string author, string text)
        => new()
        {
            SlideId = slideId, ObjectId = objectId, Author = author,
            Text = text.Trim(), CreatedUtc = DateTime.UtcNow,
        };

    /// <summary>
    /// Appended at index -1 so the replies stay in the order they were written; the text is trimmed
    /// the same way as a new comment's.
    /// </summary>
    public static IModelCommand Reply(ReviewComment comment, string author, string text)
        => new InsertItemCommand<CommentReply>(comment.Replies,
            new CommentReply { Author = author, Text = text.Trim(), CreatedUtc = DateTime.UtcNow },
            -1, "Reply to Comment");

    /// <summary>Resolving is a state, not a deletion: the thread stays, out of the way.</summary>
    public static IModelCommand SetResolved(ReviewComment comment, bool resolved)
        => SetPropertyCommand.Create(comment, nameof(ReviewComment.Resolved), resolved,
            resolved ? "Resolve Comment" : "Reopen Comment");

    /// <summary>
    /// Trimming here as in Create keeps edited text and new text in the same shape.
    /// </summary>
    public static IModelCommand SetText(ReviewComment comment, string text)
        => SetPropertyCommand.Create(comment, nameof(ReviewComment.Text), text.Trim(), "Edit Comment");

    /// <summary>
    /// The comment's replies go with it, because they live in its own Replies collection.
    /// </summary>
    public static IModelCommand Delete(Project project, ReviewComment comment)
        => new RemoveItemCommand<ReviewComment>(project.Comments, comment, "Delete Comment");

    /// <summary>The slide's comments, oldest first — the order a person reads a thread in.</summary>
    public static IReadOnlyList<ReviewComment> ForSlide(Project project, string slideId)
        => project.Comments.Where(c => c.SlideId == slideId).OrderBy(c => c.CreatedUtc).ToList();

    /// <summary>Open comments per slide, for the badge the editor canvas draws. Resolved ones
    /// are excluded because the badge is a count of work left to do, not of history.</summary>
    public static IReadOnlyDictionary<string, int> OpenCountBySlide(Project project)
    {
        // Ordinal comparison matches the slide index, so ids that differ only by case or culture
        // are counted as separate slides.
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var c in project.Comments)
            if (!c.Resolved)
                counts[c.SlideId] = counts.GetValueOrDefault(c.SlideId) + 1;
        return counts;
    }

    /// <summary>Comments whose slide is gone. Listed rather than deleted, so a careless
    /// rebuild of the outline does not silently discard a colleague's notes.</summary>
    public static IReadOnlyList<ReviewComment> Orphans(Project project)
    {
        // A comment whose SlideId is empty is never in this set, so it is always listed as an
        // orphan.
        var ids = project.AllSlides().Select(s => s.Id).ToHashSet(StringComparer.Ordinal);
        return project.Comments.Where(c => !ids.Contains(c.SlideId)).ToList();
    }
}

/// <summary>
/// Walking the review threads in reading order.
/// </summary>
/// <remarks>
/// Ordered slide order, then creation time within a slide, and kept free of any view so it can
/// be tested with no window open.
/// </remarks>
public static class CommentNavigation
{
    /// <summary>Every comment in slide order then creation order. Comments whose slide is not
    /// in the outline are left out.</summary>
    public static IReadOnlyList<ReviewComment> InOrder(Project project, bool includeResolved)
    {
        // The same index filters, sorts and is looked up again in Step, so every comment in the
        // result is sure to have an entry.
        var slideIndex = SlideIndex(project);
        return project.Comments
            .Where(c => slideIndex.ContainsKey(c.SlideId)
                        && (includeResolved || !c.Resolved))
            .OrderBy(c => slideIndex[c.SlideId])
            .ThenBy(c => c.CreatedUtc)
            .ToList();
    }

    /// <summary>The next (or previous) comment after <paramref name="current"/>, wrapping.
    /// Null for no comments at all; otherwise, when there is no current position, the nearest
    /// comment from the given slide in the direction of movement.</summary>
    public static ReviewComment? Step(
        Project project, string? slideId, ReviewComment? current, bool forward, bool includeResolved = false)
    {
        var all = InOrder(project, includeResolved);
        if (all.Count == 0) return null;

        // Matching is by reference, so a comment equal in content but a different instance counts
        // as not found and falls through to the slide-based search.
        var at = current is null ? -1 : IndexOf(all, current);
        // Adding Count - 1 instead of subtracting 1 keeps the index non-negative before the
        // modulo: with 3 comments and at = 0, going back gives (0 + 2) % 3 = 2, the last one.
        if (at >= 0) return all[(at + (forward ? 1 : all.Count - 1)) % all.Count];

        // No current comment (the position is on a slide without one, or nowhere): jump to the
        // nearest comment in the movement's direction, wrapping at the end of the list.
        var slideIndex = SlideIndex(project);
        // A slide missing from the outline counts like no slide: forward starts from index 0 and
        // backward from int.MaxValue, so it finds the first or last comment.
        var here = slideId != null && slideIndex.TryGetValue(slideId, out var i)
            ? i : (forward ? 0 : int.MaxValue);
        // When nothing lies at or past the slide in the movement's direction, the search wraps to
        // the opposite end of the list.
        return forward
            ? all.FirstOrDefault(c => slideIndex[c.SlideId] >= here) ?? all[0]
            : all.LastOrDefault(c => slideIndex[c.SlideId] <= here) ?? all[^1];
    }

    /// <summary>Undoable batch delete — one entrypoint for "delete all on this slide" and,
    /// with a null slide id, "delete all in the project". Null when there is nothing to
    /// delete.</summary>
    public static IModelCommand? DeleteAll(Project project, string? slideId)
    {
        var comments = project.Comments
            .Where(c => slideId == null || c.SlideId == slideId)
            .ToList();
        // Returning null for no matches lets the caller skip pushing an empty entry onto the undo
        // history.
        return comments.Count == 0
            ? null
            : new CompositeCommand(
                slideId == null ? "Delete All Comments in the Project" : "Delete All Comments on the Slide",
                comments.Select(c => CommentCommands.Delete(project, c)));
    }

    /// <summary>
    /// Reference equality rather than Equals, so two comments with the same fields stay distinct
    /// positions in the walk.
    /// </summary>
    private static int IndexOf(IReadOnlyList<ReviewComment> list, ReviewComment c)
    {
        for (int i = 0; i < list.Count; i++)
            if (ReferenceEquals(list[i], c)) return i;
        return -1;
    }

    /// <summary>Slide id to its position in <see cref="Project.AllSlides"/>,
    /// so a comment's slide has a stable place in the order.</summary>
    private static Dictionary<string, int> SlideIndex(Project project)
    {
        var map = new Dictionary<string, int>(StringComparer.Ordinal);
        int i = 0;
        foreach (var s in project.AllSlides())
        {
            // TryAdd keeps the first position when a slide id appears twice in the outline, so a
            // duplicate id never throws and sorts by its earliest place.
            map.TryAdd(s.Id, i);
            i++;
        }
        return map;
    }
}

/// <summary>
/// A reviewer's response to a comment. The root comment is <see cref="ReviewComment"/>;
/// everything after it is one of these, in its <see cref="ReviewComment.Replies"/>.
/// </summary>
public sealed class CommentReply : ModelObject
{
    /// <summary>
    /// Null is stored as empty so readers of Author and Text never see null.
    /// </summary>
    public string Author { get => _author; set => SetProperty(ref _author, value ?? string.Empty); }
    public string Text { get => _text; set => SetProperty(ref _text, value ?? string.Empty); }
    public DateTime CreatedUtc { get => _createdUtc; set => SetProperty(ref _createdUtc, value); }

    private string _author = string.Empty;
    private string _text = string.Empty;
    private DateTime _createdUtc = DateTime.UtcNow;
}

/// <summary>
/// A comment a reviewer pinned on a slide or on one object.
/// </summary>
/// <remarks>
/// A <see cref="ModelObject"/> so Undo/Redo can revert a comment, its replies and its resolved
/// state like any other edit. <see cref="ObjectId"/> is the usual case — a note on a specific
/// button, dot or path — but a slide-level remark, or a comment whose object has since been
/// deleted, is still shown on its slide, because losing a colleague's note is worse than losing
/// its pin.
/// </remarks>
public sealed class ReviewComment : ModelObject
{
    /// <summary>The slide the comment is about.</summary>
    public string SlideId { get => _slideId; set => SetProperty(ref _slideId, value ?? string.Empty); }

    /// <summary>The pinned object, or null for a comment on the slide as a whole.</summary>
    public string? ObjectId { get => _objectId; set => SetProperty(ref _objectId, string.IsNullOrEmpty(value) ? null : value); }
    /// <summary>
    /// Null setters fall back to empty like on CommentReply; ObjectId alone keeps null, and turns
    /// empty into null, to mean the slide as a whole.
    /// </summary>
    public string Author { get => _author; set => SetProperty(ref _author, value ?? string.Empty); }
    public string Text { get => _text; set => SetProperty(ref _text, value ?? string.Empty); }
    public DateTime CreatedUtc { get => _createdUtc; set => SetProperty(ref _createdUtc, value); }

    /// <summary>Resolved threads stay but are set aside rather than deleted.</summary>
    public bool Resolved { get => _resolved; set => SetProperty(ref _resolved, value); }

    /// <summary>
    /// Reply commands insert into this collection, so replacing it through the setter would leave
    /// commands built earlier pointing at the old one.
    /// </summary>
    public ObservableCollection<CommentReply> Replies { get; set; } = new();

    private string _slideId = string.Empty;
    private string? _objectId;
    private string _author = string.Empty;
    private string _text = string.Empty;
    private DateTime _createdUtc = DateTime.UtcNow;
    private bool _resolved;
}
