using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// Editing one row: its text, and whether it is the <b>default</b> (the row shown selected
/// when the drop-down appears). At most one row is the default.
/// </summary>
public sealed class ListItemRow : ObservableObject
{
    private readonly ListItemsEditorViewModel _owner;
    private string _text;
    private bool _isDefault;

    internal ListItemRow(ListItemsEditorViewModel owner, string text)
    {
        _owner = owner;
        _text = text;
    }

    public string Text
    {
        get => _text;
        set
        {
            // Null is stored as empty so Trim and Length never meet null; an unchanged value
            // raises nothing and skips revalidation.
            if (SetProperty(ref _text, value ?? string.Empty))
                _owner.RowChanged(this);
        }
    }

    public bool IsDefault
    {
        get => _isDefault;
        set
        {
            // Only a real change reaches the owner, which clears the other rows when this one
            // turns on.
            if (SetProperty(ref _isDefault, value))
                _owner.DefaultChanged(this);
        }
    }

    /// <summary>Marks the default without running <see cref="ListItemsEditorViewModel.DefaultChanged"/>
    /// (the sync that keeps at most one default row).</summary>
    internal void SetDefaultSilently(bool value) => SetProperty(ref _isDefault, value);

    /// <summary>The row's place in the list — a row's menu position is simply its order.</summary>
    public int Number => _owner.Rows.IndexOf(this) + 1;

    /// <summary>What this row becomes in the saved menu: its position when the drop-down writes
    /// numbers, otherwise its trimmed text.</summary>
    public string Value => _owner.Writes == DropdownWrites.Position
        ? Number.ToString(System.Globalization.CultureInfo.InvariantCulture)
        : Text.Trim();

    public bool HasProblem => Problem.Length > 0;
    public string Problem { get; private set; } = string.Empty;

    internal void SetProblem(string problem)
    {
        // Skips change events when validation gives the same message again, which happens on every
        // revalidation.
        if (Problem == problem) return;
        Problem = problem;
        OnPropertyChanged(nameof(Problem));
        OnPropertyChanged(nameof(HasProblem));
    }

    internal void RefreshPosition()
    {
        OnPropertyChanged(nameof(Number));
        OnPropertyChanged(nameof(Value));
    }
}

/// <summary>
/// The <b>List Items</b> dialog: a list with Add, Edit, Delete and move ▲/▼, each row able to be
/// marked as the default. Validity is the shared <see cref="ListItemsEdit.Validate"/>:
/// any problem disables OK with the reason shown. Committing replaces the items with one
/// undoable command.
/// </summary>
public sealed partial class ListItemsEditorViewModel : ObservableObject
{
    private ListItemRow? _selected;
    /// <summary>
    /// Guards DefaultChanged against re-entry while it clears the other rows.
    /// </summary>
    private bool _syncingDefault;

    public ListItemsEditorViewModel(DropdownObject dropdown, Slide? slide = null)
    {
        Dropdown = dropdown;
        Writes = dropdown.Writes;
        ReadOnlyReason = Core.Interactions.ListItemsEdit.ReadOnlyReason(slide, dropdown);
        foreach (var item in dropdown.Items)
            Rows.Add(new ListItemRow(this, item));
        // An out-of-range or negative stored index leaves no row as default; silent marking avoids
        // the sync before the rows are hooked up.
        if (dropdown.SelectedIndex is >= 0 && dropdown.SelectedIndex < Rows.Count)
            Rows[dropdown.SelectedIndex].SetDefaultSilently(true);
        // Hooked after the initial rows are added, so filling the list does not run this per row.
        Rows.CollectionChanged += (_, _) =>
        {
            // A moved or removed row must report its new place.
            foreach (var row in Rows) row.RefreshPosition();
            // Validation problems are tied to row indexes, so any insert, move or removal must
            // revalidate.
            Validate();
        };
        Selected = Rows.FirstOrDefault();
        Validate();
    }

    /// <summary>The Drop-down being edited.</summary>
    public DropdownObject Dropdown { get; }

    /// <summary>How a selection is written, taken from the drop-down.</summary>
    public DropdownWrites Writes { get; }

    /// <summary>The "why you can't edit these" label, null when editing is allowed. Locked means no
    /// Add and no Edit: <see cref="Apply"/> would skip the change, so the buttons must not
    /// offer it.</summary>
    public string? ReadOnlyReason { get; }

    /// <summary>Whether the rows may be edited.</summary>
    public bool CanEdit => ReadOnlyReason is null;

    public ObservableCollection<ListItemRow> Rows { get; } = new();

    [ObservableProperty] private bool _isValid;
    [ObservableProperty] private string _problemText = string.Empty;

