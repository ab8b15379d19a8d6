/*
 * Keeps Rows as a mirror of the project's live Player.Links collection and edits that collection
 * only through undoable document commands. Each add, delete or move runs its command, seals undo
 * merging, calls Reload and then picks the row to select. Delete and the moves are enabled only
 * for a selection and a valid position, so NotifyCommands runs after every reload and every
 * selection change.
 */
namespace NortaRo.App.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

/// <summary>The title-bar links editor — adding, deleting, editing and reordering the links.</summary>
public sealed partial class PlayerLinksViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public PlayerLinksViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        Reload();
    }

    public ObservableCollection<PlayerLinkRowViewModel> Rows { get; } = new();
    /// <summary>
    /// Commands change this collection directly, and Rows follow it only through Reload.
    /// </summary>
    private ObservableCollection<PlayerLink> Links => _doc.Project.Player.Links;

    public IReadOnlyList<ChoiceOption> Kinds { get; } =
    [
        new("Web page", PlayerLinkKind.WebPage),
        new("Lightbox slide", PlayerLinkKind.Lightbox),
    ];

    /// <summary>The project's slides, prefixed with their scene's name when there is more than one scene.</summary>
    public IReadOnlyList<ChoiceOption> Slides =>
        _doc.Project.Scenes.Count <= 1
            ? [.. _doc.Project.Scenes.SelectMany(sc => sc.Slides.Select(s => new ChoiceOption(s.Name, s.Id)))]
            : [.. _doc.Project.Scenes.SelectMany(sc => sc.Slides.Select(s =>
                new ChoiceOption($"{sc.Name} / {s.Name}", s.Id)))];

    public void Reload()
    {
        // When the rows already wrap the same links in the same order, the row objects are kept.
        // Otherwise they are rebuilt and the selection is found again by reference, and it becomes
        // null if its link is gone.
        if (Rows.Select(r => r.Link).SequenceEqual(Links))
        {
            foreach (var row in Rows) row.Refresh();
        }
        else
        {
            var keep = Selected?.Link;
            Rows.Clear();
            foreach (var link in Links)
                Rows.Add(new PlayerLinkRowViewModel(_doc, link));
            Selected = Rows.FirstOrDefault(r => ReferenceEquals(r.Link, keep));
        }
        // Slides is rebuilt on every read, so this notification makes bound lists read the current
        // slides.
        OnPropertyChanged(nameof(Slides));
        NotifyCommands();
    }

    private void Add(PlayerLink link, string description)
    {
        _doc.Execute(new InsertItemCommand<PlayerLink>(Links, link, description: description));
        _doc.Undo.SealMerge();
        Reload();
        Selected = Rows.FirstOrDefault(r => ReferenceEquals(r.Link, link));
    }

    [RelayCommand]
    private void AddWebLink() => Add(
        new PlayerLink { Title = "Help", Kind = PlayerLinkKind.WebPage, Url = "https://" },
        "Add Title Bar Link");

    [RelayCommand]
    private void AddLightboxLink()
    {
        // With no slides in the project, the new link is titled "Course map" and has a null
        // SlideId.
        var first = _doc.Project.AllSlides().FirstOrDefault();
        Add(new PlayerLink { Title = first?.Name ?? "Course map", Kind = PlayerLinkKind.Lightbox, SlideId = first?.Id },
            "Add Title Bar Link");
    }

    private bool HasSelection() => Selected is not null;

    private bool CanMoveUp() => Selected is { } row && Links.IndexOf(row.Link) > 0;
    /// <summary>
    /// IndexOf gives -1 for a link not in the list. With 3 links and index 2 selected, 2 &lt; 2
    /// fails, so the link can't move down.
    /// </summary>
    private bool CanMoveDown() => Selected is { } row && Links.IndexOf(row.Link) is var i && i >= 0 && i < Links.Count - 1;

    private void NotifyCommands()
    {
        DeleteCommand.NotifyCanExecuteChanged();
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
    }

    [ObservableProperty] private PlayerLinkRowViewModel? _selected;
    partial void OnSelectedChanged(PlayerLinkRowViewModel? value) => NotifyCommands();

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        var row = Selected;
        if (row is null) return;
        // The index is taken before removal so a neighbour can take over the selection. Deleting
        // index 2 of 3 leaves 2 rows and selects Math.Min(2, 1) = 1, the new last row.
        var at = Links.IndexOf(row.Link);
        _doc.Execute(new RemoveItemCommand<PlayerLink>(Links, row.Link, "Delete Title Bar Link"));
        _doc.Undo.SealMerge();
        Reload();
        Selected = Rows.Count == 0 ? null : Rows[Math.Min(at, Rows.Count - 1)];
    }

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    private void MoveUp() => Move(-1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MoveDown() => Move(1);

    private void Move(int delta)
    {
        if (Selected is not { } row) return;
        var index = Links.IndexOf(row.Link) + delta;
        // This repeats the CanExecute check for direct calls.
        if (index < 0 || index >= Links.Count) return;
        _doc.Execute(new MoveItemCommand<PlayerLink>(Links, row.Link, index, "Move Title Bar Link"));
        _doc.Undo.SealMerge();
        Reload();
        // The changed order makes Reload build new rows, so the moved link is found again by
        // reference.
        Selected = Rows.FirstOrDefault(r => ReferenceEquals(r.Link, row.Link));
    }

    /// <summary>A one-line summary of the project's title-bar links and how many need fixing.</summary>
    public static string Summary(Project project)
    {
        var links = project.Player.Links;
        // For example, 3 links with 1 problem give "3 links (1 to fix)", and 1 link with none
        // gives "1 link".
        if (links.Count == 0) return "No links";
        var broken = links.Count(l => PlayerLinkRules.Problem(l, project) is not null);
        return (links.Count == 1 ? "1 link" : $"{links.Count} links")
               + (broken > 0 ? $" ({broken} to fix)" : string.Empty);
    }
}
