/*
 * Immutable records that name a course theme tile and desktop and tablet breakpoint widths.
 */
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

public sealed record ThemeTileItem(string Name, CourseTheme Theme, string Group, bool IsCurrent);

public sealed record BreakpointPreset(string Name, double Desktop, double Tablet);
