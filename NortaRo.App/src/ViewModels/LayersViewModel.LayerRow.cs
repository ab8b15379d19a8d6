using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

/// <summary>A context-menu row: either a separator or a labelled command (with an optional icon
/// key and a shortcut).</summary>
public sealed record LayerMenuEntry(string Header, ICommand? Command,
    string? IconKey = null, string? Gesture = null)
{
    /// <summary>
    /// A null command marks a separator, so a labelled entry must always carry a command or it
    /// renders as a divider.
    /// </summary>
    public bool IsSeparator => Command is null;
    public static LayerMenuEntry Separator { get; } = new(string.Empty, null);
}

/// <summary>One row of the layers panel — a layer in the <see cref="LayersViewModel"/> list.</summary>
public sealed partial class LayerRow : ObservableObject
{
    private readonly LayersViewModel owner;
    private ImageSource? _thumbnail;
    private bool _isRenaming;
    private bool _isSelected;

    public LayerRow(LayersViewModel owner, Layer layer)
    {
        this.owner = owner;
        Layer = layer;
    }

    /// <summary>A miniature of the layer's own content.</summary>
    public ImageSource? Thumbnail
    {
        get => _thumbnail;
        set => SetProperty(ref _thumbnail, value);
    }

    /// <summary>True when this row's name is being edited inline in the panel.</summary>
    public bool IsRenaming
    {
        get => _isRenaming;
        set => SetProperty(ref _isRenaming, value);
    }

    /// <summary>The row's context menu.</summary>
    public IReadOnlyList<LayerMenuEntry> MenuEntries => owner.BuildMenu(this);

    /// <summary>"Base layer" or "Slide layer", for display.</summary>
    public string Kind => IsBase ? "Base layer" : "Slide layer";

    public Layer Layer { get; }
    public string Name => Layer.Name;
    public bool IsBase => Layer.IsBase;
    /// <summary>
    /// The base layer and slide layers keep visibility in different flags, so the toggle and
    /// tooltip read whichever one this row's kind uses.
    /// </summary>
    public bool IsVisible => IsBase ? Layer.EditorVisible : Layer.ShowWhileEditing;
    public string VisibleTip => IsBase
        ? (IsVisible
            ? "Base layer shown while you edit other layers (click to hide it)"
            : "Base layer hidden while you edit other layers (click to show it)")
        : (IsVisible
            ? "Shown under the layer you edit (click to hide)"
            : "Show this layer under the layer you edit");

    /// <summary>Marks the row; a change is reported to the owning view-model.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        // The owner is told only when the value actually changes, so setting the same value twice
        // raises no second notification.
        set { if (SetProperty(ref _isSelected, value)) owner.OnRowMarked(); }
    }

    /// <summary>The expander-header summary.</summary>
    public string Summary => Kind + " · " + Info;

    /// <summary>"3 object(s) · 1.5s" — the object-and-duration helper text. The designer's synthetic
    /// responsive wrapper isn't counted ("Responsive layout" is its own helper line).</summary>
    public string Info =>
        $"{Layer.AllObjects().Count(o => !ReferenceEquals(o, Layer.ResponsiveRoot))} object(s) · {Layer.Duration:0.##}s";

    [RelayCommand]
    private void ToggleVisible() => owner.ToggleVisible(this);

    /// <summary>Updates the bindings shown on the row after the layer's name, duration or object
    /// count changed behind <see cref="LayersViewModel"/>'s back.</summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(VisibleTip));
        // Summary is derived from Info, so both must be raised together or the expander header
        // goes stale.
        OnPropertyChanged(nameof(Info));
        OnPropertyChanged(nameof(Summary));
    }
}
