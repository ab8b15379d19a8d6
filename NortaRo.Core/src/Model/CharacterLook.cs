namespace NortaRo.Core.Model;

/// <summary>
/// A character's per-part look: catalog entry ids ("body/Tee-1") and literal "#RRGGBB" colors.
/// </summary>
public sealed record CharacterLook
{
    public string Body { get; init; } = "body/Tee-1";
    public string Head { get; init; } = "head/Short-3";
    public string Face { get; init; } = "face/Smiling";
    /// <summary>
    /// Empty means the figure has no facial hair part; the same holds for Accessory.
    /// </summary>
    public string FacialHair { get; init; } = string.Empty;
    public string Accessory { get; init; } = string.Empty;
    public string Skin { get; init; } = "#FFFFFF";
    public string Clothes { get; init; } = "#FFFFFF";
    public string Ink { get; init; } = "#000000";
}
