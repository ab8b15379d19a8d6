using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.App.ViewModels.Content;

/// <summary>One marker on a 3D model's surface, as the hotspot editor edits it.</summary>
public sealed class Model3DHotspotRow : ObservableObject, IHotspotRowLook
{
    public Model3DHotspotRow(Model3DHotspot? source = null)
    {
        Source = source;
        // The draft always carries the source's id, so a saved row and its hotspot stay matched; a
        // new row gets a fresh id.
        var draft = new Model3DHotspot { Id = source?.Id ?? Ids.New() };
        Draft = draft;
        if (source is not null)
        {
            // Shared marker properties come across first; position and normal are not among them,
            // so they are copied by hand below.
            MarkerDefaults.CopyTo(source, draft);
            draft.X = source.X;
            draft.Y = source.Y;
            draft.Z = source.Z;
            draft.NX = source.NX;
            draft.NY = source.NY;
            draft.NZ = source.NZ;
        }
        // Draft changes are forwarded under the same name, and derived properties are raised too
        // so bound views refresh.
        draft.PropertyChanged += (_, e) =>
        {
            OnPropertyChanged(e.PropertyName);
            switch (e.PropertyName)
            {
                case nameof(Model3DHotspot.Body):
                    OnPropertyChanged(nameof(Summary));
                    break;
                case nameof(Model3DHotspot.Glyph):
                    OnPropertyChanged(nameof(IconKey));
                    break;
            }
        };
    }

    public Model3DHotspot? Source { get; }
    public Model3DHotspot Draft { get; }
    public string Id => Draft.Id;
    public string Label { get => Draft.Label; set => Draft.Label = value; }
    public string? IconKey => ((IMarkerContent)Draft).IconKey;
    public string? IconColor => Draft.IconColor;
    /// <summary>The hotspot's position on the model's surface.</summary>
    public Vec3 Point => new(Draft.X, Draft.Y, Draft.Z);
    public string? Summary =>
        Draft.Body is { } b && !string.IsNullOrWhiteSpace(b.PlainText)
            ? Shorten(b.PlainText.ReplaceLineEndings(" "), 48) : "No description";

    /// <summary>
    /// Keeps the result at n characters including the ellipsis: a 60-character text with n = 48
    /// becomes 47 characters plus "…".
    /// </summary>
    private static string Shorten(string s, int n) => s.Length <= n ? s : s[..(n - 1)] + "…";
}

/// <summary>What the 3D hotspot editor dialog edits: the model's own view in a larger viewport,
/// and its richer markers.</summary>
public sealed partial class Model3DHotspotEditorViewModel : ObservableObject
{
    public const double MinZoom = 0.2, MaxZoom = 5;
    private const int MaxHotspots = 40;

    private readonly Model3DObject _model;
    public Model3DHotspotEditorViewModel(Model3DObject model)
    {
        _model = model;
        View = model.GetView();
        // Rows are wired through Add so edits to existing hotspots also raise HotspotsChanged.
        foreach (var h in model.Hotspots)
            Add(new Model3DHotspotRow(h));
        Selected = Hotspots.FirstOrDefault();
    }

    public Model3DObject Model => _model;
    public ObservableCollection<Model3DHotspotRow> Hotspots { get; } = [];

    [ObservableProperty]
    private ModelView _view;

    /// <summary>Raised when a hotspot is added, removed or edited.</summary>
    public event EventHandler? HotspotsChanged;

    [ObservableProperty]
    private Model3DHotspotRow? _selected;

    public bool CanAdd => Hotspots.Count < MaxHotspots;
    public string CountText => $"{Hotspots.Count} of {MaxHotspots}";

    public void ZoomBy(double factor)
    {
        var v = View;
        // Zoom scales multiplicatively and is clamped: 4 × 1.5 = 6 becomes 5, and 0.25 × 0.5 =
        // 0.125 becomes 0.2.
        View = v with { Zoom = Math.Clamp(View.Zoom * factor, MinZoom, MaxZoom) };
    }

    public void Turn(double dx, double dy) =>
        View = ModelViewMath.Tumble(View, dx, dy, 0.5);

    public void ResetView() => View = _model.GetView();

    /// <summary>Add a hotspot placed on the surface the operator just clicked, facing outward.</summary>
    public Model3DHotspotRow? AddHotspot(Vec3 point, Vec3 normal)
    {
        // Returns null at the cap of 40 so the caller can tell nothing was placed.
        if (!CanAdd) return null;
        // The label uses the count before adding, so after a removal it can repeat an existing
        // label.
        var row = new Model3DHotspotRow { Label = $"Hotspot {Hotspots.Count + 1}" };
        Place(row, point, normal);
        Add(row);
        Selected = row;
        RaiseCount();
        return row;
    }

