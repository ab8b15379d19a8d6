using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Responsive;

/// <summary>
/// One property decision, reduced to the pieces every consumer of it agrees
/// on: who set it, how hard, and at what breakpoint.
///
/// <para>A record, so two providers agreeing is an assertion, not a hope.</para>
/// </summary>
public sealed record ValueSource(
    ValueLevel Level,
    int Precedence,
    Breakpoint? Breakpoint = null,
    string? State = null)
{
    /// <summary>
    /// Only a value set on the slide itself counts as local; layout, master or theme values do not.
    /// </summary>
    public bool IsLocal => Level == ValueLevel.Slide;
}

/// <summary>
/// Everything a property decision reads: the project, the slide, its layout,
/// the layout's master and the slide's theme.
/// </summary>
public sealed class CascadeContext
{
    public Project Project { get; init; } = null!;
    public Slide? Slide { get; init; }
    /// <summary>The slide's layout (L2) — null off a slide.</summary>
    public SlideLayout? Layout { get; init; }
    /// <summary>The layout's master (L1).</summary>
    public SlideMaster? Master { get; init; }
    public CourseTheme? Theme { get; init; }

    /// <summary>
    /// The context a slide lives in. Resolution that needs more provides less
    /// rather than failing.
    /// </summary>
    public static CascadeContext For(Project project, Slide slide)
    {
        // A slide whose layout is missing yields a context with no layout and no master, not an
        // error.
        var layout = project.FindLayout(slide.LayoutId);
        var master = layout == null ? null : project.FindMasterOf(layout);
        return new CascadeContext
        {
            Project = project,
            Slide = slide,
            Layout = layout,
            Master = master,
            Theme = ProjectThemes.ThemeFor(project, slide),
        };
    }

    public SlideObject? LayoutSource(int? idx)
        => idx is { } i ? Layout?.SourceFor(i) : null;

    public SlideObject? MasterSource(int? idx)
    {
        if (idx is not { } i || Layout is null || Master is null) return null;
        var lp = Layout.FindPlaceholder(i);
        if (lp?.Template is null) return null;
        // Same KIND on the master: the same slot's instruction, up a level.
        var mp = Master.Placeholders.FirstOrDefault(m => m.Kind == lp.Kind);
        return mp?.Template;
    }

    /// <summary>Context-free resolution — the pre-L2 path and every old caller.</summary>
    public static CascadeContext None { get; } = new();
}
