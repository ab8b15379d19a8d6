using System.Collections.Frozen;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;

namespace NortaRo.App.ViewModels.Content;

/// <summary>One item in the asset list: the shared library item plus its thumbnail.</summary>
public sealed class MediaLibraryItemViewModel
{
    private readonly Func<Asset, System.Windows.Media.ImageSource?> _thumbnail;
    private System.Windows.Media.ImageSource? _image;
    /// <summary>
    /// Separate flag so a null thumbnail is cached too and the factory is not called again.
    /// </summary>
    private bool _loaded;

    public MediaLibraryItemViewModel(AssetLibraryItem item, Func<Asset, System.Windows.Media.ImageSource?> thumbnail)
    {
        Item = item;
        _thumbnail = thumbnail;
    }

    public AssetLibraryItem Item { get; }
    public Asset Asset => Item.Asset;
    public string Name => Item.Name;

    /// <summary>The asset's kind followed by the item's details.</summary>
    public string Details => $"{KindText} · {Item.Details}";

    public string UsageText => Item.UsageText;

    /// <summary>Whether the asset is unused.</summary>
    public bool IsUnused => Item.IsUnused;

    /// <summary>Where the asset is used: one line per location.</summary>
    public string LocationsText => Item.Locations.Count > 0
        ? string.Join("\n", Item.Locations)
        : Item.ReferencedElsewhere ? "Used by a project setting (for example background audio)." : "Not used anywhere in the project.";

    /// <summary>The thumbnail, built the first time it is read — at most once.</summary>
    public System.Windows.Media.ImageSource? Thumbnail
    {
        get
        {
            if (!_loaded)
            {
                // Set before calling the factory, so a reentrant read during the build returns
                // null instead of building twice.
                _loaded = true;
                _image = _thumbnail(Asset);
            }
            return _image;
        }
    }

    /// <summary>A small kind glyph for the item's corner.</summary>
    public string Glyph => Asset.Kind switch
    {
        AssetKind.Video => "▶",
        AssetKind.Audio => "♪",
        AssetKind.Font => "Aa",
        AssetKind.Image => "▣",
        _ => "…",
    };

    /// <summary>
    /// Unlisted kinds are labelled "File" in Details.
    /// </summary>
    private string KindText => Asset.Kind switch
    {
        AssetKind.Image => "Picture",
        AssetKind.Video => "Video",
        AssetKind.Audio => "Audio",
        AssetKind.Font => "Font",
        _ => "File",
    };
}

/// <summary>One filter entry in the Media Library: its label and the asset kind it stands for.</summary>
public sealed record MediaLibraryFilter(string Label, AssetKind? Kind = null);
