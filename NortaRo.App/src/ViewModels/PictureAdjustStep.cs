using System.Windows.Input;
using System.Windows.Media;

namespace NortaRo.App.ViewModels;

/// <summary>One Brightness/Contrast step for a Picture Underlay tile.</summary>
public sealed record PictureAdjustStep(
	string Value,
	string Label,
	string Tooltip,
	string Bright,
	Color DarkColor,
	Color LightColor,
	ICommand BrightnessCommand,
	ICommand ContrastCommand
);
