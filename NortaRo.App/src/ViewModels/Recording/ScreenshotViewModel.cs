#region using

using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Recording;
using NortaRo.Core.Media.Recording;
using ScreenshotImage = System.Windows.Media.Imaging.BitmapSource;

#endregion

namespace NortaRo.App.ViewModels.Recording;

public sealed partial class ScreenshotViewModel : ObservableObject
{
	#region Constants

	/// <summary>
	///     The max width of a window preview.
	/// </summary>
	public const int ThumbnailWidth = 200;

	/// <summary>
	///     The max height of a window preview.
	/// </summary>
	public const int ThumbnailHeight = 130;

	#endregion

	#region Fields

	private readonly IScreenCapture _capture;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(InsertCommand))]
	private ScreenshotItem? _selected;

	#endregion

	#region Constructors

	public ScreenshotViewModel(IScreenCapture capture)
	{
		this._capture = capture;
		this.Windows = new ObservableCollection<ScreenshotItem>();
	}

	#endregion

	#region Properties

	/// <summary>
	///     Every visible window, with a thumbnail.
	/// </summary>
	public ObservableCollection<ScreenshotItem> Windows { get; }

	/// <summary>
	///     The captured image of the selected window.
	/// </summary>
	public ScreenshotImage? Picture { get; private set; }

	/// <summary>
	///     <c>true</c> when the user chose to clip a freehand region.
	/// </summary>
	public bool ClippingRequested { get; private set; }

	/// <summary>
	///     <c>true</c> when no window is on screen to choose from.
	/// </summary>
	public bool IsEmpty => this.Windows.Count == 0;

	#endregion

	#region Events

	/// <summary>
	///     Raised once the ViewModel is done, either with a screenshot or having been dismissed.
	/// </summary>
	public event EventHandler? Finished;

	#endregion

	#region Methods

	/// <summary>
	///     Builds the list of windows, rendering a thumbnail of each.
	/// </summary>
	public void Load()
	{
		this.Windows.Clear();
		foreach (var window in this._capture.ListWindows())
		{
			try
			{
				// Each window is captured at full size and then shrunk, so one that fails only
				// drops out of the list instead of aborting the load.
				this.Windows.Add(new ScreenshotItem(window, Shrink(this._capture.CaptureWindow(window))));
			}
			catch (Exception exception) when
				(exception is IOException or ArgumentException or ExternalException)
			{
				// a window that cannot be rendered - closed since it was listed, say
			}
		}

		// Picks the first window so insert works at once; null when none could be rendered, which
		// disables the command.
		this.Selected = this.Windows.FirstOrDefault();
		// IsEmpty is computed from the collection, so its change has to be raised by hand after
		// the rebuild.
		this.OnPropertyChanged(nameof(this.IsEmpty));
	}

	[RelayCommand(CanExecute = nameof(CanInsert))]
	private void Insert(ScreenshotItem? item)
	{
		// A null parameter, as from a button without a binding, falls back to the current
		// selection.
		if (item is null)
		{
			item = this.Selected;
		}

		if (item is null)
		{
			return;
		}

		try
		{
			// Captures again at full size rather than reusing the thumbnail; on failure Finished
			// is not raised and the dialog stays open.
			this.Picture = this._capture.CaptureWindow(item.Window);
		}
		catch (Exception exception) when (exception is IOException or ArgumentException or ExternalException)
		{
			// the window closed between listing and capture
			return;
		}

		this.Finished?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	///     A window can be inserted if one is, or can be, picked out.
	/// </summary>
	private bool CanInsert(ScreenshotItem? item)
	{
		return (item ?? this.Selected) is not null;
	}

	[RelayCommand]
	private void Clip()
	{
		this.ClippingRequested = true;
		this.Finished?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Returns the source itself when it already fits within 200 by 130, avoiding a needless
	/// transform.
	/// </summary>
	private static ScreenshotImage Shrink(ScreenshotImage full)
	{
		var (width, height) = ScreenshotMath.Thumbnail(full.PixelWidth, full.PixelHeight, ThumbnailWidth, ThumbnailHeight);
		if (width == full.PixelWidth && height == full.PixelHeight)
		{
			return full;
		}

		// X and Y are scaled separately from the integer target size, so rounding may stretch the
		// aspect slightly.
		var transform = new TransformedBitmap(full, new ScaleTransform((double)width / full.PixelWidth,
			(double)height / full.PixelHeight));
		// Frozen so the preview can be shared across threads and is not tracked for changes.
		transform.Freeze();
		return transform;
	}

	#endregion
}
