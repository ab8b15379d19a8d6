using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.App.ViewModels;

/// <summary>Tiny auto-naming helpers shared by the slide/layer view-models.</summary>
internal static class ObjectNames
{
    /// <summary>Returns <paramref name="baseName"/> if nothing in <paramref name="existing"/> uses
    /// it and it neither ends in "copy" nor is "Layer"; otherwise the lowest "base n" (n ≥ 1) that
    /// collides with nothing.</summary>
    public static string Unique(string baseName, IEnumerable<string> existing)
    {
        // Comparison ignores case, so "Intro" and "intro" count as the same name.
        var used = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Names ending in "copy" and the bare "Layer" always get a number, e.g. "Layer" becomes
        // "Layer 1" even when unused.
        if (!used.Contains(baseName) && !baseName.EndsWith("copy", StringComparison.Ordinal) && baseName != "Layer") return baseName;
        // Ends as soon as a free suffix is found; with k names in use, n never passes k + 1.
        for (int n = 1; ; n++)
        {
            var candidate = $"{baseName} {n}";
            if (!used.Contains(candidate)) return candidate;
        }
    }
}
