using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Characters;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>The pages of the picker, in presentation order.</summary>
public enum CharacterEditorPage
{
    Character,
    Figure,
    Head,
    Body,
    Expression,
    FacialHair,
    Accessory
}

/// <summary>
/// The character editor: a wizard of pages, each one a grid of tile thumbnails, with a toggle for editing
/// the normal look or one of the element's other named states.
/// </summary>
public sealed class CharacterEditorViewModel : ObservableObject
{
    /// <summary>The normal look: applying it is editing <see cref="CharacterObject.Look"/>; any other state is editing its look.</summary>
    public const string NormalState = "Normal";

    private static bool IsNormal(string name) => string.Equals(name, NormalState, StringComparison.OrdinalIgnoreCase);

    private readonly CharacterObject _character;
    private readonly Theme _theme;
    private readonly OpenPeeps _library;

    private CharacterLook _baseLook;          // the normal look, as it currently is
    private string _preset;
    private readonly Dictionary<string, CharacterLook> _stateLooks = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> _newStates = new();
    private string _state = NormalState;
    private CharacterEditorPageItem _page;
    private IReadOnlyList<CharacterPickerTile> _tiles = Array.Empty<CharacterPickerTile>();
    private IReadOnlyList<CharacterPickerRow> _rows = Array.Empty<CharacterPickerRow>();
    private int _columns = 5;
    private string _filter = "";

    public CharacterEditorViewModel(CharacterObject character, string? stateName, Theme theme, OpenPeeps? library = null)
    {
        _character = character;
        _theme = theme;
        _library = library ?? OpenPeeps.Default;
        _baseLook = character.Look;
        _preset = character.Preset;

        // Normal is always the first entry; an element state that happens to be named Normal in
        // any case is dropped so it cannot appear twice.
        States = new ObservableCollection<string>([NormalState, .. character.States
            .Select(s => s.Name).Where(n => !IsNormal(n))]);
        if (stateName != null && States.Contains(stateName, StringComparer.OrdinalIgnoreCase))
        {
            // The stored name takes the spelling from States rather than the caller's, so the
            // picker's selection matches one of its items exactly.
            _state = States.First(s => string.Equals(s, stateName, StringComparison.OrdinalIgnoreCase));
        }

        Pages =
        [
            new CharacterEditorPageItem(CharacterEditorPage.Character, "Character", CharacterThumbnailCrop.Whole),
            new CharacterEditorPageItem(CharacterEditorPage.Figure, "Figure", CharacterThumbnailCrop.Whole),
            new CharacterEditorPageItem(CharacterEditorPage.Head, "Head", CharacterThumbnailCrop.Head),
            new CharacterEditorPageItem(CharacterEditorPage.Body, "Body", CharacterThumbnailCrop.Whole),
            new CharacterEditorPageItem(CharacterEditorPage.Expression, "Expression", CharacterThumbnailCrop.Head),
            new CharacterEditorPageItem(CharacterEditorPage.FacialHair, "Facial hair", CharacterThumbnailCrop.Head),
            new CharacterEditorPageItem(CharacterEditorPage.Accessory, "Accessory", CharacterThumbnailCrop.Head)
        ];
        _page = Pages[0];
        AddExpressionStatesCommand = new RelayCommand(AddExpressionStates, () => CanAddExpressionStates);

        BuildTiles();
        RefreshAll();
    }

    /// <summary>The element being edited.</summary>
    public CharacterObject Character => _character;

    /// <summary>The full editing look (normal look or the selected state's), including parts the pickers only edit by their presets.</summary>
    public CharacterLook Look => IsNormal(_state) ? _baseLook : (_stateLooks.GetValueOrDefault(_state) ?? _character.FindState(_state)?.Character ?? _baseLook);

    public IReadOnlyList<CharacterEditorPageItem> Pages { get; }
    public ObservableCollection<string> States { get; }
    public CommunityToolkit.Mvvm.Input.RelayCommand AddExpressionStatesCommand { get; }

    /// <summary>The current page's picker tiles, in order; "None" first where it applies.</summary>
    public IReadOnlyList<CharacterPickerTile> Tiles => _tiles;

