using System.Windows.Media;
using NortaRo.Core.Models3D;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.ViewModels;

/// <summary>A named camera view with its thumbnail and the command that applies it.</summary>
public sealed partial class Model3DViewItem : ObservableObject
{
    /// <summary>
    /// Apply is passed in, so one command shared by all items can act on whichever item it is
    /// given.
    /// </summary>
    public Model3DViewItem(ModelViewPreset preset, IRelayCommand<Model3DViewItem> apply)
    {
        Preset = preset;
        Apply = apply;
    }

    public ModelViewPreset Preset { get; }

    /// <summary>The view's own name.</summary>
    public string Name => Preset.Name;

    public IRelayCommand<Model3DViewItem> Apply { get; }
    [ObservableProperty] private ImageSource? _thumbnail;
    /// <summary>
    /// Marks the view currently applied to the model; the item itself never sets it.
    /// </summary>
    [ObservableProperty] private bool _isCurrent;
}
