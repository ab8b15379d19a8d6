using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.App.ViewModels;

/// <summary>
/// At-a-glance state of one object in one built state: its name, which
/// properties the state changes, and the merged thumbnail of the state.
/// Backs the Article 101 State Model panel.
/// </summary>
public sealed class StateRow : ObservableObject
{
    private System.Windows.Media.ImageSource? _thumbnail;

    public StateRow(string name, SlideObject obj, ObjectState state)
    {
        Name = name;
        Object = obj;
        State = state;
    }

    public string Name { get; }
    public SlideObject Object { get; }
    public ObjectState State { get; }

    /// <summary>The merged state — the object itself with the state's
    /// overrides — rendered by the <see cref="StateModelViewModel"/>.</summary>
    public System.Windows.Media.ImageSource? Thumbnail
    {
        get => _thumbnail;
        set => SetProperty(ref _thumbnail, value);
    }

    /// <summary>
    /// The initial state name is matched ignoring case, so "normal" and "Normal" both mark the
    /// initial row.
    /// </summary>
    public bool IsInitial => string.Equals(Object.InitialState, Name, StringComparison.OrdinalIgnoreCase);

    /// <summary>Which editable, scriptable channels the state changes — the
    /// same vocabulary the Triggers panel's Change dropdown offers.</summary>
    public string Summary =>
        State is { } s
            ? string.Join(", ", OverridableProperties.All.Where(p => p.GetOverride(s.Props) != null).Select(p => p.Name)
                .Concat(s.Text != null ? ["Text"] : [])
                .Concat(s.Cursor != null ? ["Mouse pointer"] : [])
                .Concat(s.Effects != null ? ["Effects"] : [])
                .Concat(s.StrokeDash != null ? ["Line dash"] : [])
                .Concat(s.Picture != null ? ["Picture adjustments"] : [])
                .Concat(s.Crop != null ? ["Crop"] : [])
                .DefaultIfEmpty("No changes yet"))
            : "The object itself";
}
