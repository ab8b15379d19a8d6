using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// Everything the playback dock tab binds to for one media asset: the trim points, the fades
/// and the cue-point list. Every change goes through the document's undo stack.
/// </summary>
public sealed partial class MediaPlaybackViewModel : ObservableObject, IDisposable
{
    private const double Epsilon = 1e-6;

    private readonly ProjectDocument _doc;
    private readonly Func<double> _position;
    private readonly Action<double> _seek;
    private readonly Func<double> _duration;
    private readonly Func<bool> _timesUnchanged;
    private readonly IDialogService? _dialogs;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteMarkerCommand), nameof(GoToMarkerCommand), nameof(RenameMarkerCommand))]
    private CuePoint? _selectedMarker;

    public MediaPlaybackViewModel(
        ProjectDocument doc,
        MediaObject media,
        Func<double> position,
        Action<double> seek,
        Func<double> duration,
        Func<bool> timesUnchanged,
        IDialogService? dialogs = null,
        MediaFileToolsViewModel? fileTools = null)
    {
        _doc = doc;
        Media = media;
        _position = position;
        _seek = seek;
        _duration = duration;
        _timesUnchanged = timesUnchanged;
        _dialogs = dialogs;
        FileTools = fileTools;

        // Undo/Redo changes the markers without telling us — forget a selection that no
        // longer exists instead of pointing at a deleted cue point.
        _doc.Undo.Changed += OnUndoChanged;
        media.PropertyChanged += OnMediaChanged;
    }

    public MediaObject Media { get; }

    public MediaFileToolsViewModel? FileTools { get; }

    /// <summary>The media's cue points.</summary>
    public ObservableCollection<CuePoint> Markers => Media.CuePoints;

    /// <summary>Whether the trim and the cue points may be edited right now.</summary>
    public bool CanEditTimes => _timesUnchanged();

    /// <summary>Cue points to draw on the trim ruler; <see langword="null"/> while the times
    /// cannot be edited.</summary>
    public IEnumerable<CuePoint>? StripMarkers => CanEditTimes ? Markers : null;

    /// <summary>Why the trim points are not editable; empty while they are.</summary>
    public string TimesHint => CanEditTimes
        ? string.Empty
        : "Apply your cuts and speed change first; then start, end and cue points can be set on the new file.";

    public double TrimStart => Media.TrimStart;

    /// <summary>The end actually played: resolved against the length when it is known,
    /// otherwise the stored end, or the start when there is none.</summary>
    public double EffectiveEnd => Length is { } length
        ? MediaTrim.Resolve(Media.TrimStart, Media.TrimEnd, length).Item2
        : Media.TrimEnd ?? Media.TrimStart;

    public double PlayedLength => Math.Max(0, EffectiveEnd - Media.TrimStart);

    public double FadeIn
    {
        get => Media.FadeIn;
        set => SetFade(nameof(Media.FadeIn), value, "Set Fade In");
    }

    public double FadeOut
    {
        get => Media.FadeOut;
        set => SetFade(nameof(Media.FadeOut), value, "Set Fade Out");
    }

    /// <summary>The media's length in seconds — null while it is not known.</summary>
    private double? Length => _duration() > 0 ? _duration() : null;

    /// <summary>Re-reads the effective times and the hint, and whether the trim and cue
    /// commands are enabled.</summary>
    public void Refresh()
    {
        // Passing a null property name refreshes every time-derived property at once.
        OnMediaChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
        OnPropertyChanged(nameof(CanEditTimes));
        OnPropertyChanged(nameof(StripMarkers));
        OnPropertyChanged(nameof(TimesHint));
        SetStartAtPlayheadCommand.NotifyCanExecuteChanged();
        SetEndAtPlayheadCommand.NotifyCanExecuteChanged();
        AddCueAtPlayheadCommand.NotifyCanExecuteChanged();
        ResetTrimCommand.NotifyCanExecuteChanged();
    }

    private void OnMediaChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(TrimStart));
        OnPropertyChanged(nameof(EffectiveEnd));
        OnPropertyChanged(nameof(PlayedLength));
        OnPropertyChanged(nameof(FadeIn));
        OnPropertyChanged(nameof(FadeOut));
    }

    private void OnUndoChanged(object? sender, UndoChangedEventArgs e)
    {
        // A selection that is no longer in the list after an undo or redo is dropped.
        if (SelectedMarker is { } selected && !Media.CuePoints.Contains(selected))
        {
            SelectedMarker = null;
        }
    }

    /// <summary>
    /// Sets the trim as one undo step. An end at or past the known length, or no end at all,
    /// is stored as null ("until the end").
    /// </summary>
    public void ApplyTrim(double start, double? end)
    {
        var (s, e) = MediaTrim.Resolve(start, end, Length);
        // An end is kept only when one was asked for and it lies before the known length; e.g.
        // length 120 and a resolved end of 119.9999995 counts as the end and is stored as null.
        var storedEnd = end is { } requested && (Length is not { } length || e < length - Epsilon)
            ? e
            : (double?)null;
        // Comparing the resolved start and the stored end keeps a no-op trim from pushing an empty
        // undo step.
        if (Math.Abs(s - Media.TrimStart) < Epsilon
            && storedEnd == Media.TrimEnd)
        {
            return;
        }

        // Start and end go in as one step, so a single Undo restores both together.
        _doc.Undo.ExecuteAll("Trim Media",
        [
            SetPropertyCommand.Create(Media, nameof(MediaObject.TrimStart), s),
            // null = the whole remainder.
            SetPropertyCommand.Create(Media, nameof(MediaObject.TrimEnd), storedEnd),
        ]);
    }

    [RelayCommand(CanExecute = nameof(CanEditTimes))]
    private void SetStartAtPlayhead() => ApplyTrim(_position(), Media.TrimEnd);

    [RelayCommand(CanExecute = nameof(CanEditTimes))]
    private void SetEndAtPlayhead() => ApplyTrim(Media.TrimStart, _position());

    [RelayCommand(CanExecute = nameof(CanEditTimes))]
    private void ResetTrim() => ApplyTrim(0, null);

    /// <summary>
    /// Fades are clamped to the played part once the length is known. A fade of 0 is a real
    /// value ("no fade").
    /// </summary>
    private void SetFade(string property, double seconds, string description)
    {
        // While the length is unknown there is no played range to clamp against, so only negatives
        // are cut off.
        var max = Length is { } ? PlayedLength : double.MaxValue;
        var clamped = Math.Clamp(seconds, 0, max);
        var current = property == nameof(MediaObject.FadeIn) ? Media.FadeIn : Media.FadeOut;
        // A clamped value equal to the current one adds no undo step, e.g. typing 50 twice on a
        // 10-second range.
        if (Math.Abs(clamped - current) < Epsilon)
        {
            return;
        }

        _doc.Undo.Execute(SetPropertyCommand.Create(Media, property, clamped, description));
    }

    [RelayCommand(CanExecute = nameof(CanEditTimes))]
    private void AddCueAtPlayhead()
    {
        // The default name counts the existing cue points, so after a deletion it can repeat a
        // name already in the list.
        var defaultName = string.Create(CultureInfo.InvariantCulture, $"Cue {Media.CuePoints.Count + 1}");
        if (_dialogs != null)
        {
            var entered = _dialogs.Prompt(
                "Name of the cue point (triggers can react when it is reached):",
                defaultName,
                "Add Cue Point");
            // A null answer means the prompt was cancelled and nothing is added; a blank answer
            // keeps the default name.
            if (entered == null)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(entered))
            {
                defaultName = entered.Trim();
            }
        }
        // Times are rounded to hundredths so that a cue lands on the same value the ruler shows.
        var cue = new CuePoint { Name = defaultName, Time = Math.Round(_position(), 2) };
        _doc.Undo.Execute(new InsertItemCommand<CuePoint>(Media.CuePoints, cue, -1, "Add Cue Point"));
        // The new cue is selected only after the insert, so the delete, jump and rename commands
        // re-evaluate against a cue that is already in the list.
        SelectedMarker = cue;
    }

    [RelayCommand(CanExecute = nameof(HasMarker))]
    private void DeleteMarker()
    {
        if (SelectedMarker is not { } cue)
        {
            return;
        }

        // The delete goes through the integrity commands rather than a plain remove, with the
        // project passed in alongside the media.
        _doc.Undo.Execute(IntegrityCommands.DeleteMediaCuePoint(_doc.Project, Media, cue));
        // The selection is cleared because the cue is gone; OnUndoChanged also clears it if an
        // undo or redo removes it later.
        SelectedMarker = null;
    }

    [RelayCommand(CanExecute = nameof(HasMarker))]
    private void GoToMarker()
    {
        if (SelectedMarker is { } cue)
        {
            _seek(cue.Time);
        }
    }

    /// <summary>Asks for a new name of the selected cue point; cancelling or having no dialog
    /// service keeps the name.</summary>
    [RelayCommand(CanExecute = nameof(HasMarker))]
    private void RenameMarker()
    {
        if (SelectedMarker is not { } cue)
        {
            return;
        }
        // Without a dialog service the prompt yields null, so the rename ends here.
        if (_dialogs?.Prompt("Name of the cue point:", cue.Name, "Rename Cue Point") is not { } name)
        {
            return;
        }

        RenameMarker(cue, name);
    }

    private bool HasMarker() => SelectedMarker is not null;

    public void RenameMarker(CuePoint cue, string name)
    {
        // A blank name or an unchanged name adds no undo step.
        if (string.IsNullOrWhiteSpace(name) || name == cue.Name)
        {
            return;
        }

        _doc.Undo.Execute(SetPropertyCommand.Create(cue, nameof(CuePoint.Name), name.Trim(), "Rename Cue Point"));
    }

    /// <summary>Moves a cue point, clamped to the media's length when it is known. Does nothing
    /// while the times cannot be edited.</summary>
    public void MoveMarker(CuePoint cue, double time)
    {
        if (!CanEditTimes)
        {
            return;
        }

        // While the length is unknown the upper bound is the time itself, so only negative times
        // are clamped.
        var end = Length ?? Math.Max(0, time);
        _doc.Undo.Execute(SetPropertyCommand.Create(cue, nameof(CuePoint.Time), Math.Clamp(Math.Round(time, 2), 0, end), "Move Cue Point"));
    }

    /// <summary>
    /// The handlers are removed here because the document and the media hold references back to
    /// this view model.
    /// </summary>
    public void Dispose()
    {
        _doc.Undo.Changed -= OnUndoChanged;
        Media.PropertyChanged -= OnMediaChanged;
    }
}
