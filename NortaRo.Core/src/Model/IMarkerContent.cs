/*
 * Settable content and look of a marker: a title and rich body, icon key and color, open trigger,
 * label box position and size with fill and outline, title font, size and color, and a pulse flag.
 */
namespace NortaRo.Core.Model;

public interface IMarkerContent
{
    string Title { get; set; }
    RichText Body { get; set; }
    string IconKey { get; set; }
    string IconColor { get; set; }
    MarkerOpenOn OpenOn { get; set; }
    double LabelX { get; set; }
    double LabelY { get; set; }
    double LabelWidth { get; set; }
    double LabelHeight { get; set; }
    string LabelFill { get; set; }
    string LabelOutline { get; set; }
    double LabelOutlineWidth { get; set; }
    string TitleFont { get; set; }
    double TitleSize { get; set; }
    string TitleColor { get; set; }
    bool Pulse { get; set; }
}
