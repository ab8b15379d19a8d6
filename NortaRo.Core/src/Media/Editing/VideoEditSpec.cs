using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// An edit of a video: cuts, crop/rotation, speed, fades, audio, overlays
/// and color correction. <see cref="VideoEditArgs"/> lowers it to encoding
/// filters.
/// </summary>
public sealed partial record VideoEditSpec
{
    /// <summary>
    /// CanStreamCopy and IsNoOp require exactly one piece in this list.
    /// </summary>
    public required MediaEditList Cuts { get; init; }
    /// <summary>Crop rectangle, or null for no crop.</summary>
    public CropRect? Crop { get; init; }
    /// <summary>The picture file shown before the video plays; null keeps the current one.</summary>
    public string? Poster { get; init; }
    /// <summary>
    /// Display rotation in degrees clockwise (multiples of 90).
    /// </summary>
    public int Rotate { get; init; }
    /// <summary>
    /// Any flip, on either axis, rules out stream copy.
    /// </summary>
    public bool FlipHorizontal { get; init; }
    public bool FlipVertical { get; init; }
    /// <summary>Playback speed multiplier (1.0 = unchanged, 2.0 = twice as
    /// fast, 0.5 = half speed).</summary>
    public double Speed { get; init; } = 1.0;
    /// <summary>Fade-in duration at the head of the output
    /// (seconds, 0 = none).</summary>
    public double FadeIn { get; init; }
    /// <summary>Fade-out duration at the tail of the output
    /// (seconds, 0 = none).</summary>
    public double FadeOut { get; init; }
    /// <summary>
    /// Seconds of fade at each cut edge. 0 = off.
    /// </summary>
    public double CutFade { get; init; }
    /// <summary>
    /// Upper bound on CutFade, in seconds.
    /// </summary>
    public const double MaxCutFade = 4.0;
    /// <summary>
    /// When true, <see cref="CanStreamCopy"/> no longer requires the single
    /// piece to start at the beginning of the source. Stream copy cuts on
    /// the nearest keyframe, not the exact frame. Off by default.
    /// </summary>
    public bool AllowKeyframeCut { get; init; }
    /// <summary>
    /// When true, cut seams blend (see <see cref="DefaultCutTransition"/>)
    /// instead of dipping.
    /// </summary>
    public bool CutDissolve { get; init; }
    /// <summary>
    /// Blend used for cut seams when <see cref="CutDissolve"/> is on.
    /// </summary>
    public CutBlend CutBlend { get; init; }
    /// <summary>
    /// Per-cut transition overrides. Empty keeps the uniform behavior from
    /// <see cref="CutBlend"/> / <see cref="CutFade"/>.
    /// </summary>
    public IReadOnlyList<CutTransitionAt> CutTransitions { get; init; } = Array.Empty<CutTransitionAt>();

    /// <summary>
    /// Seam transition when no per-cut override exists.
    /// </summary>
    public CutTransitionKind DefaultCutTransition
        => CutDissolve ? (CutTransitionKind)(1 + (int)CutBlend)
                       : CutTransitionKind.Dip;

    /// <summary>
    /// A per-cut override with no Kind or no Seconds falls back to DefaultCutTransition or CutFade.
    /// So with CutFade 0, an override naming a blend but no seconds adds no dissolve.
    /// </summary>
    public bool HasDissolves =>
        (CutFade > 0 && CutDissolve)
        || CutTransitions.Any(t => VideoEditArgs.IsBlend(t.Kind ?? DefaultCutTransition)
                                   && (t.Seconds ?? CutFade) > 0);
    /// <summary>
    /// Only an explicit positive override length counts here. An override with a null Seconds adds
    /// nothing unless CutFade itself is positive.
    /// </summary>
    public bool HasCutTransitions =>
        CutFade > 0 || CutTransitions.Any(t => t.Seconds is { } s && s > 0);
    /// <summary>
    /// Audio level multiplier (1.0 = nominal).
    /// </summary>
    public double Volume { get; init; } = 1.0;
    /// <summary>
    /// When true, the source audio is muted.
    /// </summary>
    public bool Mute { get; init; }
    /// <summary>
    /// Path of an audio file whose track replaces the source audio, or null.
    /// </summary>
    public string? ReplacementAudio { get; init; }
    /// <summary>Background music file, or null.</summary>
    public string? MusicFile { get; init; }
    /// <summary>Music level (1.0 = nominal).</summary>
    public double MusicVolume { get; init; } = 0.2;
    /// <summary>When true, the music is ducked under the voice.</summary>
    public bool MusicDuck { get; init; } = true;
    /// <summary>
    /// A music file at a volume of 1e-9 or below counts as no music, so CanStreamCopy is not
    /// blocked by a silent track.
    /// </summary>
    public bool HasMusic => !string.IsNullOrWhiteSpace(MusicFile) && MusicVolume > 1e-9;

