using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Samples;

/// <summary>
/// A built-in course template.
/// </summary>
public sealed record SampleCourse(
    string Id,
    string Name,
    string Description,
    IReadOnlyList<string> Features,
    Func<Project> Build,
    Func<IAssetStore, Project>? BuildWithMedia = null)
{
    /// <summary>A fresh, fully populated project (never shared between calls).</summary>
    public Project Create(IAssetStore? assets = null)
    {
        // Media building is used only when both an asset store and BuildWithMedia are given;
        // otherwise it falls back to Build.
        var p = assets is not null && BuildWithMedia is not null ? BuildWithMedia(assets) : Build();
        p.Title = Name;
        p.Description = Description;
        // Overwrites whatever the builder set, so template metadata always wins.
        p.Keywords = string.Join(", ", Features);
        return p;
    }
}
