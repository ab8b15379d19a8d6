namespace NortaRo.App.ViewModels.Content;

/// <summary>How a hotspot row is shown in an editor's list: its label, its icon and the icon's
/// colour, and a one-line summary.</summary>
public interface IHotspotRowLook
{
    string Id { get; }
    string Label { get; set; }
    string? IconKey { get; }
    string? IconColor { get; }
    string? Summary { get; }
}
