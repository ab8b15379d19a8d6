using System.Windows.Media;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One symbol that can be inserted as an icon: its stable id, its display name, its group,
/// and its drawing.
/// </summary>
public sealed record IconTile(string Id, string Name, string Category, Geometry Glyph);