    /// <summary>
    /// Source files of clips whose own sound is muted (compared
    /// case-insensitively).
    /// </summary>
    public IReadOnlyList<string> SilentClips { get; init; } = Array.Empty<string>();
    /// <summary>True when <paramref name="file"/>'s in-clip
    /// sound should play.</summary>
    public bool ClipHasSound(string file) => !SilentClips.Contains(file, StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Any text or image overlay rules out stream copy.
    /// </summary>
    public IReadOnlyList<TextOverlay> Texts { get; init; } = Array.Empty<TextOverlay>();
    public IReadOnlyList<ImageOverlay> Images { get; init; } = Array.Empty<ImageOverlay>();
    /// <summary>Brightness adjustment (0 = none).</summary>
    public double Brightness { get; init; }
    /// <summary>Contrast adjustment (0 = none).</summary>
    public double Contrast { get; init; }
    /// <summary>Zoom regions. Empty = none.</summary>
    public IReadOnlyList<ZoomRegion> Zooms { get; init; } = Array.Empty<ZoomRegion>();
    /// <summary>Optional output canvas (width, height, fps) for zooms;
    /// null = none.</summary>
    public (int Width, int Height, double Fps)? ZoomOutput { get; init; }
    /// <summary>Blur regions. Empty = none.</summary>
    public IReadOnlyList<BlurRegion> Blurs { get; init; } = Array.Empty<BlurRegion>();
    /// <summary>True when any zoom region is set.</summary>
    public bool HasZooms => Zooms.Count > 0;
    /// <summary>True when any blur region is set.</summary>
    public bool HasBlurs => Blurs.Count > 0;

    /// <summary>True when any cut is an imported still.</summary>
    public bool HasStills => Cuts.Pieces.Any(p => p.Kind == PieceKind.Still);
    /// <summary>True when any cut is an imported clip with a file.</summary>
    public bool HasClips => Cuts.Pieces.Any(p => p.Kind == PieceKind.Imported && p.File != null);
    /// <summary>True when any imported media (still or clip) is in the
    /// cuts.</summary>
    public bool HasInsertedMedia => HasStills || HasClips;
    /// <summary>
    /// Zooms and blurs are grouped with colour corrections because each needs the video re-encoded.
    /// </summary>
    public bool HasCorrectionsOrZooms => HasCorrections || HasZooms || HasBlurs;

    /// <summary>
    /// True when brightness or contrast is adjusted.
    /// </summary>
    public bool HasCorrections => Math.Abs(Brightness) > 1e-9 || Math.Abs(Contrast) > 1e-9;

    /// <summary>
    /// True when the output can be copied from a single original piece with
    /// no re-encode: no crop/rotate/flip/speed/fade/volume change, no
    /// replacement audio, overlays, music or corrections, and (unless
    /// <see cref="AllowKeyframeCut"/> is set) the piece starts at the
    /// beginning of the source.
    /// </summary>
    public bool CanStreamCopy(double sourceLength)
    {
        if (Cuts.Pieces.Count != 1) return false;
        var piece = Cuts.Pieces[0];
        // Any per-piece speed, or a still or imported piece, forces a re-encode even when the
        // spec-level Speed is 1.0.
        if (piece.Kind != PieceKind.Original || piece.HasSpeed) return false;
        // Rotate is compared modulo 360, so 360 or -360 still allow copying, while 90 or 270 do
        // not.
        if (Crop is not null || Rotate % 360 != 0 || FlipHorizontal || FlipVertical) return false;
        // Speed, like Volume below, is compared with a 1e-9 tolerance so values that round to 1.0
        // still count as unchanged.
        if (Math.Abs(Speed - 1.0) > 1e-9) return false;
        if (FadeIn > 0.0 || FadeOut > 0.0) return false;
        if (Math.Abs(Volume - 1.0) > 1e-9 || ReplacementAudio is not null) return false;
        if (Texts.Count != 0 || Images.Count != 0) return false;
        if (HasMusic) return false;
        if (HasCorrectionsOrZooms) return false;

        // Without AllowKeyframeCut the piece must start within a millisecond of the source start,
        // because stream copy can only begin on a keyframe and the start of the source is assumed
        // to be one. The piece's end is not checked here.
        if (!AllowKeyframeCut) return piece.SourceStart < 0.001;

        return true;
    }

    /// <summary>
    /// True when the spec changes nothing: untouched cuts, stream-copyable
    /// and not muted.
    /// </summary>
    public bool IsNoOp(double sourceLength)
    {
        // Mute is not checked by CanStreamCopy, so a muted copy-able edit still counts as a change
        // here.
        return Cuts.IsUntouched(sourceLength) && CanStreamCopy(sourceLength) && !Mute;
    }

    /// <summary>
    /// Maps between source and output time for these cuts and speed.
    /// </summary>
    public IMediaTimeMap TimeMap => new EditListTimeMap(Cuts, Speed);

    /// <summary>Output timeline duration after cuts/speed.</summary>
    public double ResultLength => Cuts.Length / (Speed > 0 ? Speed : 1.0);
}
