using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// A document's edits held as a sequence of contiguous <see cref="EditPiece"/>s, each one knowing
/// which span of the source it plays. A Split creates two pieces pointing at the source on either
/// side of the cut and changes nothing else.
///
/// <para>Every change returns a new list, which is what makes undo cheap.</para></summary>
public sealed class MediaEditList : IEquatable<MediaEditList> {
    /// <summary>Pieces shorter than this are never produced by a split, so a cut that lands on an
    /// existing boundary leaves no sliver.</summary>
    public const double MinPiece = 0.001;

    /// <summary>
    /// Never changed after construction; every edit builds a new array.
    /// </summary>
    private readonly EditPiece[] _pieces;

    private MediaEditList(EditPiece[] pieces) => _pieces = pieces;

    public IReadOnlyList<EditPiece> Pieces => _pieces;

    /// <summary>Duration of what this list plays.</summary>
    public double Length => _pieces.Sum(p => p.Length);

    /// <summary>True when this list is exactly the unedited source — one full-length source piece
    /// with no gain and no speed change.</summary>
    public bool IsUntouched(double sourceLength) =>
        _pieces.Length == 1 && _pieces[0].Kind == PieceKind.Source
        && !_pieces[0].HasGain && !_pieces[0].HasSpeed
        && _pieces[0].SourceStart <= MinPiece
        && Math.Abs(_pieces[0].SourceEnd - sourceLength) <= MinPiece;

    /// <summary>
    /// Even a zero or negative length gives one piece of MinPiece, so a list never starts empty.
    /// </summary>
    public static MediaEditList FromLength(double sourceLength)
        => new(new[] { EditPiece.Of(0, Math.Max(sourceLength, MinPiece)) });

    /// <summary>The split points, as absolute times on this list's own timeline.</summary>
    public IReadOnlyList<double> Boundaries {
        get {
            var o = new List<double>();
            double t = 0;
            for (var i = 0; i < _pieces.Length - 1; i++) {
                t += _pieces[i].Length;
                o.Add(t);
            }
            return o;
        }
    }

    /// <summary>A cut at a point on the timeline. A piece with a source becomes two pieces pointing
    /// either side of it at the same source; an added piece keeps its own source span on both
    /// sides.</summary>
    public MediaEditList Split(double at) => new(SplitAt(_pieces, Math.Clamp(at, 0, Length)).ToArray());

    /// <summary>Cut a region out entirely — the range closes around it.</summary>
    public MediaEditList Delete(double from, double to) {
        var (a, z) = Order(from, to);
        // A range shorter than MinPiece returns this same instance, so a push to the history sees
        // no change.
        if (z - a < MinPiece) return this;
        // Splitting at both ends first makes every piece lie wholly inside or wholly outside the
        // range.
        var list = SplitAt(SplitAt(_pieces, a), z);
        var kept = new List<EditPiece>();
        foreach (var p in Between(list, a, z, null)) kept.Add(p);
        return new MediaEditList(kept.ToArray());
    }

    /// <summary>Mute a region. What happens to the audio depends on what it came from:
    /// <list type="bullet">
    ///   <item><b>Source</b> becomes <see cref="PieceKind.Muted"/> and keeps its place, so
    ///   everything after it stays lined up.</item>
    ///   <item><b>Imported</b> is replaced by inserted silence of the same length, or, with
    ///   `keepImported`, kept in place with its gain at -inf.</item>
    ///   <item>Anything else is left as it is.</item>
    /// </list></summary>
    public MediaEditList Silence(double from, double to, bool keepImported = false) {
        var (a, z) = Order(from, to);
        if (z - a < MinPiece) return this;
        var list = SplitAt(SplitAt(_pieces, a), z);
        var o = Between(list, a, z, p => p.Kind switch {
            PieceKind.Source   => p with { Kind = PieceKind.Muted },
            PieceKind.Imported => keepImported ? p with { GainDb = double.NegativeInfinity } : new EditPiece(PieceKind.Inserted, 0, 0, p.Length, 0, null, 1),
            _                  => p,
        }).ToArray();
        return new MediaEditList(o);
    }

