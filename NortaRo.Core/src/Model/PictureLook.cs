/*
 * Holds a picture's treatment values as an observable object, built from an ImageObject by Of or
 * copied by Clone. Both go through the clamping setters, so out-of-range image values arrive
 * already limited. Get reads a value by one of the names in Properties, and Owns checks a name
 * first.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// A picture's state-overridable treatment — brightness, contrast, saturation, colour
/// temperature, recolour and blur — as an observable value; each setter clamps its value to
/// the property's range and raises change notification.
/// </summary>
public sealed class PictureLook : ObservableObject
{
	public static IReadOnlyList<string> Properties { get; } =
		["Brightness", "Contrast", "Saturation", "ColorTemperature", "Recolor", "RecolorColor", "Blur"];

	/// <summary>
	/// Matching is ordinal and case-sensitive, so "brightness" is not owned.
	/// </summary>
	public static bool Owns(string property) => Properties.Contains(property, StringComparer.Ordinal);

	public double Brightness { get => _brightness; set => SetProperty(ref _brightness, Math.Clamp(value, -100, 100)); }
	public double Contrast { get => _contrast; set => SetProperty(ref _contrast, Math.Clamp(value, -100, 100)); }
	/// <summary>
	/// A NaN or infinity becomes 100 before clamping; 500 clamps to 400.
	/// </summary>
	public double Saturation { get => _saturation; set => SetProperty(ref _saturation, Math.Clamp(double.IsFinite(value) ? value : 100, 0, 400)); }
	/// <summary>
	/// Non-finite input falls back to 6500; 3000 clamps up to 4700.
	/// </summary>
	public double ColorTemperature { get => _temperature; set => SetProperty(ref _temperature, Math.Clamp(double.IsFinite(value) ? value : 6500, 4700, 11200)); }
	public ImageRecolor Recolor { get => _recolor; set => SetProperty(ref _recolor, value); }
	public string RecolorColor { get => _recolorColor; set => SetProperty(ref _recolorColor, value); }
	public double Blur { get => _blur; set => SetProperty(ref _blur, Math.Clamp(value, 0, 20)); }

	public static PictureLook Of(ImageObject image) => new()
	{
		Brightness = image.Brightness, Contrast = image.Contrast, Saturation = image.Saturation,
		ColorTemperature = image.ColorTemperature, Recolor = image.Recolor,
		RecolorColor = image.RecolorColor, Blur = image.Blur
	};

	public PictureLook Clone() => new()
	{
		Brightness = Brightness, Contrast = Contrast, Saturation = Saturation,
		ColorTemperature = ColorTemperature, Recolor = Recolor, RecolorColor = RecolorColor,
		Blur = Blur
	};

	/// <summary>
	/// Values come back boxed, so callers cast by property; any name outside Properties throws
	/// ArgumentException.
	/// </summary>
	public object Get(string property) => property switch
	{
		"Brightness" => Brightness,
		"Contrast" => Contrast,
		"Saturation" => Saturation,
		"ColorTemperature" => ColorTemperature,
		"Recolor" => Recolor,
		"RecolorColor" => RecolorColor,
		"Blur" => Blur,
		_ => throw new ArgumentException($"'{property}' is not a per-state picture property.", nameof(property)),
	};

	double _brightness;
	double _contrast;
	/// <summary>
	/// These starting values match the non-finite fallbacks in the Saturation and ColorTemperature
	/// setters.
	/// </summary>
	double _saturation = 100;
	double _temperature = 6500;
	double _blur;
	ImageRecolor _recolor;
	string _recolorColor = null!;
}
