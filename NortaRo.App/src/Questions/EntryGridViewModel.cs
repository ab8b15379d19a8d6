using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>View model for the answer entry grid in the form view.</summary>
public sealed partial class EntryGridViewModel : ObservableObject
{
    private readonly IEntryGridSource _source;
    private readonly Action<IModelCommand> _execute;

    public ObservableCollection<EntryRowViewModel> Rows { get; } = new();
    public ObservableCollection<BlankRowViewModel> Blanks { get; } = new();

    /// <summary>A key unique to this grid instance.</summary>
    public string GroupKey { get; } = "grid-" + Guid.NewGuid().ToString("N");

    public EntryGridViewModel(IEntryGridSource source, EntryGridOptions options, Action<IModelCommand> execute)
    {
        _source = source;
        _execute = execute;
        Options = options;
        Refresh();
    }

    public EntryGridOptions Options { get; }

    // ---------------------------------------------------------- presentation

    public event Action<EntryRowViewModel, int>? FocusRequested;

    public string Header1 => Options.Headers[0];
    public string Header2 => Options.Headers.Count > 1 ? Options.Headers[1] : string.Empty;
    public bool HasSecondColumn => Options.Headers.Count > 1;
    public bool HasMarker => Options.Marker != CorrectMarker.None;
    public bool IsRadio => Options.Marker == CorrectMarker.Radio;
    public bool IsCheck => Options.Marker == CorrectMarker.Check;
    public bool CanEditRows => !Options.FixedRows;
    /// <summary>
    /// With no rows at all the columns still show, so an empty grid keeps its full layout.
    /// </summary>
    public bool ShowFeedback => Options.ShowFeedback && (HasChoices || _source.Count == 0);
    public bool ShowPoints => Options.ShowPoints && (HasChoices || _source.Count == 0);
    public bool ShowPin => Options.ShowPin && (HasChoices || _source.Count == 0);
    public bool ShowBranch => Options.BranchOptions is not null && (HasChoices || _source.Count == 0);

    /// <summary>
    /// True if the first row carries a choice, which is what decides whether
    /// the Feedback and Pts columns have anything to show. A row that was
    /// never a choice, say a blank fill-in, keeps both columns empty.
    /// </summary>
    private bool HasChoices => _source.Count > 0 && _source.Choice(0) is not null;

    /// <summary>Rows plus the trailing placeholder blanks.</summary>
    public int TotalRows => Rows.Count + Blanks.Count;

    public void Refresh()
    {
        // The selection is kept by index, because Refresh rebuilds every row object and the old
        // row reference would no longer be in Rows.
        int? selected = SelectedRow?.Index;

        Rows.Clear();
        for (int i = 0; i < _source.Count; i++) Rows.Add(new EntryRowViewModel(this, i));

        Blanks.Clear();
        if (CanEditRows)
        {
            // Fill the grid up to six lines, always leaving at least one blank
            // line for a new answer.
            int spare = Math.Max(1, 6 - Rows.Count);
            for (int i = 0; i < spare; i++)
                Blanks.Add(new BlankRowViewModel(this, ChoiceLetters.For(Rows.Count + i), i == 0));
        }

        // An index that no longer exists after a removal or a reload leaves nothing selected.
        SelectedRow = selected is { } s && s < Rows.Count ? Rows[s] : null;
        OnPropertyChanged(nameof(TotalRows));
    }

    // ------------------------------------------------------------- editing

    internal IEntryGridSource Source => _source;

    internal void Execute(IModelCommand command) => _execute(command);

    /// <summary>Turns a placeholder entry into a real row and keeps typing there.</summary>
    public void AddFromPlaceholder(int column, string text)
    {
        // Empty text adds no row, so clearing a blank cell never inserts one.
        if (!CanEditRows || string.IsNullOrEmpty(text)) return;

        // The new row is appended at the end, so its index is the count taken before the insert.
        int index = _source.Count;
        Execute(_source.Insert(index, column, text));
        Refresh();
        // Refresh has replaced the row objects, so the new row is looked up again by index.
        SelectedRow = Rows[index];
        FocusRequested?.Invoke(Rows[index], column);
    }

    public void MoveRow(EntryRowViewModel row, int delta) => MoveRowTo(row, row.Index + delta);

    public void MoveRowTo(EntryRowViewModel row, int index)
    {
        // The target must be an existing row index different from the current one; moving past
        // either end is ignored.
        if (!CanEditRows || index < 0 || index >= Rows.Count || index == row.Index) return;
        Execute(_source.Move(row.Index, index));
        Refresh();
        SelectedRow = Rows[index];
        FocusRequested?.Invoke(Rows[index], 0);
    }

    public void DeleteRow(EntryRowViewModel row)
    {
        if (!CanEditRows) return;
        Execute(_source.Remove(row.Index));
        // The row above the removed one is selected, or the first row when row 0 is removed;
        // Math.Min keeps it in range once the list has shrunk.
        int keep = Math.Max(0, row.Index - 1);
        Refresh();
        SelectedRow = Rows.Count == 0 ? null : Rows[Math.Min(keep, Rows.Count - 1)];
        if (SelectedRow is not null) FocusRequested?.Invoke(SelectedRow, 0);
    }

    /// <summary>Re-reads the correct marker after the source changed it in bulk.</summary>
    internal void RefreshMarkers()
    {
        // Marking one row correct can change other rows, such as a radio mark moving away, so
        // every row raises the change.
        foreach (EntryRowViewModel row in Rows) row.RaiseCorrect();
    }

    [ObservableProperty]
    private EntryRowViewModel? _selectedRow;

