/*
 * Builds the property-panel sections for a slide's layout and for text formatting of the selected
 * objects. Each editor gets a getter that reads current values from the model and a setter whose
 * change is passed to Run or RunTheme. Text edits go through RichTextEditing.Format with StateFor,
 * so each object's text is read and rewritten separately. The text getters look only at each
 * object's first run, or its first paragraph for alignment. Installed font names are looked up
 * once and then kept in a static cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel
{
    // -------------------------------------------------------------------- Slide layout

    private void BuildSlideLayout(Slide slide)
    {
        // In master view no layout section is added at all.
        if (_doc.IsMasterView) return;
        // The null id stands for no layout; the setter below turns any non-string value into a
        // null layout.
        var options = new List<ChoiceOption> { new("None (no layout)", null) };
        // Only content masters supply layouts. Labels get a master-name prefix only when more than
        // one content master exists: with masters A and B, A's layout Title shows as "A: Title".
        foreach (var master in Project.Masters.Where(m => m.Kind == MasterKind.Content))
            options.AddRange(master.Layouts.Select(l => new ChoiceOption(
                Project.Masters.Count(x => x.Kind == MasterKind.Content) > 1 ? $"{master.Name}: {l.Name}" : l.Name,
                l.Id)));

        var section = Section("Layout", "layout");
        // The getter reports the slide's single LayoutId. A chosen string id is resolved with
        // FindLayout, and the result is applied to this one slide.
        section.Add(new ChoiceEditor("Layout", options, () => new[] { (object?)slide.LayoutId },
            v => RunTheme(ThemeCommands.ApplyLayout(Project, new[] { slide },
                v is string id ? Project.FindLayout(id) : null)))
        {
            Hint = "Placeholders, background and graphics come from the layout. Choosing another layout moves matching placeholders; nothing is deleted",
            Searchable = true
        });
        // Unchecking stores null rather than false, so the slide no longer sets its own value; the
        // getter reads null as false.
        section.Add(new BoolEditor("Master graphics",
            () => new[] { slide.HideMasterGraphics.GetValueOrDefault() },
            v => RunTheme(ThemeCommands.SetHideMasterGraphics(slide, v ? true : null))) { Text = "Hide background graphics" });
        // Reset and reapply only make sense when the slide has a layout, so the buttons are shown
        // only then.
        if (slide.LayoutId is not null)
        {
            section.Add(new ActionEditor("Layout actions")
            {
                Buttons = new[]
                {
                    new ActionButton("Reset slide", new RelayCommand(() => RunTheme(ThemeCommands.ResetSlides(Project, new[] { slide }))),
                        "Icon.ResetSlide"),
                    new ActionButton("Reapply layout", new RelayCommand(() => RunTheme(
                        new LayoutCommand(Project, slide, null, LayoutCommand.Mode.Reapply))), "Icon.ResetLayout")
                }
            });
        }
    }

    // -------------------------------------------------------------------- Text: settings

    internal static IReadOnlyList<string> InstalledFonts()
    {
        // The list is static, so after the first call every instance shares it without asking the
        // system again.
        if (s_installed is not null) return s_installed;
        try
        {
            // Takes each family's Source name, drops empty names and duplicates, and sorts them
            // ignoring case.
            s_installed = Fonts.SystemFontFamilies.Select(f => f.Source)
                               .Where(n => n.Length > 0)
                               .Distinct()
                               .Order(StringComparer.OrdinalIgnoreCase)
                               .ToArray();
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            // Font enumeration failures of these two kinds leave an empty list, which the next
            // line replaces with the built-in list.
            s_installed = Array.Empty<string>();
        }
        if (s_installed.Length == 0) s_installed = s_fonts;  // no fonts at all: keep the built-ins
        return s_installed;
    }

    /// <summary>
    /// Applies f to every run of each object's text via MapRuns, as one Format call under the given
    /// description.
    /// </summary>
    private void FormatText(IReadOnlyList<SlideObject> objs, Func<TextRun, TextRun> f, string description) =>
        Run(RichTextEditing.Format(objs, StateFor, t => RichTextEditing.MapRuns(t, f), description));

    /// <summary>
    /// Gives one entry per object, which can be null when the object has no text or no runs.
    /// Getters treat this run as representative of the whole object.
    /// </summary>
    private IReadOnlyList<TextRun> FirstRuns(IReadOnlyList<SlideObject> objs) =>
        objs.Select(o => RichTextEditing.FirstRun(RichTextEditing.TextOf(o, StateFor(o)))).ToList();

    private void BuildText(IReadOnlyList<SlideObject> objs)
    {
        // The null option means the theme font. The "+major" and "+minor" tokens name the theme's
        // heading and body fonts, and each label shows the face currently in use.
        var fontOptions = new List<ChoiceOption>
        {
            new("Theme font (" + Project.Theme.BodyFont + ")", null),
            new("Heading (" + Project.Theme.HeadingFont + ")", "+major"),
            new("Body (" + Project.Theme.BodyFont + ")", "+minor")
        };
        fontOptions.AddRange(InstalledFonts().Select(f => new ChoiceOption(f, f)));

        var section = Section("Text", "text");
        if (objs.Count == 1)
        {
            // Single selection edits the object's own text; multi-selection has no meaningful shared text.
            var o = objs[0];
            // Editing replaces the object's whole text through WithPlainText.
            section.Add(new TextEditor("Text",
                () => new[] { RichTextEditing.TextOf(o, StateFor(o))?.PlainText },
                v => Run(RichTextEditing.Format([o], StateFor, t => t.WithPlainText(v), "Edit Text"))) { MultiLine = true });
        }
        // The getter passes each first run's family through ResolveFont so theme tokens show as
        // font names. The setter stores an empty string when the theme-font option (null) is
        // picked.
        section.Add(new ChoiceEditor("Font", fontOptions, () => FirstRuns(objs).Select(r =>
                Project.Theme.ResolveFont(r?.FontFamily)).ToArray(),
            v => { var name = v as string ?? ""; FormatText(objs, r => r with { FontFamily = name }, "Change font"); })
        { FontPreview = true, Hint = "Each font is shown in its own typeface. Type to search." });
        // A missing run counts as 18 px. Values are limited to 4–400 px with one decimal.
        section.Add(WithPresets(new NumberEditor("Size",
                () => FirstRuns(objs).Select(r => r?.FontSize ?? 18d).ToArray(),
                v => FormatText(objs, r => r with { FontSize = v }, "Change font size"))
            { Unit = "px", Minimum = 4d, Maximum = 400d, Decimals = 1 }, TokenChips.Type(CurrentCourseTheme)));
        var style = new ToggleRowEditor("Style");
        // Tri merges the per-object flags: the button reads as on, off or mixed.
        style.Items.Add(new ToggleItem("B", "Icon.Bold", "Bold (Ctrl+B)",
            () => Tri(FirstRuns(objs).Select(r => r?.Bold ?? false)),
            v => FormatText(objs, r => r with { Bold = v }, v ? "Bold" : "Not bold")));
        style.Items.Add(new ToggleItem("I", "Icon.Italic", "Italic (Ctrl+I)",
            () => Tri(FirstRuns(objs).Select(r => r?.Italic ?? false)),
            v => FormatText(objs, r => r with { Italic = v }, v ? "Italic" : "Not italic")));
        style.Items.Add(new ToggleItem("U", "Icon.Underline", "Underline (Ctrl+U)",
            () => Tri(FirstRuns(objs).Select(r => r?.Underline ?? false)),
            v => FormatText(objs, r => r with { Underline = v }, v ? "Underline" : "No underline")));
        section.Add(style);
        section.Add(new ColorEditor("Color", Project.Theme, () => FirstRuns(objs).Select(r => r?.Color).ToArray(),
            v => FormatText(objs, r => r with { Color = v }, "Change text color")){ Hint = "None = theme text color" });
        var align = new ToggleRowEditor("Align");
        // An item shows as on only when every object's first paragraph has that alignment. Turning
        // an item off sets Left, so turning off Center gives Left.
        foreach (var (a, icon) in new (TextAlign A, string I)[] { (TextAlign.Left, "Icon.TextLeft"), (TextAlign.Center, "Icon.TextCenter"), (TextAlign.Right, "Icon.TextRight") })
            align.Items.Add(new ToggleItem(a.ToString(), icon, "Align " + a.ToString().ToLowerInvariant(),
                () => objs.Select(o => AlignOf(RichTextEditing.TextOf(o, StateFor(o)))).All(x => x == a),
                v => Run(RichTextEditing.Format(objs, StateFor, t => RichTextEditing.WithAlign(t, v ? a : TextAlign.Left), "Align Text"))));
        section.Add(align);
        // Only objects that ViewText.CanAlignText accepts get the per-view paragraph alignment.
        var textObjects = objs.Where(NortaRo.Core.Responsive.ViewText.CanAlignText).ToList();
        if (textObjects.Count > 0)
        {
            // The hint depends on IsResponsive, because in responsive mode the value applies only
            // at the edited breakpoint.
            section.Add(EnumChoice<ParagraphAlign>(textObjects, "Align in view", "ParagraphAlign",
                NortaRo.Core.Responsive.ViewText.Describe,
                a => a switch
                {
                    ParagraphAlign.Left => "Icon.TextLeft",
                    ParagraphAlign.Center => "Icon.TextCenter",
                    ParagraphAlign.Right => "Icon.TextRight",
                    ParagraphAlign.Justify => "Icon.TextJustify",
                    _ => "Icon.TextAlignAsTyped"
                }, false,
                IsResponsive ? "Aligns every paragraph this way at the edited breakpoint only (for example centred on Mobile). As typed keeps each paragraph's own alignment; Reset goes back to the breakpoint above."
                             : "Aligns every paragraph of the object this way. As typed keeps each paragraph's own alignment."));
        }
        // A value that is not a VerticalTextAlign falls back to Top.
        section.Add(new ChoiceEditor("Vertical", ChoiceEditor.EnumOptions<VerticalTextAlign>(null, v => v switch
        {
            VerticalTextAlign.Top => "Icon.AlignTop",
            VerticalTextAlign.Middle => "Icon.AlignMiddle",
            _ => "Icon.AlignBottom"
        }), () => objs.Select(o => VerticalOf(RichTextEditing.TextOf(o, StateFor(o)))).Cast<object?>().ToArray(),
            v => Run(RichTextEditing.Format(objs, StateFor, t => RichTextEditing.WithVerticalAlign(t, v as VerticalTextAlign? ?? VerticalTextAlign.Top), "Vertical Align"))){ Segmented = true });
        // The grid works with the two enums as ints: horizontal from the first paragraph, vertical
        // from the text. They are cast back when both are set in one Format call.
        section.Add(new AnchorGridEditor("Text anchor", () => objs.Select(o =>
            {
                var t = RichTextEditing.TextOf(o, StateFor(o));
                return ((int)AlignOf(t), (int)VerticalOf(t));
            }).ToArray(),
            (h, vr) => Run(RichTextEditing.Format(objs, StateFor, t => RichTextEditing.WithVerticalAlign(RichTextEditing.WithAlign(t, (TextAlign)h), (VerticalTextAlign)vr), "Text Anchor")))
        { Hint = "Where the text sits inside the object: horizontal and vertical alignment in one click" });
        // Objects without text report a uniform padding of 8.
        section.Add(new InsetsEditor("Padding", () => objs.Select(o => RichTextEditing.TextOf(o, StateFor(o))?.Padding ?? Insets.Uniform(8)).ToArray(),
            v => Run(RichTextEditing.Format(objs, StateFor, t => RichTextEditing.WithPadding(t, v), "Text Padding"))));
        section.Add(Num(objs, "Font scale", "FontScale", "×", 0.05, 0.1, double.NaN, 2, 1d, false, null));
        section.Add(new PairEditor("Fluid size", "Min",
            Num(objs, "Fluid min", "FontMin", "px", 1, 0, double.NaN, 0, 1d, false, null), "Max",
            Num(objs, "Fluid max", "FontMax", "px", 1, 0, double.NaN, 0, 1d, false, null))
        { Hint = "Largest text size in px at 360 px wide (Min) and 1440 px wide (Max); scales smoothly in between. 0 = off. Never below the project minimum font size." });
    }

    /// <summary>The first paragraph's alignment; Left for no text.</summary>
    private static TextAlign AlignOf(RichText? t) => t?.Paragraphs.FirstOrDefault()?.Align ?? TextAlign.Left;

    /// <summary>The text's vertical alignment; Top for no text.</summary>
    private static VerticalTextAlign VerticalOf(RichText? t) => t?.VerticalAlign ?? VerticalTextAlign.Top;

    /// <summary>
    /// Returns true when all values are true and false when all are false or there are none. It
    /// returns null for a mix, so [true, false] gives null.
    /// </summary>
    private static bool? Tri(IEnumerable<bool> values)
    {
        var list = values.ToList();
        if (list.Count == 0) return false;
        if (list.All(v => v)) return true;
        return list.All(v => !v) ? false : null;
    }

}
