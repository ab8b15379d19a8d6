/*
 * Pairs a listed window with its thumbnail image, and reports that window's title.
 */
#region using

using System.Windows.Media;
using NortaRo.Core.Media.Recording;

#endregion

namespace NortaRo.App.ViewModels.Recording;

public sealed record ScreenshotItem(RecordableWindow Window, ImageSource Thumbnail)
{
	#region Properties

	/// <summary>
	/// Read from Window on each access, not stored in the record.
	/// </summary>
	public string Title => Window.Title;

	#endregion
}