    /// <summary>The current page's tiles grouped into rows of <see cref="Columns"/> (a header row where the page groups them).</summary>
    public IReadOnlyList<CharacterPickerRow> Rows
    {
        get => _rows;
        private set => SetProperty(ref _rows, value);
    }

    /// <summary>"Editing: …" - the normal look, or the selected state, so it's obvious where edits go.</summary>
    public string EditingText => IsNormal(_state)
        ? $"{_character.Name}: {NormalState} look"
        : $"{_character.Name}: {_state} state";

    /// <summary>True while the Library has a mood the element lacks a state for; the Add Expression States button's enabled state.</summary>
    public bool CanAddExpressionStates => _library.Expressions.Any(e => !States.Contains(e.StateName, StringComparer.OrdinalIgnoreCase));

    /// <summary>The normal look or one of the element's other states.</summary>
    public string SelectedState
    {
        get => _state;
        set
        {
            if (value == null || !SetProperty(ref _state, value)) return;
            OnPropertyChanged(nameof(EditingText));
            LookChanged();                                       // an expression belongs to the editing look, not the page
            // Body tiles depend on the figure, which can differ between states, so they are
            // rebuilt; other pages only need the refresh LookChanged already does.
            if (_page.Page == CharacterEditorPage.Body) BuildTiles();   // the body tiles track the editing figure
        }
    }

    public CharacterEditorPageItem SelectedPage
    {
        get => _page;
        set
        {
            if (value == null || !SetProperty(ref _page, value)) return;
            // The backing field is set directly and notified by hand so the rows are built once,
            // by BuildTiles, rather than once more from the Filter setter.
            _filter = "";                   // each page starts unfiltered
            OnPropertyChanged(nameof(Filter));
            BuildTiles();
        }
    }

    /// <summary>Filters the current page's tiles by caption.</summary>
    public string Filter
    {
        get => _filter;
        set { if (SetProperty(ref _filter, value ?? "")) BuildRows(); }
    }

    /// <summary>How many columns the tile grid shows.</summary>
    public int Columns
    {
        get => _columns;
        // A width below one is clamped to one, since Chunk needs a positive size.
        set { if (SetProperty(ref _columns, Math.Max(1, value))) BuildRows(); }
    }

    /// <summary>
    /// The look's three colours as the text boxes show and edit them; a "@color" entry is resolved through the theme.
    /// </summary>
    public string Skin { get => Look.Skin; set => SetColor(value, Look.Skin, (l, c) => l with { Skin = c }); }
    public string Clothes { get => Look.Clothes; set => SetColor(value, Look.Clothes, (l, c) => l with { Clothes = c }); }
    public string Ink { get => Look.Ink; set => SetColor(value, Look.Ink, (l, c) => l with { Ink = c }); }

    /// <summary>Opens the wizard on a given page.</summary>
    public void ShowPage(CharacterEditorPage page) => SelectedPage = Pages.First(p => p.Page == page);

    /// <summary>Picks a tile by its id - exactly clicking it in the grid (used where the grid sits hidden behind a dialog).</summary>
    public void Pick(string id) => _tiles.First(t => t.Id == id).PickCommand.Execute(null);

    /// <summary>The row holding the selected tile - the row a grid needs to be scrolled to on opening.</summary>
    public CharacterPickerRow? RowOfSelection => _rows.FirstOrDefault(r => r.Tiles.Any(t => t.IsSelected));

    // --- Tiles ---------------------------------------------------------------

    private void SetLook(CharacterLook look)
    {
        // Records (and their with-copies) compare by value, so re-picking the tile already in
        // force stores nothing and raises no change notifications.
        if (look == Look) return;
        // Edits to a named state go into a pending dictionary and never touch the element itself
        // until BuildCommand turns them into commands.
        if (IsNormal(_state)) _baseLook = look;
        else _stateLooks[_state] = look;
        LookChanged();
    }

    /// <summary>Applies a colour the way the text boxes do: a "@color" token is resolved through the theme first.</summary>
    private void SetColor(string value, string current, Func<CharacterLook, string, CharacterLook> with) =>
        SetLook(with(Look, OpenPeeps.SafeColor(value is { Length: > 0 } c && c[0] == '@' ? _theme.ResolveColor(c) : value, current)));

