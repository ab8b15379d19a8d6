using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// Shared bookkeeping for the master/layout DELETE commands — the editor never leaves a dangling
/// SlideLayout.Id reference behind.
/// </summary>
public static class MasterGuards
{
    /// <summary>Slides (incl. master-bank slides) still referencing <paramref name="layout"/> — their
    /// LayoutId must be cleared before that layout can be removed.</summary>
    public static IReadOnlyList<Slide> SlidesUsing(Project p, SlideLayout layout)
        => p.AllSlidesAndBankSlides().Where(s => s.LayoutId == layout.Id).ToList();

    /// <summary>Slides whose LayoutId belongs to any layout of <paramref name="master"/> — what
    /// deleting that master would orphan.</summary>
    public static IReadOnlyList<Slide> SlidesUsing(Project p, SlideMaster master)
    {
        // A set makes each membership test constant time regardless of how many layouts the master
        // has.
        var ids = master.Layouts.Select(l => l.Id).ToHashSet();
        // The null check skips slides with no layout; such slides are never orphaned.
        return p.AllSlidesAndBankSlides().Where(s => s.LayoutId != null && ids.Contains(s.LayoutId)).ToList();
    }
}
