using System;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// A media file control: a thumbnail, the file's name (or a quiet <i>No file</i>) and Browse.
/// Replacing means another file, which the command does.
/// </summary>
public sealed partial class AssetEditor : PropertyEditor
{
    private readonly Func<string?> readName;
    private readonly Func<ImageSource?> readThumbnail;

    /// <param name="readName">The file's name, or null when there is no file.</param>
    /// <param name="remove">
    /// Optional. Present only for an optional asset; omitted, no Remove button appears.
    /// </param>
    public AssetEditor(string label, Func<string?> readName, Func<ImageSource?> readThumbnail,
        ICommand browse, ICommand? remove = null) : base(label)
    {
        this.readName = readName;
        this.readThumbnail = readThumbnail;
        BrowseCommand = browse;
        RemoveCommand = remove;
    }

    [ObservableProperty] private string? _info;
    [ObservableProperty] private ImageSource? _thumbnail;

    /// <summary>
    /// Counts as no asset when the name is null or is the literal "No file", so a reader that
    /// returns that placeholder still shows Browse rather than Replace.
    /// </summary>
    public bool HasAsset => Info is not null && Info != "No file";

    public string BrowseText => HasAsset ? "Replace…" : "Browse…";

    public ICommand BrowseCommand { get; }

    /// <summary>Null unless the asset may be removed (only the optional ones).</summary>
    public ICommand? RemoveCommand { get; }

    protected override void RefreshValue()
    {
        // Both readers are called on every refresh, so the name and the picture always come from
        // the same moment.
        Info = readName();
        Thumbnail = readThumbnail();
        // HasAsset and BrowseText are computed from Info, so they raise their own change notices
        // here; setting Info alone would leave the button text stale.
        OnPropertyChanged(nameof(HasAsset));
        OnPropertyChanged(nameof(BrowseText));
    }
}
