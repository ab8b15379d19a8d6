using NortaRo.Core.Commands;

namespace NortaRo.Core.Tools;

/// <summary>
/// One place referring to an asset: the asset's id, where in the course the
/// reference is, and how to retarget it to another asset.
/// </summary>
public sealed record AssetReference(
    string AssetId,
    string Location,
    Func<string, IModelCommand?> Retarget)
{
    /// <summary>Whether the reference belongs to a language variant.</summary>
    public bool IsLanguageVariant { get; init; }

    /// <summary>Where in the course the reference is; <see cref="Location"/>
    /// is its text form.</summary>
    public object? Place { get; init; }
}
