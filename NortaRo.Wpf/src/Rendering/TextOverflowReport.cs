using System.Windows;
using NortaRo.Core.IO;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Wpf.Rendering;

/// <summary>What text-overflow checking found, box by box.</summary>
/// <remarks>One entry per box whose text does not fit, per breakpoint. AlsoInSource marks a finding
/// that is in the source language as well - i.e. not a translation problem.</remarks>
public sealed record TextOverflowItem(
    string SlideId, string SlideLabel, string ObjectId, string ObjectName,
    Breakpoint Breakpoint, double BoxHeight, double NeededHeight, bool AlsoInSource)
{
    /// <summary>
    /// Positive for every reported item, since only text taller than box plus Tolerance is
    /// reported.
    /// </summary>
    public double Excess => NeededHeight - BoxHeight;

    public string Summary =>
        $"{SlideLabel} › {ObjectName}{(Breakpoint == Breakpoint.Desktop ? "" : $" ({Breakpoint})")}: " +
        $"needs {NeededHeight:0} px, the box is {BoxHeight:0} px" +
        (AlsoInSource ? " (also in the source)" : "");
}

/// <summary>The answer to "what does the length check know", shared by the review and the Fix check.</summary>
/// <remarks>Measuring a slide means measuring text as WPF wraps it, which is why this is here and not in
/// Core ("the character count is Core's, the pixel count is the application's"). The check is a warning,
/// not a gate: it is the heading that wraps to two lines "on most devices" that makes a project honestly
/// translatable, and a blocking finding there would just be a project that cannot be exported.</remarks>
public static class TextOverflowReport
{
    /// <summary>Slack, in device-independent pixels: text one pixel taller than its box is not a finding.</summary>
    public const double Tolerance = 2;

    /// <summary>
    /// Tablet and mobile use fixed widths; desktop, and any other breakpoint, uses the project's
    /// slide width.
    /// </summary>
    public static double WidthOf(Project project, Breakpoint bp) => bp switch
    {
        Breakpoint.Tablet => 768,
        Breakpoint.Mobile => 375,
        _ => project.SlideWidth,
    };

    public static IReadOnlyList<TextOverflowItem> Check(Project project, string? language)
    {
        ArgumentNullException.ThrowIfNull(project);

        // A project with no language set counts as English, so asking for "en" checks the project
        // as it stands.
        var source = string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language;
        var sameAsSource = string.Equals(language, source, StringComparison.OrdinalIgnoreCase);

        // Checking the source language measures the project itself; a pseudo language stretches a
        // copy; any other language measures its projection.
        var checkLanguage = sameAsSource ? project
            : PseudoLocalizer.IsPseudo(language) ? Pseudo(project)
            : LanguageProjection.Create(project, language).Project;

        var findings = Measure(checkLanguage);
        // A check in the source language can only find source problems, so every finding is
        // flagged and the second pass is skipped.
        if (sameAsSource)
            return findings.Select(f => f with { AlsoInSource = true }).ToList();

        // Anything over-full in the source as well is a project problem, not a translation one:
        // say so, rather than sending the translator to fix someone else's design.
        var inSource = Measure(project).Select(Key).ToHashSet();
        return findings.Select(f => inSource.Contains(Key(f)) ? f with { AlsoInSource = true } : f).ToList();
    }

    /// <summary>Stretched text, none of it translated: how overfull will this be, at the worst?</summary>
    private static Project Pseudo(Project project)
    {
        // keepIds false gives the copy new ids, so pseudo findings may never match the source by
        // Key and keep AlsoInSource false.
        var copy = ModelCloner.Clone(project, newIds: true);
        var view = new PseudoTextView();
        foreach (var o in copy.AllSlides().SelectMany(s => s.AllObjects()))
        {
            if (o.Text is null) continue;
            var t = view.Resolve(o, null);
            if (t is not null) o.Text = t;
        }
        return copy;
    }

    /// <summary>
    /// Findings are matched across the source and checked runs by slide id, object id and
    /// breakpoint, so those ids have to survive the projection for the flag to carry over.
    /// </summary>
    private static (string, string, Breakpoint) Key(TextOverflowItem i) => (i.SlideId, i.ObjectId, i.Breakpoint);

    private static List<TextOverflowItem> Measure(Project p)
    {
        var list = new List<TextOverflowItem>();

        foreach (var scene in p.Scenes)
        foreach (var slide in scene.Slides)
        {
            var theme = ThemeView.ForSlide(p, slide);
            var measurer = new WpfContentMeasurer(theme);
            var label = $"{scene.Name} › {slide.Name}";

            // Only slides in Scenes mode are laid out per breakpoint; every other slide is checked
            // at Desktop alone.
            var breakpoints = slide.Mode == SlideLayoutMode.Responsive
                ? [Breakpoint.Desktop, Breakpoint.Tablet, Breakpoint.Mobile]
                : new[] { Breakpoint.Desktop };

            foreach (var bp in breakpoints)
            foreach (var node in SlideScene.Build(
                         slide, new SlideScene.Options
                         {
                             Project = p, Breakpoint = bp, ResponsiveWidth = WidthOf(p, bp),
                             Measurer = measurer,
                             LayerFilter = _ => true, StateFor = _ => null,
                         }, out _))
            {
                var rt = node.Object.Text;
                if (rt is null || node.Object is QuizQuestionObject || string.IsNullOrWhiteSpace(rt.PlainText))
                    continue;
                // A box under one pixel wide or tall is skipped, since wrapping text to such a
                // width gives no useful height.
                if (node.Rect.Width < 1 || node.Rect.Height < 1) continue;

                var needed = SlideRenderer.MeasureTextHeight(rt, node.Props, theme, node.Rect.Width);
                // Text up to Tolerance taller than its box passes, so a box of 40 px holding 41.5
                // px of text is not a finding.
                if (needed <= node.Rect.Height + Tolerance) continue;

                list.Add(new TextOverflowItem(
                    slide.Id, label, node.Object.Id, node.Object.Name, bp, node.Rect.Height, needed, false));
            }
        }
        return list;
    }
}
