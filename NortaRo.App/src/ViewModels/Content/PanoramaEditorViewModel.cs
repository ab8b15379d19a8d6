/*
 * Copies a panorama's starting angles and hotspots into local state, lets the author edit that
 * state, and compares it with the source only when asked. The constructor seeds the live view and
 * the start angles from the source and wraps each existing hotspot in a row. Rows added later have
 * no source. Row property changes raise HotspotsChanged so markers can be redrawn. BuildCommand
 * diffs the rows against the source and returns one composite undoable command, or null when
 * nothing differs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>The 360°-view editor: the starting view plus the editable hotspot set.
/// Edits a draft; <see cref="BuildCommand"/> makes one undoable edit.</summary>
public sealed partial class PanoramaEditorViewModel : ObservableObject
{
    private readonly IPanoramaView _pano;

    /// <summary>
    /// The live view angles; the Look setter is the path that wraps the yaw and clamps the other
    /// two.
    /// </summary>
    [ObservableProperty] private double _yaw;
    [ObservableProperty] private double _pitch;
    [ObservableProperty] private double _fov;

    /// <summary>The angle the stage opens at. It starts where the file says and
    /// can be taken from the live view.</summary>
    [ObservableProperty] private double _startYaw;
    [ObservableProperty] private double _startPitch;
    [ObservableProperty] private double _startFov;
    [ObservableProperty] private HotspotRow? _selected;

    /// <summary>
    /// Rows join this collection through Add, which subscribes to their changes.
    /// </summary>
    public ObservableCollection<HotspotRow> Hotspots { get; } = [];

    public IPanoramaView Target => _pano;

    public PanoramaEditorViewModel(IPanoramaView pano)
    {
        _pano = pano;
        // The backing fields are assigned directly, so no change notifications fire during
        // construction.
        _yaw = _startYaw = pano.InitialYaw;
        _pitch = _startPitch = pano.InitialPitch;
        _fov = _startFov = pano.InitialFov;
        foreach(var h in pano.Hotspots)
            Add(new HotspotRow(h, null));
        // Set through the property, so its change notification fires; it stays null when the
        // source has no hotspots.
        Selected = Hotspots.FirstOrDefault();
    }

    /// <summary>True when the source has any timed hotspot - a 360° video.</summary>
    public bool IsVideo => _pano.HasTimedHotspots;

    public string KindName => IsVideo ? "360° Video" : "360° Image";

    /// <summary>
    /// The undo text given to every command that BuildCommand creates.
    /// </summary>
    private string UndoText => IsVideo ? "Edit 360 Video" : "Edit 360 Image";

    /// <summary>Raised when a hotspot's label, position or icon changes, so the
    /// markers can be refreshed.</summary>
    public event EventHandler? HotspotsChanged;

    /// <summary>The live view. Setting it wraps the yaw and clamps the pitch and
    /// the field of view.</summary>
    public PanoramaView Look
    {
        // Each read builds a new value, so changing the returned view does not change Yaw, Pitch
        // or Fov.
        get => new(Yaw, Pitch, Fov);
        set
        {
            Yaw = PanoramaMath.WrapYaw(value.Yaw);
            // The view is limited to ±85° pitch and 30° to 110° field of view; a Fov of 150
            // becomes 110.
            Pitch = Math.Clamp(value.Pitch, -85, 85);
            Fov = Math.Clamp(value.Fov, 30, 110);
        }
    }

    /// <summary>
    /// The cap is 40 rows. These properties are computed, so AddHotspot and RemoveSelected raise
    /// their notifications by hand.
    /// </summary>
    public bool CanAdd => Hotspots.Count < 40;
    public string CountText => $"{Hotspots.Count} of {40}";
    /// <summary>
    /// A start of 12.4, -3.6 and 75 reads "12° right, -4° up, 75° view angle".
    /// </summary>
    public string StartText => $"{StartYaw:0}° right, {StartPitch:0}° up, {StartFov:0}° view angle";

    /// <summary>
    /// StartText is computed, so each start field's generated change hook raises it.
    /// </summary>
    partial void OnStartYawChanged(double value) => OnPropertyChanged(nameof(StartText));
    partial void OnStartPitchChanged(double value) => OnPropertyChanged(nameof(StartText));
    partial void OnStartFovChanged(double value) => OnPropertyChanged(nameof(StartText));

    public void UseViewAsStart()
    {
        StartYaw = Yaw;
        StartPitch = Pitch;
        StartFov = Fov;
    }

    public void GoToStart() =>
        Look = new PanoramaView(StartYaw, StartPitch, StartFov);

    public void GoToSelected()
    {
        // The current Fov is kept, and the pitch passes through Look, so a hotspot at 90° is
        // viewed at 85°.
        if(Selected is { } h)
            Look = new PanoramaView(h.Yaw, h.Pitch, Fov);
    }

    public HotspotRow? AddHotspot(double yaw, double pitch)
    {
        if(!CanAdd)
            return null;
        // The label counts the rows, so with two rows the new one is "Hotspot 3".
        var row = new HotspotRow(null, null) { Label = $"Hotspot {Hotspots.Count + 1}" };
        row.Yaw = PanoramaMath.WrapYaw(yaw);
        // Hotspots may sit at the full ±90°, unlike the view's ±85°.
        row.Pitch = Math.Clamp(pitch, -90, 90);
        Add(row);
        Selected = row;
        OnPropertyChanged(nameof(CanAdd));
        OnPropertyChanged(nameof(CountText));
        return row;
    }

    public void RemoveSelected()
    {
        if(Selected is not { } h)
            return;
        // The index is taken before removal; removing index 2 of 3 leaves 2 rows and selects
        // Math.Min(2, 1) = 1.
        var index = Hotspots.IndexOf(h);
        // Unsubscribing stops the removed row from raising HotspotsChanged.
        h.PropertyChanged -= OnRowChanged;
        Hotspots.Remove(h);
        Selected = Hotspots.Count == 0
            ? null
            : Hotspots[Math.Min(index, Hotspots.Count - 1)];
        OnPropertyChanged(nameof(CanAdd));
        OnPropertyChanged(nameof(CountText));
    }

    /// <summary>Places the selected hotspot on the point the author dragged it to.</summary>
    public void MoveSelected(double yaw, double pitch)
    {
        if(Selected is not { } h)
            return;
        h.Yaw = PanoramaMath.WrapYaw(yaw);
        h.Pitch = Math.Clamp(pitch, -90, 90);
    }

    /// <summary>
    /// Each read builds a new list from the current rows.
    /// </summary>
    public IReadOnlyList<PanoramaMarker> Markers =>
        Hotspots
            .Select(h => new PanoramaMarker(h.Id, h.Label, h.Yaw, h.Pitch, h.IconKey, h.Draft.IconColor))
            .ToList();

    /// <summary>
    /// Each read builds a complete command and discards it.
    /// </summary>
    public bool HasChanges => BuildCommand() is not null;

    private void Add(HotspotRow row)
    {
        row.PropertyChanged += OnRowChanged;
        Hotspots.Add(row);
    }

    private void OnRowChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to other properties, such as ShowFrom, do not trigger a marker refresh.
        if(e.PropertyName is "Label" or "Yaw" or "Pitch" or "Glyph" or "IconColor" or "Icon")
            HotspotsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>What changed: the starting view, the removed hotspots, each kept
    /// hotspot's editable properties, and the added hotspots.</summary>
    public IModelCommand? BuildCommand()
    {
        var cmds = new List<IModelCommand>();
        // A command is added only when Equals finds the values different; boxed doubles compare by
        // value.
        void Set(object target, string prop, object? value, object? current)
        {
            if(!Equals(value, current))
                cmds.Add(SetPropertyCommand.Create(target, prop, value, UndoText));
        }

        // The start angles are normalized with the same ranges that Look uses before they are
        // compared, so an out-of-range start that normalizes to the stored value adds no command.
        Set(_pano, nameof(IPanoramaView.InitialYaw),
            PanoramaMath.WrapYaw(StartYaw), _pano.InitialYaw);
        Set(_pano, nameof(IPanoramaView.InitialPitch),
            Math.Clamp(StartPitch, -85, 85), _pano.InitialPitch);
        Set(_pano, nameof(IPanoramaView.InitialFov),
            Math.Clamp(StartFov, 30, 110), _pano.InitialFov);

        // Source hotspots that no row refers to any longer become removals.
        foreach(var h in _pano.Hotspots.Where(h => Hotspots.All(r => r.Source != h)).ToList())
            cmds.Add(new RemoveItemCommand<PanoramaHotspot>(_pano.Hotspots, h, UndoText));

        foreach(var row in Hotspots.Where(r => r.Source is not null))
        {
            // Each editable property is read by reflection from the draft and from the source, and
            // only the properties that differ become commands.
            foreach(var prop in EditableProperties(row.Draft))
            {
                var p = typeof(PanoramaHotspot).GetProperty(prop)!;
                Set(row.Source!, prop, p.GetValue(row.Draft), p.GetValue(row.Source));
            }
        }
        // Rows with no source become new hotspots that keep the row's Id; the marker defaults are
        // copied first, then the position, icon, glyph and times are set.
        foreach(var row in Hotspots.Where(r => r.Source is null))
        {
            var h = new PanoramaHotspot { Id = row.Id };
            MarkerDefaults.CopyTo(row.Draft, h);
            h.Yaw = row.Yaw;
            h.Pitch = row.Pitch;
            h.Icon = row.Icon;
            h.Glyph = row.Draft.Glyph;
            h.ShowFrom = row.ShowFrom;
            h.ShowUntil = row.ShowUntil;
            cmds.Add(new InsertItemCommand<PanoramaHotspot>(_pano.Hotspots, h, -1, UndoText));
        }
        // Null means nothing differs, which makes HasChanges false.
        return cmds.Count == 0 ? null : new CompositeCommand(UndoText, cmds);
    }

    /// <summary>Every property the row may have changed: position, icon, the
    /// visibility times and the marker content properties.</summary>
    private static IEnumerable<string> EditableProperties(PanoramaHotspot h) =>
        new[] { nameof(PanoramaHotspot.Yaw), nameof(PanoramaHotspot.Pitch),
                nameof(PanoramaHotspot.Icon), nameof(PanoramaHotspot.ShowFrom),
                nameof(PanoramaHotspot.ShowUntil) }
            .Concat(MarkerDefaults.PropertyNames.Select(p =>
                MarkerDefaults.ModelProperty(h, p)))
            .Distinct();
}
