using System.IO;
using System.Text;
using NortaRo.Core.Media.Editing;

namespace NortaRo.Core.Media.Recording;

/// <summary>One caption: a time span showing some text. Offsets are seconds from
/// the start of the take that was recorded.</summary>
public readonly record struct KeystrokeCaption(double Start, double End, string Text);

/// <summary>
/// Turns recorded keystrokes into what is written on a learning video: the text
/// as it grows letter by letter, shortcuts in full.
/// </summary>
/// <remarks>
/// <para>
/// Typed letters arrive one at a time. A run of them with no pause longer than
/// <see cref="GroupGap"/> is shown growing — "S", then "Sh", then "Sho". Enter or
/// Tab inside a run ends it; any other key that is not a letter is shown on its
/// own as a shortcut.
/// </para>
/// </remarks>
public static class KeystrokeCaptions
{
    /// <summary>The recorded names of Enter, Tab and Backspace.</summary>
    public const string Enter = "Enter";
    public const string Tab = "Tab";
    public const string Backspace = "Backspace";

    /// <summary>Longest pause, in seconds, between keys of one run of text.</summary>
    public const double GroupGap = 1.5;

    /// <summary>How long a run of text stays on screen after its last key.</summary>
    public const double HoldSeconds = 1.5;

    /// <summary>Most characters one caption shows; a longer run shows its end.</summary>
    public const int MaxChars = 40;

    /// <summary>More than this and each run is shown whole — see <see cref="Build"/>.</summary>
    public const int MaxCaptions = 300;

    /// <summary>Groups keystrokes into runs of text and lone keys, in time order.</summary>
    public static IReadOnlyList<KeyGroup> Group(IEnumerable<RecordedKey> keys, double duration = 0)
    {
        var groups = new List<KeyGroup>();
        StringBuilder? text = null;
        double start = 0, last = double.NegativeInfinity;
        List<(double Seconds, string Text)>? snaps = null;

        void Close()
        {
            // A run left with nothing but spaces, or backspaced to nothing, is dropped here.
            // Whenever text is set, snaps is set with it.
            if (text is not null && text.ToString().Trim().Length > 0)
                groups.Add(new KeyGroup(start, last, text.ToString(), false, snaps!));
            text = null;
            snaps = null;
        }

        foreach (var key in keys.Where(k => k is not null && double.IsFinite(k.Seconds)
            && k.Seconds >= 0 && !string.IsNullOrEmpty(k.Text)).OrderBy(k => k.Seconds))
        {
            // A key down after the take's last frame never shows: the video ends.
            if (duration > 0 && key.Seconds >= duration) continue;
            // A key joins the open run if it comes at most GroupGap after the run's last key. Keys
            // at 1.0 and 2.5 join; keys at 1.0 and 2.6 start a new run.
            var joined = text is not null && key.Seconds - last <= GroupGap;
            if (key.IsChar)
            {
                if (!joined)
                {
                    Close();
                    text = new StringBuilder();
                    snaps = new List<(double Seconds, string Text)>();
                    start = key.Seconds;
                }
                // Line breaks are stripped and a tab becomes a space, so one typed character can
                // never split the caption line.
                text!.Append(key.Text.Replace("\r", "").Replace("\n", "").Replace("\t", " "));
                last = key.Seconds;
                // Each key records the text so far, giving "S", "Sh", "Sho". Captions turns these
                // snapshots into the growing steps.
                snaps!.Add((key.Seconds, text.ToString()));
                continue;
            }
            if (key.Text == Backspace)
            {
                // Deleting before any text was typed is just ignored.
                if (joined)
                {
                    // Backspace on an empty run leaves the length at 0. Its snapshot is blank, so
                    // Captions skips it.
                    if (text!.Length > 0) text.Length -= 1;
                    last = key.Seconds;
                    snaps!.Add((key.Seconds, text.ToString()));
                }
                continue;
            }

            // Enter or Tab with no open run falls through and is shown as a shortcut.
            if ((key.Text == Enter || key.Text == Tab) && joined)
            {
                // Newline or indent partway through typing ends the run of text.
                Close();
                continue;
            }

            // A shortcut: whatever text was accumulating goes first, then the keys.
            Close();
            // A shortcut is its own group, starting and ending at its key. Its single snapshot is
            // its name.
            groups.Add(new KeyGroup(key.Seconds, key.Seconds, key.Text, true, [(key.Seconds, key.Text)]));
        }

        Close();
        return groups;
    }

    /// <summary>
    /// Captions for the keys of a take <paramref name="duration"/> seconds long.
    /// Growing captions are tried first; if there are more than
    /// <see cref="MaxCaptions"/>, each run goes in whole instead. If even that is
    /// too many, the earliest are kept.
    /// </summary>
    public static IReadOnlyList<KeystrokeCaption> Build(
        IEnumerable<RecordedKey> keys, double duration = 0)
    {
        var groups = Group(keys, duration);
        var stepped = Captions(groups, duration, growing: true);
        // Whole runs give at most one caption per group, so this is the fewest the groups allow.
        if (stepped.Count > MaxCaptions) stepped = Captions(groups, duration, growing: false);
        if (stepped.Count <= MaxCaptions) return stepped;
        return stepped.Take(MaxCaptions).ToList();
    }

