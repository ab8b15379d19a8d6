namespace NortaRo.Core.Interactions;

/// <summary>The playback rates a video may run at. Anything outside the set reloads as the nearest
/// one.</summary>
public static class PlaybackSpeeds
{
	/// <summary>The rate a video runs at until its author asks otherwise.</summary>
	public const double Normal = 1;

	/// <summary>The permitted rates, ascending.</summary>
	public static IReadOnlyList<double> Allowed { get; } = [0.5, 0.75, 1, 1.25, 1.5, 2];

	/// <summary>The rate a recorded value stands for: the nearest permitted one, or
	/// <see cref="Normal"/> for a value that is no finite number.</summary>
	public static double Sanitize(double value)
	{
		// NaN and infinities would make every distance compare false, so they are mapped to Normal
		// first.
		if (!double.IsFinite(value)) { return Normal; }
		var best = Allowed[0];
		foreach (var speed in Allowed.Skip(1))
		{
			// Strictly less, so a value halfway between two rates keeps the lower one: 0.625 gives
			// 0.5.
			if (Math.Abs(speed - value) < Math.Abs(best - value)) { best = speed; }
		}
		return best;
	}
}
