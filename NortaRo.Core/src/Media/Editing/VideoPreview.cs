using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Derives, for one instant of the source, the picture and sound the editor
/// should render live. Exactly per-frame; the numbers written here are the
/// ones <see cref="VideoEditArgs"/> writes for ffmpeg.
/// </summary>
public static class VideoPreview
{
    /// <summary>
    /// A spec speed of zero or below counts as 1; the product is then held to 0.1-8, so 20 plays at
    /// 8.
    /// </summary>
    public const double MinSpeedRatio = 0.1;
    public const double MaxSpeedRatio = 8.0;

    /// <summary>
    /// The loudest level the player is asked to play.
    /// </summary>
    public const double MaxPlayerVolume = 1.0;

    /// <summary>
    /// How far the last picture of a dissolved cut is stepped back from the
    /// boundary of its clip.
    /// </summary>
    public const double LastFrameStep = 0.04;

    /// <summary>
    /// The speed the result plays at (the result/source rate ratio), clamped
    /// to something a player can chase.
    /// </summary>
    public static double SpeedRatio(VideoEditSpec spec)
        => Math.Clamp(spec.Speed > 0 ? spec.Speed : 1.0, MinSpeedRatio, MaxSpeedRatio);

    /// <summary>
    /// The clip's own rate multiplies the global speed before the clamp: 2 × 3 gives 6, while 4 × 3
    /// is held at 8.
    /// </summary>
    public static double SpeedRatio(VideoEditSpec spec, double sourceTime)
        => Math.Clamp((spec.Speed > 0 ? spec.Speed : 1.0) * spec.Cuts.SpeedAt(sourceTime),
                      MinSpeedRatio, MaxSpeedRatio);

    /// <summary>
    /// Position of a source instant on the product's timeline, in seconds.
    /// Instants a cut removed belong to the boundary the spare version keeps.
    /// </summary>
    public static double ResultTime(VideoEditSpec spec, double sourceTime)
        => (spec.Cuts.FromSource(sourceTime, SnapDirection.Forward) ?? spec.Cuts.Length) / (spec.Speed > 0 ? spec.Speed : 1.0);

    /// <summary>
    /// How strongly the fade leaves something shown: 1 through the middle,
    /// 0 where it has settled to black, or silence along with the picture.
    /// Fades in and out never overlap; the quicker one wins their middle.
    /// </summary>
    public static double FadeFactor(double resultTime, double resultLength, double fadeIn, double fadeOut)
    {
        // Each bound is a linear ramp; with fadeIn 2, at 0.5 s the factor is 0.25.
        var factor = 1.0;
        if (fadeIn > 0) factor = Math.Min(factor, resultTime / fadeIn);
        // Without a known length the fade-out is skipped rather than measured from zero.
        if (fadeOut > 0 && resultLength > 0) factor = Math.Min(factor, (resultLength - resultTime) / fadeOut);

        // Outside the result, before 0 or past its length, the ramps go negative or past one, so
        // the clamp pins them.
        return Math.Clamp(factor, 0.0, 1.0);
    }

    /// <summary>
    /// How opaque the picture is drawn at the instant: the fade, the darkening
    /// colour correction and a dip to black, multiplied.
    /// </summary>
    public static double Opacity(VideoEditSpec spec, double sourceTime)
        => FadeFactor(ResultTime(spec, sourceTime), spec.ResultLength, spec.FadeIn, spec.FadeOut)
           * CorrectionDim(spec) * CutTransition(spec, sourceTime).Dim;

    /// <summary>
    /// Only a colour correction darker than the source is rendered over it:
    /// ffmpeg's contrast control diverges as it reaches zero, and brightening
    /// on top of a frame that playback already lit cannot darken its whites.
    /// </summary>
    public static double CorrectionDim(VideoEditSpec spec)
        => Math.Clamp(1.0 + Math.Min(0.0, spec.Brightness) / 100.0 * 0.7, 0.0, 1.0);

    /// <summary>
    /// Whether the preview shows the same picture as the file: only such a
    /// spec is eligible for the per-range auto-correction, which overrides it
    /// with a pass-through for its speech ranges.
    /// </summary>
    public static bool ExactlyPreviewed(VideoEditSpec spec)
        => spec.Brightness <= 0 && Math.Abs(spec.Contrast) < 1e-9;

