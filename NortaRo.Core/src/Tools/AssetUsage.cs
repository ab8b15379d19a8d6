namespace NortaRo.Core.Tools;

/// <summary>Media and its number of references from the course.</summary>
public sealed record AssetUsage(Model.Asset Asset, int References);
