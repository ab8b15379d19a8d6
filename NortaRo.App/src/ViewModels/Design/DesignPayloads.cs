using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>Application-scoped document that replaces the active color scheme.</summary>
public sealed record ColorPayload(string? Name, ColorScheme Colors, ColorMap? Map = null);

/// <summary>Application-scoped document that replaces the active font scheme.</summary>
public sealed record FontPayload(string? Name, FontScheme Fonts);

/// <summary>Custom color set applied at presentation scope (document-scoped override of Theme/Ext).</summary>
public sealed record CustomColorPayload(CustomColorSet Set);

/// <summary>Custom font set applied at presentation scope.</summary>
public sealed record CustomFontPayload(CustomFontSet Set);

/// <summary>Application-scoped document that replaces the active format scheme (fill/line/effect).</summary>
public sealed record EffectPayload(string? Name, FormatScheme Formats);

/// <summary>Application-scoped document that selects a named variant within the loaded scheme.</summary>
public sealed record VariantPayload(string Name, ColorSchemeVariant Variant);

/// <summary>Application-scoped background fill override.</summary>
public sealed record BackgroundPayload(string? Name, string? Fill);