    public ListItemRow? Selected
    {
        get => _selected;
        set
        {
            if (!SetProperty(ref _selected, value)) return;
            DeleteCommand.NotifyCanExecuteChanged();
            MoveUpCommand.NotifyCanExecuteChanged();
            MoveDownCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>Raised after an <see cref="AddCommand"/> or <see cref="EditCommand"/> so the view
    /// can put the row's text into editing.</summary>
    public event EventHandler<ListItemRow>? EditRequested;

    [RelayCommand(CanExecute = nameof(CanEdit))]
    public void Add()
    {
        // Starts at count+1 and skips names already used (trimmed, any case); with "Option 3"
        // among two rows the new row becomes "Option 4".
        int n = Rows.Count + 1;
        var taken = new HashSet<string>(Rows.Select(r => r.Text.Trim()), StringComparer.OrdinalIgnoreCase);
        while (taken.Contains($"Option {n}")) n++;
        var row = new ListItemRow(this, $"Option {n}");
        // Inserts right after the selection, or appends when nothing is selected.
        int at = Selected is null ? Rows.Count : Rows.IndexOf(Selected) + 1;
        Rows.Insert(at, row);
        Selected = row;
        EditRequested?.Invoke(this, row);
    }

    /// <summary>Requests editing of the selected row's text. On a locked dropdown the command's
    /// guard makes it a no-op, so nothing <see cref="Apply"/> would skip can be edited.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    public void Edit()
    {
        if (Selected is { } row) EditRequested?.Invoke(this, row);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    public void Delete()
    {
        if (Selected is not { } row) return;
        int at = Rows.IndexOf(row);
        Rows.RemoveAt(at);
        // Selects the row that took the deleted one's place, or the new last row when the last was
        // deleted; an empty list leaves no selection.
        Selected = Rows.Count == 0 ? null : Rows[Math.Min(at, Rows.Count - 1)];
    }

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    public void MoveUp() => Move(-1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    public void MoveDown() => Move(1);

    /// <summary>
    /// <b>Paste</b> inserts the text's parsed lines as new rows — right after the selection, or at
    /// the end with nothing selected. A paste into a locked dropdown inserts nothing. Returns how
    /// many rows were added.
    /// </summary>
    public int PasteLines(string text)
    {
        if (!CanEdit) return 0;
        // A parse that yields no lines inserts nothing and keeps the selection.
        var lines = Core.Interactions.ListItemsEdit.ParseLines(text); int at =
            Selected is null ? Rows.Count : Rows.IndexOf(Selected) + 1;
        ListItemRow? last = null;
        foreach (var line in lines)
            Rows.Insert(at++, last = new ListItemRow(this, line));
        if (last is not null) Selected = last;
        // This is the parsed line count, which equals the rows inserted.
        return lines.Count;
    }
    /// <summary>
    /// Delete and both moves also require editing to be allowed.
    /// </summary>
    private bool HasSelection() => CanEdit && Selected is not null;
    private bool CanMoveUp() => HasSelection() && Rows.IndexOf(Selected!) > 0;
    private bool CanMoveDown() => HasSelection() && Rows.IndexOf(Selected!) < Rows.Count - 1;

    private void Move(int delta)
    {
        if (Selected is not { } row) return;
        int from = Rows.IndexOf(row), to = from + delta;
        // Out-of-range moves are ignored even if the command is invoked directly.
        if (to < 0 || to >= Rows.Count) return;
        Rows.Move(from, to);
        // Selection is reassigned to the same row, which raises nothing, so the move commands are
        // refreshed explicitly below.
        Selected = row;
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
    }

    /// <summary>A row's text changed.</summary>
    internal void RowChanged(ListItemRow row)
    {
        // Value depends on Text, so it is re-raised along with Number.
        row.RefreshPosition();
        Validate();
    }

    /// <summary>A row's default toggle changed: keep at most one default row.</summary>
    internal void DefaultChanged(ListItemRow row)
    {
        // Turning a row off never clears the others; a list may end with no default.
        if (_syncingDefault || !row.IsDefault) return;
        _syncingDefault = true;
        try
        {
            foreach (var other in Rows.Where(r => r != row)) other.SetDefaultSilently(false);
        }
        finally { _syncingDefault = false; }
    }

    /// <summary>The default row as an index into the rows, or −1 for none.</summary>
    public int StartIndex => Rows.ToList().FindIndex(r => r.IsDefault);

    public void Validate()
    {
        var problems = Core.Interactions.ListItemsEdit.Validate(Rows.Select(r => r.Text).ToList());
        for (int i = 0; i < Rows.Count; i++)
            Rows[i].SetProblem(problems.FirstOrDefault(p => p.Row == i)?.Message ?? string.Empty);
        ProblemText = string.Join(Environment.NewLine, problems.Select(p => p.Message));
        IsValid = problems.Count == 0;
    }

    /// <summary>Whether committing would change the drop-down at all.</summary>
    public bool IsChanged =>
        !Rows.Select(r => r.Text.Trim()).SequenceEqual(Dropdown.Items, StringComparer.Ordinal)
        || StartIndex != (Dropdown.SelectedIndex < Dropdown.Items.Count ? Dropdown.SelectedIndex : -1);

    /// <summary>
    /// Applies the edit through <see cref="ListItemsEdit.Apply"/> as one undoable command.
    /// Returns false when the rows are invalid or editing is locked.
    /// </summary>
    public bool Apply(DocumentViewModel doc)
    {
        Validate();
        // Validates first so a stale IsValid can't let invalid rows through.
        if (!IsValid || !CanEdit) return false;
        var command = Core.Interactions.ListItemsEdit.Apply(
            Dropdown, Rows.Select(r => r.Text).ToList(), StartIndex, "Edit List Items");
        // A null command means no change; that still returns true so the dialog can close.
        if (command is not null) doc.Execute(command);
        return true;
    }
}
