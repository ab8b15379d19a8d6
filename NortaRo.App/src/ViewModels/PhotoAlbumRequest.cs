using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels;

/// <summary>A Photo Album request: the chosen picture files + the album options.</summary>
public sealed record PhotoAlbumRequest(IReadOnlyList<string> Files, PhotoAlbumOptions Options);
