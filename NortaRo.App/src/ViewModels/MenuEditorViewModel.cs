using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>The course menu editor: an ordered list of slides and headings as the player shows it.</summary>
public sealed partial class MenuEditorViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private bool _loading;

    public MenuEditorViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        Load(doc.Project.Player.CustomMenu);
        // Load ends with Changed, which marks the editor dirty; opening the editor is not an edit.
        IsDirty = false;
    }

    private Project Project => _doc.Project;

    /// <summary>The rows, in menu order — slides and headings together.</summary>
    public ObservableCollection<MenuEditorRow> Rows { get; } = new();

    /// <summary>The player's sidebar as it will look.</summary>
    public ObservableCollection<MenuPreviewLine> Preview { get; } = new();
    public string Status => IsStoryMenu ? "The menu follows the story structure."
                                        : "Custom menu: " + Summary(Project, ToMenu());

    /// <summary>The menu follows the story structure automatically — edits would be thrown away.</summary>
    public bool IsStoryMenu => CourseMenus.IsStoryMenu(Project, ToMenu());

    /// <summary>Slides left out of the menu that could still be restored, by name.</summary>
    public ObservableCollection<ChoiceOption> RemovedSlides { get; } = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand), nameof(MoveUpCommand), nameof(MoveDownCommand), nameof(IndentCommand), nameof(OutdentCommand))]
    private MenuEditorRow? _selected;
    [ObservableProperty] private bool _isDirty;

    partial void OnSelectedChanged(MenuEditorRow? value)
    {
        if (!_loading) RefreshPreview();
    }

    // The player with its chrome in the custom colours — what the learner will actually see —
    // the title above it, the help/menu/exit row, and the seek bar, each a toggle.
    public string CourseTitle => Project.Player.TitleText ?? Project.Title;
    public bool   Numbers     => Project.Player.MenuNumbers;
    public bool   MenuOnRight => Project.Player.SidebarPosition == SidebarPosition.Right;
    public bool   ShowTitle   => Project.Player.ShowTitle;
    public bool   ShowPrevNext => Project.Player.ShowPrevNext;
    public bool   ShowSeekbar  => Project.Player.ShowSeekbar;

    /// <summary>The selected slide's name, shown as the current slide; otherwise the first slide's.</summary>
    public string CurrentSlideTitle => (Selected?.SlideId is { } id ? Project.AllSlides().FirstOrDefault(s => s.Id == id)?.Name : null)
        ?? Project.AllSlides().FirstOrDefault()?.Name ?? "Slide";

    /// <summary>The menu hidden — what's left of the player when the learner has dismissed it.</summary>
    public bool MenuHidden => !Project.Player.ShowSidebarMenu;
    public bool MenuVisible => Project.Player.ShowSidebarMenu;

    public string ChromeBackground => Project.Theme.ResolveColor(Project.Player.ChromeBackground)
                                      ?? (Project.Player.DarkChrome ? "#0F172A" : "#F8FAFC");
    public string ChromeText => Project.Theme.ResolveColor(Project.Player.ChromeText)
                                ?? (Project.Player.DarkChrome ? "#E2E8F0" : "#0F172A");
    public string Accent => Project.Theme.ResolveColor(Project.Player.AccentColor) ?? Project.Theme.Colors.Accent1;

    /// <summary>What the course menu is, in words: "6 slides, 2 headings".</summary>
    public static string Summary(Project project, CourseMenu? menu)
    {
        if (menu is null) return "follows the story structure";
        var entries = CourseMenus.Resolve(project, menu);
        var slides = entries.Count(e => !e.IsHeading);
        var main = new List<string> { slides == 1 ? "1 slide" : $"{slides} slides" };
        var headings = entries.Count(e => e.IsHeading);
        if (headings > 0) main.Add(headings == 1 ? "1 heading" : $"{headings} headings");
        // Slides left out of the menu are counted, so it isn't a mystery that they stay out.
        var deleted = menu.RemovedSlideIds.Count(id =>
            project.AllSlides().Any(s => s.Id == id && CourseMenus.Eligible(s)));
        // Only slides that still exist and are eligible are counted, so ids for slides that were
        // later removed from the story add nothing.
        if (deleted > 0) main.Add($"{deleted} deleted");
        var renamed = entries.Count(e => e.CustomTitle);
        if (renamed > 0) main.Add($"{renamed} renamed");
        return string.Join(", ", main);
    }

    // ------------------------------------------------------------------ data model

    private void Load(CourseMenu? menu)
    {
        // While loading, Changed and OnSelectedChanged do nothing, so filling Rows does not mark
        // the menu dirty or redraw the preview for every row added.
        _loading = true;
        Rows.Clear();
        var slides = Project.AllSlides().DistinctBy(s => s.Id, StringComparer.Ordinal).ToDictionary(s => s.Id, StringComparer.Ordinal);
        var scenes = Project.Scenes.ToDictionary(s => s.Id, StringComparer.Ordinal);
        foreach (var e in CourseMenus.Resolve(Project, menu))
        {
            // A slide entry is looked up with the indexer, so every SlideId that Resolve returns
            // must exist in AllSlides. Only the scene lookup falls back, to "Heading".
            string shown = e.SlideId is { } sid
                ? CourseMenus.SlideTitle(slides[sid])
                : e.SceneId is { } scid && scenes.TryGetValue(scid, out var scene) ? scene.Name : "Heading";
            Rows.Add(new MenuEditorRow(this, e.SlideId, e.SceneId, shown, e.Title, e.Level));
        }
        _loading = false;
        // This one Changed call normalises and redraws once the load is done. It also sets
        // IsDirty, which is why the constructor clears it again.
        Changed();
    }

    /// <summary>A change was made: keep the indent rule, refresh the preview, mark dirty.</summary>
    internal void Changed()
    {
        if (_loading) return;
        IsDirty = true;
        Normalize();
        RefreshPreview();
    }

    /// <summary>Re-draw the sidebar preview from the rows as they are now.</summary>
    public void RefreshPreview()
    {
        Preview.Clear();
        bool showNumbers = Project.Player.MenuNumbers;
        int chapter = 0;
        foreach (var group in CourseMenus.Groups(CourseMenus.Resolve(Project, ToMenu())))
        {
            if (group.Heading is { } heading)
            {
                chapter++;
                // A heading row is marked as selected by matching its title, so two headings with
                // the same title both show as selected.
                Preview.Add(new MenuPreviewLine(heading, showNumbers ? chapter + "." : "", true, 0, null,
                    Selected is { IsHeading: true } h && h.Title == heading));
                int n = 0;
                foreach (var e in group.Slides)
                    Preview.Add(new MenuPreviewLine(e.Title, showNumbers ? $"{chapter}.{++n}" : "", false, 1,
                        e.SlideId, e.SlideId == Selected?.SlideId));
            }
            else
                foreach (var e in group.Slides)
                    Preview.Add(new MenuPreviewLine(e.Title, showNumbers ? $"{++chapter}." : "", false, 0,
                        e.SlideId, e.SlideId == Selected?.SlideId));
        }
        var listed = Rows.Where(r => r.SlideId is not null).Select(r => r.SlideId!).ToHashSet(StringComparer.Ordinal);
        RemovedSlides.Clear();
        foreach (var s in Project.AllSlides().Where(s => CourseMenus.Eligible(s) && !listed.Contains(s.Id)))
            RemovedSlides.Add(new ChoiceOption(CourseMenus.SlideTitle(s), s.Id));
        // An empty name raises change notice for every property, so Status, IsStoryMenu and the
        // chrome bindings are all read again.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>The rows as a menu — every slide listed explicitly, none missing.</summary>
    public CourseMenu ToMenu()
    {
        var menu = new CourseMenu();
        foreach (var r in Rows)
            // Only a renamed row stores a title; otherwise the entry keeps the slide's own.
            menu.Entries.Add(new MenuEntry
            {
                SlideId = r.SlideId,
                SceneId = r.SceneId,
                Level = r.Level,
                Title = r.IsRenamed ? r.Title : null,
            });

        // Every eligible slide that is not in the list was deleted here; it stays deleted on the
        // next rebuild and shows up in "deleted" above.
        var listed = Rows.Where(r => r.SlideId is not null).Select(r => r.SlideId!).ToHashSet(StringComparer.Ordinal);
        menu.RemovedSlideIds = Project.AllSlides()
            .Where(s => CourseMenus.Eligible(s) && !listed.Contains(s.Id)).Select(s => s.Id).ToList();
        return menu;
    }

    /// <summary>
    /// Write the menu to the project — one undoable step, and sealed so one dialog is one step.
    /// Restoring the story's own order clears the custom menu rather than storing a copy of it.
    /// </summary>
    public bool Apply()
    {
        if (!IsDirty) return false;
        // A menu that matches the story order is saved as null, so the player keeps following the
        // story instead of holding a frozen copy.
        var menu = IsStoryMenu ? null : ToMenu();                  // back in story order → follow it
        var player = Project.Player;
        // There is nothing to write when the result would be null and no custom menu is stored
        // yet, so no empty undo step is recorded.
        if (menu is null && player.CustomMenu is null) { IsDirty = false; return false; }

        _doc.Execute(SetPropertyCommand.Create(player, nameof(PlayerSettings.CustomMenu),
            () => player.CustomMenu, v => player.CustomMenu = v, menu, "Edit Course Menu"));
        // Sealing stops the next property edit from merging into this step, so one dialog session
        // undoes on its own.
        _doc.Undo.SealMerge();
        IsDirty = false;
        return true;
    }

    // ------------------------------------------------------------------ rows

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        if (Selected is not { } row) return;
        int i = Rows.IndexOf(row);
        if (row.IsHeading)
        {
            // The slides under a heading move up with it rather than disappearing.
            for (int j = i + 1; j < Rows.Count && !Rows[j].IsHeading && Rows[j].Level > 0; j++)
                Rows[j].Level = 0;
        }
        Rows.RemoveAt(i);
        // The selection stays at the same index, or moves to the last row when the deleted row was
        // at the end.
        Selected = Rows.Count == 0 ? null : Rows[Math.Min(i, Rows.Count - 1)];
        Changed();
    }

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    private void MoveUp() => Move(-1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MoveDown() => Move(1);

    [RelayCommand(CanExecute = nameof(CanIndent))]
    private void Indent()
    {
        if (Selected is not { } row) return;
        row.Level = 1;
        Changed();
    }

    [RelayCommand(CanExecute = nameof(CanOutdent))]
    private void Outdent()
    {
        if (Selected is not { } row) return;
        int i = Rows.IndexOf(row);
        // Its sub-slides stay where they were — same slides, one level up.
        int end = i + 1;
        while (end < Rows.Count && !Rows[end].IsHeading && Rows[end].Level > 0) end++;
        row.Level = 0;
        // The outdented slide is moved below its former siblings, so they stay nested under the
        // heading above them and not under this slide.
        if (end - 1 > i) Rows.Move(i, end - 1);             // re-seat it after its children
        Selected = row;
        Changed();
    }

    [RelayCommand]
    private void AddHeading()
    {
        int i = Rows.Count;
        if (Selected is { } sel)
        {
            int at = Rows.IndexOf(sel);
            while (at > 0 && !Rows[at].IsHeading && Rows[at].Level > 0) at--;
            var block = Block(at);
            // On a heading or a sub-slide, the new heading goes after that whole chapter — inserting
            // it elsewhere would leave the chapter's slides nesting under it.
            i = sel.IsHeading || sel.Level > 0 ? block.End : Rows.IndexOf(sel) + 1;
        }
        var row = new MenuEditorRow(this, null, null, "Heading", "New heading", 0);
        Rows.Insert(i, row);
        Selected = row;
        Changed();
    }

    [RelayCommand]
    private void Restore(string? slideId)
    {
        if (slideId is null) return;
        // Put it back where it belongs: re-resolve through the menu so it lands in story order.
        var menu = ToMenu();
        // Taking the slide off the removed list lets Resolve put it back, and reloading then
        // places it at its story position.
        menu.RemovedSlideIds.Remove(slideId);
        // Load resets the selection handling and the levels. Any custom titles survive only
        // because ToMenu keeps them.
        Load(menu);                                        // slides come back at story position
        Selected = Rows.FirstOrDefault(r => r.SlideId == slideId);
    }

    [RelayCommand]
    private void Reset()
    {
        Load(CourseMenus.FromStory(Project));              // slides and headings, back in story order
        Selected = Rows.FirstOrDefault();
    }

    // ------------------------------------------------------------------ can execute

    private bool HasSelection() => Selected is not null;
    private bool CanMoveUp() => Selected is { } r && Rows.IndexOf(r) > 0;
    /// <summary>
    /// For a heading, Block covers its whole chapter, so Move Down is only offered while something
    /// comes after the chapter, not after the heading alone.
    /// </summary>
    private bool CanMoveDown() => Selected is { } r && Block(Rows.IndexOf(r)).End < Rows.Count;

    private bool CanIndent()
    {
        if (Selected is not { } r || r.IsHeading || r.Level != 0) return false;
        int i = Rows.IndexOf(r);
        // A slide can only nest when the row above is a heading or already a sub-slide; anything
        // else would be undone by Normalize straight away.
        return i > 0 && (Rows[i - 1].IsHeading || Rows[i - 1].Level > 0);   // something to nest under
    }

    private bool CanOutdent() => Selected is { IsHeading: false, Level: > 0 };

    /// <summary>The rows a heading owns: itself plus the sub-slides under it.</summary>
    private (int Start, int End) Block(int i)
    {
        // IndexOf returns -1 when nothing is selected. (0, 0) makes the End < Count test fail for
        // an empty list.
        if (i < 0) return (0, 0);
        if (!Rows[i].IsHeading) return (i, i + 1);
        int end = i + 1;
        while (end < Rows.Count && !Rows[end].IsHeading && Rows[end].Level > 0) end++;
        return (i, end);
    }

    /// <summary>
    /// Move the selected row, or the whole block if it is a heading — a heading and its slides are
    /// one move, not three. A non-heading row moves onto the other side of its neighbour; the
    /// normalisation then decides whether it is above or below the heading.
    /// </summary>
    private void Move(int dir)
    {
        if (Selected is not { } row) return;
        int i = Rows.IndexOf(row);
        if (row.IsHeading)
        {
            // Block(i) spans the heading and its sub-slides, so the whole chapter moves as one
            // piece; size is end - start, e.g. a heading with two sub-slides gives size 3.
            var (start, end) = Block(i);
            if (dir < 0)
            {
                // Skip over the chapter above — its heading and all of them.
                int t = start - 1;
                while (t > 0 && !Rows[t].IsHeading && Rows[t].Level > 0) t--;
                int size = end - start;
                // Moving each row from start + k to t + k keeps the block in its order, and the
                // rows it passes end up after it.
                for (int k = 0; k < size; k++) Rows.Move(start + k, t + k);
            }
            else
                for (int k = 0, b = Block(end).End - end, from = end; k < b; k++) Rows.Move(from + k, start + k);
        }
        else
        {
            // Up on a row above index 0 or down on a row above the last row is ruled out by
            // CanMoveUp and CanMoveDown, so to always lands inside the list.
            int to = i + dir;
            Rows.Move(i, to);
            // The new level comes from the rows beside the new position, not the old one, so a
            // sub-slide moved out past the end of its chapter drops back to the top level.
            var beside = to > 0 ? Rows[to - 1] : null;
            var below = to + 1 < Rows.Count ? Rows[to + 1] : null;
            // Dropped under a heading or between sub-slides: nest it. Anywhere else it's top level.
            row.Level = beside is { IsHeading: true }
                        || (beside is { IsHeading: false, Level: > 0 } && below is { IsHeading: false, Level: > 0 }) ? 1
                      : beside is { IsHeading: false, Level: > 0 } && dir > 0 && row.Level > 0 ? 1 : 0;
        }
        Selected = row;
        Changed();
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
        IndentCommand.NotifyCanExecuteChanged();
        OutdentCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Keep the rule the player runs on true: a sub-slide sits under a heading. A heading never nests,
    /// and a sub-slide with no heading above it is brought up to the top level.
    /// </summary>
    private void Normalize()
    {
        // This is one pass from the top. The flag stays set across sub-slides, so a level-1 row is
        // only kept while no top-level slide has come between it and a heading.
        bool underHeading = false;
        foreach (var r in Rows)
        {
            // Headings are forced to level 0 here, so an Indent or Move can never leave a heading
            // nested.
            if (r.IsHeading) { r.Level = 0; underHeading = true; continue; }
            if (r.Level == 0) underHeading = false;
            else if (!underHeading) r.Level = 0;
        }
        // Levels can change here without the selection changing, so Indent and Outdent have to be
        // re-checked by hand.
        IndentCommand.NotifyCanExecuteChanged();
        OutdentCommand.NotifyCanExecuteChanged();
    }
}