    partial void OnSelectedRowChanged(EntryRowViewModel? oldValue, EntryRowViewModel? newValue)
    {
        oldValue?.RaiseSelected();
        newValue?.RaiseSelected();
    }
}

/// <summary>One existing row in the entry grid.</summary>
public sealed partial class EntryRowViewModel : ObservableObject
{
    internal EntryRowViewModel(EntryGridViewModel grid, int index)
    {
        Grid = grid;
        Index = index;
    }

    public EntryGridViewModel Grid { get; }
    public int Index { get; }

    public string Letter => ChoiceLetters.For(Index);

    /// <summary>Display name of a column, header plus letter.</summary>
    public string Name1 => Grid.Header1 + " " + Letter;
    public string Name2 => Grid.Header2 + " " + Letter;

    private QuizChoice? Choice => Grid.Source.Choice(Index);

    public string Text
    {
        get => Grid.Source.Text(Index, 0);
        set => SetCell(0, value);
    }

    public string Text2
    {
        get => Grid.HasSecondColumn ? Grid.Source.Text(Index, 1) : string.Empty;
        set => SetCell(1, value);
    }

    private void SetCell(int column, string value)
    {
        // Unchanged text issues no command, so binding round trips add no undo steps.
        if (Grid.Source.Text(Index, column) == value) return;
        Grid.Execute(Grid.Source.SetText(Index, column, value));
        OnPropertyChanged(column == 0 ? nameof(Text) : nameof(Text2));
    }

    public bool IsCorrect
    {
        get => Grid.Source.IsCorrect(Index);
        set
        {
            if (value == IsCorrect) return;
            // A radio mark cannot be cleared directly; checking another row
            // moves it instead.
            if (!value && Grid.IsRadio) return;
            IModelCommand? command = Grid.Source.SetCorrect(Index, value);
            // A null command means the source refused the change, and nothing is executed or
            // refreshed.
            if (command is null) return;
            Grid.Execute(command);
            Grid.RefreshMarkers();
        }
    }

    public string Feedback
    {
        get => Choice?.Feedback ?? string.Empty;
        set
        {
            if (Choice is not { } choice) return;
            string current = choice.Feedback ?? string.Empty;
            // Null feedback and empty feedback count as the same value, and empty text is stored
            // as null.
            if (current == value) return;
            Grid.Execute(SetPropertyCommand.Create(choice, nameof(QuizChoice.Feedback),
                value.Length == 0 ? null : value, "Edit choice feedback"));
        }
    }

    public double Points
    {
        get => Choice?.Points ?? 0;
        set
        {
            if (Choice is not { } choice || choice.Points.Equals(value)) return;
            Grid.Execute(SetPropertyCommand.Create(choice, nameof(QuizChoice.Points), value,
                "Edit choice points"));
        }
    }

    public BranchOption? Branch
    {
        get
        {
            var options = Grid.Options.BranchOptions;
            if (options is null) return null;
            // Match by value, falling back to the first option when no
            // option matches the choice's target.
            return options.FirstOrDefault(o => o.Value == Choice?.GoTo) ?? options[0];
        }
        set
        {
            if (value is null || Choice is not { } choice || choice.GoTo == value.Value) return;
            Grid.Execute(SetPropertyCommand.Create(choice, nameof(QuizChoice.GoTo), value.Value,
                "Branch choice"));
            // Raised by hand because the getter can fall back to the first option, which differs
            // from the value just set.
            OnPropertyChanged();
        }
    }

    public bool IsPinned
    {
        get => Choice?.Anchored == true;
        set
        {
            if (Choice is not { } choice || choice.Anchored == value) return;
            Grid.Execute(SetPropertyCommand.Create(choice, nameof(QuizChoice.Anchored), value,
                value ? "Pin choice" : "Unpin choice"));
            OnPropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => ReferenceEquals(Grid.SelectedRow, this);
        // Setting false is ignored; a row is only deselected when another one is selected.
        set { if (value) Grid.SelectedRow = this; }
    }

    internal void RaiseCorrect() => OnPropertyChanged(nameof(IsCorrect));
    internal void RaiseSelected() => OnPropertyChanged(nameof(IsSelected));

    [RelayCommand] private void MoveUp() => Grid.MoveRow(this, -1);
    [RelayCommand] private void MoveDown() => Grid.MoveRow(this, 1);
    [RelayCommand] private void Delete() => Grid.DeleteRow(this);
    [RelayCommand] private void TogglePin() => IsPinned = !IsPinned;
}

/// <summary>
/// A prompt row that becomes a real entry when it is typed into. It keeps no
/// state of its own, so filling one in simply adds a row and the grid is
/// rebuilt around it.
/// </summary>
public sealed class BlankRowViewModel
{
    public BlankRowViewModel(EntryGridViewModel grid, string letter, bool isPlaceholder)
    {
        Grid = grid;
        Letter = letter;
        IsPlaceholder = isPlaceholder;
    }

    public EntryGridViewModel Grid { get; }
    public string Letter { get; }
    public bool IsPlaceholder { get; }

    /// <summary>The hint is shown once, on the first blank row after the last entry.</summary>
    public string Hint => IsPlaceholder ? Grid.Options.Placeholder : string.Empty;

    public string Text
    {
        // Always empty, so the blank stays blank and the typed text ends up in the new row.
        get => string.Empty;
        set => Grid.AddFromPlaceholder(0, value);
    }

    public string Text2
    {
        get => string.Empty;
        set => Grid.AddFromPlaceholder(1, value);
    }
}
