using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Wpf.Rendering;

/// <summary>The resize text boxes' "autofit while typing": measure what the text needs and set the
/// shape's height to it.</summary>
public static class TextAutoFitter
{
    /// <summary>The narrowest a text box grows while autofitting its width, so an empty or blank line
    /// still has a shape to select and type into.</summary>
    public const double MinAutoWidth = 24;

    /// <summary>Capture what an edit's autofit needs before the edit runs. The returned function builds the
    /// commands that re-fit the open slide and, when <see cref="FontSignature"/> changed, every other slide
    /// of the project too.</summary>
    public static Func<IModelCommand?>? Begin(Project project, Slide? slide)
    {
        if (project is null) return null;
        // Only absolutely positioned slides are fit, so any other open slide records no heights or
        // widths and skips its own fit.
        var open = slide is { Mode: SlideLayoutMode.Fixed } ? slide : null;
        // Keyed by reference, not by value equality, so two equal-looking objects never share one
        // recorded size.
        var before = new Dictionary<SlideObject, double>(ReferenceEqualityComparer.Instance);
        var widths = new Dictionary<SlideObject, double>(ReferenceEqualityComparer.Instance);
        if (open is not null)
            foreach (var o in TopObjects(open))
            {
                // The heights before the edit; a height that differs afterwards means the user
                // sized the box by hand.
                if (TextAutoFit.ResizesToFit(o)) before[o] = o.Height;
                // The widths before the edit; a width that differs afterwards means the user sized
                // the box by hand.
                if (FitsWidth(o)) widths[o] = o.Width;
            }
        // Taken now so the returned function can tell whether the edit changed any font default.
        var fonts = FontSignature(project);
        return () =>
        {
            var edit = open is null ? null : Fit(project, open, before, widths);
            // The font defaults are unchanged, so only the open slide can need new sizes.
            if (FontSignature(project) == fonts) return edit;
            // The theme's font defaults changed, so every other slide's text may need a new height too
            var all = new List<IModelCommand>();
            if (edit is not null) all.Add(edit);
            // Slides called without a before map are fit as if nothing were resized by hand.
            foreach (var s in project.AllSlidesAndBankSlides())
                if (!ReferenceEquals(s, open)
                    && Fit(project, s) is { } more)
                    all.Add(more);
            // Zero commands means no undo entry, and a single command is returned unwrapped.
            return all.Count switch
            {
                0 => null,
                1 => all[0],
                _ => new CompositeCommand("Resize Shape to Fit Text", all),
            };
        };
    }

    /// <summary>Everything the fonts defaults can change the layout of — the resolved Major/Minor fonts
    /// and the text styles. Editing another key leaves no default text box taller, so nothing re-fits.</summary>
    public static int FontSignature(Project project)
    {
        // Only a change detector, so a hash collision could miss a font change and skip a re-fit.
        var h = new HashCode();
        h.Add(project.Theme.HeadingFont);
        h.Add(project.Theme.BodyFont);
        // Every theme in the library counts, not just the active one, since any slide may resolve
        // its fonts through another theme.
        foreach (var t in project.ThemeLibrary.Themes)
        {
            h.Add(t.Id);
            h.Add(t.Fonts.Major.Latin);
            h.Add(t.Fonts.Major.Weight);
            h.Add(t.Fonts.Minor.Latin);
            h.Add(t.Fonts.Minor.Weight);
            h.Add(t.Fonts.BaseSize);
            h.Add(t.Fonts.Ratio);
            foreach (var ts in t.TextStyles.Styles)
            {
                h.Add(ts.Id);
                h.Add(ts.BasedOn);
                h.Add(ts.Font);
                h.Add(ts.SizeStep);
                h.Add(ts.SizePx);
                h.Add(ts.Weight);
                h.Add(ts.Italic);
                h.Add(ts.LineHeight);
                h.Add(ts.LetterSpacing);
                h.Add(ts.SpaceBefore);
                h.Add(ts.SpaceAfter);
                h.Add(ts.Case);
            }
        }
        return h.ToHashCode();
    }

