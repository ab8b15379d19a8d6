namespace NortaRo.Layout;

/// <summary>How the theme stylesheet is rendered: the colour scheme mode and
/// which optional rule groups are emitted.</summary>
public sealed class ThemeCssOptions
{
    /// <summary>
    /// Chooses which colour scheme the stylesheet is rendered for.
    /// </summary>
    public ColorSchemeMode Mode { get; init; }

    /// <summary>Emit the high-contrast colour schemes as explicit class-scoped
    /// overrides in addition to the <c>forced-colors</c> rules.</summary>
    public bool IncludeHighContrast { get; init; }

    /// <summary>Emit the <c>[data-text-*]</c> / <c>[data-align]</c> text
    /// style rules. Default <c>true</c>.</summary>
    public bool EmitTextStyles { get; init; } = true;

    /// <summary>Emit <c>forced-colors</c> rules. Default <c>true</c>.</summary>
    public bool IncludeForcedColors { get; init; } = true;
}
