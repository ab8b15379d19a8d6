/*
 * Checks a template package and records every problem it finds as a message string in a report,
 * split into Errors and Warnings, without stopping at the first failure. The checks run in a fixed
 * order: size limits, duplicate ids per kind, each theme's own checks, masters and their layouts,
 * sample slides, embedded fonts, variants, the default variant and finally asset data. Id sets for
 * themes, layouts and assets are built before the checks that look ids up in them.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Core.Validation;

namespace NortaRo.Core.Templates;

/// <summary>
/// Errors and warnings for a <see cref="TemplatePackage"/>.
/// </summary>
public static class TemplateValidator
{
    /// <summary>
    /// Starts an empty report and fills it through the overload below.
    /// </summary>
    public static TemplateReport Validate(TemplatePackage pkg)
    {
        var r = new TemplateReport();
        Validate(pkg, r);
        return r;
    }

    /// <summary>
    /// Adds to the given report without clearing it, so one report can collect messages from
    /// several calls.
    /// </summary>
    public static void Validate(TemplatePackage pkg, TemplateReport r)
    {
        var m = pkg.Manifest;
        if (string.IsNullOrWhiteSpace(m.Name))
            r.Errors.Add("The template has no name.");
        if (pkg.Themes.Count == 0)
            r.Errors.Add("The template has no theme.");
        // Limits are inclusive: 12 themes pass, 13 fail, and the same holds for 20 masters, 200
        // layouts and 200 samples.
        if (pkg.Themes.Count > 12)
            r.Errors.Add("Too many themes.");
        if (pkg.Masters.Count > 20)
            r.Errors.Add("Too many masters.");
        if (pkg.AllLayouts().Count() > 200)
            r.Errors.Add("Too many layouts.");
        if (pkg.Samples.Count > 200)
            r.Errors.Add("Too many sample slides.");
        if (!pkg.Masters.Any(x => x.Kind == MasterKind.Content))
            r.Errors.Add("The template has no content master.");

        // Each kind is checked on its own, so one id shared by a theme and a master is not
        // reported here.
        Duplicates("theme", pkg.Themes.Select(t => t.Id));
        Duplicates("master", pkg.Masters.Select(x => x.Id));
        Duplicates("layout", pkg.AllLayouts().Select(l => l.Id));
        Duplicates("sample slide", pkg.Samples.Select(s => s.Slide.Id));
        Duplicates("asset", pkg.Assets.Select(a => a.Id));

        // Duplicate theme ids collapse in this set, so a master naming a duplicated id still
        // counts as resolved.
        var themes = pkg.Themes.Select(t => t.Id).ToHashSet();
        // Only Error-severity theme issues become errors; every other severity becomes a warning.
        foreach (var t in pkg.Themes)
            foreach (var i in ThemeValidator.CheckTheme(t))
                (i.Severity == IssueSeverity.Error ? r.Errors : r.Warnings).Add(i.Message);

        foreach (var m0 in pkg.Masters)
        {
            if (m0.ThemeId == null || !themes.Contains(m0.ThemeId))
                r.Errors.Add($"Master '{m0.Name}' refers to a missing theme.");
            if (m0.Kind == MasterKind.Content)
            {
                // Only content masters need these layouts, and the type keys are compared
                // case-sensitively.
                if (!m0.Layouts.Any(l => l.TypeKey == "title"))
                    r.Errors.Add($"Master '{m0.Name}' has no Title Slide layout.");
                if (!m0.Layouts.Any(l => l.TypeKey == "blank"))
                    r.Errors.Add($"Master '{m0.Name}' has no Blank layout.");
            }
            foreach (var l in m0.Layouts)
            {
                var t = l.TypeKey;
                // A null key passes, as does a known key, exactly "cust", or anything starting
                // with "feedback" (ordinal, so case-sensitive); long keys are cut to 40 characters
                // in the message.
                if (t != null && !LayoutTypeKeys.IsKnown(t) && t != "cust"
                    && !t.StartsWith("feedback", StringComparison.Ordinal))
                    r.Errors.Add($"Layout '{l.Name}' has an unknown type '{(t.Length > 40 ? t[..40] : t)}'.");
                // Feedback-master layouts get the type check above but skip the responsive and
                // placeholder checks.
                if (m0.Kind == MasterKind.Feedback)
                    continue;
                // Without a responsive skeleton there is nothing to compare placeholders against,
                // so the layout is reported once and skipped.
                if (l.Mode != SlideLayoutMode.Responsive || l.Skeleton == null)
                { r.Errors.Add($"Layout '{l.Name}' is not responsive."); continue; }
                var idxs = l.Skeleton.SelfAndDescendants()
                    .Where(n => n.PlaceholderIdx != null).Select(n => n.PlaceholderIdx!.Value).ToList();
                var phIdx = l.Placeholders.Select(p => p.Idx).ToList();
                // Duplicates are reported before matching; otherwise the sorted lists must be
                // equal, e.g. skeleton {1,2} with placeholders {2,1} passes, {1,2} with {1,3}
                // fails, and {1,1} is a duplicate.
                if (idxs.Count != idxs.Distinct().Count() || phIdx.Count != phIdx.Distinct().Count())
                    r.Errors.Add($"Layout '{l.Name}' has duplicate placeholder indexes.");
                else if (!idxs.OrderBy(x => x).SequenceEqual(phIdx.OrderBy(x => x)))
                    r.Errors.Add($"Layout '{l.Name}': skeleton and placeholders do not match.");
            }
        }

        var layoutIds = pkg.AllLayouts().Select(l => l.Id).ToHashSet();
        var assetIds = pkg.Assets.Select(a => a.Id).ToHashSet();
        foreach (var s in pkg.Samples)
        {
            if (s.Slide.Mode != SlideLayoutMode.Responsive)
                r.Errors.Add($"Sample '{s.Slide.Name}' is not responsive.");
            // A sample without a layout id passes; only an id that names no layout fails.
            if (s.Slide.LayoutId is { } lid && !layoutIds.Contains(lid))
                r.Errors.Add($"Sample '{s.Slide.Name}' refers to a missing layout.");
            foreach (var o in s.Slide.AllObjects())
            {
                // Only image and media objects carry asset ids, and an error is added for each
                // such object, so one slide can report several times.
                var aid = o is ImageObject img ? img.AssetId : (o as MediaObject)?.AssetId;
                if (aid != null && !assetIds.Contains(aid))
                    r.Errors.Add($"Sample '{s.Slide.Name}' uses a missing asset.");
            }
        }

        // A missing embedded font file only warns.
        foreach (var t in pkg.Themes)
            foreach (var fontAssetId in new[] { t.Fonts.Major.EmbedAssetId, t.Fonts.Minor.EmbedAssetId })
                if (fontAssetId != null && !assetIds.Contains(fontAssetId))
                    r.Warnings.Add($"Theme '{t.Name}' refers to a font file that is not in the package.");
        foreach (var v in pkg.Variants)
        {
            var t = pkg.Themes.FirstOrDefault(t => t.Id == v.ThemeId);
            // A variant without a theme variant id passes once its theme exists.
            if (t == null)
                r.Errors.Add($"Variant '{v.Name}' refers to a missing theme.");
            else if (v.ThemeVariantId != null && t.Variants.All(x => x.Id != v.ThemeVariantId))
                r.Errors.Add($"Variant '{v.Name}' refers to a missing theme variant.");
        }
        // Nothing is reported when there are no variants at all.
        if (m.DefaultVariantId != null && pkg.Variants.Count > 0
            && pkg.Variants.All(v => v.Id != m.DefaultVariantId))
            r.Warnings.Add("The default variant does not exist; the first one is used.");
        // Data is looked up by the asset's file name, not its id.
        foreach (var a in pkg.Assets)
            if (!pkg.AssetData.ContainsKey(a.FileName))
                r.Errors.Add($"Asset '{a.OriginalName}' has no data.");

        void Duplicates(string what, IEnumerable<string> ids)
        {
            var dup = ids.GroupBy(i => i).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            // Only the first duplicated id per kind appears in the message.
            if (dup.Count > 0) r.Errors.Add($"Duplicate {what} id '{dup[0]}'.");
        }
    }
}
