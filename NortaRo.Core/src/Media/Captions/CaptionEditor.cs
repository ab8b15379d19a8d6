namespace NortaRo.Core.Media.Captions;

using NortaRo.Core.Commands;
using NortaRo.Core.Model;

/// <summary>
/// Edits of one caption track as single undoable steps. Timing rules (order,
/// minimum length) are enforced once here so the view's drag handles, the list,
/// and imports all produce the same timeline.
/// </summary>
public sealed class CaptionEditor
{
  private UndoManager _undo;

  /// <summary>
  /// Initializes a caption editor over an existing undo stack and caption track.
  /// </summary>
  /// <param name="undo">The draft-scoped undo stack that receives batched caption edits.</param>
  /// <param name="track">The track whose cues are edited.</param>
  public CaptionEditor(UndoManager undo, CaptionTrack track)
  {
    this._undo = undo;
    this.Track = track;
  }

  /// <summary>Gets the track this editor mutates.</summary>
  public CaptionTrack Track { get; }

  /// <summary>Adds a cue of up to two seconds at a point, clear of every existing cue.</summary>
  /// <param name="at">The requested start time in seconds.</param>
  /// <param name="text">The initial caption text.</param>
  /// <returns>The inserted cue, or <see langword="null"/> when no clear gap exists.</returns>
  public CaptionCue? AddCue(double at, string text = "")
  {
    at = Math.Max(0, at);
    // A start that lands inside an existing cue, counting its start but not its end, cannot take a
    // new cue.
    if (this.Track.Cues.Any(c => at >= c.Start && at < c.End))
    {
      return null;
    }

    var next = this.Track.Cues.Where(c => c.Start >= at).OrderBy(c => c.Start).FirstOrDefault();
    // The new cue lasts up to two seconds but stops at the next cue's start. Example: at=5 with
    // the next cue at 6 gives end=6.
    var end = Math.Min(at + 2, next?.Start ?? double.MaxValue);
    // Gaps shorter than the 0.2 s minimum are refused rather than producing a cue that is too
    // short.
    if (end - at < 0.2)
    {
      return null;
    }

    var cue = new CaptionCue { Start = at, End = end, Text = text };
    this._undo.Execute(new InsertItemCommand<CaptionCue>(this.Track.Cues, cue, this.IndexFor(at), "Add Caption"));
    return cue;
  }

  /// <summary>Deletes a cue as its own undoable step.</summary>
  /// <param name="cue">The cue to remove.</param>
  public void Delete(CaptionCue cue)
    => this._undo.Execute(new RemoveItemCommand<CaptionCue>(this.Track.Cues, cue, "Delete Caption"));

  /// <summary>Changes a cue's caption text as its own undoable step.</summary>
  /// <param name="cue">The cue to update.</param>
  /// <param name="text">The new caption text.</param>
  public void SetText(CaptionCue cue, string? text)
    => this._undo.Execute(SetPropertyCommand.Create(cue, nameof(CaptionCue.Text), text, "Edit Caption Text"));

  /// <summary>Changes a cue's speaker label as its own undoable step.</summary>
  /// <param name="cue">The cue to update.</param>
  /// <param name="speaker">The new speaker label; <see langword="null"/> clears it.</param>
  public void SetSpeaker(CaptionCue cue, string? speaker)
    => this._undo.Execute(SetPropertyCommand.Create(cue, nameof(CaptionCue.Speaker), speaker, "Set Caption Speaker"));

