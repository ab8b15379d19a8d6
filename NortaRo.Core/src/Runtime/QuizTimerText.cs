namespace NortaRo.Core.Runtime;

using NortaRo.Core.Model;

/// <summary>
/// The on-screen text of the quiz countdown and its milestone announcements,
/// in one place so the browser, the authored preview and the runtime's
/// accessibility strings can never drift.
///
/// <para>The displayed time changes every second, which is too often to
/// read aloud. The number is spoken only at <see cref="AnnounceAt"/>,
/// while the prompt's own text shows the number quietly.</para>
///
/// <para>All values are seconds.</para>
/// </summary>
public static class QuizTimerText
{
    /// <summary>
    /// Five minutes, one minute, thirty and ten seconds left. A limit of
    /// ninety seconds announces only the last three.
    /// </summary>
    public static IReadOnlyList<double> AnnounceAt { get; } = [300, 60, 30, 10];

    /// <summary>M:SS of a seconds count, floored and never negative.</summary>
    public static string Clock(double seconds)
    {
        var s = double.IsFinite(seconds) ? (long)Math.Floor(Math.Max(0, seconds)) : 0;
        // Minutes are not wrapped into hours, so 3725 seconds shows as 62:05.
        return $"{s / 60}:{s % 60:00}";
    }

    /// <summary>
    /// The on-screen string for a timer format, at a wall-clock instant.
    /// Count times animate once a second; the screen reader is told only at
    /// <see cref="AnnounceAt"/>.
    /// </summary>
    public static string Format(double left, double total, QuizTimerFormat format)
    {
        // A left above the limit is cut to it, so elapsed never goes negative; a NaN or infinite
        // left counts as zero, which shows the timer as run out.
        left = Math.Clamp(double.IsFinite(left) ? left : 0, 0, Math.Max(0, total));
        var elapsed = Math.Max(0, total - left);

        return format switch
        {
            QuizTimerFormat.Elapsed => Clock(elapsed),
            QuizTimerFormat.RemainingOfTotal => $"{Clock(left)} / {Clock(total)}",
            QuizTimerFormat.ElapsedOfTotal => $"{Clock(elapsed)} / {Clock(total)}",
            _ => Clock(left),
        };
    }

    /// <summary>
    /// The milestones a session of <paramref name="total"/> seconds can hit:
    /// the announced times that are actually inside the limit, in order.
    /// Deterministic, so every renderer agrees on them without asking.
    /// </summary>
    public static IReadOnlyList<double> Milestones(double total)
    {
        if (!double.IsFinite(total) || total <= 0)
            return [];
        // Strictly below the limit, so a 60-second quiz starts at 60 without announcing it and
        // yields 30 and 10; a 300-second limit yields 60, 30 and 10.
        return AnnounceAt.Where(m => m < total).ToList();
    }

    /// <summary>
    /// The milestone crossed moving from <paramref name="before"/> to
    /// <paramref name="after"/> seconds left, or null when none was.
    ///
    /// <para>A milestone counts when <paramref name="before"/> is above it
    /// and <paramref name="after"/> is at or below it. Reaching zero is never
    /// reported as a milestone.</para>
    ///
    /// <para>When one jump passes several milestones, the first of them in
    /// <see cref="AnnounceAt"/> order (the largest) is returned.</para>
    /// </summary>
    public static double? Crossed(double total, double before, double after)
    {
        // Milestones keep AnnounceAt's descending order, so the first match is the largest
        // milestone passed in one jump.
        foreach (var m in Milestones(total))
        {
            // The after > 0 test keeps a jump straight to zero silent; with total 120, before 40
            // and after 0, nothing is returned even though 30 and 10 were passed.
            if (before > m && after <= m && after > 0)
                return m;
        }
        return null;
    }

    /// <summary>
    /// The phrase read at a milestone: "5 minutes left", "10 seconds left",
    /// and "1 hour 5 minutes left".
    /// </summary>
    public static string Spoken(double seconds)
    {
        // Truncation, not rounding: 59.9 is read as "59 seconds left", matching the floor used by
        // Clock.
        var s = double.IsFinite(seconds) ? (long)Math.Max(0, Math.Truncate(seconds)) : 0;
        var hours = s / 3600;
        var mins = s / 60 % 60;
        var secs = s % 60;

        var parts = new List<string>();
        if (hours > 0) parts.Add($"{hours} hour{(hours == 1 ? "" : "s")}");
        if (mins > 0) parts.Add($"{mins} minute{(mins == 1 ? "" : "s")}");
        // When nothing else was added, as for zero, this still gives "0 seconds left" instead of a
        // bare "left".
        if (secs > 0 || parts.Count == 0) parts.Add($"{secs} second{(secs == 1 ? "" : "s")}");

        return string.Join(" ", parts) + " left";
    }

    /// <summary>Whether a format simply counts upward.</summary>
    public static bool CountsUp(QuizTimerFormat format) =>
        format == QuizTimerFormat.Elapsed || format == QuizTimerFormat.ElapsedOfTotal;
}
