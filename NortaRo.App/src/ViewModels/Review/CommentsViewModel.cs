/*
 * Shows a project's review comments as a list of rows, filtered by slide and by resolved state,
 * and turns user actions on them into document commands. CommentsViewModel follows MainViewModel's
 * current document, subscribing to its model changes and slide switches, and rebuilds Rows on
 * each. Each CommentRow keeps a back-reference to its owner and hands its reply, resolve, delete
 * and go-to actions to it, so every comment edit goes through the document's Execute. Stepping
 * through comments keeps its own position in _current, apart from the visible rows, and reports it
 * in Summary.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;
using NortaRo.Core.Review;
using NortaRo.Core.Search;

namespace NortaRo.App.ViewModels.Review;

/// <summary>One comment, rendered.</summary>
public sealed partial class CommentRow : ObservableObject
{
    /// <summary>
    /// Back-reference used by the row commands to reach the document, since a row holds no document
    /// of its own.
    /// </summary>
    private readonly CommentsViewModel _owner;

    internal CommentRow(CommentsViewModel owner, ReviewComment comment)
    {
        _owner = owner;
        Comment = comment;
    }

    public ReviewComment Comment { get; }

    /// <summary>
    /// An empty author name is shown as "Unknown".
    /// </summary>
    public string Author => Comment.Author.Length > 0 ? Comment.Author : "Unknown";

    public string Text => Comment.Text;

    /// <summary>
    /// Converts the stored UTC time to local time, then formats it with the "g" pattern (short date
    /// plus short time) in the user's culture.
    /// </summary>
    public string When => Comment.CreatedUtc.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    public bool IsResolved => Comment.Resolved;

    public string ResolvedMark => Comment.Resolved ? "  (resolved)" : string.Empty;

    /// <summary>"Slide 3: Intro / box1" when it is anchored to an object, "Slide 3: Intro" when it is not.</summary>
    public string Target { get; private set; } = string.Empty;

    /// <summary>True when the slide it pointed at has since been deleted.</summary>
    public bool IsOrphan { get; private set; }

    /// <summary>Replies, each prefixed with who wrote it.</summary>
    public IReadOnlyList<string> Replies =>
        Comment.Replies.Select(r => (r.Author.Length > 0 ? r.Author : "Unknown") + ": " + r.Text).ToList();

    /// <summary>
    /// Changing the reply text re-runs CanReply, so Reply stays disabled while the box is blank or
    /// whitespace.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ReplyCommand))]
    private string _replyText = string.Empty;

    /// <summary>
    /// Set only by CommentsViewModel.MarkCurrent, to highlight the comment reached by
    /// next/previous.
    /// </summary>
    [ObservableProperty]
    private bool _isCurrent;

    /// <summary>Set by the view model on each refresh.</summary>
    internal void Update(string target, bool orphan)
    {
        Target = target;
        IsOrphan = orphan;
        // Target and IsOrphan have plain setters, so an empty property name reports every property
        // as changed. A reused row then also refreshes Author, Text, Replies and ResolvedMark
        // after the comment was edited.
        OnPropertyChanged(string.Empty);
    }

    private bool CanReply() => !string.IsNullOrWhiteSpace(ReplyText);

    [RelayCommand(CanExecute = nameof(CanReply))]
    private void Reply()
    {
        _owner.Reply(this, ReplyText);
        // Cleared after handing off, which also disables Reply again through CanReply.
        ReplyText = string.Empty;
    }

    /// <summary>
    /// Flips the model's current state rather than a cached one, so a toggle always inverts what
    /// the comment holds now.
    /// </summary>
    [RelayCommand]
    private void ToggleResolved() => _owner.SetResolved(this, !Comment.Resolved);

    [RelayCommand]
    private void Delete() => _owner.Delete(this);

    [RelayCommand]
    private void GoTo() => _owner.GoTo(this);
}

/// <summary>The Review panel: every comment, each from all slides or just the current one.</summary>
public sealed partial class CommentsViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    /// <summary>
    /// The document whose events are subscribed, kept so the handlers can be removed when
    /// MainViewModel switches documents.
    /// </summary>
    private DocumentViewModel? _watched;
    /// <summary>
    /// Position for next/previous stepping; null means start from the current slide.
    /// </summary>
    private ReviewComment? _current;

    public CommentsViewModel(MainViewModel main)
    {
        _main = main;
        main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.Document))
            {
                Watch();
            }
        };
        // Covers a document that is already open when the panel is created.
        Watch();
    }

    public ObservableCollection<CommentRow> Rows { get; } = [];

    /// <summary>The author name, shared with <see cref="MainViewModel"/> so it survives a restart.</summary>
    public string AuthorName
    {
        get => _main.ReviewAuthor;
        set
        {
            _main.ReviewAuthor = value;
            OnPropertyChanged(nameof(AuthorName));
        }
    }

    [ObservableProperty]
    private bool _showAllSlides;

    [ObservableProperty]
    private bool _showResolved;

    [ObservableProperty]
    private bool _pinToSelection = true;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    private string _newText = string.Empty;

    [ObservableProperty]
    private string _summary = string.Empty;

    partial void OnShowAllSlidesChanged(bool value) => Refresh();

    partial void OnShowResolvedChanged(bool value) => Refresh();

    private void Watch()
    {
        if (_watched != null)
        {
            // Unsubscribes first, so the old document's changes stop refreshing this panel and
            // rewatching the same document does not attach the handlers twice.
            _watched.ModelChanged -= OnModelChanged;
            _watched.PropertyChanged -= OnDocumentPropertyChanged;
        }
        _watched = _main.Document;
        if (_watched != null)
        {
            _watched.ModelChanged += OnModelChanged;
            _watched.PropertyChanged += OnDocumentPropertyChanged;
        }
        Refresh();
        // CanAdd depends on _watched, which just changed.
        AddCommand.NotifyCanExecuteChanged();
        // The stepping position belonged to the previous document.
        _current = null;
        // ShowMarkers reads from the document, so it must be re-announced when the document
        // changes.
        OnPropertyChanged(nameof(ShowMarkers));
    }

    private void OnModelChanged(object? sender, EventArgs e) => Refresh();

    private void OnDocumentPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Switching slide moves "this slide" to a different set of comments.
        if (e.PropertyName == nameof(DocumentViewModel.SelectedSlide))
        {
            Refresh();
        }
    }

    /// <summary>Rebuild <see cref="Rows"/> from the project's comments.</summary>
    public void Refresh()
    {
        DocumentViewModel? doc = _watched;
        if (doc == null)
        {
            Rows.Clear();
            Summary = "No project open.";
            return;
        }

        NortaRo.Core.Model.Project project = doc.Project;
        // Numbers slides from 1 in AllSlides order, keyed by slide id; ToDictionary requires the
        // ids to be distinct.
        var slideNumbers = project.AllSlides()
            .Select((s, i) => (Slide: s, Number: i + 1))
            .ToDictionary(x => x.Slide.Id);
        // Null when there is no current slide.
        string? currentSlideId = doc.CurrentSlide?.Id;

        var rows = new List<CommentRow>();
        // Rows are listed oldest first, whatever order the project stores them in.
        foreach (ReviewComment c in project.Comments.OrderBy(c => c.CreatedUtc))
        {
            bool onCurrent = c.SlideId == currentSlideId;
            if (!ShowAllSlides && !onCurrent)
            {
                continue;
            }
            if (!ShowResolved && c.Resolved)
            {
                continue;
            }

            // Reuse rows we already have, so their typed reply text survives a refresh.
            CommentRow row = Rows.FirstOrDefault(r => ReferenceEquals(r.Comment, c)) ?? new CommentRow(this, c);
            // A comment whose slide id is no longer in the project is an orphan.
            bool orphan = !slideNumbers.ContainsKey(c.SlideId);
            // For a comment on the second slide, named Intro, anchored to an object named box1,
            // this yields "Slide 2: Intro", then " / box1" below.
            string target = orphan
                ? "(deleted slide)"
                : $"Slide {slideNumbers[c.SlideId].Number}: {slideNumbers[c.SlideId].Slide.Name}";
            // The object name is appended only if the object can still be found, so a deleted
            // object falls back to the slide-only target.
            if (c.ObjectId is { } objectId && project.FindObject(objectId) is { } obj)
            {
                target += " / " + obj.Name;
            }
            row.Update(target, orphan);
            rows.Add(row);
        }
        // Rows is get-only and bound by the view, so it is synced against the new list rather than
        // replaced.
        DocumentViewModel.SyncList(Rows, rows);

        // Counts the whole project regardless of the filters: 5 comments with 2 resolved give "3
        // open, 2 resolved in the project."
        int open = project.Comments.Count(c => !c.Resolved);
        Summary = project.Comments.Count == 0
            ? "No comments yet."
            : $"{open} open, {project.Comments.Count - open} resolved in the project.";
    }

    // --- Creating ------------------------------------------------------------

    private bool CanAdd() => _watched != null && !string.IsNullOrWhiteSpace(NewText);

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void Add()
    {
        DocumentViewModel? doc = _watched;
        // CanAdd does not check for a current slide, so Add returns here without a slide.
        if (doc is null || doc.CurrentSlide is null)
        {
            return;
        }

        // "Pin to selection" on means the note lands on the object when exactly one is selected.
        string? objectId = PinToSelection && doc.Selection.Items.Count == 1 ? doc.Selection.Items[0].Id : null;
        // Adding goes through Execute as a command rather than by editing project.Comments
        // directly.
        ReviewComment comment = CommentCommands.Create(doc.CurrentSlide.Id, objectId, AuthorName, NewText);
        doc.Execute(CommentCommands.Add(doc.Project, comment));
        // Clearing the text disables Add again through CanAdd.
        NewText = string.Empty;
    }

    internal void Reply(CommentRow row, string text)
    {
        // Rechecked here because a row calls this directly, outside any CanExecute.
        if (_watched == null || string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        _watched.Execute(CommentCommands.Reply(row.Comment, AuthorName, text));
    }

    /// <summary>
    /// Does nothing when no document is watched.
    /// </summary>
    internal void SetResolved(CommentRow row, bool resolved) => _watched?.Execute(CommentCommands.SetResolved(row.Comment, resolved));

    internal void Delete(CommentRow row) => _watched?.Execute(CommentCommands.Delete(_watched.Project, row.Comment));

    /// <summary>
    /// Select the commented object so the properties panel speaks to the feedback. Goes through
    /// the shared hit navigation, so it works the same as from search.
    /// </summary>
    internal void GoTo(CommentRow row)
    {
        // An orphan's slide is gone, so there is nothing to navigate to.
        if (row.IsOrphan)
        {
            return;
        }
        // Only the slide id, object id and Target come from the comment; the remaining values are
        // the same fixed ones StepComment uses.
        _main.NavigateToHit(new SearchHit("comment", SearchField.AltText, row.Comment.SlideId, row.Comment.ObjectId, null, row.Target, string.Empty, string.Empty));
    }

    /// <summary>The comment last stepped to, for "go to next".</summary>
    public ReviewComment? CurrentComment => _current;

    // --- Walking comments ----------------------------------------------------

    /// <summary>Whether the canvas marks where comments are attached. A per-document flag on <see cref="DocumentViewModel.ShowCommentMarkers"/>.</summary>
    public bool ShowMarkers
    {
        // Reports true when no document is open.
        get => _main.Document?.ShowCommentMarkers ?? true;
        set
        {
            DocumentViewModel? doc = _main.Document;
            // Without a document the value is dropped, and an unchanged value raises no
            // notification.
            if (doc is null || doc.ShowCommentMarkers == value)
            {
                return;
            }
            doc.ShowCommentMarkers = value;
            OnPropertyChanged(nameof(ShowMarkers));
        }
    }

    [RelayCommand]
    private void NextComment() => StepComment(forward: true);

    [RelayCommand]
    private void PreviousComment() => StepComment(forward: false);

    private void StepComment(bool forward)
    {
        DocumentViewModel? doc = _main.Document;
        if (doc == null)
        {
            return;
        }

        // The step starts from the current slide and _current, and resolved comments are
        // candidates only when ShowResolved is on. ShowAllSlides is not passed, so stepping can
        // reach comments that are not in Rows.
        ReviewComment? target = CommentNavigation.Step(doc.Project, doc.CurrentSlide?.Id, _current, forward, ShowResolved);
        if (target == null)
        {
            // When resolved comments are hidden and others exist, the message points to the Show
            // resolved box.
            Summary = ShowResolved || doc.Project.Comments.Count == 0
                ? "No comments to go to."
                : "No open comments (tick Show resolved to step through resolved ones).";
            return;
        }

        _current = target;
        // The target text is taken from a visible row, and is empty when the comment is filtered
        // out of Rows.
        string targetText = Rows.FirstOrDefault(r => ReferenceEquals(r.Comment, target))?.Target ?? string.Empty;
        _main.NavigateToHit(new SearchHit("comment", SearchField.AltText, target.SlideId, target.ObjectId, null, targetText, string.Empty, string.Empty));
        MarkCurrent();

        // Position is 1-based: a target third in an ordered list of 7 gives "Comment 3 of 7", with
        // the author in brackets if set. It stays 0 if the target is not found.
        IReadOnlyList<ReviewComment> ordered = CommentNavigation.InOrder(doc.Project, ShowResolved);
        int position = 0;
        for (int i = 0; i < ordered.Count; i++)
        {
            if (ReferenceEquals(ordered[i], target))
            {
                position = i + 1;
            }
        }
        int total = ordered.Count;
        Summary = $"Comment {position} of {total}" + (target.Author.Length > 0 ? " (" + target.Author + ")" : string.Empty) + ".";

        OnPropertyChanged(nameof(CurrentComment));
    }

    private void MarkCurrent()
    {
        foreach (CommentRow row in Rows)
        {
            // Only the row holding _current is marked; with _current null, every row is cleared.
            row.IsCurrent = ReferenceEquals(row.Comment, _current);
        }
    }

    [RelayCommand]
    private void DeleteAllOnSlide()
    {
        DocumentViewModel? doc = _main.Document;
        if (doc is null || doc.CurrentSlide is null)
        {
            return;
        }
        DeleteAll(doc, doc.CurrentSlide.Id);
    }

    [RelayCommand]
    private void DeleteAllInProject()
    {
        DocumentViewModel? doc = _main.Document;
        if (doc is null)
        {
            return;
        }
        // A null slide id means every comment in the project.
        DeleteAll(doc, null);
    }

    private void DeleteAll(DocumentViewModel doc, string? slideId)
    {
        // Counted before Execute, since the deletion would bring it to zero: 4 comments on the
        // slide give "Deleted 4 comments. Ctrl+Z brings them back."
        int before = doc.Project.Comments.Count(c => slideId == null || c.SlideId == slideId);
        var clear = CommentNavigation.DeleteAll(doc.Project, slideId);
        // A null command means there is nothing to delete in that scope.
        if (clear == null)
        {
            Summary = slideId == null ? "There are no comments in the project." : "There are no comments on this slide.";
            return;
        }
        doc.Execute(clear);
        // The one command takes the whole batch, so one Undo brings them all back.
        _current = null;
        Summary = $"Deleted {before} comment{(before == 1 ? "" : "s")}. Ctrl+Z brings {(before == 1 ? "it" : "them")} back.";
    }
}
