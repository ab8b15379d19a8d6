using System.Collections.Generic;

namespace NortaRo.Core.Model;

/// <summary>
/// A picture's crop margins, each a percentage of its side; a state can override them.
/// </summary>
public sealed record PictureCrop(double Left, double Top, double Right, double Bottom)
{
	public static IReadOnlyList<string> Properties { get; } = ["CropLeft", "CropTop", "CropRight", "CropBottom"];

	public static PictureCrop None { get; } = new(0, 0, 0, 0);

	public static bool Owns(string property) => Properties.Contains(property, StringComparer.Ordinal);

	/// <summary>
	/// Margins are clamped to non-negative by With, so a zero sum means no crop; values built
	/// directly skip that clamp.
	/// </summary>
	public bool IsEmpty => Left + Top + Right + Bottom <= 0;

	/// <summary>
	/// The image's values are taken as they are, with no clamping.
	/// </summary>
	public static PictureCrop Of(ImageObject image) =>
		new(image.CropLeft, image.CropTop, image.CropRight, image.CropBottom);

	public double Get(string property) => property switch
	{
		"CropLeft" => Left,
		"CropTop" => Top,
		"CropRight" => Right,
		"CropBottom" => Bottom,
		_ => throw new ArgumentException($"'{property}' is not a crop property.", nameof(property)),
	};

	/// <summary>A copy with one margin replaced, clamped to 0–90; a non-finite value counts as 0.</summary>
	public PictureCrop With(string property, double value)
	{
		// NaN and infinities become 0 before clamping, so 120 gives 90 and -5 gives 0.
		double clamped = Math.Clamp(double.IsFinite(value) ? value : 0, 0, 90);
		return property switch
		{
			"CropLeft" => this with { Left = clamped },
			"CropTop" => this with { Top = clamped },
			"CropRight" => this with { Right = clamped },
			"CropBottom" => this with { Bottom = clamped },
			_ => throw new ArgumentException($"'{property}' is not a crop property.", nameof(property)),
		};
	}
}
