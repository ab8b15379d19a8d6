using System.Collections.Generic;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Draws the edit list's picture from the loaded peaks, without rendering any audio: each output
/// bucket takes the loudest peak under the piece playing at its middle, scaled by the document's
/// gain and the piece's own gain.
/// </summary>
public static class EditedPeaks {
    /// <param name="imported">Peaks and length of each imported file, keyed by file name. A bucket
    /// over an imported clip whose file is missing here stays empty.</param>
    public static float[] Build(MediaEditList list, float[] sourcePeaks, double sourceLength,
        double gainDb, int buckets,
        IReadOnlyDictionary<string, (float[] Peaks, double Length)> imported = null) {
        // A zero or negative count is raised to one bucket, so the result always has at least one
        // entry.
        buckets = System.Math.Max(1, buckets);
        var o = new float[buckets];
        // An empty source, a zero length or an empty list gives all-zero peaks rather than a
        // division by zero below.
        if (sourcePeaks.Length == 0 || sourceLength <= 0 || list.Length <= 0) return o;

        // Decibels to linear amplitude: -6 dB gives about 0.5, 0 dB gives 1.
        var g = (float)System.Math.Pow(10, gainDb / 20.0);
        var len = list.Length;
        for (var b = 0; b < buckets; b++) {
            var a = len * b / buckets;
            var z = len * (b + 1) / buckets;

            // The piece playing at the bucket's middle stands for it.
            var hit = list.PieceAt((a + z) / 2.0);
            // A gap past the end and any silent piece both leave the bucket at zero.
            if (hit is not var (p, start) || !p.IsAudible) continue;

            // An imported clip reads its own file's peaks rather than the source's.
            var (peaks, srcLen) = (sourcePeaks, sourceLength);
            if (p.Kind == PieceKind.Imported) {
                if (imported == null || p.File == null || !imported.TryGetValue(p.File, out var f)
                    || f.Peaks.Length == 0 || f.Length <= 0) continue;
                (peaks, srcLen) = f;
            }

            // Within the piece, source = p.SourceStart + (piece time) * p.Rate.
            var s0 = p.SourceStart + System.Math.Max(0, a - start) * p.Rate;
            // The end is held at least 1e-6 past the start, so a bucket shorter than that still
            // reads one peak.
            var s1 = p.SourceStart + System.Math.Min(p.Length, System.Math.Max(z - start, a - start + 1e-6)) * p.Rate;

            // Source seconds to a peak index. With 1000 peaks over 10 s, source 2.5 gives index
            // 250.
            var i0 = System.Math.Clamp((int)(s0 / srcLen * peaks.Length), 0, peaks.Length - 1);
            // Clamped from below at i0, so the scan never runs backwards.
            var i1 = System.Math.Clamp((int)(s1 / srcLen * peaks.Length), i0, peaks.Length - 1);
            var m = 0f;
            for (var i = i0; i <= i1; i++) if (peaks[i] > m) m = peaks[i];
            // The result is capped at 1, so a positive gain can saturate a bucket but never go
            // past full scale.
            o[b] = System.Math.Min(1f, m * g * (p.HasGain ? (float)System.Math.Pow(10, p.GainDb / 20.0) : 1));
        }
        return o;
    }
}
