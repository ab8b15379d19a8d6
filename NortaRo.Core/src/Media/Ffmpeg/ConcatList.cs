namespace NortaRo.Core.Media.Ffmpeg;
using System.Globalization;

/// <summary>
/// The ffmpeg concat-demuxer list: for each slide a file ("file '…'" / "duration <seconds>").
///
/// A video shows each still as long as its list says, with no one waiting for a sound to stop, which is why
/// a slide with a sound that would be cut off is longer than its own length (<see cref="CourseVideoPlanner"/>).
/// The durations must add up to the real length of each picture's video: a wrong one shifts every slide after
/// it, the sounds with it.
/// </summary>
public static class ConcatList
{
    /// <param name="slides">Each slide with how long it stays on the picture, seconds, in order.</param>
    public static string Build(IReadOnlyList<(string FilePath, double Seconds)> slides)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var (path, seconds) in slides)
        {
            sb.Append("file '").Append(Escape(path)).Append("'\n");
            // Invariant culture keeps a decimal point whatever the machine's locale; three
            // decimals round the duration, so each slide can drift by up to half a millisecond.
            sb.Append("duration ").Append(seconds.ToString("0.###", CultureInfo.InvariantCulture)).Append('\n');
        }
        // the last file is repeated without a duration so the last slide is not cut short (concat list rule)
        if (slides.Count > 0)
        {
            // Without this repeat the concat demuxer ignores the last duration line.
            sb.Append("file '").Append(Escape(slides[^1].FilePath)).Append("'\n");
        }

        return sb.ToString();
    }

    /// <summary>Quotes a path for the concat list: forward slashes, and a single quote inside the quotes is escaped.</summary>
    public static string Escape(string path) => path.Replace('\\', '/').Replace("'", "'\\''", StringComparison.Ordinal);
}
