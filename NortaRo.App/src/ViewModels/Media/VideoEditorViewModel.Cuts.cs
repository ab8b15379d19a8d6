using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// The pauses that were long enough to find and the stretches the picture sat still, and leaving
/// one alone when it is wanted after all.
///
/// Finding either one means reading what FFmpeg has to say about the file, which takes a while on
/// a long video, so the results are worked out once and only redone when what was asked for
/// changes - how long a pause has to be at the least, or how still is still.
/// </summary>
public sealed partial class VideoEditorViewModel
{
    // -------------------------------------------------------------------------------------------
    // Cuts with a transition of their own.
    // -------------------------------------------------------------------------------------------

    /// <summary>One note per cut that still has a choice of its own, at its place in the source.</summary>
    public IReadOnlyList<(double SourceTime, string Note)> CutNotes
    {
        get
        {
            var notes = new List<(double SourceTime, string Note)>();
            notes.AddRange(
                from c in Spec.CutTransitions
                where CutStillThere(c)
                select (c.SourceTime, NoteOf(c)));
            return new ReadOnlyCollection<(double, string)>(notes);
        }
    }

    /// <summary>What is worth saying beside the line of a cut with its own transition, or nothing
    /// when it has nothing of its own.</summary>
    private static string NoteOf(CutTransitionAt c)
    {
        var label = c.Kind is null
            ? string.Empty
            : CutChoices.First(x => x.Kind == c.Kind).Label;
        if (c.Seconds is not { } seconds)
        {
            return label;
        }

        // Written in the user's own culture, so 1.5 may show as "1,5 s".
        var length = string.Create(CultureInfo.CurrentCulture, $"{seconds:0.##} s");
        // A choice with only a length shows the length alone, with no label before it.
        return label.Length == 0 ? length : $"{label} {length}";
    }

