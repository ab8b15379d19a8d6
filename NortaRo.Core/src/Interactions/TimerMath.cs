namespace NortaRo.Core.Interactions;

/// <summary>Which way a timer interaction's clock runs.</summary>
public enum TimerMode
{
	/// <summary>Counts down from the duration; done when it reaches zero.</summary>
	Countdown,

	/// <summary>Counts up; done once it reaches a positive duration.</summary>
	CountUp,
}

/// <summary>How the displayed time is written.</summary>
public enum TimerFormat
{
	MinutesSeconds,
	Seconds,
	HoursMinutesSeconds,
}

/// <summary>
/// The timer interaction's clock arithmetic. Pure, so the rounding, the completion check and the
/// spoken form can be tested without a running host.
/// </summary>
public static class TimerMath
{
	/// <summary>Whole seconds to show: counting down, a fraction of a second left rounds up to 1
	/// rather than showing zero early; counting up, the figure rounds down and never exceeds a
	/// positive duration.</summary>
	public static int Shown(TimerMode mode, double duration, double elapsed)
	{
		var d = Math.Max(0, duration);
		var e = Math.Max(0, elapsed);
		// A non-positive duration leaves elapsed uncapped, so counting up just keeps going.
		if (d > 0) { e = Math.Min(e, d); }
		return mode == TimerMode.Countdown
			? (int)Math.Ceiling(d - e - 1e-9)
			: (int)Math.Floor(e + 1e-9);
	}

	/// <summary>How far the clock has run, 0-1: counting down drains from 1 to 0, counting up fills
	/// from 0 to 1. A duration that is not positive reads as 0.</summary>
	public static double Progress(TimerMode mode, double duration, double elapsed) =>
		!(duration > 0) ? 0
			: mode == TimerMode.Countdown ? 1 - Math.Clamp(Math.Max(0, elapsed) / duration, 0, 1)
			: Math.Clamp(Math.Max(0, elapsed) / duration, 0, 1);

	/// <summary>Counting down is done once the clock has run out; counting up once it reaches a
	/// positive duration. The small epsilon absorbs floating-point noise.</summary>
	public static bool IsDone(TimerMode mode, double duration, double elapsed) =>
		mode == TimerMode.Countdown ? elapsed >= Math.Max(0, duration) - 1e-9
			: duration > 0 && elapsed >= duration - 1e-9;

	/// <summary>The written form of the time, invariant-cultured like the rest of the core.</summary>
	public static string Format(int seconds, TimerFormat format)
	{
		var s = Math.Max(0, seconds);
		string Two(int v) => v.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
		return format switch
		{
			TimerFormat.Seconds => s.ToString(System.Globalization.CultureInfo.InvariantCulture),
			TimerFormat.HoursMinutesSeconds =>
				(s / 3600).ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + Two((s / 60) % 60) + ":" + Two(s % 60),
			_ => (s / 60).ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + Two(s % 60),
		};
	}

	/// <summary>The time as spoken units - "2 minutes 5 seconds" - for a screen reader: each non-zero
	/// unit with its singular or plural word, seconds spoken when nothing else is, and a trailing
	/// "left" or "elapsed" saying which way the clock runs.</summary>
	public static string Spoken(int seconds, TimerMode mode)
	{
		var s = Math.Max(0, seconds);
		var parts = new List<string>();
		foreach (var (unit, word) in new[] { (3600, "hour"), (60, "minute"), (1, "second") })
		{
			// Hours are not wrapped; minutes and seconds are taken within their unit, so 3725
			// reads "1 hour 2 minutes 5 seconds left".
			var value = unit == 3600 ? s / unit : (s / unit) % 60;
			// Seconds are spoken when nothing else is: "0 seconds" is still an answer.
			if (value == 0 && (unit != 1 || parts.Count != 0)) { continue; }
			parts.Add(value.ToString(System.Globalization.CultureInfo.InvariantCulture)
				+ (value == 1 ? " " + word : " " + word + "s"));
		}
		return string.Join(" ", parts) + (mode == TimerMode.Countdown ? " left" : " elapsed");
	}
}

/// <summary>
/// A meter interaction's figure: where a value sits on its range, and the label shown and spoken for
/// it. Pure, so both are tested in the core.
/// </summary>
public static class MeterMath
{
	/// <summary>Where the value sits between the minimum and the maximum, 0-1. A degenerate range
	/// (maximum not above minimum) or a value that is no number reads as 0; out-of-range values are
	/// clamped.</summary>
	public static double Fraction(double value, double minimum, double maximum) =>
		!(maximum > minimum) || double.IsNaN(value) ? 0 : Math.Clamp((value - minimum) / (maximum - minimum), 0, 1);

	/// <summary>The meter's label: a whole percentage, the value over the maximum, or nothing.</summary>
	public static string Label(double value, double minimum, double maximum, ProgressLabel label) => label switch
	{
		ProgressLabel.Percent =>
			Math.Round(Fraction(value, minimum, maximum) * 100, MidpointRounding.AwayFromZero)
				.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%",
		ProgressLabel.Value => Num(Math.Clamp(value, Math.Min(minimum, maximum), Math.Max(minimum, maximum))) + " / " + Num(maximum),
		_ => string.Empty,
	};

	static string Num(double v)
	{
		// Rounding to two decimals keeps "0.1 * 3" reading as 0.3 rather than 0.30000000000000004,
		// and a rounded zero is written as 0 rather than -0.
		var rounded = Math.Round(v, 2, MidpointRounding.AwayFromZero);
		// Compares equal for -0, and the assignment replaces it with positive zero.
		if (rounded == 0) { rounded = 0; }
		return rounded.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
	}
}
