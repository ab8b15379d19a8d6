using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Tools over the typed override registry. "Copy base to this
/// breakpoint" is the canonical upgrade path from the full-fidelity editor
/// to responsive work — it snapshots values the user has been seeing on the
/// Base canvas onto the current breakpoint so they can then diverge.
/// </summary>
public static class OverrideTools
{
    /// <summary>Names of all properties currently overridden at this
    /// breakpoint, for UI indicators ("• = breakpoint override").</summary>
    public static IReadOnlyList<string> OverriddenNames(SlideObject obj, Breakpoint bp)
    {
        // Base holds the values themselves, not overrides, so nothing at Base counts as overridden
        // and the registry is never consulted.
        if (bp == Breakpoint.Default) return Array.Empty<string>();
        var set = obj.Overrides.For(bp);
        return OverridableProperties.All
            .Where(p => p.AppliesTo(obj) && p.GetOverride(set) != null)
            .Select(p => p.Name).ToList();
    }

    /// <summary>
    /// Copies the values set at <paramref name="from"/> (the base values when
    /// it is Base, otherwise only its own overrides) into an explicit override
    /// set at <paramref name="to"/>. Returns properties written.
    /// </summary>
    public static int Copy(SlideObject obj, Breakpoint from, Breakpoint to)
    {
        // Writing into Base would turn values into overrides of themselves, and copying a
        // breakpoint onto itself writes nothing new, so both report zero.
        if (to == Breakpoint.Default || from == to) return 0;
        var dst = obj.Overrides.For(to);
        int n = 0;
        foreach (var p in OverridableProperties.All)
        {
            if (!p.AppliesTo(obj)) continue;
            // From Base every applicable property has a value to snapshot; from another breakpoint
            // only its explicit overrides carry over.
            var v = from == Breakpoint.Default
                ? p.GetBase(obj)
                : p.GetOverride(obj.Overrides.For(from));
            // An unset value is skipped rather than cleared, so overrides already present at the
            // target survive the copy.
            if (v == null)
            {
                continue;
            }

            p.SetOverride(dst, v);
            n++;
        }
        return n;
    }
}
