namespace NortaRo.Core.Export;

/// <summary>
/// File names that survive a round trip through Moodle packages, web servers and Windows Explorer.
/// </summary>
public static class ExportFileNames
{
    private const int MaxNameLength = 60;

    /// <summary>Filesystem- and URL-safe version of a slide name.</summary>
    public static string Sanitize(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var clean = new string((name ?? string.Empty).Select(c => invalid.Contains(c) || char.IsControl(c) ? '-' : c).ToArray())
            .Trim(' ', '.', '-');
        while (clean.Contains("--", StringComparison.Ordinal)) clean = clean.Replace("--", "-", StringComparison.Ordinal);
        // Cutting the name to 60 can expose trailing separators again, so they are trimmed once
        // more and the name may end up shorter than 60.
        if (clean.Length > MaxNameLength) clean = clean[..MaxNameLength].TrimEnd(' ', '.', '-');
        // A name that is empty after cleaning becomes "slide".
        return clean.Length == 0 ? "slide" : clean;
    }

    /// <summary>
    /// <c>03-hotspots.png</c>, or <c>03-hotspots-mobile.png</c> per breakpoint. The number is
    /// zero-padded to the width of the slide count so folders sort correctly.
    /// </summary>
    public static string ForSlide(int number, int total, string slideName, string? suffix, string extension)
    {
        // The width is at least 2. With a total of 150 the width is 3 and slide 7 becomes "007";
        // with a total of 9, slide 7 becomes "07". A number wider than the total is never cut.
        var width = Math.Max(2, total.ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
        var head = number.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(width, '0');
        var tag = string.IsNullOrEmpty(suffix) ? string.Empty : "-" + suffix;
        return $"{head}-{Sanitize(slideName)}{tag}.{extension.TrimStart('.')}";
    }
}