    /// <summary>The commands that fit a slide's text boxes and the groups holding them to their text, or
    /// null when nothing changes. Only absolutely positioned slides are fit.</summary>
    public static IModelCommand? Fit(Project project, Slide slide,
        IReadOnlyDictionary<SlideObject, double>? before = null,
        IReadOnlyDictionary<SlideObject, double>? widths = null)
    {
        if (slide.Mode != SlideLayoutMode.Fixed) return null;
        var cmds = new List<IModelCommand>();
        // Theme and cascade are passed by ref to every measure, so the first box that needs them
        // builds them and the rest reuse them.
        Theme? theme = null;   // theme lookup parses the theme from JSON — lazy
        CascadeContext? cascade = null;
        foreach (var o in TopObjects(slide))
        {
            // Autofit Text to Width: a box whose width was changed during the edit starts wrapping its
            // text; otherwise it takes the width its text needs.
            if (FitsWidth(o) && o is TextBoxObject box)
            {
                // A width change over 0.01 px between before and after is taken as a manual
                // resize.
                if (widths is not null && widths.TryGetValue(o, out var wOld)
                    && Math.Abs(o.Width - wOld) > 0.01)
                    cmds.Add(SetPropertyCommand.Create(box, nameof(TextBoxObject.WordWrap), true,
                        "Wrap Text in Shape")!);
                else if (NeededWidth(project, slide, o, ref theme, ref cascade) is { } w
                    && Math.Abs(w - o.Width) > 0.5)
                {
                    cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Width), w, "Resize Shape to Fit Text")!);
                    // A wider shape re-wraps its text, changing the height it needs: re-measure the height
                    // at the new width under the same gates (a manually sized box never auto-fits)
                    if (TextAutoFit.ResizesToFit(o)
                        && (before is null || !before.TryGetValue(o, out var w0) || Math.Abs(o.Height - w0) <= 0.01)
                        && NeededHeightAt(project, slide, o, w, ref theme, ref cascade) is { } h2
                        && Math.Abs(h2 - o.Height) > 0.5)
                        cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Height), h2, "Resize Shape to Fit Text")!);
                    // The height was already settled at the new width, so the height branch below
                    // is skipped.
                    continue;
                }
            }
            // A box whose height was changed during the edit stops autofitting; otherwise its height
            // follows its text.
            if (TextAutoFit.ResizesToFit(o))
            {
                // A manual height change turns autofit off for the box rather than undoing the
                // user's resize.
                if (before is not null && before.TryGetValue(o, out var old)
                    && Math.Abs(o.Height - old) > 0.01)
                    cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.HeightMode), SizeMode.Fixed,
                        "Do Not Autofit")!);
                else if (Needed(project, slide, o, ref theme, ref cascade) is { } h && Math.Abs(h - o.Height) > 0.5)
                    cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Height), h, "Resize Shape to Fit Text")!);
            }
        }
        // Groups are fit after the top-level boxes; their children are measured from the model,
        // not from the commands just queued.
        foreach (var g in TopObjects(slide).OfType<ContainerObject>().Where(c => c.IsGroup))
            FitGroup(project, slide, g, cmds, ref theme);
        return cmds.Count == 0 ? null : new CompositeCommand("Resize Shape to Fit Text", cmds);
    }

    /// <summary>The height a text box's text needs at its current width, or null when the box isn't fit
    /// this way.</summary>
    public static double? NeededHeight(Project project, Slide slide, SlideObject o)
    {
        Theme? theme = null;
        CascadeContext? cascade = null;
        return Needed(project, slide, o, ref theme, ref cascade);
    }

    /// <summary>True when this box stretches to fit its text by width (word wrap off, fixed width mode)
    /// — the complement is a box whose lines word-wrap inside its width.</summary>
    public static bool FitsWidth(SlideObject o)
        => o is TextBoxObject { WordWrap: false } && o.WidthMode == SizeMode.Fixed;

    /// <summary>The width an auto-width text box needs, or null when it isn't fit this way: no text,
    /// shrink-on-overflow, non-horizontal text, or a width the PC cascade overrides. Boxes on a slide with
    /// a layout resolve their properties through the slide's cascade context.</summary>
    private static double? NeededWidth(Project project, Slide slide, SlideObject o, ref Theme? theme, ref CascadeContext? cascade)
    {
        var t = o.Text;
        if (t is null || t.ShrinkOnOverflow || t.Direction != TextDirection.Horizontal) return null;
        if (slide.LayoutId is not null) cascade ??= CascadeContext.For(project, slide);
        var props = cascade is null
            ? PropertyCascade.Resolve(o, Breakpoint.Desktop)
            : LayeredCascade.Resolve(cascade, o, Breakpoint.Desktop);
        // A PC width that differs from the stored width means the cascade overrides it, and
        // fitting the stored value would have no visible effect.
        if (Math.Abs(props.Width - o.Width) > 0.01) return null;
        theme ??= ThemeView.ForSlide(project, slide);
        // The result is rounded up to a whole pixel and padded by 2 px so the last glyph doesn't
        // wrap, with MinAutoWidth as the floor. For example, 57.3 gives 60.
        return Math.Max(MinAutoWidth, Math.Ceiling(SlideRenderer.MeasureTextWidth(t, props, theme)) + 2);
    }

    /// <summary>The height a text box would need if it were <paramref name="width"/> wide, rounded up to
    /// half a pixel like <see cref="Needed"/>.</summary>
    private static double? NeededHeightAt(Project project, Slide slide, SlideObject o, double width,
        ref Theme? theme, ref CascadeContext? cascade)
    {
        var t = o.Text;
        if (t is null) return null;
        if (slide.LayoutId is not null) cascade ??= CascadeContext.For(project, slide);
        var props = cascade is null
            ? PropertyCascade.Resolve(o, Breakpoint.Desktop)
            : LayeredCascade.Resolve(cascade, o, Breakpoint.Desktop);
        theme ??= ThemeView.ForSlide(project, slide);
        // The box is measured as if already at the new width, because the width command hasn't run
        // yet.
        double needed = SlideRenderer.MeasureTextHeight(t, props with { Width = width }, theme, width: width);
        // The height rounds up to half a pixel, at least 1. For example, 40.2 gives 40.5 and 40.5
        // stays 40.5.
        return Math.Max(1, Math.Ceiling(needed * 2) / 2);
    }

    /// <summary>The height a box's text now needs (null = this box isn't fit this way: no text,
    /// shrink-on-overflow, non-horizontal text, a height the PC cascade overrides, or no width).
    /// <paramref name="theme"/> and <paramref name="cascade"/> are shared by the caller so a fit of several
    /// boxes resolves them once.</summary>
    private static double? Needed(Project project, Slide slide, SlideObject o, ref Theme? theme,
        ref CascadeContext? cascade)
    {
        var t = o.Text;
        if (t is null || t.ShrinkOnOverflow || t.Direction != TextDirection.Horizontal) return null;
        if (slide.LayoutId is not null) cascade ??= CascadeContext.For(project, slide);
        var props = cascade is null
            ? PropertyCascade.Resolve(o, Breakpoint.Desktop)
            : LayeredCascade.Resolve(cascade, o, Breakpoint.Desktop);
        // A height the cascade overrides is left alone, and so is a width under 1 px, which can't
        // be measured.
        if (Math.Abs(props.Height - o.Height) > 0.01 || props.Width < 1) return null;
        theme ??= ThemeView.ForSlide(project, slide);
        var needed = SlideRenderer.MeasureTextHeight(t, props, theme, width: props.Width);
        return Math.Max(1, Math.Ceiling(needed * 2) / 2);
    }

    /// <summary>Fit a group that holds fitting text: its children are fit (nested groups recursively)
    /// and the group's height is changed when its children no longer match it.</summary>
    private static void FitGroup(Project project, Slide slide, ContainerObject g,
        List<IModelCommand> cmds, ref Theme? theme)
    {
        // Degenerate groups are skipped; percentage children would be scaled against zero.
        if (g.Width < 1 || g.Height < 1 || !HoldsFittingText(g)) return;
        theme ??= ThemeView.ForSlide(project, slide);
        double height = FitBox(g, g.Width, g.Height, cmds, theme);
        if (Math.Abs(height - g.Height) > 0.5)
            cmds.Add(SetPropertyCommand.Create(g, nameof(SlideObject.Height), height, "Resize Shape to Fit Text")!);
    }

    /// <summary>Whether anything in this group is an autofit-text box, or a nested group that holds one.</summary>
    private static bool HoldsFittingText(ContainerObject g)
        => g.Children.Any(o => TextAutoFit.ResizesToFit(o)
            || o is ContainerObject c && c.IsGroup && HoldsFittingText(c));

    /// <summary>Fit the children of one box: fitting text boxes and text-holding groups get new heights
    /// where needed, recursively. The box takes the height its lowest child now reaches (or keeps its own
    /// when that is within half a pixel), and the children's percentage positions and heights are
    /// rescaled to it. Returns the box's new height.</summary>
    private static double FitBox(ContainerObject g, double gw, double gh, List<IModelCommand> cmds, Theme theme)
    {
        var stats = new Dictionary<SlideObject, (double OldH, double NewH)>(ReferenceEqualityComparer.Instance);
        double needed = 0;
        foreach (var ch in g.Children)
        {
            // Percentage sizes are resolved against the parent's pixel size. For example, 50% of
            // 300 px is 150 px.
            double w = ch.WidthMode == SizeMode.Percent ? gw * ch.Width / 100 : ch.Width;
            double oldH = ch.HeightMode == SizeMode.Percent ? gh * ch.Height / 100 : ch.Height;
            double newH = oldH;
            if (TextAutoFit.ResizesToFit(ch) && ch.Text is { } t && !t.ShrinkOnOverflow
                && t.Direction == TextDirection.Horizontal && w >= 1)
            {
                // Children resolve without the slide's layout cascade, using the pixel width
                // worked out above.
                var props = PropertyCascade.Resolve(ch, Breakpoint.Desktop) with { Width = w };
                double h = Math.Max(1, Math.Ceiling(
                    SlideRenderer.MeasureTextHeight(t, props, theme, width: w) * 2) / 2);
                // This compares against the stored Height, which for a percentage child is a
                // percent and not pixels.
                if (Math.Abs(h - ch.Height) > 0.5)
                {
                    cmds.Add(SetPropertyCommand.Create(ch, nameof(SlideObject.Height), h, "Resize Shape to Fit Text")!);
                    newH = h;
                }
            }
            else if (ch is ContainerObject { IsGroup: true } cg && HoldsFittingText(cg) && w >= 1 && oldH >= 1)
            {
                newH = FitBox(cg, w, oldH, cmds, theme);
                // A nested change of half a pixel or less is treated as no change, so no rescale
                // cascades upward.
                if (Math.Abs(newH - oldH) <= 0.5) newH = oldH;
                else if (cg.HeightMode != SizeMode.Percent)
                    cmds.Add(SetPropertyCommand.Create(cg, nameof(SlideObject.Height), newH, "Resize Shape to Fit Text")!);
            }
            stats[ch] = (oldH, newH);
            // Y is stored as a percent of the group height. For example, at 20% of 200 px plus a
            // 50 px child, the group needs 90 px.
            needed = Math.Max(needed, gh * ch.Y / 100 + newH);
        }
        // The group keeps its height when the change is half a pixel or less, or when nothing
        // reaches down at all.
        double h2 = Math.Abs(needed - gh) <= 0.5 || needed < 1 ? gh : needed;
        foreach (var ch in g.Children)
        {
            var (oldH, newH) = stats[ch];
            // Y is rescaled so the pixel position stays the same: 20% of 200 px is 40 px, which is
            // 10% of a 400 px group.
            if (h2 != gh) cmds.Add(SetPropertyCommand.Create(ch, nameof(SlideObject.Y), gh * ch.Y / 100 / h2 * 100,
                "Resize Shape to Fit Text")!);
            // Percentage heights must be recomputed whenever the group height or the child's own
            // height changes.
            if (ch.HeightMode == SizeMode.Percent
                && (h2 != gh || Math.Abs(newH - oldH) > 0.5))
                cmds.Add(SetPropertyCommand.Create(ch, nameof(SlideObject.Height), newH / h2 * 100,
                    "Resize Shape to Fit Text")!);
        }
        return h2;
    }

    private static IEnumerable<SlideObject> TopObjects(Slide slide)
        => slide.AllLayers().SelectMany(l => l.Objects);
}