    /// <summary>Per-region volume, clamped to -40..20 dB. Only audible pieces take the gain.</summary>
    public MediaEditList SetVolume(double from, double to, double gainDb) {
        var (a, z) = Order(from, to);
        if (z - a < MinPiece) return this;
        // NaN or infinity counts as 0 dB before the clamp.
        var g = Math.Clamp(double.IsFinite(gainDb) ? gainDb : 0, -40, 20);
        var list = SplitAt(SplitAt(_pieces, a), z);
        var o = Between(list, a, z, p => p.IsAudible ? p with { GainDb = g } : p).ToArray();
        return new MediaEditList(o);
    }

    /// <summary>
    /// Time-warp a region: `speed` = 2 plays it twice as fast, 0.5 twice as slow, clamped to
    /// 0.25..4. A piece keeps the same source span; its `Length` is rewritten together with the
    /// rate, so the timeline stays contiguous.
    /// </summary>
    public MediaEditList SetSpeed(double from, double to, double speed) {
        var (a, z) = Order(from, to);
        if (z - a < MinPiece) return this;
        // A zero, negative or non-finite speed counts as 1. The result then goes into 0.25..4.
        var s = Math.Clamp(double.IsFinite(speed) && speed > 0 ? speed : 1, 0.25, 4);
        var list = SplitAt(SplitAt(_pieces, a), z);
        // Added audio has no source of its own to speed, so it is left exactly as it is.
        var o = Between(list, a, z, p => p.IsAdded ? p : p with {
            Speed = s,
            Length = Math.Max(MinPiece, (p.SourceEnd - p.SourceStart) / s),
        }).ToArray();
        return new MediaEditList(o);
    }

    /// <summary>Every source region whose rate is not 1, with adjacent regions of the same rate
    /// merged.</summary>
    public IReadOnlyList<(double From, double To, double Rate)> SpeedRanges {
        get {
            var o = new List<(double From, double To, double Rate)>();
            foreach (var p in _pieces.Where(p => p.HasSource && p.HasSpeed)) {
                // Runs join only when they touch in source time (within 1e-6) and share a rate
                // (within 1e-9).
                if (o.Count > 0 && Math.Abs(o[^1].To - p.SourceStart) < 1e-6 && Math.Abs(o[^1].Rate - p.Rate) < 1e-9)
                    o[^1] = (o[^1].From, p.SourceEnd, p.Rate);
                else o.Add((p.SourceStart, p.SourceEnd, p.Rate));
            }
            return o;
        }
    }

    /// <summary>The rate playing at <paramref name="sourceTime"/>, or 1 where nothing speeds the
    /// spot up.</summary>
    public double SpeedAt(double sourceTime) {
        foreach (var p in _pieces)
            if (p.HasSource && sourceTime >= p.SourceStart - 1e-9 && sourceTime < p.SourceEnd)
                return p.Rate;
        return 1;
    }

    /// <summary>The same pieces <see cref="Delete"/> would remove, handed back so a copy can be
    /// pasted somewhere else.</summary>
    public IReadOnlyList<EditPiece> Extract(double from, double to) {
        var (a, z) = Order(from, to);
        if (z - a < MinPiece) return System.Array.Empty<EditPiece>();
        var list = SplitAt(SplitAt(_pieces, a), z);
        // The range is split first, so the pasted copy begins and ends exactly at the cut.
        return Between(list, a, z, null, keepInside: true).ToList();
    }

