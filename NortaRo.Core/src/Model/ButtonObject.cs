/*
 * Describes a button item that carries text and an optional icon with a placement and a color.
 */
namespace NortaRo.Core.Model;

/// <summary>ボタン品目。NortaRo 独自。</summary>
public sealed class ButtonObject : SlideObject
{
    protected override string KindCore => "button";
    // 選ばれたアイコン識別子。null はアイコンなし。
    private string _iconId;
    /// <summary>
    /// The value is trimmed before it is stored, and empty or whitespace input becomes null, so "
    /// star " is stored as "star"; IconColor below follows the same rule.
    /// </summary>
    public string IconId { get => _iconId; set => SetProperty(ref _iconId, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }
    private ButtonIconPlacement _iconPlacement;
    public ButtonIconPlacement IconPlacement { get => _iconPlacement; set => SetProperty(ref _iconPlacement, value); }
    private string _iconColor;
    public string IconColor { get => _iconColor; set => SetProperty(ref _iconColor, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }
    protected override bool SupportsTextCore => true;
}
