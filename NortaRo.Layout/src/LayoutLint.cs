using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Validation;

namespace NortaRo.Layout;

/// <summary>
/// Source-level checks for layouts. Problems are computed from the source model rather than by
/// scanning rendered markup.
///
/// <para>Each layout issue is phrased in source terms: which element, at which breakpoint, and why.
/// Every breakpoint is checked. So "text will overflow its container at 360px" is a statement about a
/// layout decision.</para>
/// </summary>
public static class LayoutLint
{
    /// <summary>
    /// Below this a control is hard to hit with a finger.
    /// </summary>
    public const double MinTapTarget = 44;

    /// <summary>
    /// Issues for every layout-mode slide in the project, at every breakpoint.
    /// Slides that are not in layout mode are skipped.
    /// </summary>
    public static IReadOnlyList<ValidationIssue> Check(Project project, IContentMeasurer? measurer = null)
    {
        // Only layout-mode slides are checked; issues from all of them share one list, and each
        // slide gets its own de-duplication set.
        var issues = new List<ValidationIssue>();
        foreach (var slide in project.AllSlides().Where(s => s.Mode == SlideLayoutMode.Responsive))
            Check(project, slide, issues, measurer);
        return issues;
    }

    /// <summary>
    /// Checks a single slide. A slide that is not in layout mode yields an empty list rather than
    /// an error.
    /// </summary>
    public static IReadOnlyList<ValidationIssue> Check(Project project, Slide slide, IContentMeasurer? measurer = null)
    {
        var issues = new List<ValidationIssue>();
        if (slide.Mode == SlideLayoutMode.Responsive)
            Check(project, slide, issues, measurer);
        return issues;
    }

    /// <summary>
    /// Lays every layer's responsive root out once per breakpoint, then walks each node and adds
    /// warnings. Each warning kind is keyed by element id and breakpoint, so a repeat is dropped.
    /// </summary>
    private static void Check(Project project, Slide slide, List<ValidationIssue> issues, IContentMeasurer? measurer)
    {
        var settings = project.Responsive;
        // Ordinal keys, because ids and breakpoint names are compared exactly.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var layer in slide.AllLayers())
        {
            // Layers without a responsive root have no computed layout to check.
            if (layer.ResponsiveRoot is not { } root)
                continue;
            foreach (var bp in PropertyCascade.Breakpoints)
            {
                // Each breakpoint is laid out at its own preview width, so one slide yields up to
                // one result per breakpoint.
                var width = settings.PreviewWidth(bp, project.SlideWidth);
                var res = LayoutEngine.ComputeLayout(root, width, new LayoutOptions { Breakpoint = bp, Settings = settings, Measurer = measurer });

                foreach (var node in root.SelfAndDescendants())
                {
                    // Nodes the solve did not place, such as hidden ones, have no rect and are
                    // skipped.
                    if (res.Get(node.Id) is not { } r)
                        continue;
                    var resolved = PropertyCascade.Resolve(node, bp);

                    if (node is ContainerObject c)
                    {
                        // Structure messages do not depend on the breakpoint, so their key leaves
                        // it out and each is reported once per slide, not once per width.
                        foreach (var msg in StructureLint.Check(c))
                            Add($"str|{c.Id}|{msg}", msg, c.Id);

                        // A container whose children are all hidden at this width is blank.
                        if (c.Children.Count > 0 && c.Children.All(ch =>
                                PropertyCascade.Resolve(ch, bp).Hidden || res.HiddenIds.Contains(ch.Id)))
                            Add($"hid|{c.Id}|{bp}", $"'{c.Name}' has nothing visible at {bp}: every child is hidden.", c.Id);

                        // Only flex containers are checked for horizontal overflow.
                        if (resolved.Mode == ContainerMode.Flow)
                        {
                            var inset = LayoutRules.ContentInset(resolved);
                            // The 0.5 px slack keeps rounding from raising an overflow. For
                            // example, with X 0, Width 300 and a right inset of 16, the edge is
                            // 284.5.
                            var contentRight = r.X + r.Width - inset.Right + 0.5;
                            foreach (var child in c.Children)
                            {
                                if (res.Get(child.Id) is not { } cr)
                                    continue;
                                if (cr.Right > contentRight)
                                {
                                    Add($"ovf|{c.Id}|{bp}",
                                        $"'{c.Name}': content overflows the box horizontally at {bp} ({cr.Right - contentRight + 0.5:0} px too wide). Allow wrapping, shrink the item or hide it.",
                                        c.Id);
                                    // One overflow warning per container and breakpoint is enough,
                                    // so the scan stops at the first child past the edge.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Touch targets: on a narrow preview a tappable object must still be hittable.
                        if (bp != Breakpoint.Desktop && node is (ButtonObject or CheckboxObject or RadioButtonObject or MarkerObject)
                            && (r.Width < MinTapTarget - 0.01 || r.Height < MinTapTarget - 0.01))
                        {
                            // The 0.01 tolerance lets a target solved at 43.999 px still count as
                            // 44.
                            Add($"tap|{node.Id}|{bp}",
                                $"'{node.Name}' is {r.Width:0} x {r.Height:0} px at {bp}; touch targets should be at least {MinTapTarget:0} px.", node.Id);
                        }

                        // Text that shrinks below a readable size there.
                        if (node.Text is not null && node.SupportsText
                            && res.FontScaleOf(node.Id) is var scale && SmallestRendered(node, scale) is { } px
                            && px < settings.MinFontSize - 0.001)
                        {
                            // The minimum is compared against the size after the solve's font
                            // scaling. For example, a 14 px run at scale 0.8 renders at 11.2 px.
                            Add($"font|{node.Id}|{bp}", $"'{node.Name}': text is {px:0.#} px at {bp}, below the minimum readable size of {settings.MinFontSize:0.#} px.", node.Id);
                        }
                    }
                }
            }
        }

        // Adds a warning only the first time its key is seen.
        void Add(string key, string message, string id)
        {
            if (seen.Add(key))
                issues.Add(new ValidationIssue(IssueSeverity.Warning, message, id));
        }
    }

    /// <summary>The smallest rendered text size in an object, in layout pixels at the given scale.</summary>
    private static double? SmallestRendered(SlideObject o, double scale)
    {
        // Stays null when every run is empty, so empty text never raises a font warning.
        double? smallest = null;
        if (o.Text is null) return null;
        foreach (var p in o.Text.Paragraphs)
            foreach (var r in p.Runs)
                if (r.Text.Length > 0)
                    smallest = Math.Min(smallest ?? double.MaxValue, r.FontSize * scale);
        return smallest;
    }
}
