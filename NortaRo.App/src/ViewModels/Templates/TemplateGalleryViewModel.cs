using System.IO;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Templates;

/// <summary>A gallery card: the entry plus a lazily produced live thumbnail (null while loading,
/// or permanently for broken entries).</summary>
public sealed partial class TemplateTileViewModel : ObservableObject
{
    [ObservableProperty] private ImageSource? _thumbnail;

    public NortaRo.Core.Templates.TemplateEntry Entry { get; }
    public TemplateTileViewModel(NortaRo.Core.Templates.TemplateEntry entry) => Entry = entry;

    public string Name => Entry.Name;
    public string SourceBadge => Entry.Source switch
    { TemplateSource.BuiltIn => "Built-in", TemplateSource.Personal => "Personal", _ => "Imported" };
    /// <summary>
    /// The accessible name adds "cannot be opened" whenever the entry carries an error, matching
    /// IsBroken.
    /// </summary>
    public string Automation => $"{Name}, {SourceBadge} template, responsive" +
        (Entry.Error == null ? "" : ", cannot be opened");
    /// <summary>True for the built-in blank template.</summary>
    public bool IsBlank => Entry.Id == "builtin-blank";
    public bool IsBroken => Entry.Error != null;

    private System.Threading.Tasks.Task? _loading;
    /// <summary>Builds the thumbnail once; later calls return the same task.</summary>
    public System.Threading.Tasks.Task EnsureThumbnailAsync(TemplateGalleryViewModel gallery)
        => _loading ??= LoadAsync(gallery);
    private async System.Threading.Tasks.Task LoadAsync(TemplateGalleryViewModel gallery)
    {
        // Broken entries and a gallery without a thumbnail renderer keep a null thumbnail for
        // good.
        if (gallery.Thumbnails == null || IsBroken) return;
        try
        {
            var pkg = gallery.Library.Load(Entry).Package;
            // The thumbnail uses the package's default variant at 240 by 135, a 16:9 tile.
            Thumbnail = await gallery.Thumbnails.TileAsync(pkg, TemplateService.DefaultVariant(pkg), 240, 135);
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException or InvalidOperationException)
        { /* leave the placeholder */ }
    }
}

/// <summary>A pane item: a template variant with its live thumbnail.</summary>
public sealed partial class VariantTileViewModel : ObservableObject
{
    [ObservableProperty] private ImageSource? _thumbnail;

    public TemplateVariant Variant { get; }
    public VariantTileViewModel(TemplateVariant v) => Variant = v;
    public string Name => Variant.Name;
}

/// <summary>A preview item with an optional thumbnail.</summary>
public sealed partial class PreviewThumbViewModel : ObservableObject
{
    public string? TypeKey { get; init; }
    [ObservableProperty] private ImageSource? _thumbnail;
    public string Name { get; init; } = "";
    public string Kind { get; init; } = "";
    public int Index { get; init; } = -1;
}
