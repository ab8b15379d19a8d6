using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Localization;

namespace NortaRo.App.ViewModels;

/// <summary>
/// One translatable message: a view over a translation row.
/// </summary>
public sealed class TranslationRowViewModel : ObservableObject
{
    private readonly TranslationViewModel _owner;
    private TranslationRow _row;

    internal TranslationRowViewModel(TranslationViewModel owner, TranslationRow row)
    {
        _owner = owner;
        _row = row;
    }

    public string Key => _row.Key;

    public string Context => _row.Context;

    public string Kind => _row.Kind.ToString();

    /// <summary>
    /// Shown in token form, matching what the Target setter receives back.
    /// </summary>
    public string Source => InlineMarkup.ToTokens(_row.Source);

    public bool IsOutdated => _row.IsOutdated;

    /// <summary>Workflow state as the editor shows it: Outdated shadows the stored state.</summary>
    public string StatusText =>
        IsOutdated ? "Outdated" : _row.IsMissing ? "Missing" : _row.State.ToString();

    public string Target
    {
        get => InlineMarkup.ToTokens(_row.Target);
        set
        {
            // Token text coming back from the grid: an identity edit is ignored.
            if (value == Target)
            {
                return;
            }

            _owner.Edit(this, value);
        }
    }

    /// <summary>Translator note for this message's key.</summary>
    public string Note
    {
        // The note is owned by the editor and keyed by Key, so rows sharing a key show the same
        // note; refresh goes through NotifyNote.
        get => _owner.NoteOf(Key);
        set
        {
            // An unchanged note (after trimming) is not passed on.
            if ((value ?? string.Empty).Trim() != Note)
            {
                _owner.SetNote(this, value);
            }
        }
    }

    /// <summary>Refreshes the Note binding.</summary>
    internal void NotifyNote()
    {
        OnPropertyChanged(nameof(Note));
    }

    /// <summary>
    /// The stored workflow state as a two-way-bindable combo source.
    /// <see cref="StatusText"/> shows Outdated while stale, whatever the stored state.
    /// </summary>
    public TranslationState State
    {
        get => _row.State;
        set
        {
            // The setter only forwards to the owner; the row changes when the owner calls Update
            // with a new row.
            if (value != _row.State)
            {
                _owner.ChangeState(this, value);
            }
        }
    }

    internal void Update(TranslationRow row)
    {
        _row = row;
        // An empty property name raises change for every property at once, so all bindings re-read
        // the new row, including Note.
        OnPropertyChanged(string.Empty);
    }
}
