using System.Globalization;

namespace NortaRo.Core.Media.Captions;

public static partial class CaptionTime
{
    /// <summary>
    /// Reads <c>[h…:]mm:ss(.|,)fff</c> as the caption formats write it: the hours may be left out,
    /// minutes and seconds run below 60, and the fraction after the dot or comma is read as a fraction
    /// of a second (so ".5", ".50" and ".500" are all half a second).
    /// </summary>
    public static bool TryParse(ReadOnlySpan<char> text, out double seconds)
    {
        seconds = 0;
        var s = text.Trim();
        var sep = s.LastIndexOfAny('.', ',');
        if (sep <= 0 || sep == s.Length - 1) return false;
        var fraction = s[(sep + 1)..];
        if (!AllDigits(fraction)) return false;

        var clock = s[..sep];
        Span<Range> fields = stackalloc Range[4];
        var count = clock.Split(fields, ':');
        if (count is < 2 or > 3) return false;

        long hours = 0;
        if (count == 3)
        {
            var h = clock[fields[0]];
            if (h.Length == 0 || !AllDigits(h) || !long.TryParse(h, NumberStyles.None, CultureInfo.InvariantCulture, out hours)) return false;
        }
        var m = clock[fields[count - 2]];
        var sec = clock[fields[count - 1]];
        if (m.Length is 0 or > 2 || sec.Length is 0 or > 2 || !AllDigits(m) || !AllDigits(sec)) return false;
        var minutes = int.Parse(m, CultureInfo.InvariantCulture);
        var whole = int.Parse(sec, CultureInfo.InvariantCulture);
        if (minutes >= SecondsPerMinute || whole >= SecondsPerMinute) return false;

        var part = double.Parse("0." + fraction.ToString(), CultureInfo.InvariantCulture);
        seconds = hours * SecondsPerHour + minutes * SecondsPerMinute + whole + Math.Round(part * MillisPerSecond) / MillisPerSecond;
        return true;
    }
}
