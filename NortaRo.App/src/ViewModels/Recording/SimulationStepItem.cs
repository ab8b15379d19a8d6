#region using

using CommunityToolkit.Mvvm.ComponentModel;
using ScreenshotImage = System.Windows.Media.Imaging.BitmapSource;

#endregion

namespace NortaRo.App.ViewModels.Recording;

public sealed partial class SimulationStepItem : ObservableObject
{
	#region Fields

	/// <summary>
	/// Bound for editing; the generated setter raises change notification.
	/// </summary>
	[ObservableProperty]
	private string _caption;

	/// <summary>
	/// Display position of the step, changeable when steps are reordered.
	/// </summary>
	[ObservableProperty]
	private int _number;

	#endregion

	#region Constructors

	/// <summary>
	/// Caption is set through the field so no change notification fires and CaptionEdited stays
	/// false.
	/// </summary>
	public SimulationStepItem(ScreenshotImage picture, double clickX, double clickY, string caption)
	{
		this.Picture = picture;
		this.ClickX = clickX;
		this.ClickY = clickY;
		this._caption = caption;
	}

	#endregion

	#region Properties

	/// <summary>
	///     The full, unscaled capture.
	/// </summary>
	public ScreenshotImage Picture { get; }

	/// <summary>
	///     The click's X coordinate on <see cref="Picture" />.
	/// </summary>
	public double ClickX { get; }

	/// <summary>
	///     The click's Y coordinate on <see cref="Picture" />.
	/// </summary>
	public double ClickY { get; }

	/// <summary>
	///     <c>true</c> once the learner has typed their own caption there.
	///     A hand-written one is never overwritten by the caption the simulation derives.
	/// </summary>
	public bool CaptionEdited { get; set; }

	#endregion
}