    /// <summary>
    /// The level to play: nothing where a range has been silenced, the
    /// adjustment where one has been turned down, the global volume
    /// everywhere else, clamped to <see cref="MaxPlayerVolume"/>, times the
    /// fade and the volume of a cut transition.
    /// </summary>
    public static double PlayerVolume(VideoEditSpec spec, double sourceTime)
    {
        // Mute overrides every range gain, fade and transition.
        if (spec.Mute) return 0.0;

        // Only the adjusted level is clamped; the fade and transition factors, both within 0-1,
        // can only lower it further.
        return Math.Clamp(spec.Volume * RangeGain(spec.Cuts, sourceTime), 0.0, MaxPlayerVolume)
               * VideoPreview.FadeFactor(ResultTime(spec, sourceTime), spec.ResultLength, spec.FadeIn, spec.FadeOut)
               * CutTransition(spec, sourceTime).Volume;
    }

    /// <summary>
    /// The first piece holding the instant decides the gain; a +6 dB range gives 10^(6/20) ≈ 2.0,
    /// which PlayerVolume then clamps.
    /// </summary>
    public static double RangeGain(MediaEditList cuts, double sourceTime)
    {
        foreach (var p in cuts.Pieces)
        {
            // The start is widened by 1e-9 so an instant computed just below a boundary still
            // lands in its piece; the end stays exclusive.
            if (!p.HasSource || sourceTime < p.SourceStart - 1e-9 || sourceTime >= p.SourceEnd) continue;
            return p.Kind == PieceKind.Muted ? 0.0 : p.HasGain ? Math.Pow(10.0, p.GainDb / 20.0) : 1.0;
        }
        // An instant no source piece holds plays at the plain level.
        return 1.0;
    }

    /// <summary>
    /// The source spans whose sound differs from the plain source, each with
    /// its level: -∞ dB for silence, otherwise the range's own adjustment.
    /// Adjacent spans at one level are merged.
    /// </summary>
    public static IReadOnlyList<(double Start, double End, double GainDb)> SoundRanges(MediaEditList cuts)
    {
        var ranges = new List<(double Start, double End, double GainDb)>();
        foreach (var p in cuts.Pieces)
        {
            // Plain pieces with no adjustment produce no range, so the list only names spans that
            // differ.
            if (!p.HasSource || (p.Kind == PieceKind.Normal && !p.HasGain)) continue;
            var gain = p.Kind == PieceKind.Muted ? double.NegativeInfinity : p.GainDb;
            // Merging needs both a shared boundary (within 1e-6) and an equal level; Equals also
            // matches two -∞ silences.
            if (ranges.Count > 0 && Math.Abs(ranges[^1].End - p.SourceStart) < 1e-6 && ranges[^1].GainDb.Equals(gain))
                ranges[^1] = (ranges[^1].Start, p.SourceEnd, gain);
            else
                ranges.Add((p.SourceStart, p.SourceEnd, gain));
        }
        return ranges;
    }

    /// <summary>
    /// What the preview shows of the picture: its own size, and how far the
    /// whole canvas has to move and grow for the selection's corner to fill
    /// the preview. <paramref name="pictureWidth"/> and
    /// <paramref name="pictureHeight"/> are the rotated picture's, the
    /// coordinates <see cref="VideoEditArgs"/>' crop filter applies to, so
    /// the preview frames exactly what the product keeps.
    /// </summary>
    public static PreviewFrame Frame(double pictureWidth, double pictureHeight, CropRect? crop, bool applyCrop)
        => applyCrop && crop is { IsValid: true } c && c.X + c.Width <= pictureWidth && c.Y + c.Height <= pictureHeight
            ? new PreviewFrame(c.Width, c.Height, -c.X, -c.Y)
            : new PreviewFrame(pictureWidth, pictureHeight, 0, 0);

    /// <summary>
    /// The boxes to paint over the finished picture, in pixels of the frame
    /// the renderer receives (after the rotation, before the crop).
    /// Overlapping boxes overlay one another, the newest last.
    /// </summary>
    public static IReadOnlyList<BlurBox> BlurBoxes(IReadOnlyList<BlurRegion>? regions, double resultTime,
                                                   double frameWidth, double frameHeight)
        => frameWidth <= 0 || frameHeight <= 0
            ? Array.Empty<BlurBox>()
            : VideoBlur.Normalize(regions)
                       .Where(r => r.IsActive(resultTime))
                       .Select(r => new BlurBox(r.X * frameWidth, r.Y * frameHeight,
                                                r.Width * frameWidth, r.Height * frameHeight,
                                                r.Pixelate))
                       .ToList();