    static List<KeystrokeCaption> Captions(IReadOnlyList<KeyGroup> groups, double duration,
        bool growing)
    {
        var list = new List<KeystrokeCaption>();
        for (int i = 0; i < groups.Count; i++)
        {
            var g = groups[i];
            // A caption ends no later than the next one begins, so two never overlap.
            double next = i + 1 < groups.Count ? groups[i + 1].Start : double.PositiveInfinity;
            if (duration > 0) next = Math.Min(next, duration);
            // A run stays up GroupGap after its last key, cut at the next group or the take's end.
            // If End is 10 and the next group starts at 10.8, shown is 10.8; with no next group
            // and no duration, it is 11.5.
            double shown = Math.Min(g.End + GroupGap, next);
            if (!growing || g.IsShortcut)
            {
                // A caption with no time left, such as a shortcut pressed where the next one
                // starts, is dropped.
                if (shown > g.Start) list.Add(new KeystrokeCaption(g.Start, shown, Display(g.Text)));
                continue;
            }

            for (int s = 0; s < g.Snapshots.Count; s++)
            {
                var (at, text) = g.Snapshots[s];
                // Each step lasts until the next keystroke of the run; the last step lasts until
                // shown.
                double until = s + 1 < g.Snapshots.Count ? g.Snapshots[s + 1].At : shown;
                // Skips steps with no length (two keys at the same instant) and blank steps.
                if (until <= at || text.Trim().Length == 0) continue;
                string shownText = Display(text);
                // The same text straight after itself lengthens that caption.
                if (list.Count > 0 && list[^1].Text == shownText
                    && Math.Abs(list[^1].End - at) < 1e-9)
                    list[^1] = list[^1] with { End = until };
                else list.Add(new KeystrokeCaption(at, until, shownText));
            }
        }
        return list;
    }

    /// <summary>What to show for a run of text: the end of it, if that is long.</summary>
    public static string Display(string text)
    {
        text = text.Replace("\r", "").Replace("\n", " ");
        // A 50-character run shows as "..." plus its last 37 characters, 40 in all.
        return text.Length > MaxChars ? "..." + text[^(MaxChars - 3)..] : text;
    }

    /// <summary>Point size for captions on a frame of this height.</summary>
    public static int FontSize(int height) => Math.Clamp((int)Math.Round(height * 0.045), 16, 64);

    /// <summary>Writes each caption's text to its own numbered file, for drawtext
    /// to read.</summary>
    public static IReadOnlyList<string> WriteTextFiles(
        IReadOnlyList<KeystrokeCaption> captions, string folder)
    {
        Directory.CreateDirectory(folder);
        var files = new List<string>(captions.Count);
        for (int i = 0; i < captions.Count; i++)
        {
            // Files are numbered in caption order from 001, because Graph pairs the i-th file with
            // the i-th caption. Files with the same names are overwritten.
            string file = Path.Combine(folder, $"key-{i + 1:000}.txt");
            // Written without a byte-order mark, so no stray bytes land in the text drawtext
            // reads.
            File.WriteAllText(file, captions[i].Text, new UTF8Encoding(false));
            files.Add(file);
        }
        return files;
    }

    /// <summary>
    /// ffmpeg's filtergraph for drawing the captions: white text on a dark box,
    /// centred near the bottom, each shown between its start and end. Null when
    /// there are no captions or not a text file for each.
    /// </summary>
    public static string? Graph(
        IReadOnlyList<KeystrokeCaption> captions, IReadOnlyList<string> textFiles,
        int height, string fontFile, string input = "[0:v]", string output = "[v]")
    {
        // Extra text files beyond the caption count are ignored.
        if (captions.Count == 0 || textFiles.Count < captions.Count) return null;

        int size = FontSize(height);
        // At size 49 the box border is 16 px. A 1080-pixel frame puts the text 65 px above the
        // bottom.
        int pad = Math.Max(4, size / 3);
        int bottom = Math.Max(8, (int)Math.Round(height * 0.06));
        // Quote the font file: a Windows path's drive-letter colon reads as the
        // option separator inside a filtergraph.
        string font = NortaRo.Core.Media.Editing.VideoEditArgs.Quote(Path.GetFullPath(fontFile));

        // expansion=none makes drawtext print '%' in typed text literally instead of reading it as
        // an expansion.
        var parts = captions.Select((c, i) =>
            $"drawtext=fontfile='{font}':textfile='{NortaRo.Core.Media.Editing.VideoEditArgs.Quote(Path.GetFullPath(textFiles[i]))}'" +
            $":expansion=none:fontsize={size}:fontcolor=white" +
            $":box=1:boxcolor=black@0.65:boxborderw={pad}" +
            $":x=(w-text_w)/2:y=h-text_h-{bottom}" +
            $":enable='between(t,{F(c.Start)},{F(c.End)})'");
        return input + string.Join(",", parts) + output;
    }

    /// <summary>
    /// Invariant culture keeps a '.' decimal point; a ',' would split the filter's arguments.
    /// </summary>
    static string F(double value) =>
        value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
}
