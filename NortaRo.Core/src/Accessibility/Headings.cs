using System;
using System.Linq;
using NortaRo.Core.Model;

namespace NortaRo.Core.Accessibility;

/// <summary>
/// WCAG SC 1.3.1 Info and Relationships and SC 2.4.6 Headings and Labels: a line that looks like
/// a heading reaches someone who reads with speech or a braille line as a heading only when it
/// carries a level. A heading of no level is plain paragraph text.
/// </summary>
public static class Headings
{
    /// <summary>What a title placeholder is taken to be when the author has levelled nothing: the
    /// document title already says what level one is, and the levelled headings beneath it go on
    /// to two.</summary>
    public const int TitlePlaceholderLevel = 2;

    /// <summary>The deepest level that exists — six is where HTML and Word's named headings stop.</summary>
    public const int MaxLevel = 6;

    /// <summary>One object's standing as a heading: zero for not one at all, one to six for a
    /// heading. Clamped to that span whatever the stored level carries.</summary>
    public static int LevelOf(Project project, Slide? slide, SlideObject o)
    {
        // The slide may be null; without one, only explicitly set levels count, since no title
        // placeholder can be found.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(o);
        // Objects without text, or hidden from screen readers, are never headings, whatever their
        // stored level.
        if (!o.SupportsText || o.Accessibility.HiddenFromScreenReaders) return 0;
        // A stored level, including 0, overrides the title default; stored values are clamped, so
        // 9 becomes 6 and −1 becomes 0.
        return o.Accessibility.HeadingLevel is { } level
            ? Math.Clamp(level, 0, MaxLevel)
            : IsTitlePlaceholder(project, slide, o) ? TitlePlaceholderLevel : 0;
    }

    /// <summary>Whether the object is the placeholder the layout distinguishes as a title — the
    /// one a page's own heading flows from until the author levels another.</summary>
    public static bool IsTitlePlaceholder(Project project, Slide? slide, SlideObject o) =>
        slide is not null && o.PlaceholderIdx is { } idx &&
        project.FindLayout(slide.LayoutId)?.FindPlaceholder(idx)?.Kind == PlaceholderKind.Title;

    /// <summary>How a level reads in the inspector and in screen readers: the level, or that it
    /// has none.</summary>
    public static string Describe(int level) => level > 0 ? $"Heading {level}" : "Not a heading";
}