    /// <summary>Paste pieces at a point. Ripples: everything after slides along by the pasted
    /// length.</summary>
    public MediaEditList InsertPieces(double at, IReadOnlyList<EditPiece> pieces) {
        // Pieces shorter than MinPiece are dropped, so slivers cannot enter the list through a
        // paste.
        var add = pieces.Where(p => p.Length >= MinPiece).ToList();
        if (add.Count == 0) return this;
        at = Math.Clamp(at, 0, Length);
        var list = SplitAt(_pieces, at);
        // After the split, a boundary lies at `at`. IndexAt finds the first piece that starts
        // there, with 0.0005 of slack for rounding.
        list.InsertRange(IndexAt(list, at), add);
        return new MediaEditList(list.ToArray());
    }

    /// <summary>Bring a clip in from a file. The clip becomes its own
    /// <see cref="PieceKind.Imported"/> piece inside the list.</summary>
    public MediaEditList InsertFile(double at, string file, double length)
        => string.IsNullOrEmpty(file) || length < MinPiece ? this
            : InsertPieces(at, new[] { new EditPiece(PieceKind.Imported, 0, length, length, 0, file, 1) });

    /// <summary>Every imported file the timeline plays, in its own order and without repeats.</summary>
    public IReadOnlyList<string> ImportedFiles
        => _pieces.Where(p => p.Kind == PieceKind.Imported && p.File != null)
            .Select(p => p.File).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>Put a still image in for `seconds`.</summary>
    public MediaEditList InsertStill(double at, string file, double seconds)
        => string.IsNullOrEmpty(file) || seconds < MinPiece ? this
            : InsertPieces(at, new[] { new EditPiece(PieceKind.Still, 0, 0, seconds, 0, file, 1) });

    /// <summary>A freeze held over the source: the video frame at `sourceTime` is held for
    /// `seconds`.</summary>
    public MediaEditList InsertFreeze(double at, double sourceTime, double seconds)
        => seconds < MinPiece || !double.IsFinite(sourceTime) ? this
            : InsertPieces(at, new[] { new EditPiece(PieceKind.Freeze, Math.Max(0, sourceTime), Math.Max(0, sourceTime), seconds, 0, null, 1) });

    /// <summary>Every freeze on the timeline: `(source, at, length)`, where `at` is the absolute
    /// play time the freeze starts.</summary>
    public IReadOnlyList<(double Source, double At, double Length)> Freezes {
        get {
            var o = new List<(double, double, double)>();
            double t = 0;
            foreach (var p in _pieces) {
                if (p.Kind == PieceKind.Freeze) o.Add((p.SourceStart, t, p.Length));
                t += p.Length;
            }
            return o;
        }
    }

    /// <summary>Every still on the timeline as absolute play times: `(file, at, length, anchor)`,
    /// where `anchor` is the source time of the neighbouring picture.</summary>
    public IReadOnlyList<(string File, double At, double Length, double Anchor)> Stills {
        get {
            var o = new List<(string, double, double, double)>();
            double t = 0;
            for (var i = 0; i < _pieces.Length; i++) {
                var p = _pieces[i];
                if (p.Kind == PieceKind.Still && p.File != null) o.Add((p.File, t, p.Length, AnchorBefore(i)));
                t += p.Length;
            }
            return o;
        }
    }

    /// <summary>Source time at the seam that starts piece <paramref name="i"/>: the end of the
    /// nearest source piece before it, or the frame of a freeze.</summary>
    private double AnchorBefore(int i) {
        for (var j = i - 1; j >= 0; j--) {
            if (_pieces[j].HasSource) return _pieces[j].SourceEnd;
            // A freeze has no source span, so its frame stands in as the anchor.
            if (_pieces[j].Kind == PieceKind.Freeze) return _pieces[j].SourceStart;
        }
        // A piece at the very start has no left neighbour; the first source after it is used.
        for (var j = i + 1; j < _pieces.Length; j++)
            if (_pieces[j].HasSource || _pieces[j].Kind == PieceKind.Freeze) return _pieces[j].SourceStart;
        // Only reached when the list has no source or freeze piece at all.
        return 0;
    }

