/*
 * Declares a delegate that writes a slide object into a JSON object, and the record a story build
 * returns.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

public sealed partial class StoryBuilder
{
    private delegate void KindWriter(StoryBuilder builder, JsonObject j, SlideObject o, bool responsive);
}

public sealed record StoryBuildResult(
    JsonObject Story,
    IReadOnlyList<Asset> UsedAssets,
    IReadOnlyList<string> Warnings,
    IReadOnlyList<Asset>? WebPackages = null);