    private void Picked(CharacterPickerTile tile)
    {
        // Only a pick on the Character page while editing the normal look changes the preset; a
        // preset picked in another state only reshapes that state's look.
        if (_page.Page == CharacterEditorPage.Character && IsNormal(_state)) _preset = tile.Id;
        SetLook(tile.Apply(Look));
    }

    private void LookChanged()
    {
        OnPropertyChanged(nameof(Look));
        OnPropertyChanged(nameof(Skin));
        OnPropertyChanged(nameof(Clothes));
        OnPropertyChanged(nameof(Ink));
        RefreshAll();
    }

    private void RefreshAll()
    {
        var look = Look;
        foreach (var tile in _tiles)
        {
            var candidate = tile.Apply(look);
            tile.Look = candidate;
            // A tile counts as selected when applying it leaves the editing look unchanged, so
            // every tile that matches the current look is marked, not just the one last clicked.
            tile.IsSelected = candidate == look;
        }
        foreach (var page in Pages)
        {
            page.Look = look;
            page.Value = ValueOf(page.Page, look);
        }
    }

    private string ValueOf(CharacterEditorPage page, CharacterLook look) => page switch
    {
        CharacterEditorPage.Character => _library.Presets.FirstOrDefault(p => SameParts(p.Look, look))?.Name ?? "Custom",
        CharacterEditorPage.Figure => FigureName(OpenPeeps.FigureOf(look)),
        CharacterEditorPage.Head => Name(look.Head),
        CharacterEditorPage.Body => Name(look.Body),
        CharacterEditorPage.Expression => Name(look.Face),
        CharacterEditorPage.FacialHair => Name(look.FacialHair),
        _ => Name(look.Accessory)
    };

    /// <summary>The look's parts, colours aside - the Character page's "custom" test.</summary>
    private static bool SameParts(CharacterLook a, CharacterLook b) =>
        a with { Skin = b.Skin, Clothes = b.Clothes, Ink = b.Ink } == b;

    private static string FigureName(CharacterFigure f) => f switch
    {
        CharacterFigure.Standing => "Standing",
        CharacterFigure.Sitting => "Sitting",
        _ => "Bust"
    };

    private void BuildTiles()
    {
        var look = Look;
        _tiles = _page.Page switch
        {
            CharacterEditorPage.Character => _library.Presets.OrderBy(p => p.Figure).Select(p => Tile(
                    p.Id, p.Name, CharacterThumbnailCrop.Whole,
                    l => p.Look with { Skin = l.Skin, Clothes = l.Clothes, Ink = l.Ink },
                    group: FigureName(p.Figure)))
                .ToList(),
            CharacterEditorPage.Figure => Enum.GetValues<CharacterFigure>().Select(f => Tile(
                    f.ToString(), FigureName(f), CharacterThumbnailCrop.Whole,
                    l => _library.WithFigure(l, f)))
                .ToList(),
            CharacterEditorPage.Head => Parts(CharacterSlot.Head, optional: false),
            CharacterEditorPage.Body => _library.BodiesOf(OpenPeeps.FigureOf(look)).Select(p => Tile(
                    p.Id, p.Name, CharacterThumbnailCrop.Whole,
                    l => CharacterCommands.WithPart(l, CharacterSlot.Body, p.Id)))
                .ToList(),
            CharacterEditorPage.Expression => Parts(CharacterSlot.Face, optional: false),
            CharacterEditorPage.FacialHair => Parts(CharacterSlot.FacialHair, optional: true),
            _ => Parts(CharacterSlot.Accessory, optional: true)
        };
        OnPropertyChanged(nameof(Tiles));
        // Thumbnails and selection marks are recomputed for the new tiles before the rows are
        // built, so the grid never shows stale previews.
        RefreshAll();
        BuildRows();
    }

    /// <summary>A slot's parts, with a "None" tile first where the part is optional.</summary>
    private List<CharacterPickerTile> Parts(CharacterSlot slot, bool optional)
    {
        var tiles = new List<CharacterPickerTile>();
        // The None tile has a null id, which removes the part from its slot.
        if (optional) tiles.Add(Tile(null, "None", CharacterThumbnailCrop.Head, l => CharacterCommands.WithPart(l, slot, null)));
        tiles.AddRange(_library.PartsOf(slot).Select(p => Tile(
            p.Id, p.Name, CharacterThumbnailCrop.Head,
            l => CharacterCommands.WithPart(l, slot, p.Id))));
        return tiles;
    }