    /// <summary>
    /// Whether an item's window has reached the instant, its end an instant
    /// past it (the exact times belong to the export's text rasteriser).
    /// </summary>
    public static bool IsVisible(double from, double? to, double resultTime)
        => resultTime >= from && (to == null || resultTime <= to.Value);

    /// <summary>
    /// '#'/'0x' followed by six hex digits, or a name the export and the
    /// preview can both take. A malformed colour shows as white, which is
    /// what ffmpeg renders too.
    /// </summary>
    public static bool TryParseColor(string? text, out (byte R, byte G, byte B) color)
    {
        // A blank colour counts as parsed white; a malformed one also leaves white but reports
        // false.
        color = (255, 255, 255);
        if (string.IsNullOrWhiteSpace(text)) return true;

        var value = text.Trim();
        // Names are matched case-insensitively, before any hex prefix is looked at.
        if (NamedColors.TryGetValue(value.ToLowerInvariant(), out var named)) { color = named; return true; }

        var hex = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value[2..]
                : value.StartsWith('#') ? value[1..]
                : null;
        // Exactly six digits: "#FFF" or "#FF000080" fall through to false.
        if (hex is { Length: 6 } && int.TryParse(hex, System.Globalization.NumberStyles.HexNumber,
                                                 System.Globalization.CultureInfo.InvariantCulture, out var rgb))
        {
            // 0xFF8000 splits into (255, 128, 0).
            color = ((byte)(rgb >> 16 & 0xFF), (byte)(rgb >> 8 & 0xFF), (byte)(rgb & 0xFF));
            return true;
        }

        // The white set above stays in color, so callers that ignore the result still draw white.
        return false;
    }

    private static readonly Dictionary<string, (byte, byte, byte)> NamedColors = new()
    {
        ["white"] = (255, 255, 255), ["black"] = (0, 0, 0), ["red"] = (255, 0, 0),
        ["green"] = (0, 128, 0), ["blue"] = (0, 0, 255), ["yellow"] = (255, 255, 0),
        ["orange"] = (255, 165, 0), ["gray"] = (128, 128, 128), ["grey"] = (128, 128, 128),
        ["cyan"] = (0, 255, 255), ["magenta"] = (255, 0, 255)
    };

