using NortaRo.Core.Tools;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// Pairs a user-facing label with an <see cref="AssetSort"/> option for the
/// Content &#8250; Media Library sort drop-down.
/// </summary>
public sealed record MediaLibrarySort(string Label, AssetSort Value = AssetSort.Added);
