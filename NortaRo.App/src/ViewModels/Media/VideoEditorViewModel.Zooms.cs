using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.ViewModels.Media;

/// <summary>Drives the timeline editor: transport over the original, the edit spec being built, and
/// undo/redo of each change to that spec.</summary>
public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
{
    /// <summary>The zoom-effect selection, if any.</summary>
    public bool HasSelectedZoom => SelectedZoom is not null;

    private ZoomRegion? SelectedZoom =>
        SelectedZoomIndex >= 0 && SelectedZoomIndex < Spec.Zooms.Count ? Spec.Zooms[SelectedZoomIndex] : null;

    /// <summary>Each zoom setter routes through EditZoom rather than Change directly, so that
    /// dragging a slider coalesces into one undo step (see Change's key).</summary>
    public double SelectedZoomStart
    {
        get => SelectedZoom?.Start ?? 0;
        set => EditZoom(z => z with { Start = Math.Max(0, value) }, "zoom-start");
    }

    public double SelectedZoomEnd
    {
        get => SelectedZoom?.End ?? 0;
        set => EditZoom(z => z with { End = value }, "zoom-end");
    }

    /// <summary>Magnification ×. The region is rebuilt around its existing centre, so it stays
    /// centred on the same point while this varies.</summary>
    public double SelectedZoomLevel
    {
        get => SelectedZoom is { } z ? Math.Round(z.Zoom, 2) : 2;
        set => EditZoom(z => ZoomRegion.Around(z.Start, z.End, z.CentreX, z.CentreY, value), "zoom-level");
    }

    public string SelectedZoomLevelText
    {
        get => SelectedZoomLevel.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + "x";
        set
        {
            // Trailing "x", "X" or "×" suffixes are stripped, so "1.5x" and the displayed text
            // both parse back.
            var t = (value ?? string.Empty).Trim().TrimEnd('x', 'X', '×').Trim();
            if (double.TryParse(t, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.CurrentCulture, out var z) ||
                double.TryParse(t, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out z))
                SelectedZoomLevel = z;
            else OnPropertyChanged(nameof(SelectedZoomLevelText));
        }
    }

    public ZoomRegion? SelectedZoomWindow => SelectedZoom;

    /// <summary>Spatial edits are select-first, then drag the selected focus box over the video.
    /// The whole drag is one undo step (Change's "zoom-drag" key), not one per pointer sample.</summary>
    public bool IsPlacingZoom => HasSelectedZoom && !IsPlaying && Preview.ShowResult && IsAvailable;

    public void SetZoomWindow(ZoomRegion window)
    {
        // Only position and width come from the dragged window; timing and any other fields of the
        // selected region are kept.
        EditZoom(z => z with { X = window.X, Y = window.Y, Width = window.Width }, "zoom-drag");
        // Each drop ends the gesture, so the next drag starts a new undo step instead of merging
        // into this one.
        EndGesture();
    }

    /// <summary>Leaving the placement gesture stops the canvas acting as a drag target.</summary>
    public void FinishPlacingZoom() => SelectedZoomIndex = -1;

    private void ZoomPlacingChanged()
    {
        OnPropertyChanged(nameof(IsPlacingZoom));
        OnPropertyChanged(nameof(IsPlacingBlur));
        if (IsAvailable) Preview.Update(Position);
    }

    public double SelectedZoomCentreX
    {
        // Centre is stored as a fraction of the frame and shown as a percentage, e.g. 0.5 shows as
        // 50.
        get => SelectedZoom is { } z ? Math.Round(z.CentreX * 100, 1) : 50;
        set => EditZoom(z => ZoomRegion.Around(z.Start, z.End, value / 100, z.CentreY, z.Zoom), "zoom-x");
    }

    public double SelectedZoomCentreY
    {
        get => SelectedZoom is { } z ? Math.Round(z.CentreY * 100, 1) : 50;
        set => EditZoom(z => ZoomRegion.Around(z.Start, z.End, z.CentreX, value / 100, z.Zoom), "zoom-y");
    }

    /// <summary>Adds a ×2 magnification, centred, over the three seconds from the playhead.</summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void AddZoom()
    {
        var total = Spec.ResultLength;
        // The start is held at least 0.3 s before the end of the result, so a region added at the
        // very end still has some length; when the result is shorter than 0.3 s it pins to 0.
        var start = Math.Clamp(Spec.TimeMap.Point(Position) ?? 0, 0, Math.Max(0, total - 0.3));
        var region = ZoomRegion.Around(start, Math.Min(total, start + 3), 0.5, 0.5, 2);

        Change(s => s with { Zooms = ZoomPan.Normalize(s.Zooms.Append(region)) });
        // Normalize may reorder the list, so the new region is found again by its start time
        // rather than assumed to be last; this picks the first region with that exact start.
        SelectedZoomIndex = Spec.Zooms.ToList().FindIndex(z => z.Start == region.Start);
        RefreshZooms();
    }

    [RelayCommand(CanExecute = nameof(HasSelectedZoom))]
    private void RemoveZoom()
    {
        if (SelectedZoom is not { } z) return;
        Change(s => s with { Zooms = s.Zooms.Where(r => r != z).ToArray() });
        SelectedZoomIndex = -1;
        RefreshZooms();
    }

    private void EditZoom(Func<ZoomRegion, ZoomRegion> edit, string key)
    {
        if (SelectedZoom is not { } sel) return;
        var index = SelectedZoomIndex;
        var changed = edit(sel);
        // The edit is computed from the selection before Change runs, so the lambda replaces only
        // the slot at the captured index and leaves the others as they are.
        Change(s => s with { Zooms = ZoomPan.Normalize(s.Zooms.Select((r, i) => i == index ? changed : r)) }, key);
        // Normalize may merge or drop regions, shrinking the list; clamping keeps the index in
        // range, and an empty list yields -1 (no selection).
        SelectedZoomIndex = Math.Min(index, Spec.Zooms.Count - 1);
        RefreshZooms();
    }

    private void RefreshZooms()
    {
        OnPropertyChanged(nameof(Zooms));
        OnPropertyChanged(nameof(ZoomItems));
        OnPropertyChanged(nameof(HasZooms));
        OnPropertyChanged(nameof(SelectedZoomStart));
        OnPropertyChanged(nameof(SelectedZoomEnd));
        OnPropertyChanged(nameof(SelectedZoomLevel));
        OnPropertyChanged(nameof(SelectedZoomCentreX));
        OnPropertyChanged(nameof(SelectedZoomCentreY));
        OnPropertyChanged(nameof(HasSelectedZoom));
        OnPropertyChanged(nameof(SelectedZoomLevelText));
        OnPropertyChanged(nameof(SelectedZoomWindow));
        OnPropertyChanged(nameof(IsPlacingZoom));
        RemoveZoomCommand.NotifyCanExecuteChanged();
    }

    /// <summary>When the spec has zooms, blurs, inserted media or dissolves, pins the zoom stage's
    /// output size (the valid crop, else the video size) and frame rate; otherwise the spec passes
    /// through untouched.</summary>
    private VideoEditSpec WithZoomOutput(VideoEditSpec spec)
    {
        if (spec.Zooms.Count == 0 && spec.Blurs.Count == 0 && !spec.HasInsertedMedia && !spec.HasDissolves) return spec;
        return spec with
        {
            ZoomOutput = (spec.Crop?.IsValid == true ? spec.Crop.Value.Width : VideoWidth,
                          spec.Crop?.IsValid == true ? spec.Crop.Value.Height : VideoHeight,
                          _info?.Video?.FramesPerSecond ?? 25),
        };
    }

    /// <summary>
    /// E.g. 125.3 s formats as "2:05.3".
    /// </summary>
    private static string FormatTime(double s) => $"{(int)(s / 60)}:{s % 60:00.0}";
}