    /// <summary>Every imported clip on the timeline as absolute play times:
    /// `(file, at, length, anchor)`.</summary>
    public IReadOnlyList<(string File, double At, double Length, double Anchor)> Clips {
        get {
            var o = new List<(string, double, double, double)>();
            double t = 0;
            for (var i = 0; i < _pieces.Length; i++) {
                var p = _pieces[i];
                if (p.Kind == PieceKind.Imported && p.File != null) o.Add((p.File, t, p.Length, AnchorBefore(i)));
                t += p.Length;
            }
            return o;
        }
    }

    /// <summary>Every silenced piece that carries a file: `(anchor, length)`.</summary>
    public IReadOnlyList<(double Anchor, double Length)> MutedClips {
        get {
            var o = new List<(double, double)>();
            for (var i = 0; i < _pieces.Length; i++) {
                var p = _pieces[i];
                if (p.IsSilenced && p.File != null) o.Add((AnchorBefore(i), p.Length));
            }
            return o;
        }
    }

    /// <summary>Insert `seconds` of silence at a point. Ripples like a paste.</summary>
    public MediaEditList InsertSilence(double at, double seconds) {
        if (seconds < MinPiece) return this;
        var list = SplitAt(_pieces, Math.Clamp(at, 0, Length));
        // `at` is used unclamped here, so a point past the end still lands after the last piece.
        list.Insert(IndexAt(list, at), new EditPiece(PieceKind.Inserted, 0, 0, seconds, 0, null, 1));
        return new MediaEditList(list.ToArray());
    }

    /// <summary>The absolute play time of a source position. Where the source was edited away,
    /// `Forward` gives the start of the next source piece and `Backward` the end of the last one
    /// before it; null when there is none.</summary>
    public double? FromSource(double source, SnapDirection snap) {
        double play = 0;
        double? before = null;
        foreach (var p in _pieces) {
            if (p.HasSource) {
                // 1e-9 of slack at both ends, so a time on a seam still matches the piece.
                if (source >= p.SourceStart - 1e-9 && source <= p.SourceEnd + 1e-9)
                    return play + Math.Clamp((source - p.SourceStart) / p.Rate, 0, p.Length);
                // Pieces are walked in play order, so this is the first later piece whose source
                // starts past the point. It is not always the nearest one in source time.
                if (snap == SnapDirection.Forward && p.SourceStart > source) return play;
                // Keeps overwriting, so the last matching piece in play order wins.
                if (snap == SnapDirection.Backward && p.SourceEnd <= source) before = play + p.Length;
            }
            play += p.Length;
        }
        return snap == SnapDirection.Backward ? before : null;
    }

    /// <summary>The absolute play time of a source position, or null where it was edited away.</summary>
    public double? PointFromSource(double source) {
        double play = 0;
        foreach (var p in _pieces) {
            if (p.HasSource && source >= p.SourceStart - 1e-9 && source <= p.SourceEnd + 1e-9)
                return play + Math.Clamp((source - p.SourceStart) / p.Rate, 0, p.Length);
            play += p.Length;
        }
        return null;
    }

    /// <summary>The piece playing at absolute time <paramref name="t"/> and where it starts.</summary>
    public (EditPiece Piece, double Start)? PieceAt(double t) {
        double start = 0;
        foreach (var p in _pieces) {
            // The check is half-open, so a time on a boundary belongs to the later piece. Time at
            // or past Length returns null.
            if (t < start + p.Length) return (p, start);
            start += p.Length;
        }
        return null;
    }

    /// <summary>The source time playing at absolute time <paramref name="t"/>, or null where
    /// nothing from the source plays.</summary>
    public double? ToSource(double t) {
        if (PieceAt(t) is not var (p, start) || !p.HasSource) return null;
        // Example: a piece at play 10 with source 30 and rate 2 maps play 11 to source 32.
        return p.SourceStart + (t - start) * p.Rate;
    }