    /// <summary>
    /// What a cut transition does to the clip at the instant: the dim and
    /// volume of a dip to black, or, while a dissolve blends two clips, the
    /// other clip's frame and its weight.
    /// </summary>
    public static CutTransitionView CutTransition(VideoEditSpec spec, double sourceTime)
    {
        // Specs without cut transitions skip the piece search entirely.
        if (!spec.HasCutTransitions) return CutTransitionView.None;

        var pieces = spec.Cuts.Pieces;
        var index = -1;
        for (var i = 0; i < pieces.Count; i++)
        {
            var p = pieces[i];
            // The same half-open test as RangeGain, so gain and transition agree on which piece
            // holds a boundary instant.
            if (p.HasSource && sourceTime >= p.SourceStart - 1e-9 && sourceTime < p.SourceEnd)
            {
                index = i;
                break;
            }
        }

        if (index < 0) return CutTransitionView.None;

        var piece = pieces[index];
        // Seconds into the piece on the result clock: source distance divided by the piece rate,
        // held within its length.
        var position = Math.Clamp((sourceTime - piece.SourceStart) / piece.Rate, 0.0, piece.Length);
        var dim = 1.0;
        if (VideoPreview.Dips(spec, pieces, index))
        {
            // A dip spends half its length on each side of the cut, but never more than half of
            // this piece, so the two ends cannot both claim more than it has.
            var half = Math.Min(VideoEditArgs.LengthAt(spec, pieces, index) / 2.0, piece.Length / 2.0);
            // Dips shorter than 0.02 s are ignored, which also keeps the division away from zero.
            if (half >= 0.01) dim = Math.Min(dim, position / half);
        }

        if (VideoPreview.Dips(spec, pieces, index + 1))
        {
            var half = Math.Min(VideoEditArgs.LengthAt(spec, pieces, index + 1) / 2.0, piece.Length / 2.0);
            // The dip into the next cut ramps down to 0 at the piece's end.
            if (half >= 0.01) dim = Math.Min(dim, (piece.Length - position) / half);
        }

        dim = Math.Clamp(dim, 0.0, 1.0);
        // A dip takes precedence over a dissolve; picture and sound dim together.
        if (dim < 1.0) return new CutTransitionView(dim, dim, double.NaN, 0.0);

        if (!spec.HasDissolves) return CutTransitionView.None;

        var lengths = VideoEditArgs.Dissolves(spec, pieces);

        // The dissolved cuts before and after this piece.
        var previous = index;
        while (previous > 0 && lengths[previous] <= 0) previous--;
        var next = index + 1;
        while (next < pieces.Count && lengths[next] <= 0) next++;

        // start and above place this instant within the run of pieces between the two dissolved
        // cuts, on the result clock.
        var start = position;
        for (var i = previous; i < index; i++) start += pieces[i].Length;
        var above = 0.0;
        for (var i = previous; i < next; i++) above += pieces[i].Length;

        // (a) The dissolve into the next clip has begun.
        if (next < pieces.Count && above - start < lengths[next] / 2.0)
        {
            // The weight of the next clip climbs from 0 to 0.5 across the half of the dissolve
            // before the cut; with a 1 s dissolve, 0.25 s before the cut it is 0.25.
            var t = Math.Clamp((start - (above - lengths[next] / 2.0)) / lengths[next], 0.0, 0.5);
            return new CutTransitionView(1.0, 1.0 - t, VideoPreview.FirstFrame(pieces[next]), t)
            {
                OtherIsNext = true,
                Blend = VideoEditArgs.BlendOf(VideoEditArgs.TransitionAt(spec, pieces, next))
            };
        }

        // (b) The dissolve from the previous clip has not finished yet.
        if (previous > 0 && lengths[previous] > 0 && start < lengths[previous] / 2.0)
        {
            // After the cut the weight continues from 0.5 to 1, so the previous clip fades out
            // across the second half.
            var t = Math.Clamp((start + lengths[previous] / 2.0) / lengths[previous], 0.5, 1.0);
            return new CutTransitionView(1.0, t, VideoPreview.LastFrame(pieces[previous - 1]), 1.0 - t)
            {
                Blend = VideoEditArgs.BlendOf(VideoEditArgs.TransitionAt(spec, pieces, previous))
            };
        }

        return CutTransitionView.None;
    }

    private static bool Dips(VideoEditSpec spec, IReadOnlyList<EditPiece> pieces, int i)
        => VideoEditArgs.IsCut(pieces, i) && VideoEditArgs.TransitionAt(spec, pieces, i) == CutTransitionKind.Dip;

    /// <summary>
    /// A piece with no source shows no frame and gives NaN, which callers filter out as non-finite.
    /// </summary>
    private static double FirstFrame(EditPiece p)
        => p.HasSource || p.Kind == PieceKind.Freeze ? p.SourceStart : double.NaN;

    /// <summary>
    /// The boundary frame of a clip, stepped back by
    /// <see cref="LastFrameStep"/>; a freeze keeps its one frame.
    /// </summary>
    private static double LastFrame(EditPiece p)
        => p.Kind == PieceKind.Freeze
            ? p.SourceStart
            : p.HasSource ? Math.Max(p.SourceStart, p.SourceEnd - LastFrameStep) : double.NaN;

    /// <summary>
    /// The source frames on either side of every dissolved cut, each once.
    /// </summary>
    public static IReadOnlyList<double> DissolveFrames(VideoEditSpec spec)
    {
        if (!spec.HasDissolves) return Array.Empty<double>();

        var pieces = spec.Cuts.Pieces;
        var lengths = VideoEditArgs.Dissolves(spec, pieces);
        var frames = new List<double>();
        for (var i = 1; i < pieces.Count; i++)
        {
            if (lengths[i] <= 0) continue;

            var first = FirstFrame(pieces[i]);
            if (double.IsFinite(first)) frames.Add(first);
            var last = LastFrame(pieces[i - 1]);
            if (double.IsFinite(last)) frames.Add(last);
        }

        // Cuts sharing a boundary frame would add it twice; Distinct keeps the first of each.
        return new List<double>(frames.Distinct());
    }
}
