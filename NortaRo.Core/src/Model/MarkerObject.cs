/*
 * Describes a marker item that opens a labeled callout. It holds an icon, a title and rich-text
 * content, the open trigger, the callout's offset, size and colors, the title styling and a pulse
 * flag. It implements IMarkerContent by routing Body, IconKey and IconColor to Content, Icon and
 * the inherited Fill, so writes through the interface pass through the same setters.
 */
namespace NortaRo.Core.Model;

/// <summary>
/// いつでも見られる情報。
/// NortaRo 独自。
/// </summary>
public sealed class MarkerObject : SlideObject, IMarkerContent
{
    protected override string KindCore => "marker";

    // アイコン (docs/design/marker-icon-set.md)。既定は "info"。
    private string _icon = "info"; public string Icon { get => _icon; set => SetProperty(ref _icon, value ?? "info"); }
    private string _title = string.Empty; public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }
    private RichText _content; public RichText Content { get => _content; set => SetProperty(ref _content, value); }
    private MarkerOpenOn _openOn; public MarkerOpenOn OpenOn { get => _openOn; set => SetProperty(ref _openOn, value); }
    // 吹き出しは印の親辺に寄せる既定位置を持つ。
    private double _labelX = -130; public double LabelX { get => _labelX; set => SetProperty(ref _labelX, MarkerDefaults.ClampOffset(value)); }
    private double _labelY = -184; public double LabelY { get => _labelY; set => SetProperty(ref _labelY, MarkerDefaults.ClampOffset(value)); }
    private double _labelWidth = 260; public double LabelWidth { get => _labelWidth; set => SetProperty(ref _labelWidth, MarkerDefaults.ClampSide(value)); }
    private double _labelHeight = 150; public double LabelHeight { get => _labelHeight; set => SetProperty(ref _labelHeight, MarkerDefaults.ClampSide(value)); }
    private string _labelFill; public string LabelFill { get => _labelFill; set => SetProperty(ref _labelFill, value); }
    private string _labelOutline; public string LabelOutline { get => _labelOutline; set => SetProperty(ref _labelOutline, value); }
    private double _labelOutlineWidth = 1.5; public double LabelOutlineWidth { get => _labelOutlineWidth; set => SetProperty(ref _labelOutlineWidth, Math.Clamp(value, 0, 12)); }
    private string _titleFont; public string TitleFont { get => _titleFont; set => SetProperty(ref _titleFont, value); }
    private double _titleSize = 18; public double TitleSize { get => _titleSize; set => SetProperty(ref _titleSize, Math.Clamp(value, 6, 96)); }
    private string _titleColor; public string TitleColor { get => _titleColor; set => SetProperty(ref _titleColor, value); }

    private bool _pulse = true; public bool Pulse { get => _pulse; set => SetProperty(ref _pulse, value); }

    RichText IMarkerContent.Body { get => Content; set => Content = value; }
    string IMarkerContent.IconKey { get => Icon; set => Icon = value; }
    /// <summary>
    /// The icon color is the object's own Fill, so changing one changes the other.
    /// </summary>
    string IMarkerContent.IconColor { get => Fill; set => Fill = value; }
}
