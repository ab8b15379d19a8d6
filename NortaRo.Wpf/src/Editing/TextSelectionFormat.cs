using NortaRo.Core.Model;

namespace NortaRo.Wpf.Editing;

/// <summary>What a toolbar or dialog format action carries, listing which members
/// it sets. A <see langword="null"/> member leaves that property as it was.</summary>
public sealed record TextSelectionFormat(
    bool? Bold, bool? Italic, bool? Underline, bool? Strikethrough,
    string? FontFamily, double? FontSize, TextAlign? Align, string? Color = null);