  /// <summary>Sets a cue's timing as one step, re-sorting it into place.</summary>
  /// <param name="cue">The cue whose timing changes.</param>
  /// <param name="start">The new start time in seconds.</param>
  /// <param name="end">The new end time in seconds before clamping to minimum duration.</param>
  /// <param name="description">The undo description for the timing edit.</param>
  public void SetTiming(CaptionCue cue, double start, double end, string description = "Retime Caption")
  {
    start = Math.Max(0, start);
    // Enforces the 0.2 s minimum length. Example: start=3, end=3.1 becomes end=3.2.
    end = Math.Max(start + 0.2, end);
    var changes = new List<IModelCommand>();
    // Only the times that actually moved become commands, so an unchanged drag leaves no undo
    // entry.
    if (Math.Abs(cue.Start - start) > double.Epsilon)
    {
      changes.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.Start), start));
    }

    if (Math.Abs(cue.End - end) > double.Epsilon)
    {
      changes.Add(SetPropertyCommand.Create(cue, nameof(CaptionCue.End), end));
    }

    if (changes.Count == 0)
    {
      return;
    }

    // Reposition after its own times move; separate command so undo keeps the
    // index bookkeeping simple.
    changes.Add(new Reposition(this.Track.Cues, cue));
    this._undo.ExecuteAll(description, changes);
  }

  /// <summary>
  /// Splits a cue at an internal playhead position, dividing the text in two.
  /// </summary>
  /// <param name="cue">The cue to split.</param>
  /// <param name="at">The requested split time in seconds.</param>
  /// <returns>The newly inserted second cue, or <see langword="null"/> when the split is invalid.</returns>
  public CaptionCue? Split(CaptionCue cue, double at)
  {
    // A split that CaptionTimeline rejects leaves the track untouched and records nothing.
    if (CaptionTimeline.Split(Data(cue), at) is not (var a, var b))
    {
      return null;
    }

    var second = new CaptionCue { Start = b.Start, End = b.End, Text = b.Text, Speaker = cue.Speaker };
    // The second cue goes straight after the first; the split point lies inside the cue, so start
    // order holds.
    this._undo.ExecuteAll("Split Caption",
    [
      SetPropertyCommand.Create(cue, nameof(CaptionCue.End), a.End),
      SetPropertyCommand.Create(cue, nameof(CaptionCue.Text), a.Text),
      new InsertItemCommand<CaptionCue>(this.Track.Cues, second, this.Track.Cues.IndexOf(cue) + 1)
    ]);
    return second;
  }

  /// <summary>
  /// Merges a cue with the next one in the list.
  /// </summary>
  /// <param name="cue">The earlier cue to merge.</param>
  /// <returns><see langword="true"/> when merged; otherwise <see langword="false"/>.</returns>
  public bool MergeWithNext(CaptionCue cue)
  {
    var i = this.Track.Cues.IndexOf(cue);
    // The last cue, or one not in this track, has no neighbour to merge with.
    if (i < 0 || i + 1 >= this.Track.Cues.Count)
    {
      return false;
    }

    var next = this.Track.Cues[i + 1];
    // Merges with the next cue by list position, which relies on the cues being kept in start
    // order.
    var merged = CaptionTimeline.Merge(Data(cue), Data(next));
    this._undo.ExecuteAll("Merge Captions",
    [
      SetPropertyCommand.Create(cue, nameof(CaptionCue.Start), merged.Start),
      SetPropertyCommand.Create(cue, nameof(CaptionCue.End), merged.End),
      SetPropertyCommand.Create(cue, nameof(CaptionCue.Text), merged.Text),
      SetPropertyCommand.Create(cue, nameof(CaptionCue.Speaker), merged.Speaker),
      new RemoveItemCommand<CaptionCue>(this.Track.Cues, next)
    ]);
    return true;
  }

  /// <summary>Shifts every cue by a clamped delta (undo-able as one step).</summary>
  /// <param name="delta">The requested offset in seconds.</param>
  public void ShiftAll(double delta)
  {
    // One clamp for the whole track: shifted together they must keep their
    // gaps, which clamping each cue on its own would break (it would pile
    // every cue that stops at zero on top of one another).
    delta = CaptionTimeline.ClampShift(this.Track.Cues.Select(c => c.Start), delta);
    // Also returns for an empty track, so no empty "Shift Captions" step is recorded.
    if (Math.Abs(delta) < double.Epsilon || this.Track.Cues.Count == 0)
    {
      return;
    }

    var changes = new List<IModelCommand>();
    foreach (var c in this.Track.Cues)
    {
      changes.Add(SetPropertyCommand.Create(c, nameof(CaptionCue.Start), c.Start + delta));
      changes.Add(SetPropertyCommand.Create(c, nameof(CaptionCue.End), c.End + delta));
    }

    this._undo.ExecuteAll("Shift Captions", changes);
  }

  /// <summary>
  /// Replaces all cues in the draft as one undoable step.
  /// </summary>
  /// <param name="cues">Replacement cue data, normally from SRT or VTT import.</param>
  public void ReplaceAll(IEnumerable<CaptionCueData> cues)
    => this._undo.ExecuteAll("Import Captions", this.ReplaceCommands(cues));

  private IEnumerable<IModelCommand> ReplaceCommands(IEnumerable<CaptionCueData> cues)
  {
    // Removals come from a copy of the list; the commands are produced lazily while ExecuteAll
    // runs and change Cues.
    foreach (var c in this.Track.Cues.ToList())
    {
      yield return new RemoveItemCommand<CaptionCue>(this.Track.Cues, c);
    }

    // Imported cues are sorted by start, and appending them in that order keeps the track sorted.
    foreach (var d in cues.OrderBy(d => d.Start))
    {
      yield return new InsertItemCommand<CaptionCue>(this.Track.Cues,
        new CaptionCue { Start = d.Start, End = d.End, Text = d.Text, Speaker = d.Speaker });
    }
  }

  /// <summary>
  /// Adds a new empty cue for each detected speech region that overlaps no
  /// caption already placed; regions shorter than the cue minimum are skipped.
  /// One undo step; returns the number of cues created.
  /// </summary>
  public int AddRegions(IEnumerable<SpeechRegion> regions)
  {
    var changes = new List<IModelCommand>();
    // These local copies track cues queued in this batch, so regions that overlap one another
    // don't both get through.
    var starts = this.Track.Cues.Select(c => c.Start).ToList();
    var spans = this.Track.Cues.Select(c => (c.Start, c.End)).ToList();
    foreach (var region in regions.OrderBy(r => r.Start))
    {
      if (region.Length < 0.2
        || spans.Any(t => region.Start < t.End && region.End > t.Start))
      {
        continue;
      }

      // Each index is computed against starts that already include the earlier insertions,
      // matching the list as the queued commands will find it.
      var index = CaptionTimeline.InsertIndex(starts, region.Start);
      starts.Insert(index, region.Start);
      spans.Add((region.Start, region.End));
      changes.Add(new InsertItemCommand<CaptionCue>(this.Track.Cues,
        new CaptionCue { Start = region.Start, End = region.End }, index));
    }

    if (changes.Count > 0)
    {
      this._undo.ExecuteAll("Detect Speech Regions", changes);
    }

    return changes.Count;
  }

  /// <summary>
  /// Rewrites cue text to match a corrected transcript, one undo step.
  /// Transcript lines map onto cues by their order in time: surplus lines become
  /// cues appended at the end, meant to be retimed; cues with no matching line
  /// keep their text. Returns the number of cues changed or added.
  /// <paramref name="duration"/> caps the appended cues' reach (a video's
  /// length), so they never place themselves past the end of the media.
  /// </summary>
  public int ApplyTranscript(string transcript, double duration = 0)
  {
    // Lines are matched to cues in time order, not list order.
    var own = this.Track.Cues.OrderBy(c => c.Start).ToList();
    var lines = TranscriptSync.Lines(transcript, own);
    var changes = new List<IModelCommand>();
    for (var i = 0; i < own.Count && i < lines.Count; i++)
    {
      // Cues whose text already matches produce no command and so are not counted.
      if (own[i].Text != lines[i])
      {
        changes.Add(SetPropertyCommand.Create(own[i], nameof(CaptionCue.Text), lines[i]));
      }
    }

    // Surplus lines mean new stretches to speak, told rough: two-second cues
    // appended at the end in reading order for the writer to retime, which
    // beats burying the text in a place picked arbitrarily.
    var at = own.Count == 0 ? 0 : own[^1].End;
    for (var i = own.Count; i < lines.Count; i++)
    {
      var end = at + 2;
      // A duration of zero or less means no cap.
      if (duration > 0)
      {
        end = Math.Min(end, duration);
        // Once the remaining time before the duration is under 0.2 s, later surplus lines are left
        // out.
        if (end - at < 0.2)
        {
          break;
        }
      }

      changes.Add(new InsertItemCommand<CaptionCue>(this.Track.Cues,
        new CaptionCue { Start = at, End = end, Text = lines[i] }));
      at = end;
    }

    if (changes.Count > 0)
    {
      this._undo.ExecuteAll("Sync Captions from Transcript", changes);
    }

    return changes.Count;
  }

  /// <summary>The cues as plain data, ordered by start, for export.</summary>
  public IReadOnlyList<CaptionCueData> Snapshot()
    => this.Track.Cues.OrderBy(c => c.Start).Select(Data).ToList();

  /// <summary>Converts one caption cue to immutable export/timing data.</summary>
  /// <param name="c">The cue to convert.</param>
  /// <returns>The caption data DTO.</returns>
  public static CaptionCueData Data(CaptionCue c) => new(c.Start, c.End, c.Text, c.Speaker);

  private int IndexFor(double start) => CaptionTimeline.InsertIndex(this.Track.Cues.Select(c => c.Start).ToList(), start);

  // Moves a cue to its sorted slot; undo puts it back at its former index.
  private sealed class Reposition : IModelCommand
  {
    private readonly IList<CaptionCue> _list;
    private readonly CaptionCue _cue;
    private int _from;

    public Reposition(IList<CaptionCue> list, CaptionCue cue)
      => (this._list, this._cue) = (list, cue);

    public string Description
      => "Reorder Caption";

    public void Execute()
    {
      // The index is recorded when the command runs, so undo can put the cue back where it was.
      this._from = this._list.IndexOf(this._cue);
      this._list.RemoveAt(this._from);
      this._list.Insert(CaptionTimeline.InsertIndex(this._list.Select(c => c.Start).ToList(), this._cue.Start), this._cue);
    }

    public void Undo()
    {
      this._list.Remove(this._cue);
      // Clamped so the insert stays within the list's current size.
      this._list.Insert(Math.Min(this._from, this._list.Count), this._cue);
    }
  }
}