    public void RemoveSelected()
    {
        if (Selected is not { } s) return;
        int i = Hotspots.IndexOf(s);
        // Unhooked before removal so a removed row's later edits no longer raise HotspotsChanged.
        s.PropertyChanged -= OnRowChanged;
        Hotspots.Remove(s);
        // Selects the row that took the removed one's place, or the new last row when the last was
        // removed.
        Selected = Hotspots.Count == 0 ? null : Hotspots[Math.Min(i, Hotspots.Count - 1)];
        RaiseCount();
    }

    /// <summary>Move the selected hotspot to a newly clicked surface point.</summary>
    public void MoveSelected(Vec3 point, Vec3 normal)
    {
        if (Selected is { } s) Place(s, point, normal);
    }

    private static void Place(Model3DHotspotRow row, Vec3 p, Vec3 n)
    {
        row.Draft.X = p.X;
        row.Draft.Y = p.Y;
        row.Draft.Z = p.Z;
        row.Draft.NX = n.X;
        row.Draft.NY = n.Y;
        row.Draft.NZ = n.Z;
    }

    private void RaiseCount()
    {
        OnPropertyChanged(nameof(CanAdd));
        OnPropertyChanged(nameof(CountText));
        HotspotsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Add(Model3DHotspotRow row)
    {
        row.PropertyChanged += OnRowChanged;
        Hotspots.Add(row);
    }
    /// <summary>
    /// Any property change on any row counts as an edit, including derived ones such as Summary.
    /// </summary>
    private void OnRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        HotspotsChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>True when <see cref="BuildCommand"/> would record something.</summary>
    public bool HasChanges => BuildCommand() is not null;

    // Where a hotspot sits on the model; these are not among the shared marker properties.
    private static readonly string[] s_position = [nameof(Model3DHotspot.X), nameof(Model3DHotspot.Y),
        nameof(Model3DHotspot.Z), nameof(Model3DHotspot.NX), nameof(Model3DHotspot.NY), nameof(Model3DHotspot.NZ)];

    /// <summary>
    /// The edit as one undoable command. Removals first, then per-row marker changes, then
    /// additions — adding first could exceed the cap while a removed hotspot still counted. A
    /// drafted row with a <see cref="Model3DHotspotRow.Source"/> is an existing hotspot: only what
    /// changed is compared. The model's own camera is not recorded.
    /// </summary>
    public IModelCommand? BuildCommand()
    {
        var cmds = new List<IModelCommand>();
        // ToList takes a snapshot so the hotspot list is not enumerated while the removal commands
        // are being built.
        foreach (var h in _model.Hotspots.Where(h => Hotspots.All(r => r.Source != h)).ToList())
            cmds.Add(new RemoveItemCommand<Model3DHotspot>(_model.Hotspots, h, "Edit 3D Hotspots"));
        foreach (var row in Hotspots.Where(r => r.Source is not null))
        {
            // Position names are merged with the model-side names of the shared marker properties;
            // Distinct keeps a property named twice from being recorded twice.
            foreach (var prop in s_position.Concat(MarkerDefaults.PropertyNames.Select(p => MarkerDefaults.ModelProperty(row.Draft, p))).Distinct())
            {
                var pi = typeof(Model3DHotspot).GetProperty(prop);
                // Names with no writable property on Model3DHotspot are skipped rather than
                // failing.
                if (pi is null || !pi.CanWrite) continue;
                var value = pi.GetValue(row.Draft);
                // Only properties whose draft value differs from the source are recorded, so an
                // untouched row adds nothing.
                if (!Equals(value, pi.GetValue(row.Source))) cmds.Add(SetPropertyCommand.Create(row.Source!, prop, value, "Edit 3D Hotspots"));
            }
        }
        foreach (var row in Hotspots.Where(r => r.Source is null))
        {
            // A fresh hotspot is inserted rather than the draft, keeping the row's id.
            var h = new Model3DHotspot { Id = row.Id };
            MarkerDefaults.CopyTo(row.Draft, h);
            h.X = row.Draft.X;
            h.Y = row.Draft.Y;
            h.Z = row.Draft.Z;
            h.NX = row.Draft.NX;
            h.NY = row.Draft.NY;
            h.NZ = row.Draft.NZ;
            // Index -1 is passed for every new hotspot, keeping the rows' order among additions.
            cmds.Add(new InsertItemCommand<Model3DHotspot>(_model.Hotspots, h, -1, "Edit 3D Hotspots"));
        }
        // Null when nothing differs, which is what HasChanges tests.
        return cmds.Count == 0 ? null : new CompositeCommand("Edit 3D Hotspots", cmds);
    }
}
