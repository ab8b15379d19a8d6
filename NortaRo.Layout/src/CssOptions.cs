/*
 * Holds init-only settings: an optional theme and a base-rules flag that defaults to true.
 */
namespace NortaRo.Layout;

public sealed class CssOptions
{
	public ThemeCssOptions? Theme { get; init; }
	public bool IncludeBaseRules { get; init; } = true;
}
