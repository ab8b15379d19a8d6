namespace NortaRo.Core.Model;

/// <summary>One resource (link or file) shown on the Resources tab.</summary>
public sealed class ResourceItem : ModelObject
{
    private string _title = string.Empty;
    /// <summary>
    /// Null is stored as an empty string, so Title is never null.
    /// </summary>
    public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }

    private ResourceKind _kind;
    public ResourceKind Kind { get => _kind; set => SetProperty(ref _kind, value); }

    private string? _url;
    /// <summary>
    /// Url and AssetId are set independently; changing Kind clears neither.
    /// </summary>
    public string? Url { get => _url; set => SetProperty(ref _url, value); }

    /// <summary>For <see cref="ResourceKind.File"/>: the project asset id holding the file.</summary>
    private string? _assetId;
    public string? AssetId { get => _assetId; set => SetProperty(ref _assetId, value); }
}