    /// <summary>The source ranges still played, with adjacent ranges merged.</summary>
    public IReadOnlyList<(double From, double To)> KeptSourceRanges() {
        var o = new List<(double From, double To)>();
        foreach (var p in _pieces.Where(p => p.HasSource)) {
            if (o.Count > 0 && Math.Abs(o[^1].To - p.SourceStart) < 1e-6)
                o[^1] = (o[^1].From, p.SourceEnd);
            else o.Add((p.SourceStart, p.SourceEnd));
        }
        return o;
    }

    /// <summary>The source ranges no piece plays any more.</summary>
    public IReadOnlyList<(double From, double To)> RemovedSourceRanges(double sourceLength) {
        var o = new List<(double, double)>();
        double t = 0;
        foreach (var (from, to) in _pieces.Where(p => p.HasSource)
                     .Select(p => (p.SourceStart, p.SourceEnd)).OrderBy(x => x.Item1)) {
            if (from - t > MinPiece) o.Add((t, from));
            // Uses the larger end so overlapping spans from pasted copies never move t backwards.
            t = Math.Max(t, to);
        }
        if (sourceLength - t > MinPiece) o.Add((t, sourceLength));
        return o;
    }

    private static (double, double) Order(double a, double b) => a <= b ? (a, b) : (b, a);

    private static List<EditPiece> SplitAt(IEnumerable<EditPiece> pieces, double at) {
        var o = new List<EditPiece>();
        double t = 0;
        foreach (var p in pieces) {
            var end = t + p.Length;
            // No cut within MinPiece of an existing edge, so a split on a boundary leaves the list
            // unchanged.
            if (at > t + MinPiece && at < end - MinPiece) {
                var head = at - t;
                // Play time to source time. A head of 2 s at rate 2 from source 10 cuts at source
                // 14.
                var cut = p.SourceStart + head * p.Rate;
                // Added pieces keep their whole source span on both halves. Only the length is
                // split.
                o.Add(p.IsAdded ? p with { Length = head } : p with { SourceEnd = cut, Length = head });
                o.Add(p.IsAdded ? p with { Length = p.Length - head } : p with { SourceStart = cut, Length = p.Length - head });
            } else o.Add(p);
            t = end;
        }
        return o;
    }

    /// <summary>Walks the pieces, telling those inside `[a, b]` (by their middle) from those
    /// outside. Outside pieces pass through; inside pieces are mapped by `inside`, or dropped when
    /// it is null. With `keepInside` only the inside pieces come back, unchanged.</summary>
    private static IEnumerable<EditPiece> Between(List<EditPiece> list, double a, double b,
        Func<EditPiece, EditPiece> inside, bool keepInside = false) {
        double pos = 0;
        foreach (var p in list) {
            var mid = pos + p.Length / 2;
            // Goes by the middle, so a piece that only touches the range at an edge counts as
            // outside.
            var isInside = mid > a && mid < b;
            pos += p.Length;
            if (keepInside) {
                if (isInside) yield return p;
            } else if (!isInside) yield return p;
            else if (inside != null) yield return inside(p);
        }
    }

    private static int IndexAt(List<EditPiece> list, double at) {
        var i = 0;
        double t = 0;
        // Stops at the first piece that ends past `at`. A piece ending exactly at `at` is skipped,
        // and the slack absorbs rounding.
        while (i < list.Count && t + list[i].Length <= at + 0.0005) {
            t += list[i].Length;
            i++;
        }
        return i;
    }

    public bool Equals(MediaEditList other)
        => other != null && _pieces.AsSpan().SequenceEqual(other._pieces);

    public override bool Equals(object obj) => Equals(obj as MediaEditList);

    /// <summary>
    /// Equal lists always have the same count, so hashing on the count agrees with Equals.
    /// </summary>
    public override int GetHashCode() => _pieces.Length;
}