    /// <summary>Whether a recorded choice still belongs to a cut in the edit: a choice whose cut is
    /// gone is kept unseen, and counts again if that cut comes back.</summary>
    private bool CutStillThere(CutTransitionAt c)
    {
        var pieces = Spec.Cuts.Pieces;
        // Cut numbers start at 1, since piece 0 has no cut in front of it.
        for (var cut = 1; cut < pieces.Count; cut++)
        {
            if (!VideoEditArgs.IsCut(pieces, cut))
            {
                continue;
            }

            var (time, order) = VideoEditArgs.CutKey(pieces, cut);
            // The same tolerance as WithChoice, so a choice counts here exactly when it would be
            // replaced there.
            if (order == c.Order && Math.Abs(time - c.SourceTime) < 1e-6)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The key a kept pause or still part is remembered by: its start rounded to a
    /// millisecond.</summary>
    private static long KeepKey(double start) => (long)Math.Round(start * 1000);

    /// <summary>The pauses that would be cut away, with the ones the user doesn't want cut taken
    /// back out.</summary>
    private IReadOnlyList<SilenceRange> PausesToCut(IReadOnlyList<SilenceRange> found)
    {
        var cut = new List<SilenceRange>();
        // Pauses and stills share one kept set, and a new scan of either empties it.
        cut.AddRange(from s in found where !_kept.Contains(KeepKey(s.Start)) select s);
        return new ReadOnlyCollection<SilenceRange>(cut);
    }

    /// <summary>The stills that get played quicker, with the ones kept at normal speed taken
    /// back out.</summary>
    private IReadOnlyList<(double Start, double End)> StillsToSpeedUp(
        IReadOnlyList<(double Start, double End)> found)
    {
        var speeded = new List<(double Start, double End)>();
        speeded.AddRange(from s in found where !_kept.Contains(KeepKey(s.Start)) select s);
        return new ReadOnlyCollection<(double Start, double End)>(speeded);
    }

    /// <summary>Whether there is a run of pauses or stills at this moment of the source.</summary>
    public bool IsMarkedAt(double sourceTime) =>
        FoundRanges.Any(r => sourceTime >= r.Start && sourceTime <= r.End);

    /// <summary>Lets the run at this moment stay as it is, where there is one.</summary>
    public bool KeepMarkAt(double sourceTime)
    {
        if (!IsMarkedAt(sourceTime))
        {
            return false;
        }

        var cuts = _history.Current.Cuts;
        // Each pause is tried on its own, so only the one under this moment is kept rather than
        // every pause in a joined run.
        if (Marking == MarkKind.Pauses && _pauseScan is (var longest, _, var found))
        {
            foreach (var silence in PausesToCut(found))
            {
                var range = new[] { silence };
                // Goes by the marked range after the edit's cuts are applied, since that is what
                // the user pointed at, not the raw scan.
                if (Pauses.Marked(cuts, range, _sourceLength, longest).Any(
                        r => sourceTime >= r.Start && sourceTime <= r.End))
                {
                    _kept.Add(KeepKey(silence.Start));
                    break;
                }
            }
        }
        else if (Marking == MarkKind.Stills && _stillScan is (_, _, var stills))
        {
            foreach (var still in StillsToSpeedUp(stills))
            {
                var range = new[] { (still.Start, still.End) };
                // The 0.5 here has to match the one in RefreshMarks, or the range tried would not
                // be the one drawn.
                if (StillParts.Marked(cuts, range, 0.5).Any(
                        r => sourceTime >= r.Start && sourceTime <= r.End))
                {
                    _kept.Add(KeepKey(still.Start));
                    break;
                }
            }
        }

        // The count below is read after the refresh, so it leaves out the part just kept.
        RefreshMarks();
        var what = Marking == MarkKind.Pauses ? "pause" : "still part";
        Status = $"This {what} stays as it is; {FoundRanges.Count} {what}{(FoundRanges.Count == 1 ? " is" : "s are")} still marked.";
        return true;
    }

    /// <summary>What the marks show: a pause or a still part. Null while nothing is being looked
    /// at.</summary>
    public string FoundLabel => Marking switch
    {
        MarkKind.Pauses => "Pause",
        MarkKind.Stills => "Still",
        _ => null,
    };

    /// <summary>Finds the pauses (or uses the ones found before) and marks the ones still to be
    /// cut.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ShowPauses()
    {
        _playback.Pause();
        var found = await ScanPausesAsync();
        if (found is null)
        {
            return;
        }

        var cuts = PausesToCut(found);
        // Marking goes back to None when nothing is left, so an empty set of marks never stays on.
        Marking = cuts.Count > 0 ? MarkKind.Pauses : MarkKind.None;
        RefreshMarks();
        Status = cuts.Count > 0
            ? (cuts.Count == 1 ? "One pause is still marked." : $"{cuts.Count} pauses are still marked.")
            : (found.Count > 0
                ? "All the pauses are kept. Put one back by choosing Keep this."
                : "There are no pauses long enough to cut.");
    }

    /// <summary>Finds the still parts (or uses the ones found before) and marks the ones still to
    /// be sped up.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task ShowStillParts()
    {
        _playback.Pause();
        var found = await ScanStillsAsync();
        if (found is null)
        {
            return;
        }

        var cuts = StillsToSpeedUp(found);
        Marking = cuts.Count > 0 ? MarkKind.Stills : MarkKind.None;
        RefreshMarks();
        Status = cuts.Count > 0
            ? (cuts.Count == 1 ? "One still part is still marked." : $"{cuts.Count} still parts are still marked.")
            : (found.Count > 0
                ? "All the still parts are kept as they are. Mark one again by choosing Play this quicker."
                : "There are no still parts to speed up.");
    }

    [RelayCommand]
    private void HideMarks()
    {
        Marking = MarkKind.None;
        // Hiding the marks also forgets which ones were kept, so the next showing marks every one
        // again.
        _kept.Clear();
        RefreshMarks();
    }

    /// <summary>How long still counts, with what was asked for checked: two seconds when it is not
    /// a number, at least a second and a half, and no more than <see cref="MaxFreezeSeconds"/>.</summary>
    private double StillMinSecondsValue =>
        Math.Clamp(double.IsFinite(StillMinSeconds) ? StillMinSeconds : 2,
            1.5, MaxFreezeSeconds);

    /// <summary>The pauses that are long enough, read from the sound by FFmpeg, or the ones read
    /// before with the kept ones taken out.</summary>
    private async Task<IReadOnlyList<SilenceRange>?> ScanPausesAsync()
    {
        if (_path is null)
        {
            return null;
        }

        var longest = Pauses.ClampLongest(PauseLongest);
        // The scan is reused only when both the shortest pause and the level match what it was run
        // with.
        if (_pauseScan is (var done, var level, var found) && done.Equals(longest) && level == PauseLevel)
        {
            // A reused scan comes back with the kept ones left out, but a fresh scan comes back
            // whole.
            return PausesToCut(found);
        }

        _playback.Pause();
        IsBusy = true;
        Status = "Looking for pauses...";
        try
        {
            var result = await _services.Runner.RunAsync(
                Pauses.DetectArgs(_path, longest, Pauses.LevelDb(PauseLevel)),
                new FfmpegRunOptions { Timeout = TimeSpan.FromMinutes(10), StderrCap = 4 * 1024 * 1024 },
                default).ConfigureAwait(true);
            if (!result.Success)
            {
                Status = "FFmpeg could not read the sound to find pauses.";
                return null;
            }

            var silences = SpeechRegions.ParseSilences(result.Stderr);
            _pauseScan = (longest, PauseLevel, silences);
            // Keys kept from an old scan would not line up with the new one, so they are dropped.
            _kept.Clear();
            return silences;
        }
        catch (OperationCanceledException)
        {
            Status = "Cancelled.";
            return null;
        }
        catch (Exception ex) when (ex is FfmpegNotAvailableException or IOException)
        {
            Status = ex.Message;
            return null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The parts the picture sat still in for that long, read from the file by FFmpeg, or
    /// the ones read before with the kept ones taken out.</summary>
    private async Task<IReadOnlyList<(double Start, double End)>?> ScanStillsAsync()
    {
        if (_path is null)
        {
            return null;
        }

        var minSeconds = StillMinSecondsValue;
        // The chosen difference is held to an index in Tolerances, so a value out of range cannot
        // throw there.
        var tolerance = Math.Clamp(StillTolerance, 0, StillParts.Tolerances.Count - 1);
        if (_stillScan is (var done, var difference, var found) && done.Equals(minSeconds)
            && difference == tolerance)
        {
            return StillsToSpeedUp(found);
        }

        _playback.Pause();
        IsBusy = true;
        Status = "Looking for still parts...";
        try
        {
            var result = await _services.Runner.RunAsync(
                StillParts.DetectArgs(_path, minSeconds, StillParts.Tolerances[tolerance].Value),
                new FfmpegRunOptions { Timeout = TimeSpan.FromMinutes(10), StderrCap = 4 * 1024 * 1024 },
                default).ConfigureAwait(true);
            if (!result.Success)
            {
                Status = "FFmpeg could not read the picture to find still parts.";
                return null;
            }

            // The source length is passed so a still running to the end of the file can be closed
            // there.
            var stills = StillParts.Parse(result.Stderr, _sourceLength);
            _stillScan = (minSeconds, tolerance, stills);
            _kept.Clear();
            return stills;
        }
        catch (OperationCanceledException)
        {
            Status = "Cancelled.";
            return null;
        }
        catch (Exception ex) when (ex is FfmpegNotAvailableException or IOException)
        {
            Status = ex.Message;
            return null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The pauses or still parts to show as ranges: the ones still in the edit when that
    /// is what is asked for and the scan matches the settings, and nothing otherwise.</summary>
    private void RefreshMarks()
    {
        IReadOnlyList<(double Start, double End)> runs = Array.Empty<(double Start, double End)>();
        var cuts = _history.Current.Cuts;
        // Marks are shown only for a scan that matches the current settings; after any change they
        // go away until the scan is run again.
        if (Marking == MarkKind.Pauses && _pauseScan is (var longest, var level, var found)
            && longest.Equals(Pauses.ClampLongest(PauseLongest)) && level == PauseLevel)
        {
            runs = Pauses.Marked(cuts, PausesToCut(found), _sourceLength, longest);
        }
        else if (Marking == MarkKind.Stills && _stillScan is (var minSeconds, var tolerance, var stills)
            && minSeconds.Equals(StillMinSecondsValue) && tolerance == StillTolerance)
        {
            // The ones to speed up, not the scan: the ones left at normal speed are not marked.
            runs = StillParts.Marked(cuts, StillsToSpeedUp(stills), 0.5);
        }
        else if (Marking != MarkKind.None)
        {
            // There is no scan that matches what is asked for, so nothing is marked.
            Marking = MarkKind.None;
        }

        // FoundRanges is set only when the runs differ, so its change notice and a redraw happen
        // only then.
        if (!runs.SequenceEqual(FoundRanges))
        {
            FoundRanges = runs;
        }
    }

    /// <summary>How many finished cuts have their own picture worked out by now.</summary>
    public int TransitionFramesRead => _cutFrames.Count;
}

/// <summary>
/// The zoomed parts of the video, and the levels a zoom can be set to.
/// </summary>
public sealed partial class VideoEditorViewModel
{
    public IReadOnlyList<ZoomRegion> Zooms => Spec.Zooms;
    public bool HasZooms => Spec.Zooms.Count > 0;

    /// <summary>One line per zoomed part, for the list to show: when it is, and how far it zooms
    /// in (1.8x rather than 180 %).</summary>
    public IReadOnlyList<string> ZoomItems
    {
        get
        {
            var items = new List<string>();
            items.AddRange(
                from z in Spec.Zooms
                select string.Create(CultureInfo.CurrentCulture,
                    $"{FormatTime(z.Start)} - {FormatTime(z.End)}   {z.Zoom:0.#}x"));
            return new ReadOnlyCollection<string>(items);
        }
    }
}
