namespace NortaRo.Core.Media.Captions;

using System.Collections.ObjectModel;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

/// <summary>
/// The working copy of one editor session's caption data. The draft clones the
/// media's tracks so it can discard, and applies them through one composite
/// undo command on save.
/// </summary>
/// <remarks>
/// Construct through <see cref="From"/>.
/// </remarks>
public sealed class CaptionDraft
{
  private readonly Slide? _slide;   // For videos: the scene note behind the media

  private CaptionDraft(MediaObject media, Slide? slide)
  {
    Media = media;
    _slide = slide;
    // Each track and cue is copied by value, so edits to the draft never reach the media's own
    // collections before Save.
    Tracks = new ObservableCollection<CaptionTrack>(media.CaptionTracks.Select(Clone));
    Transcript = media.Transcript;
    SlideTranscript = slide?.Transcript;
    // Cloning the tracks touches no undo history, so the fresh stack starts out clean and
    // IsChanged reads false until the first edit.
    Undo.MarkSaved();
  }

  /// <summary>Gets the media whose captions this draft edits.</summary>
  public MediaObject Media { get; }

  /// <summary>
  /// Gets the edited copy of the media's tracks; never the originals, so
  /// discarding is simply dropping this draft.
  /// </summary>
  public ObservableCollection<CaptionTrack> Tracks { get; }

  /// <summary>Gets the accessibility transcript draft for the media.</summary>
  public string? Transcript { get; private set; }

  /// <summary>Gets the draft of the containing scene's own transcript for a video, or <see langword="null"/> when there is no slide.</summary>
  public string? SlideTranscript { get; private set; }

  /// <summary>Gets a value indicating whether the scene's own transcript is part of the draft, which holds only for videos.</summary>
  public bool HasSlide
    => _slide != null;

  /// <summary>Gets the private undo stack for edits not yet saved into the document.</summary>
  public UndoManager Undo { get; } = new(maxDepth: 500);

  /// <summary>Occurs when a transcript draft value changes.</summary>
  public event EventHandler? TranscriptChanged;

  /// <summary>
  /// Copies the media's tracks into an editable draft. <paramref name="slide"/>
  /// is the video's containing slide, whose note is the second transcript this
  /// draft covers; its track cues already live on the media.
  /// </summary>
  public static CaptionDraft From(MediaObject media, Slide? slide = null)
    => new(media, slide);

  /// <summary>Gets a value indicating whether the draft differs from what was loaded.</summary>
  public bool IsChanged => Undo.IsDirty;

  /// <summary>Replaces the transcript draft and records it with the draft's undo stack.</summary>
  /// <param name="text">The new accessibility transcript for the media.</param>
  /// <param name="description">The undo description shown for the edit.</param>
  public void SetTranscript(string? text, string description = "Edit Transcript")
  {
    text = Normalize(text);
    // Comparing after normalizing means that swapping an empty string for null, or null for
    // whitespace, records no undo step.
    if (text == Transcript)
    {
      return;
    }

    // The setter lambda lets one command type serve both transcripts; the old value is captured
    // now so undo can restore it.
    this.Undo.Execute(new TranscriptCommand(this, v => this.Transcript = v, this.Transcript, text, description));
  }

  /// <summary>
  /// Replaces the containing slide's transcript draft, for a video. A video has
  /// both: its media's transcript and the scene's own note.
  /// </summary>
  public void SetSlideTranscript(string? text, string description = "Edit Slide Transcript")
  {
    text = Normalize(text);
    // Without a slide there is no scene transcript to write back, so edits are ignored and never
    // reach the undo stack.
    if (this._slide == null || text == this.SlideTranscript)
    {
      return;
    }

    this.Undo.Execute(new TranscriptCommand(this, v => this.SlideTranscript = v, this.SlideTranscript, text, description));
  }

  /// <summary>
  /// Applies the draft to the model through the document's undo stack, as one
  /// step named <c>Edit Captions and Transcript</c>.
  /// </summary>
  /// <remarks>
  /// New tracks without any cues are skipped; tracks the media already had are
  /// written back even when empty.
  /// </remarks>
  public void Save(UndoManager documentUndo)
  {
    // A track the editor created counts only once it holds cues.
    var commands = new List<IModelCommand>();
    // The snapshot list is needed because the removals are queued against the live collection;
    // iterating it directly while the commands run would be unsafe.
    foreach (var original in this.Media.CaptionTracks.ToList())
    {
      commands.Add(new RemoveItemCommand<CaptionTrack>(this.Media.CaptionTracks, original));
    }

    // Ids are read before ExecuteAll runs, so they are still the media's current tracks, which
    // tells loaded tracks apart from ones the editor created.
    var existing = this.Media.CaptionTracks.Select(t => t.Id).ToHashSet();
    // Example: a track loaded with cues and since emptied is written back empty, while a new track
    // with no cues is dropped.
    foreach (var track in this.Tracks.Where(t => t.Cues.Count > 0 || existing.Contains(t.Id)))
    {
      // Another clone is inserted so the document never shares instances with the draft, which can
      // go on being edited after saving.
      commands.Add(new InsertItemCommand<CaptionTrack>(this.Media.CaptionTracks, Clone(track)));
    }

    if (this.Transcript != this.Media.Transcript)
    {
      commands.Add(SetPropertyCommand.Create(this.Media, nameof(MediaObject.Transcript), this.Transcript));
    }

    if (this._slide != null && this.SlideTranscript != this._slide.Transcript)
    {
      commands.Add(SetPropertyCommand.Create(this._slide, nameof(Slide.Transcript), this.SlideTranscript));
    }

    // Every removal, insertion and property change becomes one document undo step, so undoing it
    // restores the old tracks and transcripts together.
    documentUndo.ExecuteAll("Edit Captions and Transcript", commands);

    // Saving resets the dirty mark, so IsChanged compares against what was just applied rather
    // than what was loaded.
    this.Undo.MarkSaved();
  }

  // Empty or whitespace-only text reads as no transcript.
  private static string? Normalize(string? text)
    => string.IsNullOrWhiteSpace(text) ? null : text;

  private static CaptionTrack Clone(CaptionTrack t) => new()
  {
    Id = t.Id,
    Language = t.Language,
    Label = t.Label,
    Cues = new ObservableCollection<CaptionCue>(t.Cues.Select(c
      => new CaptionCue { Id = c.Id, Start = c.Start, End = c.End, Text = c.Text, Speaker = c.Speaker }))
  };

  private sealed class TranscriptCommand : IModelCommand
  {
    private readonly CaptionDraft _draft;
    private readonly Action<string?> _set;
    private readonly string? _before;
    private readonly string? _after;
    private readonly string _description;

    public TranscriptCommand(CaptionDraft draft, Action<string?> set, string? before, string? after, string description)
      => (this._draft, this._set, this._before, this._after, this._description) = (draft, set, before, after, description);

    public string Description
      => this._description;

    public void Execute()
      => this.Apply(this._after);

    public void Undo()
      => this.Apply(this._before);

    private void Apply(string? value)
    {
      this._set(value);
      // Raised on both execute and undo, so views refresh whichever way the value changes.
      this._draft.TranscriptChanged?.Invoke(this._draft, EventArgs.Empty);
    }
  }
}
