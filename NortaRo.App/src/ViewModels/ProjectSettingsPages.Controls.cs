using System;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Small control builders shared by the settings pages: every edit goes through
/// <see cref="SetPropertyCommand"/> so it is on the undo stack.
/// </summary>
public static partial class ProjectSettingsPages
{
    /// <summary>Adds a section to the page as a folded group.</summary>
    private static PropertySection Folded(PropertySection page, PropertySection section, string? description = null)
    {
        // The fold header owns the section's editors; they are still added to the page itself,
        // right after the header.
        var header = new FoldEditor(section.Header, section.Key, description);
        page.Add(header);
        foreach (var e in section.Editors) { header.Own(e); page.Add(e); }
        return page;
    }

    /// <summary>A number editor for a pixel distance on the settings windows.</summary>
    private static NumberEditor Px(DocumentViewModel doc, object target, string label, string prop,
        Func<double> get, double min, double max, string unit = "px", double step = 10, string? hint = null) =>
        new(label, () => [get()], v => Set(doc, target, prop, Math.Clamp(v, min, max), label))
        { Unit = unit, Minimum = min, Maximum = max, Step = step, Decimals = 0, Hint = hint };
}
