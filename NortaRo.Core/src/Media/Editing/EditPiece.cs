namespace NortaRo.Core.Media.Editing;

/// <summary>One contiguous run of the output, in source time.</summary>
public readonly record struct EditPiece(
	PieceKind Kind,         // kept source / removed source / added gap
	double SourceStart,     // clip span start in source time (0 for a gap)
	double SourceEnd,       // clip span end in source time (0 for a gap)
	double Length,          // seconds in the output before time-stretch (= End - Start for clips)
	double GainDb = 0,      // per-piece volume; MinGainDb .. MaxGainDb, 0 = unity gain (audio only)
	string? File = null,     // path of a placed file (a source clip never carries one)
	double Speed = 1)       // playback rate (time-stretch); locked to 1 on placed files/gaps
{
	/// <summary>Loudness limits (decibels) shared by the UI and the filter writer.</summary>
	public const double MinGainDb = -40, MaxGainDb = 20;
	/// <summary>Playback rate limits.</summary>
	public const double MinSpeed = 0.25, MaxSpeed = 4;

	/// <summary>The playback rate an audio edit applies: the clip's speed; added pieces
	/// and invalid speeds are pinned to 1.</summary>
	public double Rate => Speed is > 0 and var s && double.IsFinite(s) && !IsAdded ? s : 1;
	/// <summary>
	/// A tolerance keeps rates within 1e-9 of 1 from counting as a time-stretch.
	/// </summary>
	public bool HasSpeed => Math.Abs(Rate - 1) > 1e-9;

	/// <summary>True while a source or imported piece carries a non-zero, finite gain.</summary>
	public bool HasGain => Kind is PieceKind.Source or PieceKind.Imported
		&& Math.Abs(GainDb) > 1e-9 && double.IsFinite(GainDb);

	/// <summary>True while the piece is an imported file muted for good. -∞ dB is the canonical mute.</summary>
	public bool IsSilenced => Kind == PieceKind.Imported && double.IsNegativeInfinity(GainDb);

	/// <summary>
	/// Silence, Inserted and Gap pieces are never audible; an Imported piece is audible until muted
	/// with -∞ dB.
	/// </summary>
	public bool IsAudible => Kind == PieceKind.Source || (Kind == PieceKind.Imported && !IsSilenced);
	/// <summary>
	/// Added pieces do not come from the source span, and Rate pins them to speed 1.
	/// </summary>
	public bool IsAdded => Kind is PieceKind.Inserted or PieceKind.Imported or PieceKind.Silence;
	/// <summary>A kept source span from start to end.</summary>
	public static EditPiece Of(double start, double end) => new(PieceKind.Source, start, end, end - start);

	/// <summary>The piece reads the source file's frames.</summary>
	public bool HasSource => Kind is PieceKind.Source or PieceKind.Gap;
}
