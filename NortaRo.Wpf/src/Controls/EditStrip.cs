using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// A horizontal time strip with zoom, scroll, a playhead, and a waveform drawn
/// from pre-computed, mono peak columns. The waveform is drawn in one render
/// pass - never as one control per sample.
/// </summary>
public sealed class EditStrip : System.Windows.FrameworkElement
{
    /// <summary>
    /// The ruler height is the y where every overlay below the ruler starts.
    /// </summary>
    private const double RulerHeight = 22;
    /// <summary>
    /// The film row sits between the ruler and the track, and only takes space when Frames is set.
    /// </summary>
    private const double FilmHeight = 54;
    // How far below the track's top the hold badges and the speed bands sit.
    private const double SpeedBandOffset = 18;

    public System.Collections.Generic.IReadOnlyList<(double Start, double End)>? Found
    {
        get => (System.Collections.Generic.IReadOnlyList<(double Start, double End)>?)GetValue(FoundProperty);
        set => SetValue(FoundProperty, value);
    }

    public string? FoundLabel
    {
        get => (string?)GetValue(FoundLabelProperty);
        set => SetValue(FoundLabelProperty, value);
    }

    /// <summary>The find colour: violet, readable on either background.</summary>
    public static System.Windows.Media.Color FoundColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0xC4, 0xB5, 0xFD)
        : System.Windows.Media.Color.FromRgb(0x6D, 0x28, 0xD9);

    /// <summary>A match's band, from below the ruler to the strip's bottom.</summary>
    public System.Windows.Rect FoundBand(double start, double end) =>
        new(TimeToX(start), RulerHeight,
            System.Math.Max(1, TimeToX(end) - TimeToX(start)), System.Math.Max(0, ActualHeight - RulerHeight));

    private void DrawFound(System.Windows.Media.DrawingContext dc)
    {
        var bands = Found;
        if (bands is not { Count: > 0 }) return;
        var color = FoundColor(IsDark);
        // The fill is the find colour at alpha 60 of 255, so the waveform beneath stays readable.
        var fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, color.R, color.G, color.B));
        var line = new System.Windows.Media.SolidColorBrush(color);
        var pen = new System.Windows.Media.Pen(line, 1.5) { DashStyle = System.Windows.Media.DashStyles.Dash };
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach (var (start, end) in bands)
        {
            var r = FoundBand(start, end);
            dc.DrawRectangle(fill, pen, r);
            if (string.IsNullOrEmpty(FoundLabel)) continue;
            // The reason is drawn only when it fits - a 20 ms seam is a short
            // band, and a clipped word labels nothing.
            var text = new System.Windows.Media.FormattedText(
                FoundLabel, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, line, dpi);
            // The label is drawn only if it plus 4 px of padding fits inside the band. A narrow
            // match shows its band alone.
            if (text.Width + 4 <= r.Width)
                dc.DrawText(text, new System.Windows.Point(r.X + 2, r.Bottom - text.Height - 5));
        }
    }

    public System.Collections.Generic.IReadOnlyList<(double Time, string Note)>? CutNotes
    {
        get => (System.Collections.Generic.IReadOnlyList<(double Time, string Note)>?)GetValue(CutNotesProperty);
        set => SetValue(CutNotesProperty, value);
    }

    private void DrawCutNotes(System.Windows.Media.DrawingContext dc)
    {
        var notes = CutNotes;
        if (notes is not { Count: > 0 }) return;
        var ink = new System.Windows.Media.SolidColorBrush(FoundColor(IsDark));
        // A note sits on a plain card of the input surface, so whatever is
        // drawn under it does not show through the text.
        var card = Res("InputBackgroundBrush", System.Windows.Media.Colors.White);
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach (var (time, note) in notes)
        {
            var text = new System.Windows.Media.FormattedText(
                note, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, ink, dpi);
            double x = TimeToX(time);
            // Centred on its time, just below the ruler.
            var rect = new System.Windows.Rect(x - text.Width / 2 - 3, RulerHeight + 1, text.Width + 6, text.Height + 2);
            dc.DrawRoundedRectangle(card, new System.Windows.Media.Pen(ink, 1), rect, 3, 3);
            dc.DrawText(text, new System.Windows.Point(rect.X + 3, rect.Y + 1));
        }
    }

    /// <summary>
    /// The rate each stretch plays at, for the overlays, and each stretch in
    /// source time - so a band lands where the waveform drew the same audio.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<(double Start, double End, double Rate)>? SpeedChanged
    {
        get => (System.Collections.Generic.IReadOnlyList<(double Start, double End, double Rate)>?)GetValue(SpeedChangedProperty);
        set => SetValue(SpeedChangedProperty, value);
    }

    /// <summary>
    /// The colour the speed bands fill with: teal, readable on either background.
    /// </summary>
    public static System.Windows.Media.Color SpeedColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0x2D, 0xD4, 0xBF)
        : System.Windows.Media.Color.FromRgb(0x0F, 0x76, 0x6E);

    /// <summary>The speed band's rect for a source stretch: a 3 px bar below the track's top.</summary>
    public System.Windows.Rect SpeedBand(double start, double end) =>
        new(TimeToX(start), TrackTop + SpeedBandOffset,
            System.Math.Max(1, TimeToX(end) - TimeToX(start)), 3);

    private void DrawSpeedChanges(System.Windows.Media.DrawingContext dc)
    {
        var changes = SpeedChanged;
        if (changes is not { Count: > 0 }) return;
        var ink = new System.Windows.Media.SolidColorBrush(SpeedColor(IsDark));
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach (var (start, end, rate) in changes)
        {
            var band = SpeedBand(start, end);
            // No pen: the band is a solid fill.
            dc.DrawRectangle(ink, null, band);
            // The rate, just below the band, when it fits.
            var label = new System.Windows.Media.FormattedText(
                rate.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + "x",
                System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, ink, dpi);
            // As with the other bands, the rate is drawn only when it fits in the band's width
            // with 4 px to spare.
            if (label.Width + 4 <= band.Width)
                dc.DrawText(label, new System.Windows.Point(band.X + 2, band.Bottom + 1));
        }
    }
    /// <summary>Raised when a click or a drag asks the playhead to move.</summary>
    public event System.EventHandler<double>? SeekRequested;
    public event System.EventHandler<SelectionEditedEventArgs>? SelectionDragged;
    /// <summary>Selecting a music marker makes it the one the Edit panel names.</summary>
    public event System.EventHandler<NortaRo.Core.Model.CuePoint>? MarkerSelected;
    public event System.EventHandler<MarkerEditedEventArgs>? MarkerMoved;
    public event System.EventHandler<FadeEditedEventArgs>? FadeEdited;

    public double Duration { get => (double)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
    public double Position { get => (double)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

    public double PixelsPerSecond
    {
        get => (double)GetValue(PixelsPerSecondProperty);
        // The setter keeps the zoom within 2..4000 px per second. For example, assigning 5000
        // stores 4000.
        set => SetValue(PixelsPerSecondProperty, System.Math.Clamp(value, MinPixelsPerSecond, MaxPixelsPerSecond));
    }

    public float[]? Peaks { get => (float[]?)GetValue(PeaksProperty); set => SetValue(PeaksProperty, value); }
    public System.Collections.Generic.IReadOnlyList<System.Windows.Media.ImageSource>? Frames
    {
        get => (System.Collections.Generic.IReadOnlyList<System.Windows.Media.ImageSource>?)GetValue(FramesProperty);
        set => SetValue(FramesProperty, value);
    }

    public double? SelectionStart { get => (double?)GetValue(SelectionStartProperty); set => SetValue(SelectionStartProperty, value); }
    public double? SelectionEnd { get => (double?)GetValue(SelectionEndProperty); set => SetValue(SelectionEndProperty, value); }
    /// <summary>Edit points other than the selection's own - drawn, not dragged.</summary>
    public System.Collections.Generic.IReadOnlyList<double>? Boundaries { get => (System.Collections.Generic.IReadOnlyList<double>?)GetValue(BoundariesProperty); set => SetValue(BoundariesProperty, value); }
    public System.Collections.Generic.IReadOnlyList<(double Start, double End)>? Removed { get => (System.Collections.Generic.IReadOnlyList<(double Start, double End)>?)GetValue(RemovedProperty); set => SetValue(RemovedProperty, value); }
    public System.Collections.Generic.IReadOnlyList<(double Time, double Seconds)>? Holds
    {
        get => (System.Collections.Generic.IReadOnlyList<(double Time, double Seconds)>?)GetValue(HoldsProperty);
        set => SetValue(HoldsProperty, value);
    }

    public System.Collections.Generic.IReadOnlyList<double>? MutedHolds
    {
        get => (System.Collections.Generic.IReadOnlyList<double>?)GetValue(MutedHoldsProperty);
        set => SetValue(MutedHoldsProperty, value);
    }

    /// <summary>The rect under the hold badge OnRender drew at this time, or
    /// null: a muted hold carries a second, lower labelled band, so the editor
    /// sees the mute on the very strip being edited.</summary>
    public System.Windows.Rect? MutedHoldBand(double time) =>
        MutedHolds is not null && MutedHolds.Any(t => System.Math.Abs(System.Math.Round(t, 3) - System.Math.Round(time, 3)) < 1e-9) &&
        _holdBadges.TryGetValue(System.Math.Round(time, 3), out var r)
            ? new System.Windows.Rect(r.X, r.Bottom + 2, r.Width, MutedBandHeight) : null;

    public System.Collections.Generic.IReadOnlyList<(double Start, double End, double Delta)>? VolumeChanged
    {
        get => (System.Collections.Generic.IReadOnlyList<(double Start, double End, double Delta)>?)GetValue(VolumeChangedProperty);
        set => SetValue(VolumeChangedProperty, value);
    }
    public System.Collections.Generic.IReadOnlyList<(double Start, double End)>? Muted { get => (System.Collections.Generic.IReadOnlyList<(double Start, double End)>?)GetValue(MutedProperty); set => SetValue(MutedProperty, value); }

    public double FadeIn { get => (double)GetValue(FadeInProperty); set => SetValue(FadeInProperty, value); }
    public double FadeOut { get => (double)GetValue(FadeOutProperty); set => SetValue(FadeOutProperty, value); }

    public System.Collections.Generic.IEnumerable<NortaRo.Core.Model.CuePoint>? Markers
    {
        get => (System.Collections.Generic.IEnumerable<NortaRo.Core.Model.CuePoint>?)GetValue(MarkersProperty);
        set => SetValue(MarkersProperty, value);
    }

    public NortaRo.Core.Model.CuePoint? SelectedMarker
    {
        get => (NortaRo.Core.Model.CuePoint?)GetValue(SelectedMarkerProperty);
        set => SetValue(SelectedMarkerProperty, value);
    }
    public bool ShowFades { get => (bool)GetValue(ShowFadesProperty); set => SetValue(ShowFadesProperty, value); }

    /// <summary>
    /// Duration changes the strip's width, so it has to re-measure as well as re-render.
    /// </summary>
    public static readonly DependencyProperty DurationProperty = Reg<double>("Duration", 0, affectsMeasure: true);
    public static readonly DependencyProperty PositionProperty = Reg<double>("Position", 0);
    public static readonly DependencyProperty PixelsPerSecondProperty = Reg<double>("PixelsPerSecond", 80, affectsMeasure: true);
    public static readonly DependencyProperty PeaksProperty = Reg<float[]?>("Peaks", null);
    public static readonly DependencyProperty FramesProperty = Reg<System.Collections.Generic.IReadOnlyList<System.Windows.Media.ImageSource>?>("Frames", null, affectsMeasure: true);
    public static readonly DependencyProperty SelectionStartProperty = Reg<double?>("SelectionStart", null);
    public static readonly DependencyProperty SelectionEndProperty = Reg<double?>("SelectionEnd", null);
    public static readonly DependencyProperty BoundariesProperty = Reg<System.Collections.Generic.IReadOnlyList<double>?>("Boundaries", null);
    public static readonly DependencyProperty RemovedProperty = Reg<System.Collections.Generic.IReadOnlyList<(double, double)>?>("Removed", null);
    public static readonly DependencyProperty MutedProperty = Reg<System.Collections.Generic.IReadOnlyList<(double, double)>?>("Muted", null);
    public static readonly DependencyProperty VolumeChangedProperty = Reg<System.Collections.Generic.IReadOnlyList<(double, double, double)>?>("VolumeChanged", null);
    public static readonly DependencyProperty HoldsProperty = Reg<System.Collections.Generic.IReadOnlyList<(double, double)>?>("Holds", null);
    public static readonly DependencyProperty MutedHoldsProperty = Reg<System.Collections.Generic.IReadOnlyList<double>?>("MutedHolds", null);
    public static readonly DependencyProperty FoundProperty = Reg<System.Collections.Generic.IReadOnlyList<(double Start, double End)>?>("Found", null);
    public static readonly DependencyProperty FoundLabelProperty = Reg<string?>("FoundLabel", null);
    public static readonly DependencyProperty CutNotesProperty = Reg<System.Collections.Generic.IReadOnlyList<(double Time, string Note)>?>("CutNotes", null);
    public static readonly DependencyProperty SpeedChangedProperty = Reg<System.Collections.Generic.IReadOnlyList<(double Start, double End, double Rate)>?>("SpeedChanged", null);
    public static readonly DependencyProperty FadeInProperty = Reg<double>("FadeIn", 0);
    public static readonly DependencyProperty FadeOutProperty = Reg<double>("FadeOut", 0);
    public static readonly DependencyProperty ShowFadesProperty = Reg<bool>("ShowFades", true);
    // Tracked: adding, removing, or editing a marker re-renders the strip,
    // so the marker row reads the markers themselves rather than keeping its
    // own copy that has to be remembered.
    public static readonly DependencyProperty MarkersProperty =
        System.Windows.DependencyProperty.Register(nameof(Markers), typeof(System.Collections.Generic.IEnumerable<NortaRo.Core.Model.CuePoint>), typeof(EditStrip),
            new System.Windows.FrameworkPropertyMetadata(null,
                System.Windows.FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((EditStrip)d).OnMarkersChanged((System.Collections.Generic.IEnumerable<NortaRo.Core.Model.CuePoint>?)e.NewValue)));
    public static readonly DependencyProperty SelectedMarkerProperty = Reg<NortaRo.Core.Model.CuePoint?>("SelectedMarker", null);

    /// <summary>
    /// Every property registered here re-renders the strip when it changes. Only those flagged also
    /// re-measure its size.
    /// </summary>
    private static System.Windows.DependencyProperty Reg<T>(string name, T def, bool affectsMeasure = false) =>
        System.Windows.DependencyProperty.Register(name, typeof(T), typeof(EditStrip),
            new System.Windows.FrameworkPropertyMetadata(def,
                System.Windows.FrameworkPropertyMetadataOptions.AffectsRender |
                (affectsMeasure ? System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure : System.Windows.FrameworkPropertyMetadataOptions.None)));

    // ─── Layout & coordinates ────────────────────────────────────────────

    protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize) =>
        new(System.Math.Max(Duration * PixelsPerSecond, 40), System.Double.IsInfinity(availableSize.Height) ? DefaultHeight : availableSize.Height);

    /// <summary>The strip's height when its container leaves it unbounded.</summary>
    private const double DefaultHeight = 170;

    private double TimeToX(double t) => t * PixelsPerSecond;
    /// <summary>
    /// The time is clamped to 0..Duration, so presses left of zero or past the end seek and select
    /// within the recording.
    /// </summary>
    private double XToTime(double x) => System.Math.Clamp(x / PixelsPerSecond, 0, Duration);
    /// <summary>
    /// The track starts below the ruler alone, or below the ruler and the 54 px film row when
    /// frames are set. With frames this is 22 + 54 = 76. Every overlay that says "track's top" uses
    /// this value.
    /// </summary>
    private double TrackTop => RulerHeight + (Frames is null ? 0 : FilmHeight);

    private System.Windows.Media.Brush Res(string key, System.Windows.Media.Color fallback) =>
        TryFindResource(key) as System.Windows.Media.Brush ?? new System.Windows.Media.SolidColorBrush(fallback);

    /// <summary>
    /// The ruler's tick interval: a nice value that leaves at least 70 px
    /// between two labels at the current zoom.
    /// </summary>
    public static double TickStep(double pixelsPerSecond) =>
        RulerSteps.FirstOrDefault(s => s * pixelsPerSecond >= 70, RulerSteps[^1]);

    private static readonly System.Windows.Media.Typeface Face = new("Segoe UI");

    private static readonly double[] RulerSteps =
        { 0.05, 0.1, 0.25, 0.5, 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 1800 };

    protected override void OnRender(System.Windows.Media.DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        // The input surface, so the strip matches the workspace's input
        // surface behind it.
        dc.DrawRectangle(Res("InputBackgroundBrush", System.Windows.Media.Colors.White), null, new System.Windows.Rect(0, 0, w, h));

        // The drawing order sets the stacking: later layers paint over earlier ones. The ruler
        // comes after the track overlays, and markers and notes over it. The playhead is drawn
        // last so it is never covered.
        DrawFilmstrip(dc);
        DrawWaveform(dc, h);
        DrawMuted(dc, h);
        DrawRemoved(dc, h);
        DrawVolumeChanges(dc);
        DrawSpeedChanges(dc);
        DrawFound(dc);
        DrawSelection(dc, h);
        DrawBoundaries(dc, h);
        DrawHolds(dc, h);
        DrawFades(dc, h);
        DrawRuler(dc, w);
        DrawMarkers(dc, h);
        DrawCutNotes(dc);

        // The playhead spans the full height, ruler included, at Position times the zoom.
        var pen = new System.Windows.Media.Pen(Res("DangerBrush", System.Windows.Media.Colors.Red), 1.5);
        double px = TimeToX(Position);
        dc.DrawLine(pen, new System.Windows.Point(px, 0), new System.Windows.Point(px, h));
    }

    private void DrawFilmstrip(System.Windows.Media.DrawingContext dc)
    {
        // Nothing is drawn without frames or a positive duration, so the cell width is never
        // computed from an empty list.
        if (Frames is null || Frames.Count <= 0 || Duration <= 0) return;
        double width = TimeToX(Duration);
        // Frames are spread evenly over the whole duration, so frame i covers the time from
        // i·Duration/Count to (i+1)·Duration/Count.
        double each = width / Frames.Count;
        dc.DrawRectangle(System.Windows.Media.Brushes.Black, null, new System.Windows.Rect(0, RulerHeight, width, FilmHeight));
        for (int i = 0; i < Frames.Count; i++)
        {
            System.Windows.Media.ImageSource? image = Frames[i];
            if (image is null) continue;
            var cell = new System.Windows.Rect(i * each, RulerHeight, each, FilmHeight);
            // The PushClip here and the Pop below must stay paired. An unbalanced push would clip
            // everything drawn after the filmstrip.
            dc.PushClip(new System.Windows.Media.RectangleGeometry(cell));
            // Each frame is scaled to the film row's height and centred in its cell. A 1920×1080
            // frame gets scale 54/1080 = 0.05 and is drawn 96 px wide. The clip trims whatever
            // overflows a narrower cell. The Max(1.0, …) avoids dividing by a zero-height image.
            double scale = FilmHeight / System.Math.Max(1.0, image.Height);
            double drawnWidth = image.Width * scale;
            dc.DrawImage(image, new System.Windows.Rect(cell.X + (each - drawnWidth) / 2, cell.Y, drawnWidth, FilmHeight));
            dc.Pop();
        }
    }

    private void DrawWaveform(System.Windows.Media.DrawingContext dc, double h)
    {
        float[]? peaks = Peaks;
        // Without peaks or a positive duration nothing is drawn, not even the zero line.
        if (peaks is null || peaks.Length <= 0 || Duration <= 0) return;
        var pen = new System.Windows.Media.Pen(Res("AccentBrush", System.Windows.Media.Colors.SteelBlue), 1);
        double trackTop = TrackTop;
        // The waveform fills the space from the track's top to the bottom, less 3 px of margin on
        // each side. With h = 170 and a filmstrip (TrackTop = 76), centre = 123 and half = 44.
        double centre = trackTop + (h - trackTop) / 2, half = (h - trackTop) / 2 - 3;
        double width = TimeToX(Duration);
        // The 1.5 px stride caps the number of lines at about two thirds of the strip's pixel
        // width, whatever the peak count.
        for (double x = 0; x < width; x += 1.5) // one column per ~1.5 px: a drawing pass, not a control per column
        {
            // Each x maps proportionally onto the peak array. With a width of 800 px and 400
            // peaks, x = 300 reads index 150. The Min keeps a rounding result at the right edge
            // from indexing past the last peak.
            int index = System.Math.Min(peaks.Length - 1, (int)(x / width * peaks.Length));
            // The amplitude is at least 1 px, so silent stretches still draw a visible tick rather
            // than nothing.
            double amp = System.Math.Max(1, peaks[index] * half);
            dc.DrawLine(pen, new System.Windows.Point(x, centre - amp), new System.Windows.Point(x, centre + amp));
        }
        // Zero line.
        dc.DrawLine(new System.Windows.Media.Pen(Res("TextDisabledBrush", System.Windows.Media.Colors.Gray), 0.5),
            new System.Windows.Point(0, centre), new System.Windows.Point(width, centre));
    }

    /// <summary>
    /// When the resource is missing or is not a solid brush, white is assumed, so the light palette
    /// is used.
    /// </summary>
    private bool IsDark => IsDarkBackground((Res("InputBackgroundBrush", System.Windows.Media.Colors.White) as System.Windows.Media.SolidColorBrush)?.Color ?? System.Windows.Media.Colors.White);

    /// <summary>The colour a muted stretch is marked in: orange, readable on
    /// either background.</summary>
    public static System.Windows.Media.Color MutedColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0xFB, 0x92, 0x3C)
        : System.Windows.Media.Color.FromRgb(0xC2, 0x41, 0x0C);

    private void DrawMuted(System.Windows.Media.DrawingContext dc, double h)
    {
        var muted = Muted;
        if (muted is not { Count: > 0 }) return;
        var color = MutedColor(IsDark);
        // The wash is the muted colour at alpha 56, and it spans from the ruler to the bottom.
        var wash = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(56, color.R, color.G, color.B));
        var line = new System.Windows.Media.SolidColorBrush(color);
        double trackTop = TrackTop;
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach (var (start, end) in muted)
        {
            double x = TimeToX(start);
            double width = System.Math.Max(1, TimeToX(end) - x);
            dc.DrawRectangle(wash, null, new System.Windows.Rect(x, RulerHeight, width, h - RulerHeight));
            // The same 3 px bar at the track's top as the volume change's mark.
            dc.DrawRectangle(line, null, new System.Windows.Rect(x, trackTop, width, 3));
            var label = new System.Windows.Media.FormattedText(
                "Muted", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, line, dpi);
            // The track's top-left corner, where the volume band puts its
            // "+2.5 dB" label.
            if (label.Width + 4 <= width)
                dc.DrawText(label, new System.Windows.Point(x + 2, trackTop + 4));
        }
    }

    private const double MutedBandHeight = 14;

    /// <summary>
    /// An unused stretch: a dark ground, diagonal hatching over it, and a
    /// solid track along the strip's bottom edge.
    /// </summary>
    private void DrawRemoved(System.Windows.Media.DrawingContext dc, double h)
    {
        var removed = Removed;
        if (removed is not { Count: > 0 }) return;
        bool dark = IsDark;
        // The ground, then hatching over it as its own geometry, both
        // translucent so the waveform still shows through.
        var ground = new System.Windows.Media.SolidColorBrush(dark
            ? System.Windows.Media.Color.FromArgb(150, 0, 0, 0)
            : System.Windows.Media.Color.FromArgb(130, 60, 60, 60));
        var rgb = RemovedColor(dark);
        var fill = System.Windows.Media.Color.FromArgb(150, rgb.R, rgb.G, rgb.B);
        var stroke = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(fill), 1);
        var solid = new System.Windows.Media.SolidColorBrush(rgb);
        foreach (var (start, end) in removed)
        {
            double x = TimeToX(start), width = System.Math.Max(1, TimeToX(end) - x);
            var rect = new System.Windows.Rect(x, RulerHeight, width, h - RulerHeight);
            dc.DrawRectangle(ground, null, rect);
            // The hatch lines run past the band, and this clip trims them to it. The Pop below
            // must stay paired with it.
            dc.PushClip(new System.Windows.Media.RectangleGeometry(rect));
            // At 45 degrees, one line every 8px across its height plus the
            // band's own width, so the far edge has a full line of its own.
            for (double start_x = rect.Left - rect.Height; start_x < rect.Right; start_x += 8)
                dc.DrawLine(stroke,
                    new System.Windows.Point(start_x, rect.Bottom),
                    new System.Windows.Point(start_x + rect.Height, rect.Top));
            dc.Pop();
            // A solid track along the strip's bottom edge.
            dc.DrawRectangle(solid, null, new System.Windows.Rect(rect.X, h - 3, rect.Width, 3));
        }
    }

    /// <summary>
    /// Where a removed band reads here: a dark grey over a light surface, a
    /// light grey over a dark one.
    /// </summary>
    public static System.Windows.Media.Color RemovedColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0xA3, 0xA3, 0xA3)
        : System.Windows.Media.Color.FromRgb(0x4B, 0x55, 0x63);

    private void DrawVolumeChanges(System.Windows.Media.DrawingContext dc)
    {
        var changes = VolumeChanged;
        if (changes is not { Count: > 0 }) return;
        bool dark = IsDarkBackground((Res("InputBackgroundBrush", System.Windows.Media.Colors.White) as System.Windows.Media.SolidColorBrush)?.Color ?? System.Windows.Media.Colors.White);
        var louder = new System.Windows.Media.SolidColorBrush(LouderColor(dark));
        var quieter = new System.Windows.Media.SolidColorBrush(QuieterColor(dark));
        double trackTop = TrackTop;
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        foreach (var (start, end, delta) in changes)
        {
            double x = TimeToX(start);
            double width = System.Math.Max(1, TimeToX(end) - x);
            // Green for a louder stretch, violet for a quieter one.
            var fill = delta > 0 ? louder : quieter;
            dc.DrawRectangle(fill, null, new System.Windows.Rect(x, trackTop, width, 3));
            // For example, delta 2.5 reads "+2.5 dB" and -3 reads "-3 dB".
            var label = new System.Windows.Media.FormattedText($"{delta.ToString("+0.#;-0.#", System.Globalization.CultureInfo.CurrentCulture)} dB",
                System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, fill, dpi);
            if (label.Width + 4 <= width)
                dc.DrawText(label, new System.Windows.Point(x + 2, trackTop + 4));
        }
    }

    /// <summary>
    /// The one colour every hold mark draws in - its chip and its line - so
    /// the mark reads as the same thing everywhere it appears, at a value
    /// readable on whichever surface carries it.
    /// </summary>
    public static System.Windows.Media.Color HoldColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0x38, 0xBD, 0xF8)
        : System.Windows.Media.Color.FromRgb(0x03, 0x69, 0xA1);

    /// <summary>The ink of the label sitting on a hold's chip.</summary>
    public static System.Windows.Media.Color HoldTextColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0x0B, 0x12, 0x20)
        : System.Windows.Media.Colors.White;

    private void DrawHolds(System.Windows.Media.DrawingContext dc, double h)
    {
        var holds = Holds;
        if (holds is not { Count: > 0 }) return;
        bool dark = IsDarkBackground((Res("InputBackgroundBrush", System.Windows.Media.Colors.White) as System.Windows.Media.SolidColorBrush)?.Color ?? System.Windows.Media.Colors.White);
        var ink = new System.Windows.Media.SolidColorBrush(HoldColor(dark));
        var line = new System.Windows.Media.Pen(ink, 2);
        double dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip;
        double trackTop = TrackTop;
        // The badges are rebuilt on every render. Clearing first keeps a hold that was removed or
        // moved from leaving a stale rect that MutedHoldBand would still find.
        _holdBadges.Clear();
        // Holds are grouped by time rounded to the millisecond, so two holds at 12.3401 s and
        // 12.3399 s share one line and one badge. The same rounded key indexes _holdBadges and is
        // what MutedHoldBand looks up.
        foreach (var group in holds.GroupBy(x => System.Math.Round(x.Time, 3)))
        {
            double x = TimeToX(group.Key);
            dc.DrawLine(line, new System.Windows.Point(x, trackTop), new System.Windows.Point(x, h));
            // A phrase can hold more than one beat: say the total at the point.
            double seconds = group.Sum(g => g.Seconds);
            var text = new System.Windows.Media.FormattedText(
                $"Hold {seconds.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture)} s",
                System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Segoe UI"), 10, new System.Windows.Media.SolidColorBrush(HoldTextColor(dark)), dpi);
            var badge = new System.Windows.Rect(x + 1, trackTop + SpeedBandOffset, text.Width + 8, text.Height + 2);
            dc.DrawRoundedRectangle(ink, null, badge, 3, 3);
            dc.DrawText(text, new System.Windows.Point(badge.X + 4, badge.Y + 1));
            // This must be stored before MutedHoldBand is called on the next line, because that
            // method reads the badge rect from this dictionary. Without the entry it returns null
            // and the muted band is not drawn.
            _holdBadges[group.Key] = badge;
            // The muted half of a muted hold, drawn with the mark it belongs to.
            var band = MutedHoldBand(group.Key);
            if (band is { } mb)
            {
                // The same ink the muted stretches are marked in.
                var mute = MutedColor(dark);
                var wash = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(56, mute.R, mute.G, mute.B));
                var inkBrush = new System.Windows.Media.SolidColorBrush(mute);
                var label = new System.Windows.Media.FormattedText("Muted",
                    System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface("Segoe UI"), 10, inkBrush, dpi);
                // Sized to the label, not only to the badge: a band too narrow
                // for its text reads as nothing rather than as a mute.
                mb.Width = System.Math.Max(mb.Width, label.Width + 12);
                dc.DrawRectangle(wash, null, mb);
                dc.DrawRectangle(inkBrush, null, new System.Windows.Rect(mb.X, mb.Y, mb.Width, 3));
                dc.DrawText(label, new System.Windows.Point(mb.X + 4, mb.Y + 2));
            }
        }
    }

    /// <summary>Where a loudened stretch reads: green, at a tone readable on
    /// whichever surface it draws.</summary>
    public static System.Windows.Media.Color LouderColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0x4A, 0xDE, 0x80)
        : System.Windows.Media.Color.FromRgb(0x16, 0xA3, 0x4A);

    /// <summary>Where a quietened stretch reads: violet, at a tone readable on
    /// whichever surface it draws.</summary>
    public static System.Windows.Media.Color QuieterColor(bool dark) => dark
        ? System.Windows.Media.Color.FromRgb(0xA7, 0x8B, 0xFA)
        : System.Windows.Media.Color.FromRgb(0x7C, 0x3A, 0xED);

    /// <summary>
    /// This is a Rec. 601 luma test: a background darker than mid-grey (128 of 255) counts as dark.
    /// </summary>
    private static bool IsDarkBackground(System.Windows.Media.Color c) => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B < 128;

    /// <summary>
    /// The selection is normalised so that Start ≤ End whichever way it was dragged. It is null
    /// unless both ends are set.
    /// </summary>
    private (double Start, double End)? CurrentSelection() =>
        SelectionStart is double a && SelectionEnd is double b
            ? (System.Math.Min(a, b), System.Math.Max(a, b))
            : null;

    private void DrawSelection(System.Windows.Media.DrawingContext dc, double h)
    {
        if (CurrentSelection() is not (var start, var end)) return;
        var color = (Res("AccentBrush", System.Windows.Media.Colors.SteelBlue) as System.Windows.Media.SolidColorBrush)?.Color ?? System.Windows.Media.Colors.SteelBlue;
        // The selection is at least 1 px wide, so a zero-length selection still shows.
        var rect = new System.Windows.Rect(TimeToX(start), RulerHeight, System.Math.Max(1, TimeToX(end) - TimeToX(start)), h - RulerHeight);
        dc.DrawRectangle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(70, color.R, color.G, color.B)),
            new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(color), 1), rect);
        // Edge handles.
        var handle = new System.Windows.Media.SolidColorBrush(color);
        dc.DrawRectangle(handle, null, new System.Windows.Rect(rect.Left - 1, rect.Top, 2, rect.Height));
        dc.DrawRectangle(handle, null, new System.Windows.Rect(rect.Right - 1, rect.Top, 2, rect.Height));
    }

    private void DrawBoundaries(System.Windows.Media.DrawingContext dc, double h)
    {
        if (Boundaries is null) return;
        var pen = new System.Windows.Media.Pen(Res("WarningBrush", System.Windows.Media.Colors.Orange), 1)
            { DashStyle = System.Windows.Media.DashStyles.Dash };
        foreach (double t in Boundaries)
            dc.DrawLine(pen, new System.Windows.Point(TimeToX(t), RulerHeight), new System.Windows.Point(TimeToX(t), h));
    }

    private void DrawFades(System.Windows.Media.DrawingContext dc, double h)
    {
        // The fade handles are drawn even at zero length, so a fade can be dragged out from the
        // edges.
        if (!ShowFades || Duration <= 0) return;
        var brush = Res("TextPrimaryBrush", System.Windows.Media.Colors.Black);
        var line = new System.Windows.Media.Pen(brush, 1.2);
        double trackTop = TrackTop;
        // While a fade handle is dragged, the drawn fade follows the drag value. The FadeIn and
        // FadeOut properties change only once FadeEdited is handled on release.
        double fadeIn = _grab == Grab.FadeIn ? _dragFade : FadeIn;
        double fadeOut = _grab == Grab.FadeOut ? _dragFade : FadeOut;
        double inX = TimeToX(System.Math.Min(fadeIn, Duration));
        // The fade-out edge is measured back from the end. With Duration 60 s and FadeOut 5 s it
        // sits at 55 s. Both fades are capped at Duration, so neither edge leaves the strip.
        double outX = TimeToX(System.Math.Max(0, Duration - System.Math.Min(fadeOut, Duration)));
        if (fadeIn > 0) dc.DrawLine(line, new System.Windows.Point(0, h - 2), new System.Windows.Point(inX, trackTop + 2));
        if (fadeOut > 0) dc.DrawLine(line, new System.Windows.Point(outX, trackTop + 2), new System.Windows.Point(TimeToX(Duration), h - 2));
        dc.DrawRectangle(brush, null, new System.Windows.Rect(inX - 4, trackTop + 1, 8, 8));
        dc.DrawRectangle(brush, null, new System.Windows.Rect(outX - 4, trackTop + 1, 8, 8));
    }

    private System.Collections.Specialized.INotifyCollectionChanged? _markerList;
    private readonly System.Collections.Generic.List<NortaRo.Core.Model.CuePoint> _markerItems = new();

    private void OnMarkersChanged(System.Collections.Generic.IEnumerable<NortaRo.Core.Model.CuePoint>? list)
    {
        // The handler is detached from the previous collection before the new one is watched, so a
        // replaced list no longer re-renders the strip.
        if (_markerList is not null) _markerList.CollectionChanged -= OnMarkerListChanged;
        _markerList = list as System.Collections.Specialized.INotifyCollectionChanged;
        if (_markerList is not null) _markerList.CollectionChanged += OnMarkerListChanged;
        WatchMarkerItems();
    }

    private void OnMarkerListChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Items are re-watched on any collection change, so added markers start notifying and
        // removed ones stop.
        WatchMarkerItems();
        InvalidateVisual();
    }

    private void WatchMarkerItems()
    {
        // Every item handler is detached and the list rebuilt from scratch. Re-adding without this
        // would attach a second handler to markers that stayed.
        foreach (var m in _markerItems) m.PropertyChanged -= OnMarkerItemChanged;
        _markerItems.Clear();

        if (Markers is IEnumerable<NortaRo.Core.Model.CuePoint> items)
        {
            foreach (var m in items)
            {
                m.PropertyChanged += OnMarkerItemChanged;
                _markerItems.Add(m);
            }
        }
    }

    private void OnMarkerItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        InvalidateVisual();

    // Markers hang from the ruler's lower edge and run down the whole strip.
    private void DrawMarkers(System.Windows.Media.DrawingContext dc, double h)
    {
        if (Markers is null) return;
        var text = Res("TextPrimaryBrush", System.Windows.Media.Colors.Black);

        foreach (var marker in Markers)
        {
            bool selected = marker == SelectedMarker;
            // while dragging, the flag follows the pointer rather than
            // waiting for the (list-rebuilding, so unsafe mid-drag) commit.
            double x = TimeToX(marker == _dragMarker ? _dragMarkerTime : marker.Time);
            var ink = selected
                ? Res("AccentBrush", System.Windows.Media.Colors.DodgerBlue)
                : Res("WarningBrush", System.Windows.Media.Colors.Orange);

            dc.DrawLine(new System.Windows.Media.Pen(ink, selected ? 2 : 1)
                { DashStyle = System.Windows.Media.DashStyles.Dash },
                new System.Windows.Point(x, RulerHeight), new System.Windows.Point(x, h));

            // A flag hanging below the ruler, pointed at its own time.
            var flag = new System.Windows.Media.PathGeometry(new[]
            {
                new System.Windows.Media.PathFigure(new System.Windows.Point(x, RulerHeight), new System.Windows.Media.PathSegment[]
                {
                    new System.Windows.Media.LineSegment(new System.Windows.Point(x + 10, RulerHeight + 5), true),
                    new System.Windows.Media.LineSegment(new System.Windows.Point(x, RulerHeight + 12), true),
                }, true),
            });
            dc.DrawGeometry(ink, null, flag);
            dc.DrawLine(new System.Windows.Media.Pen(ink, 2),
                new System.Windows.Point(x, RulerHeight), new System.Windows.Point(x, RulerHeight + MarkerFlagHeight));

            var label = new System.Windows.Media.FormattedText(marker.Name,
                System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight,
                Face, 10, text, System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(label, new System.Windows.Point(x + 13, RulerHeight + 1));
        }
    }

    /// <summary>The marker whose flag sits under the pointer - the whole flag is
    /// the handle, not just the line.</summary>
    private NortaRo.Core.Model.CuePoint? MarkerAt(System.Windows.Point p)
    {
        // A flag can be grabbed from 2 px above the ruler's lower edge down to MarkerFlagHeight
        // below it. Presses outside that band fall through to fades, the ruler or the track.
        if (Markers is null || p.Y < RulerHeight - 2 || p.Y > RulerHeight + MarkerFlagHeight) return null;
        // When flags overlap, the last one in the list wins. It is the one drawn on top, since
        // markers are drawn in list order.
        return Markers.LastOrDefault(m => System.Math.Abs(p.X - TimeToX(m.Time)) <= MarkerGrab);
    }

    private void DrawRuler(System.Windows.Media.DrawingContext dc, double w)
    {
        dc.DrawRectangle(Res("RulerBackgroundBrush", System.Windows.Media.Colors.LightGray), null, new System.Windows.Rect(0, 0, w, RulerHeight));
        var brush = Res("TextSecondaryBrush", System.Windows.Media.Colors.Gray);
        var pen = new System.Windows.Media.Pen(brush, 1);

        // Labelled every step, with four minor ticks between when they have room.
        double step = TickStep(PixelsPerSecond);
        // Minor ticks at a fifth of the step are drawn only when they are at least 6 px apart. At
        // 80 px/s with a 1 s step, minor = 0.2 s at 16 px each.
        double minor = step / 5 * PixelsPerSecond >= 6 ? step / 5 : 0;
        // The 1e-9 tolerance keeps a tick that lands exactly on Duration from being lost to
        // accumulated floating-point error in t.
        for (double t = 0; t <= Duration + 1e-9; t += step)
        {
            double x = TimeToX(t);
            dc.DrawLine(pen, new System.Windows.Point(x, MutedBandHeight), new System.Windows.Point(x, RulerHeight));
            var label = new System.Windows.Media.FormattedText(FormatTick(t, step),
                System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                Face, 10, brush, System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(label, new System.Windows.Point(x + 3, 2));
            if (minor <= 0) continue;
            for (int i = 1; i < 5 && t + i * minor <= Duration; i++)
                dc.DrawLine(pen, new System.Windows.Point(TimeToX(t + i * minor), SpeedBandOffset), new System.Windows.Point(TimeToX(t + i * minor), RulerHeight));
        }
    }

    /// <summary>m:ss.mm for sub-second steps (0:02.50), m:ss past it; pure, so the zoom mapping can be pinned in a test.</summary>
    public static string FormatTick(double seconds, double step) =>
        step < 1
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{(int)(seconds / 60)}:{seconds - (int)(seconds / 60) * 60:00.00}")
            : $"{(int)(seconds / 60)}:{(int)System.Math.Round(seconds - (int)(seconds / 60) * 60):00}";

    // ─── Interaction ──────────────────────────────────────────────────────

    private enum Grab { None, Select, FadeIn, FadeOut, Marker }

    /// <summary>What a press in the strip will do, held between press and
    /// release.</summary>
    private Grab _grab;
    private double _anchor;       // where a fresh drag-selection started
    private double _dragFade;     // the fade edge currently being dragged
    private bool _moved;
    private System.Windows.Point _downPoint;
    private NortaRo.Core.Model.CuePoint? _dragMarker;   // the marker being dragged, else null
    private double _dragMarkerTime;                          // its time while the drag is still in progress

    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        // Take focus by hand, so the keyboard reaches the strip.
        Focus();
        var p = e.GetPosition(this);
        _downPoint = p;
        _moved = false;
        // The time is clamped to the recording and taken once on press. A ruler seek and a track
        // anchor both use it.
        double t = XToTime(p.X);

        // Checked ahead of the ruler: a marker's flag hangs at the ruler's
        // edge, and takes its grab first.
        if (MarkerAt(p) is { } marker)
        {
            _grab = Grab.Marker;
            _dragMarker = marker;
            _dragMarkerTime = marker.Time;
            MarkerSelected?.Invoke(this, marker);
            // The mouse is captured so the drag keeps receiving moves and the release even outside
            // the strip.
            CaptureMouse();
            InvalidateVisual();
            e.Handled = true;
            return;
        }

        double fadeInX = TimeToX(System.Math.Min(FadeIn, Duration));
        double fadeOutX = TimeToX(Duration - System.Math.Min(FadeOut, Duration));
        // A fade handle is grabbed within 7 px horizontally and within the 12 px just below the
        // track's top, where the 8 px squares are drawn. The fade-in is tested first, so it wins
        // when both handles overlap.
        if (ShowFades && p.Y >= TrackTop && p.Y <= TrackTop + 12 && System.Math.Abs(p.X - fadeInX) <= 7) { _grab = Grab.FadeIn; _dragFade = FadeIn; }
        else if (ShowFades && p.Y >= TrackTop && p.Y <= TrackTop + 12 && System.Math.Abs(p.X - fadeOutX) <= 7) { _grab = Grab.FadeOut; _dragFade = FadeOut; }
        // A press in the ruler seeks, and a drag there keeps seeking; it never
        // makes a selection.
        else if (p.Y <= RulerHeight)
        {
            // A ruler press is recorded as a Select grab with a NaN anchor. That NaN is what
            // OnMouseMove and OnMouseLeftButtonUp use to tell a ruler drag from a track drag.
            _grab = Grab.None;
            SeekRequested?.Invoke(this, t);
            _grab = Grab.Select;
            _anchor = double.NaN; // a press in the ruler never has an anchor
        }
        else
        {
            // In the track a selection forms only from a drag, anchored here.
            _grab = Grab.Select; _anchor = t;
        }
        CaptureMouse();
        InvalidateVisual();
        e.Handled = true;
    }

    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        // Moves are ignored unless a grab is active and the left button is still down, so a
        // release outside the window does not keep dragging.
        if (_grab == Grab.None || e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        var p = e.GetPosition(this);
        double t = XToTime(p.X);
        switch (_grab)
        {
            case Grab.Marker:
                _moved = true;
                // The marker is drawn from _dragMarkerTime until release, and its Time is never
                // set here.
                _dragMarkerTime = t;   // committed only on release: the row list rebuilds on it, and this is still mid-drag.
                break;
            case Grab.Select:
                // A drag that began in the ruler keeps seeking.
                if (double.IsNaN(_anchor))
                {
                    SeekRequested?.Invoke(this, t);
                    break;
                }
                // Until the pointer has moved DragThreshold px horizontally, a track press stays a
                // click and raises nothing.
                if (!_moved && System.Math.Abs(p.X - _downPoint.X) < DragThreshold) return; // not a drag yet
                _moved = true;
                // Each move reports the whole range from the anchor to the pointer, with its ends
                // ordered.
                SelectionDragged?.Invoke(this, new SelectionEditedEventArgs(System.Math.Min(_anchor, t), System.Math.Max(_anchor, t)));
                break;
            case Grab.FadeIn:
                // A fade-in can grow only up to where the fade-out begins. With Duration 60 s and
                // FadeOut 5 s it stops at 55 s.
                _dragFade = System.Math.Clamp(t, 0, System.Math.Max(0, Duration - FadeOut));
                break;
            case Grab.FadeOut:
                // The pointer's distance from the end becomes the fade-out length. It is capped so
                // the fade-out does not cross the fade-in.
                _dragFade = System.Math.Clamp(Duration - t, 0, System.Math.Max(0, Duration - FadeIn));
                break;
        }
        InvalidateVisual();
    }

    protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
    {
        // Capture is released and _grab reset before any event is raised. A handler that
        // re-renders or re-enters the strip then sees no drag in progress.
        ReleaseMouseCapture();
        var grab = _grab;
        _grab = Grab.None;
        switch (grab)
        {
            case Grab.Select:
                // Only a track press that never became a drag lands here. Ruler presses (NaN
                // anchor) already seeked on press and on each move.
                if (!double.IsNaN(_anchor) && !_moved)
                {
                    // A plain click in the track, not a ruler click:
                    // it moves the playhead, it does NOT make a selection - and
                    // it clears one. A fresh selection forms only from dragging.
                    SelectionDragged?.Invoke(this, null);
                    SeekRequested?.Invoke(this, XToTime(e.GetPosition(this).X));
                }
                break;
            // The new time is reported only if the marker actually moved, so a plain click on a
            // flag just selects it.
            case Grab.Marker when _dragMarker is { } marker:
                if (_moved) MarkerMoved?.Invoke(this, new MarkerEditedEventArgs(marker, _dragMarkerTime));
                _dragMarker = null;
                break;
            case Grab.FadeIn:
                // The fade length is rounded to hundredths of a second before being reported.
                FadeEdited?.Invoke(this, new FadeEditedEventArgs(FadeEdge.In, System.Math.Round(_dragFade, 2)));
                break;
            case Grab.FadeOut:
                FadeEdited?.Invoke(this, new FadeEditedEventArgs(FadeEdge.Out, System.Math.Round(_dragFade, 2)));
                break;
        }
        InvalidateVisual();
    }

    private readonly System.Collections.Generic.Dictionary<double, System.Windows.Rect> _holdBadges = new();

    /// <summary>
    /// Ctrl+wheel zooms in steps of 1.25 rather than doubling: finer steps.
    /// </summary>
    private const double ZoomStep = 1.25;
    private const double MinPixelsPerSecond = 2;
    private const double MaxPixelsPerSecond = 4000;
    protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
    {
        // Without Ctrl the wheel is left unhandled, so an enclosing scroll viewer still scrolls
        // the strip.
        if (!System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control)) return;
        // Each wheel notch multiplies or divides the zoom by 1.25, for example 80 → 100 → 125.
        // Going through the property setter keeps the result inside the min and max.
        PixelsPerSecond *= e.Delta > 0 ? ZoomStep : 1 / ZoomStep;
        e.Handled = true;
    }

    /// <summary>How far the pointer must travel before a press in the track
    /// becomes a drag-selection.</summary>
    private const double DragThreshold = 3;
    /// <summary>How near a fade handle a press must land to grab it.</summary>
    private const double HandleGrab = 7;
    private const double MarkerGrab = 7;
    /// <summary>How far below the ruler a marker's flag reaches and can be grabbed.</summary>
    private const double MarkerFlagHeight = 16;
}