    /// <summary>
    /// Splits the current page's tiles into their rows: an optional header row per group and one row per
    /// <see cref="Columns"/> tiles, already filtered by <see cref="Filter"/>.
    /// </summary>
    private void BuildRows()
    {
        var shown = _filter.Length == 0
            ? _tiles
            : _tiles.Where(t => t.Caption.Contains(_filter, StringComparison.OrdinalIgnoreCase)).ToList();
        var rows = new List<CharacterPickerRow>();
        // GroupBy keeps groups in order of first appearance; tiles without a group form a single
        // group with no header row.
        foreach (var group in shown.GroupBy(t => t.Group))
        {
            if (group.Key is { } header) rows.Add(new CharacterPickerRow(header, Array.Empty<CharacterPickerTile>()));
            // Example: 12 tiles with Columns at 5 give rows of 5, 5 and 2.
            rows.AddRange(group.Chunk(_columns).Select(c => new CharacterPickerRow(null, c)));
        }
        Rows = rows;
    }

    private CharacterPickerTile Tile(string? id, string caption, CharacterThumbnailCrop crop,
        Func<CharacterLook, CharacterLook> apply, string? group = null) =>
        new(id, caption, group, crop, apply, Picked);

    /// <summary>The library's expressions as new named states on the element; existing names are left alone.</summary>
    private void AddExpressionStates()
    {
        foreach (var mood in _library.Expressions)
        {
            // Names are compared case-insensitively, matching the dictionary and States, so a
            // library mood whose name differs from an existing state only by case is skipped.
            if (States.Contains(mood.StateName, StringComparer.OrdinalIgnoreCase)) continue;
            States.Add(mood.StateName);
            _newStates.Add(mood.StateName);
            // A new mood state starts from the normal look as edited so far, with only the face
            // swapped, so later normal-look edits in this session are not carried into it.
            _stateLooks[mood.StateName] = _baseLook with { Face = mood.Face };
        }
        // CanAddExpressionStates depends on States, which the command cannot observe, so both the
        // property and the command's enabled state are raised here by hand.
        OnPropertyChanged(nameof(CanAddExpressionStates));
        AddExpressionStatesCommand.NotifyCanExecuteChanged();
    }

    private string Name(string? id) => _library.Find(id)?.Name ?? "None";

    // --- Apply ---------------------------------------------------------------

    /// <summary>The edits as one undoable command - the element's look or preset and its other states - or null if there's nothing to apply.</summary>
    public IModelCommand? BuildCommand()
    {
        var commands = new List<IModelCommand>();
        // SetBaseLook is expected to return null when the normal look needs no change; only a
        // non-null result is added.
        var look = CharacterCommands.SetBaseLook(_character, _baseLook, _library, "Edit Character");
        if (look != null) commands.Add(look);
        if (_preset != _character.Preset) commands.Add(SetPropertyCommand.Create(_character, nameof(_character.Preset), _preset, "Edit Character"));
        foreach (var (name, value) in _stateLooks)
        {
            // A state added by AddExpressionStates has no counterpart on the element yet, so it
            // becomes an AddState command rather than a property change.
            if (_newStates.Contains(name))
            {
                commands.Add(ModelCommands.AddState(_character, new ObjectState { Name = name, Character = value }));
            }
            else if (_character.FindState(name) is { } existing && existing.Character != value)
            {
                commands.Add(SetPropertyCommand.Create(existing, nameof(ObjectState.Character), value, "Edit Character"));
            }
        }
        // All edits share one composite command so a single undo reverts the look, the preset and
        // every state together; with no edits null is returned and Apply does nothing.
        return commands.Count == 0 ? null : new CompositeCommand("Edit Character", commands);
    }

    /// <summary>Applies the edits to a document as one undoable command; true if there was anything to apply.</summary>
    public bool Apply(DocumentViewModel doc)
    {
        var command = BuildCommand();
        if (command == null) return false;
        doc.Execute(command);
        return true;
    }
}
