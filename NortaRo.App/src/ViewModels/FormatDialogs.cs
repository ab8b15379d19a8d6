/*
 * Builds the pages of the object Format dialog as lists of PropertySection, each holding editors
 * that pair a reader lambda with a writer lambda. Build picks a page builder by id, calls Refresh
 * on every editor once, and returns the pages with a title. The Font, Paragraph and Bullets pages
 * read the first text run or paragraph through MainViewModel and write through its properties,
 * commands or Apply methods. The object pages read effective values through PropertyCascade at the
 * document's edit breakpoint and write through Batch, Fx or composite commands on the
 * DocumentViewModel. Readers run only when an editor refreshes, so they see the state left by
 * earlier edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Text;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using Fluent;

namespace NortaRo.App.ViewModels;

/// <summary>Builds the object Format dialogs (Font, Paragraph, Fill, Line …) as navigable property
/// sections, each applying through the command stack to every selected object.</summary>
public static class FormatDialogs
{
    /// <summary>Build the pages of one named dialog (Font, Paragraph, Bullets, Size, Fill), ready to be
    /// shown as pages of the single Format dialog, which is how PowerPoint works.</summary>
    public static (string Title, IReadOnlyList<PropertySection> Pages) Build(string id, MainViewModel main)
    {
        // Every builder receives the same document, and the object pages also receive the
        // selection list taken here.
        var doc = main.Document;
        // ToList copies the selection once, so every editor lambda built below keeps the objects
        // that were selected when the dialog was built.
        var objs = doc.Selection.Items.ToList();
        // Any id other than the four named here, such as Fill or Line, falls through to
        // ShapePages, so all those ids open the same shape pages.
        IReadOnlyList<PropertySection> pages = id switch
        {
            "Font" => FontPages(main),
            "Paragraph" => ParagraphPages(main),
            "Bullets" => BulletPages(main),
            "SizePosition" => SizePages(main, doc, objs),
            _ => ShapePages(main, doc, objs),
        };
        // Each editor is refreshed before the pages are returned, which is how its first values
        // come from its reader lambda.
        foreach (var section in pages)
        {
            foreach (var editor in section.Editors)
            {
                editor.Refresh();
            }
        }
        // The title switch mirrors the page switch, and any id it does not name gets "Format
        // Shape", as ShapePages does.
        var title = id switch
        {
            "Font" => "Font",
            "Paragraph" => "Paragraph",
            "Bullets" => "Bullets and Numbering",
            "SizePosition" => "Size and Position",
            _ => "Format Shape",
        };
        // The caller gets the title and the page list together as one tuple.
        return (title, pages);
    }

    // ----- pages ------------------------------------------------------------------------------

    private static IReadOnlyList<PropertySection> FontPages(MainViewModel m)
    {
        // The empty value stands for the theme font. The reader maps a null FontFamilyValue to
        // empty so this entry shows as chosen. The writer maps empty back to the theme's BodyFont,
        // and when Document is null that yields null.
        var fonts = new List<ChoiceOption>
        {
            new("(Theme font)", string.Empty),
        };
        // Each installed font name is used as both the label and the value.
        fonts.AddRange(m.FontNames.Select(f => new ChoiceOption(f, f)));

        // Presets are px offsets compared with the run's CharacterSpacing. A value such as 0.5
        // matches no preset and is shown only by the "By" editor. The writer unboxes with
        // (double)v!, which works because every preset value is a double literal.
        var spacing = new List<ChoiceOption>
        {
            new("Very tight", -2d),
            new("Tight", -1d),
            new("Normal", 0d),
            new("Loose", 1.5d),
            new("Very loose", 3d),
        };

        // Five sections: Font, Color, Effects, Spacing and Language. A null font size reads as 18.
        // The colour writers pass an empty string for None, which the hint describes as the theme
        // text colour.
        return new[]
        {
            new PropertySection("Font", "font")
                .Add(new ChoiceEditor("Font", fonts,
                    () => new[] { (object?)(m.FontFamilyValue ?? string.Empty) },
                    v => { var s = (string?)v; m.FontFamilyValue = s is { Length: > 0 } ? s : m.Document?.Project.Theme.BodyFont; }))
                .Add(new NumberEditor("Size", () => new[] { m.FontSizeValue ?? 18d }, v => m.FontSizeValue = v)
                {
                    // These bounds and the one-decimal precision are given to the size editor. The
                    // writer itself assigns v to FontSizeValue unchanged.
                    Unit = "px",
                    Minimum = 4,
                    Maximum = 400,
                    Decimals = 1,
                })
                .Add(new BoolEditor("Bold", () => new[] { m.IsBold }, v => m.IsBold = v) { Text = "Bold" })
                .Add(new BoolEditor("Italic", () => new[] { m.IsItalic }, v => m.IsItalic = v) { Text = "Italic" }),
            new PropertySection("Color", "fontcolor")
                .Add(new ColorEditor("Font color", m.Document.Project.Theme,
                        () => new[] { m.FirstRunPublic?.Color },
                        v => m.FontColorCommand.Execute(v ?? string.Empty))
                    { Hint = "None = theme text color" })
                .Add(new ColorEditor("Highlight", m.Document.Project.Theme,
                    () => new[] { m.FirstRunPublic?.Highlight },
                    v => m.HighlightColorCommand.Execute(v ?? string.Empty))),
            new PropertySection("Effects", "fonteffects")
                .Add(new BoolEditor("Underline", () => new[] { m.IsUnderline }, v => m.IsUnderline = v) { Text = "Underline" })
                .Add(new BoolEditor("Strikethrough", () => new[] { m.IsStrikethrough }, v => m.IsStrikethrough = v) { Text = "Strikethrough" })
                .Add(new BoolEditor("Superscript", () => new[] { m.IsSuperscript }, v => m.IsSuperscript = v) { Text = "Superscript" })
                .Add(new BoolEditor("Subscript", () => new[] { m.IsSubscript }, v => m.IsSubscript = v) { Text = "Subscript" })
                .Add(new BoolEditor("All caps", () => new[] { m.FirstRunPublic?.AllCaps ?? false },
                        v => m.ApplyRunPublic(new RunFormat { AllCaps = v }, "All Caps")) { Text = "All caps" })
                .Add(new BoolEditor("Shadow", () => new[] { m.IsTextShadow }, v => m.IsTextShadow = v) { Text = "Shadow" }),
            new PropertySection("Spacing", "fontspacing")
                .Add(new ChoiceEditor("Spacing", spacing,
                        () => new[] { (object?)(m.FirstRunPublic?.CharacterSpacing ?? 0) },
                        v => m.ApplyRunPublic(new RunFormat { CharacterSpacing = (double)v! }, "Character Spacing")))
                .Add(new NumberEditor("By", () => new[] { m.FirstRunPublic?.CharacterSpacing ?? 0 },
                        v => m.ApplyRunPublic(new RunFormat { CharacterSpacing = v }, "Character Spacing"))
                    { Unit = "px", Step = 0.5, Decimals = 1 }),
            new PropertySection("Language", "fontlanguage")
                // Spell-check language (Word's Language dialog): this run checks against its own
                // dictionary, so a French sentence in an English course reads as French.
                .Add(new ChoiceEditor("Proofing", ProofingChoices(),
                    () => new[] { (object?)(m.FirstRunPublic?.Language ?? string.Empty) },
                    v => m.SetProofingLanguageCommand.Execute((string?)v ?? string.Empty))
                    { Hint = "Spelling is checked with this language's dictionary (extra dictionaries: Hunspell .dic/.aff in the dictionaries folder)" }),
        };
    }

    /// <summary>The proofing-language choices for one text run: inherit, no checking, or any catalog
    /// language, with a mark for those whose dictionary is available.</summary>
    public static List<ChoiceOption> ProofingChoices()
    {
        // The installed-dictionary codes go into a case-insensitive set, so a catalog code matches
        // an installed one regardless of letter case.
        var installed = NortaRo.Wpf.Controls.SpellService.Dictionaries.Installed().ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The empty value inherits the course language. "zxx" is the standard language code for no
        // linguistic content, used here to turn checking off.
        var options = new List<ChoiceOption>
        {
            new("(Course language)", string.Empty),
            new("Do not check spelling", "zxx"),
        };
        // A catalog language gets the check mark when its dictionary is a default one or appears
        // among the installed codes. Its value is the bare language code.
        options.AddRange(LanguageCatalog.Choices.Select(c => new ChoiceOption(
            c.Label + (SpellDictionaries.IsDefault(c.Code) || installed.Contains(c.Code) ? "  ✓" : string.Empty),
            c.Code)));
        return options;
    }

    /// <summary>
    /// The paragraph pages read only the first paragraph but write every change through
    /// ApplyParagraphPublic.
    /// </summary>
    private static IReadOnlyList<PropertySection> ParagraphPages(MainViewModel m)
    {
        // P() is evaluated on every read. When there is no paragraph, it returns a fresh
        // TextParagraph, so the editors show that type's defaults instead of failing.
        TextParagraph P() => m.FirstParagraphPublic ?? new TextParagraph();
        // Apply adapts a mutating action into the function form ApplyParagraphPublic takes, by
        // running the action and returning the same paragraph. The string d travels with it as the
        // change's name.
        void Apply(Action<TextParagraph> a, string d) => m.ApplyParagraphPublic(p => { a(p); return p; }, d);

        // The three values encode the sign of FirstLineIndent: positive is "first", negative is
        // "hanging", and zero is "none".
        var firstLine = new List<ChoiceOption>
        {
            new("(none)", "none"),
            new("First line", "first"),
            new("Hanging", "hanging"),
        };
        // These are line-height multiples. The reader selects an entry only when LineHeight is
        // within 0.001 of its value, and otherwise returns null.
        var spacing = new List<ChoiceOption>
        {
            new("Single", 1.0),
            new("1.15", 1.15),
            new("Default (1.2)", 1.2),
            new("1.5 lines", 1.5),
            new("Double", 2.0),
            new("2.5", 2.5),
            new("Triple", 3.0),
        };

        // Special indent keeps the current magnitude with a floor of 12. For example, -20 switched
        // to "first" becomes 20, and 0 switched to "hanging" becomes -12. "By" keeps the sign, so
        // 30 entered over -20 gives -30, and over 0 gives +30. A preset, the multiple or Exactly
        // at 0 clears LineSpacingExact. A positive Exactly value is clamped to 1..1000.
        return new[]
        {
            new PropertySection("General", "pgeneral")
                .Add(new ChoiceEditor("Alignment", ChoiceEditor.EnumOptions<TextAlign>(),
                    () => new[] { (object?)P().Align },
                    v => Apply(p => p.Align = (TextAlign)v!, "Alignment")))
                .Add(new ChoiceEditor("List", ChoiceEditor.EnumOptions<ListStyle>(),
                    () => new[] { (object?)P().List },
                    v => Apply(p => p.List = (ListStyle)v!, "List"))),
            new PropertySection("Indentation", "pindent")
                .Add(new NumberEditor("Before text", () => new[] { P().IndentLeft },
                    v => Apply(p => p.IndentLeft = Math.Max(0, v), "Indent"))
                    { Unit = "px", Minimum = 0 })
                .Add(new ChoiceEditor("Special", firstLine,
                    () => new[] { (object?)(P().FirstLineIndent > 0 ? "first" : P().FirstLineIndent < 0 ? "hanging" : "none") },
                    v => Apply(p =>
                        p.FirstLineIndent = (string?)v switch
                        {
                            "first" => Math.Max(12, Math.Abs(p.FirstLineIndent)),
                            "hanging" => -Math.Max(12, Math.Abs(p.FirstLineIndent)),
                            _ => 0,
                        }, "Special Indent")))
                .Add(new NumberEditor("By", () => new[] { Math.Abs(P().FirstLineIndent) },
                    v => Apply(p =>
                        p.FirstLineIndent = p.FirstLineIndent < 0 ? -Math.Abs(v) : Math.Abs(v), "Special Indent"))
                    { Unit = "px", Minimum = 0 }),
            new PropertySection("Spacing", "pspacing")
                .Add(new NumberEditor("Before", () => new[] { P().SpaceBefore },
                    v => Apply(p => p.SpaceBefore = Math.Max(0, v), "Space Before"))
                    { Unit = "px", Minimum = 0, Step = 2 })
                .Add(new NumberEditor("After", () => new[] { P().SpaceAfter },
                    v => Apply(p => p.SpaceAfter = Math.Max(0, v), "Space After"))
                    { Unit = "px", Minimum = 0, Step = 2 })
                .Add(new ChoiceEditor("Line spacing", spacing,
                    () => new[] { spacing.Select(s => (double)s.Value!).Cast<object?>().FirstOrDefault(x => Math.Abs((double)x! - P().LineHeight) < 0.001) },
                    v => Apply(p => { p.LineHeight = (double)v!; p.LineSpacingExact = null; }, "Line Spacing")))
                .Add(new NumberEditor("Multiple", () => new[] { P().LineHeight },
                        v => Apply(p => { p.LineHeight = Math.Clamp(v, 0.5, 5); p.LineSpacingExact = null; }, "Line Spacing"))
                    { Unit = "×", Step = 0.05, Minimum = 0.5, Maximum = 5 })
                .Add(new NumberEditor("Exactly", () => new[] { P().LineSpacingExact ?? 0 },
                        v => Apply(p => p.LineSpacingExact = v > 0 ? Math.Clamp(v, 1, 1000) : null, "Line Spacing Exactly"))
                    { Unit = "px", Minimum = 0, Step = 2, Hint = "Every line this far apart, whatever the text size (PowerPoint's Exactly); 0 = use the multiple" }),
            new PropertySection("Tabs", "ptabs")
                .Add(new TextEditor("Tab stops", () => new[] { TabStop.FormatList(P().TabStops) },
                        v => Apply(p => p.TabStops = TabStop.ParseList(v) is { Count: > 0 } stops ? stops : null, "Tab Stops"))
                    { Placeholder = "e.g. 96, 240 center, 400 right, 500 decimal",
                      Hint = "px from the start of the line; after the last stop, tabs go every 48 px. Press Tab while editing text to type a tab." })
                .Add(new ChoiceEditor("Add stop", TabPresets, () => new[] { (object?)null },
                    v =>
                    {
                        // Only string values act, so the placeholder entry, whose value is null,
                        // does nothing. The reader always returns null, so the picker falls back
                        // to the placeholder after each pick.
                        if (v is string preset)
                        {
                            // The chosen preset is appended to the formatted current list after a
                            // comma, and the whole text is parsed again into the new stop list.
                            Apply(p =>
                                    p.TabStops = TabStop.ParseList(TabStop.FormatList(p.TabStops) + ", " + preset),
                                "Tab Stops");
                        }
                    })),
        };
    }

    /// <summary>Common tab-stop presets for the Tabs section's picker.</summary>
    private static readonly List<ChoiceOption> TabPresets = new()
    {
        new ChoiceOption("(choose a stop to add)", null),
        new ChoiceOption("Left at 96 px", "96"),
        new ChoiceOption("Left at 192 px", "192"),
        new ChoiceOption("Left at 288 px", "288"),
        new ChoiceOption("Center at 240 px", "240 center"),
        new ChoiceOption("Right at 400 px", "400 right"),
        new ChoiceOption("Right at 600 px", "600 right"),
        new ChoiceOption("Decimal at 400 px", "400 decimal"),
    };

    /// <summary>
    /// The Bullets dialog has two pages, Bulleted and Numbered, that edit the same List field of
    /// the paragraph.
    /// </summary>
    private static IReadOnlyList<PropertySection> BulletPages(MainViewModel m)
    {
        // As on the Paragraph pages, reads come from the first paragraph or from defaults.
        TextParagraph P() => m.FirstParagraphPublic ?? new TextParagraph();
        // Writes pass a mutating action through ApplyParagraphPublic with a change name.
        void Apply(Action<TextParagraph> a, string d) => m.ApplyParagraphPublic(p => { a(p); return p; }, d);
        // The theme is read once here and shared by both colour editors.
        var theme = m.Document.Project.Theme;

        // The values are ListStyle members. "None" clears the list from this page.
        var bulleted = new List<ChoiceOption>
        {
            new("None", ListStyle.None),
            new("• Filled round", ListStyle.Bullet),
            new("◦ Hollow round", ListStyle.Circle),
            new("▪ Filled square", ListStyle.Square),
            new("✓ Check mark", ListStyle.Check),
            new("➤ Arrow", ListStyle.Arrow),
        };
        // The numbered styles also include None, so either page can remove the list.
        var numbered = new List<ChoiceOption>
        {
            new("None", ListStyle.None),
            new("1. 2. 3.", ListStyle.Number),
            new("a. b. c.", ListStyle.LowerAlpha),
            new("A. B. C.", ListStyle.UpperAlpha),
            new("i. ii. iii.", ListStyle.LowerRoman),
            new("I. II. III.", ListStyle.UpperRoman),
        };

        // Whether the first paragraph counts as numbered is decided by SlideRenderer's IsNumbered
        // on its List value. The readers below and the page order depend on that answer.
        bool IsNumbered() => NortaRo.Wpf.Rendering.SlideRenderer.IsNumbered(P().List);

        // Size and color of the list mark, on both pages as PowerPoint shows them under
        // "Bulleted" and "Numbered".
        PropertySection Marker(PropertySection sec, bool numbered)
        {
            // The size is a percentage of the text size. The writer clamps it, so 500 is stored as
            // 400 and 10 as 25.
            var size = new NumberEditor("Size", () => new[] { P().ListSize },
                v => Apply(p => p.ListSize = Math.Clamp(v, 25, 400), "Bullet Size"))
            { Unit = "% of text", Minimum = 25, Maximum = 400, Step = 5 };
            // When v is null it is stored as ListColor, which the hint describes as falling back
            // to the text colour.
            var color = new ColorEditor("Color", theme, () => new[] { P().ListColor },
                v => Apply(p => p.ListColor = v, "Bullet Color")) { Hint = "None = text color" };
            // Size and colour are added after whatever the caller has already put in the section.
            return sec.Add(size).Add(color);
        }

        // On a numbered paragraph the Style reader shows None, so only the page that matches the
        // current list shows a style. The symbol is trimmed and cut to at most two UTF-16
        // characters, for example "★★★" becomes "★★", and whitespace stores null. The picture line
        // names the asset file, or "missing" when FindAsset finds nothing.
        var bulletSection = Marker(new PropertySection("Bulleted", "bulleted")
            .Add(new ChoiceEditor("Style", bulleted,
                () => new[] { (object?)(IsNumbered() ? ListStyle.None : P().List) },
                v => Apply(p =>
                {
                    // The cast assumes v is a ListStyle, which holds because every option on this
                    // page carries one.
                    p.List = (ListStyle)v!;
                    // Turning the list off also resets its level.
                    if (p.List == ListStyle.None)
                    {
                        // ListLevel is set back to 0 so the list can be turned on again.
                        p.ListLevel = 0;
                    }
                }, "Bullets"))), false)
            .Add(new TextEditor("Symbol", () => new[] { P().ListSymbol },
                v => Apply(p => p.ListSymbol = string.IsNullOrWhiteSpace(v) ? null :
                    v.Trim()[..Math.Min(2, v.Trim().Length)], "Bullet Symbol"))
                { Placeholder = "Any character, e.g. ★ or –" })
            .Add(new ActionEditor("Picture")
            {
                ReadInfo = () => P().ListPicture is { } key
                    ? "Picture: " + (m.Document.Project.FindAsset(key)?.FileName ?? "missing")
                    : "No picture (text symbol)",
                Buttons = new[]
                {
                    new ActionButton("Picture...", m.PictureBulletCommand, "BulletPicture"),
                    new ActionButton("Remove", new RelayCommand(() => m.SetPictureBullet(null)), "Delete"),
                },
            });
        // Start at is rounded, then clamped, so 3.6 stores 4 and -2 stores 0. For Number format,
        // Period is stored as null, and the reader maps null back to Period, so the default period
        // format leaves the field empty.
        var numberSection = Marker(new PropertySection("Numbered", "numbered")
            .Add(new ChoiceEditor("Style", numbered,
                () => new[] { (object?)(IsNumbered() ? P().List : ListStyle.None) },
                v => Apply(p =>
                {
                    // The value is cast to ListStyle, as on the Bulleted page.
                    p.List = (ListStyle)v!;
                    if (p.List == ListStyle.None)
                    {
                        // This matches the Bulleted page: None returns the level to 0.
                        p.ListLevel = 0;
                    }
                }, "Numbering"))), true)
            .Add(new NumberEditor("Start at", () => new[] { (double)P().ListStart },
                v => Apply(p => p.ListStart = (int)Math.Clamp(Math.Round(v), 0, 9999), "Start Number"))
            { Minimum = 0, Maximum = 9999, Decimals = 0 })
            .Add(new ChoiceEditor("Number format", NumberFormats,
                () => new[] { (object?)P().ListNumberFormat ?? ListNumberFormat.Period },
                v => Apply(
                    p => p.ListNumberFormat = v is ListNumberFormat f && f != ListNumberFormat.Period ? f : null,
                    "Number Format")));

        // The page that matches the current list type comes first.
        return IsNumbered() ? new[] { numberSection, bulletSection } : new[] { bulletSection, numberSection };
    }

    /// <summary>Numbering separators (Word's Numbered Lists "Number format" boxes).</summary>
    private static readonly List<ChoiceOption> NumberFormats = new()
    {
        new ChoiceOption("1.  2.  3.", ListNumberFormat.Period),
        new ChoiceOption("1)  2)  3)", ListNumberFormat.Parenthesis),
        new ChoiceOption("(1)  (2)  (3)", ListNumberFormat.Parentheses),
    };

    // ----- objects ----------------------------------------------------------------------------

    /// <summary>Apply one property value through the breakpoint-aware write, as one undo step.</summary>
    private static void Batch(DocumentViewModel doc, IEnumerable<SlideObject> objs, string prop, object? value, string d)
    {
        // The breakpoint is read once so every write in this batch targets the same one.
        var bp = doc.EditBreakpoint;
        // Objects the property does not apply to are filtered out by OverridableProperties. Each
        // remaining object gets one write built by EditorCommands.Write from its own state.
        var writes = objs.Where(o => OverridableProperties.Get(prop).AppliesTo(o))
            .Select(o => EditorCommands.Write(o, prop, value, bp, doc.StateFor(o)))
            .ToList();
        // If no selected object has the property, nothing is executed and no undo step is
        // recorded.
        if (writes.Count == 0)
        {
            return;
        }
        // All the writes run as one PropertyBatchCommand named d.
        doc.Execute(new PropertyBatchCommand(d, writes));
        // SealMerge is called on the undo history once the batch has executed.
        doc.Undo.SealMerge();
    }

    /// <summary>The effective value of one property on an object, as the inspector would read it.</summary>
    private static object? Eff(DocumentViewModel doc, SlideObject o, string prop) =>
        PropertyCascade.GetEffectiveValue(o, doc.EditBreakpoint, prop);

    /// <summary>Write one look key through the state seam, as one undo step.</summary>
    private static void Fx(DocumentViewModel doc, IEnumerable<SlideObject> objs, string prop, object? v, string d)
    {
        // StateLook builds one command per object from that object's state, for the named look
        // key.
        var commands = StateLook.SetEffect(objs, doc.StateFor, prop, v, d);
        // The commands run together as one CompositeCommand, followed by SealMerge on the undo
        // history.
        doc.Execute(new CompositeCommand(d, commands));
        doc.Undo.SealMerge();
    }

    /// <summary>The effects of one object's current look.</summary>
    private static ObjectEffects FxOf(DocumentViewModel doc, SlideObject o) => StateLook.EffectsFor(o, doc.StateFor(o));

    /// <summary>
    /// The colour is resolved against the theme, and its RGB is kept with a new alpha.
    /// </summary>
    private static string WithAlpha(string color, Theme theme, double transparencyPercent)
    {
        // A null result means the string could not be resolved to a colour.
        var c = NortaRo.Wpf.Rendering.WpfColors.ToColor(color, theme);
        // An unresolvable colour is returned unchanged, with no alpha applied.
        if (c == null)
        {
            return color;
        }
        // Transparency slider is 0 (opaque) .. 100 (clear); the alpha suffix is the inverse.
        var a = (byte)Math.Round(255 * (1d - Math.Clamp(transparencyPercent, 0, 100) / 100d));
        // For example, 25% transparency gives an alpha of round(255 × 0.75) = 191.
        return ColorValue.Format(c.Value.R, c.Value.G, c.Value.B, a);
    }

    /// <summary>
    /// This is the inverse of WithAlpha. It turns a colour's alpha into a 0..100 transparency
    /// percentage.
    /// </summary>
    private static double Transparency(string? color, Theme theme)
    {
        var c = NortaRo.Wpf.Rendering.WpfColors.ToColor(color, theme);
        // An alpha of 191 gives (1 − 191/255) × 100 ≈ 25.1, which rounds to 25. A null or
        // unresolvable colour reads as 0, that is, opaque.
        return c == null ? 0 : Math.Round((1d - c.Value.A / 255d) * 100d);
    }

    // ----- pages ------------------------------------------------------------------------------

    private static IReadOnlyList<PropertySection> ShapePages(MainViewModel m, DocumentViewModel doc, List<SlideObject> objs)
    {
        // The theme resolves and shows colours for every colour editor on these pages.
        var theme = doc.Project.Theme;
        // Only objects that support text feed the Text box and Columns pages added further down.
        var texts = objs.Where(o => o.SupportsText).ToList();

        // The effective fill of one object.
        string? s(SlideObject o) => (string?)Eff(doc, o, "Fill");

        // Fill and line readers return one value per selected object. Fill and Line colours write
        // v directly, and null means no fill or no line. Width and radius writes are floored at 0.
        // Shadow opacity is shown as transparency, so an opacity of 0.7 shows 30, and entering 30
        // writes 0.7. A null shadow colour becomes "#000000" because None is not offered.
        var pages = new List<PropertySection>
        {
            new PropertySection("Fill", "ffill")
                .Add(new ColorEditor("Fill color", theme,
                        () => objs.Select(s).ToList(),
                        v => Batch(doc, objs, "Fill", v, "Fill"))
                    { Hint = "None = no fill", AllowAlpha = true })
                .Add(new NumberEditor("Transparency",
                    () => objs.Select(o => Transparency(s(o), theme)).ToList(),
                    v =>
                    {
                        // Each object is written on its own, so each keeps its own fill colour and
                        // only its alpha changes.
                        foreach (var o in objs)
                        {
                            // Each object's current effective fill gets the new alpha, and each
                            // object becomes its own Batch and undo step.
                            Batch(doc, new[] { o }, "Fill", WithAlpha(s(o)!, theme, v), "Fill Transparency");
                        }
                    })
                    { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0, Step = 5 }),
            new PropertySection("Line", "fline")
                .Add(new ColorEditor("Line color", theme,
                        () => objs.Select(o => (string?)Eff(doc, o, "Stroke")).ToList(),
                        v => Batch(doc, objs, "Stroke", v, "Line Color"))
                    { Hint = "None = no line", AllowAlpha = true })
                .Add(new NumberEditor("Width",
                        () => objs.Select(o => Convert.ToDouble(Eff(doc, o, "StrokeWidth") ?? 0.0)).ToList(),
                        v => Batch(doc, objs, "StrokeWidth", Math.Max(0, v), "Line Width"))
                    { Unit = "px", Minimum = 0, Step = 0.5, Decimals = 2 })
                .Add(new ChoiceEditor("Dash type", ChoiceEditor.EnumOptions<StrokeDash>(),
                        () => objs.Select(o => (object?)StateLook.StrokeDashFor(o, doc.StateFor(o))).ToList(),
                        v =>
                        {
                            // The dash style goes through StateLook for each object, using that
                            // object's own state.
                            var commands = objs.Select(o => StateLook.SetStrokeDash(o, doc.StateFor(o), (StrokeDash)v!)).ToList();
                            doc.Execute(new CompositeCommand("Dash Type", commands));
                        })),
            new PropertySection("Corner radius", "fcorner")
                .Add(new NumberEditor("Radius",
                        () => objs.Select(o => Convert.ToDouble(Eff(doc, o, "CornerRadius") ?? 0.0)).ToList(),
                        v => Batch(doc, objs, "CornerRadius", Math.Max(0, v), "Corner Radius"))
                    { Unit = "px", Minimum = 0 }),
            new PropertySection("Shadow", "fshadow")
                .Add(new BoolEditor("Shadow", () => objs.Select(o => FxOf(doc, o).Shadow).ToList(),
                        v => Fx(doc, objs, "Shadow", v, "Shadow")) { Text = "Outer shadow" })
                .Add(new ColorEditor("Color", theme,
                        () => objs.Select(o => FxOf(doc, o).ShadowColor).ToList(),
                        v => Fx(doc, objs, "ShadowColor", v ?? "#000000", "Shadow Color")) { AllowNone = false })
                .Add(new NumberEditor("Transparency",
                        () => objs.Select(o => Math.Round((1d - FxOf(doc, o).ShadowOpacity) * 100)).ToList(),
                        v => Fx(doc, objs, "ShadowOpacity", 1d - Math.Clamp(v, 0, 100) / 100d, "Shadow Transparency"))
                    { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0 })
                .Add(new NumberEditor("Blur",
                        () => objs.Select(o => FxOf(doc, o).ShadowBlur).ToList(),
                        v => Fx(doc, objs, "ShadowBlur", v, "Shadow Blur"))
                    { Unit = "px", Minimum = 0 })
                .Add(new NumberEditor("Angle",
                        () => objs.Select(o => FxOf(doc, o).ShadowAngle).ToList(),
                        v => Fx(doc, objs, "ShadowAngle", v, "Shadow Angle"))
                    { Unit = "°", Step = 15 })
                .Add(new NumberEditor("Distance",
                        () => objs.Select(o => FxOf(doc, o).ShadowDistance).ToList(),
                        v => Fx(doc, objs, "ShadowDistance", v, "Shadow Distance"))
                    { Unit = "px", Minimum = 0 }),
            new PropertySection("Reflection", "freflection")
                .Add(new BoolEditor("Reflection", () => objs.Select(o => FxOf(doc, o).Reflection).ToList(),
                        v => Fx(doc, objs, "Reflection", v, "Reflection") ) { Text = "Mirror below the object" }),
            new PropertySection("Glow", "fglow")
                .Add(new ColorEditor("Color", theme,
                        () => objs.Select(o => FxOf(doc, o).GlowColor).ToList(),
                        v => Fx(doc, objs, "GlowColor", v, "Glow"))
                    { Hint = "None = no glow" })
                .Add(new NumberEditor("Size",
                        () => objs.Select(o => FxOf(doc, o).GlowSize).ToList(),
                        v => Fx(doc, objs, "GlowSize", v, "Glow Size"))
                    { Unit = "px", Minimum = 0 }),
            new PropertySection("Soft edges", "fsoftedges")
                .Add(new NumberEditor("Size",
                        () => objs.Select(o => FxOf(doc, o).SoftEdges).ToList(),
                        v => Fx(doc, objs, "SoftEdges", v, "Soft Edges"))
                    { Unit = "px", Minimum = 0 }),
        };

        // Gradient, picture and pattern fills follow the plain fill.
        pages.Insert(1, GradientFillSection(doc, objs));
        // The earlier Insert(1) put the gradient page right after Fill. These two follow it, so
        // the order runs Fill, Gradient, Picture, Pattern, then Line.
        pages.Insert(2, PictureFillSection(m, doc, objs));
        // The pattern page sits at index 3, ahead of Line and the effect pages.
        pages.Insert(3, PatternFillSection(m, doc, objs));

        // Text-box layout, for selections that hold text.
        if (texts.Count > 0)
        {
            // Readers show the first object whose text can be resolved. The writes below go to
            // every text object.
            RichText? FirstText() => texts.Select(t => RichTextEditing.TextOf(t, doc.StateFor(t))).FirstOrDefault(t => t != null);

            // All text-frame edits go through RichTextEditing.Format, which takes one function
            // applied to each text.
            void TextFrame(Func<RichText, RichText> f, string d)
            {
                // Each object's state comes from doc.StateFor, passed as a method group.
                var cmd = RichTextEditing.Format(texts, doc.StateFor, f, d);
                // When Format returns null, nothing is executed and the undo history is left
                // alone.
                if (cmd != null)
                {
                    // The returned command is executed and then SealMerge is called.
                    doc.Execute(cmd);
                    doc.Undo.SealMerge();
                }
            }

            // With no text, the defaults shown are Top alignment, Horizontal direction, Auto
            // reading order, 8 px margins on every side and hyphenation off. Reading order passes
            // whether the course language reads right to left. Autofit is the one setting here
            // that goes through MainViewModel's AutofitChoice instead of TextFrame, and a
            // non-string value writes "none".
            pages.Add(new PropertySection("Text box", "ftext")
                .Add(new ChoiceEditor("Vertical align", ChoiceEditor.EnumOptions<VerticalTextAlign>(),
                    () => new[] { (object?)(FirstText()?.VerticalAlign ?? VerticalTextAlign.Top) },
                    v => TextFrame(t => RichTextEditing.WithVerticalAlign(t, (VerticalTextAlign)v!), "Vertical Alignment")))
                // Vertical text, as PowerPoint lets the text inside any shape run: sideways in either
                // direction, or stacked with one character above the next.
                .Add(new ChoiceEditor("Text direction", ChoiceEditor.EnumOptions<TextDirection>(d => d switch
                    {
                        TextDirection.Rotate90 => "Rotate all text 90°",
                        TextDirection.Rotate270 => "Rotate all text 270°",
                        TextDirection.Stacked => "Stacked",
                        _ => "Horizontal",
                    }),
                    () => new[] { (object?)(FirstText()?.Direction ?? TextDirection.Horizontal) },
                    v => TextFrame(t => RichTextEditing.WithDirection(t, (TextDirection)v!), "Text Direction")))
                // Reading order (Word's sentence direction): left to right, right to left, or as the
                // course language reads.
                .Add(new ChoiceEditor("Reading order", ChoiceEditor.EnumOptions<TextReadingDirection>(d => d switch
                    {
                        TextReadingDirection.LeftToRight => "Left to right",
                        TextReadingDirection.RightToLeft => "Right to left",
                        _ => "Follow the course language",
                    }),
                    () => new[] { (object?)(FirstText()?.ReadingDirection ?? TextReadingDirection.Auto) },
                    v => TextFrame(t => TextBidi.WithReadingDirection(t, (TextReadingDirection)v!, CourseDirection.IsRightToLeft(doc.Project)), "Reading Order")))
                .Add(new InsetsEditor("Margins", () => new[] { FirstText()?.Padding ?? Insets.Uniform(8) },
                    v => TextFrame(t => RichTextEditing.WithPadding(t, v), "Text Margins")))
                .Add(new ChoiceEditor("Autofit", new[]
                    {
                        new ChoiceOption("Do not Autofit", "none"),
                        new ChoiceOption("Shrink text on overflow", "shrink"),
                        new ChoiceOption("Resize shape to fit text", "resize"),
                    },
                    () => new[] { (object?)m.AutofitChoice },
                    v => m.AutofitChoice = v as string ?? "none" ) { Hint = "As in PowerPoint: keep the box, shrink the text into it, or grow and shrink the box with its text" })
                .Add(new BoolEditor("Hyphenation",
                    () => new[] { FirstText()?.Hyphenate ?? false },
                    v => TextFrame(t => RichTextEditing.WithHyphenation(t, v), v ? "Hyphenate" : "No Hyphenation"))
                    { Text = "Hyphenate long words at line ends" }));
            // Number is rounded and keeps the text's own ColumnSpacing, so 2.6 sets 3 columns.
            // Spacing keeps EffectiveColumns. With no text, the defaults are 1 column and 18 px.
            pages.Add(new PropertySection("Columns", "fcolumns")
                .Add(new NumberEditor("Number",
                        () => new[] { (double)(FirstText()?.EffectiveColumns ?? 1) },
                        v => TextFrame(t => RichTextEditing.WithColumns(t, (int)Math.Round(v), t.ColumnSpacing), "Columns"))
                    { Minimum = 1, Maximum = 6, Decimals = 0 })
                .Add(new NumberEditor("Spacing",
                        () => new[] { FirstText()?.EffectiveColumnSpacing ?? 18d },
                        v => TextFrame(t => RichTextEditing.WithColumns(t, t.EffectiveColumns, v), "Column Spacing"))
                    { Unit = "px", Minimum = 0, Maximum = 400, Step = 2 }));
        }

        // A selection with no text gets only the fill, line and effect pages.
        return pages;
    }

    /// <summary>Make a two-stop gradient from a flat color: a darker shade of it running to the
    /// color itself, linear at 180° or radial.</summary>
    internal static string MakeGradient(string baseColor, bool radial, Theme theme)
    {
        // A darker shade of the resolved base color.
        var baseHex = theme.ResolveColor(baseColor) ?? baseColor;
        // The shade is computed from the theme-resolved hex, so a theme reference can still be
        // darkened.
        var shade = GradientPaint.Shade(baseHex, 0.55);
        // The linear and radial cases use the same two colours, the shade and the original base.
        if (!radial)
        {
            // The shade is the first colour and the original base string the second. A theme
            // reference passed as the base is kept as written.
            return GradientPaint.Linear(180, shade, baseColor);
        }
        // The radial gradient is built with the same shade and base as the linear one.
        return GradientPaint.RadialOf(shade, baseColor);
    }

    /// <summary>Choose what fills the object with a picture or a texture brush: a file behind
    /// Picture..., one of the bundled textures behind the combo, Tile or Scale.</summary>
    private static PropertySection PictureFillSection(MainViewModel m, DocumentViewModel doc, List<SlideObject> objs)
    {
        // The empty value is the placeholder, and the texture writer ignores it.
        var textures = new List<ChoiceOption> { new("(choose a texture)", "") };
        // Each texture name from TextureLibrary gets its display label, with the bare name as the
        // value.
        textures.AddRange(TextureLibrary.Names.Select(n => new ChoiceOption(TextureLibrary.Display(n), n)));

        // The picture fill of one object, so the page fills in when the object has one
        // and edits rather than replaces it.
        PicturePaint? Pic(SlideObject o) => PicturePaint.TryParse((string?)Eff(doc, o, "Fill"), out var p) ? p : null;

        // The Picture line reports on the first selected object only. Choosing a texture runs
        // TextureFillCommand with its name, and Tile switches FillModeCommand between "tile" and
        // "stretch".
        var imagePage = new PropertySection("Picture or texture fill", "fpic")
            .Add(new ActionEditor("Picture")
            {
                ReadInfo = () => Pic(objs[0]) is { IsTexture: false } ? "Picture fill" : "No picture",
                Buttons = new[] { new ActionButton("Choose picture...", m.PictureFillCommand) },
            })
            .Add(new ChoiceEditor("Texture", textures,
                () => objs.Select(o => Pic(o) is { IsTexture: true } p ? (object)p.Source : "").ToList(),
                v => { if (v is string n && n.Length > 0) { m.TextureFillCommand.Execute(n); } }))
            .Add(new BoolEditor("Tile", () => objs.Select(o => Pic(o)?.Tile ?? false).ToList(),
                    v => m.FillModeCommand.Execute(v ? "tile" : "stretch"))
                { Text = "Tile picture as texture" })
            .Add(new NumberEditor("Scale",
                    () => objs.Select(o => Pic(o)?.Scale ?? 100d).ToList(),
                    v =>
                    {
                        // Only objects whose effective fill parses as a picture fill get a new
                        // scale.
                        foreach (var o in objs.Where(o => Pic(o) != null))
                        {
                            // The current fill string is rewritten with the new scale, one Batch
                            // for each object.
                            Batch(doc, new[] { o }, "Fill", PicturePaint.WithScale((string)Eff(doc, o, "Fill")!, v), "Fill Scale");
                        }
                    })
                { Unit = "%", Minimum = 10, Maximum = 1000, Decimals = 0, Step = 10 });
        // The section is returned on its own; ShapePages inserts it after the gradient page.
        return imagePage;
    }

    /// <summary>Paint the Fill with one of PatternPaint's named patterns: a pattern name and its
    /// foreground and background colors, carried in the one Fill string.</summary>
    private static PropertySection PatternFillSection(MainViewModel m, DocumentViewModel doc, List<SlideObject> objs)
    {
        // The theme is used by both colour editors on this page.
        var theme = doc.Project.Theme;
        // The empty value means no pattern, and the writer turns it into a flat fill.
        var patterns = new List<ChoiceOption> { new("(no pattern)", "") };
        // Each PatternPaint name gets its display label, with the bare name as the value.
        patterns.AddRange(PatternPaint.Names.Select(n => new ChoiceOption(PatternPaint.Display(n), n)));

        // Cur parses an object's effective fill as a pattern, or returns null for any other kind
        // of fill.
        PatternPaint? Cur(SlideObject o) => PatternPaint.TryParse((string?)Eff(doc, o, "Fill"), out var p) ? p : null;

        // A null fg or bg leaves that colour as it is. Objects without a pattern fill are skipped.
        void WriteColors(string? fg, string? bg, string d)
        {
            foreach (var o in objs.Where(o => Cur(o) != null))
            {
                // The name argument is null, so only the colours change.
                var next = PatternPaint.With((string?)Eff(doc, o, "Fill"), null, fg, bg);
                // A write happens only when With returns a string that differs from the current
                // fill, so an unchanged colour adds no undo step.
                if (next != null && next != (string?)Eff(doc, o, "Fill"))
                {
                    // Each changed object is written as its own Batch.
                    Batch(doc, new[] { o }, "Fill", next, d);
                }
            }
        }

        // The colour readers list only objects that have a pattern fill. A background of "none"
        // reads as null, and a null background writes "none". A null foreground writes "#000000".
        return new PropertySection("Pattern fill", "fpattern")
            .Add(new ChoiceEditor("Pattern", patterns,
                () => objs.Select(o => (object?)(Cur(o)?.Name ?? "")).ToList(),
                v =>
                {
                    // A pattern name runs the shared PatternFillCommand.
                    if (v is string name && name.Length > 0)
                    {
                        // The command receives the pattern name as its parameter.
                        m.PatternFillCommand.Execute(name);
                    }
                    else
                    {
                        // No pattern picked: a patterned object keeps its foreground as a flat fill.
                        foreach (var o in objs)
                        {
                            // Objects with no pattern fill are left alone.
                            var c = Cur(o);
                            if (c != null)
                            {
                                // The foreground colour string becomes the new flat fill.
                                Batch(doc, new[] { o }, "Fill", c.Foreground, "No Pattern");
                            }
                        }
                    }
                }))
            .Add(new ColorEditor("Foreground", theme,
                    () => objs.Select(Cur).Where(p => p != null).Select(p => p!.Foreground).ToList(),
                    v => WriteColors(v ?? "#000000", null, "Pattern Foreground"))
                { AllowNone = false })
            .Add(new ColorEditor("Background", theme,
                    () => objs.Select(Cur).Where(p => p != null).Select(p => p!.Background == "none" ? null : p!.Background).ToList(),
                    v => WriteColors(null, v ?? "none", "Pattern Background"))
                { Hint = "None = the slide shows through between the lines" });
    }

    /// <summary>Create, edit and dismantle the selected gradient fills stop by stop: the stop
    /// list, each stop's color, position in the run and transparency, and the gradient's angle
    /// and shape. Every edit rewrites the one 'Fill' string the whole engine reads, through
    /// GradientPaint, so the slide, the thumbnails, the picker and hit-testing all follow.</summary>
    private static PropertySection GradientFillSection(DocumentViewModel doc, List<SlideObject> objs)
    {
        // The theme is passed to the stop colour editor and to MakeGradient.
        var theme = doc.Project.Theme;
        // stopIndex is one shared variable, captured by every closure below. It lasts as long as
        // this section and picks the stop that the stop editors show and edit.
        var stopIndex = 0;

        // Cur returns the gradient of the first selected object whose effective fill parses as a
        // gradient, or null.
        GradientPaint? Cur() => objs.Select(o => Eff(doc, o, "Fill")).OfType<string>()
            .Select(s => GradientPaint.TryParse(s, out var g) ? g : null).FirstOrDefault(g => g != null);
        // S clamps stopIndex to that gradient's stop count, so a stale index reads the last stop.
        GradientColorStop? S() => Cur()?.Stops[Math.Clamp(stopIndex, 0, Cur()!.Stops.Count - 1)];

        // Rewrite every selected object's Fill through one transform, as one undo step per paint.
        void Edit(Func<GradientPaint, GradientPaint?> f, string d)
        {
            // Every selected object is tried, but only the ones with a gradient fill are
            // rewritten.
            foreach (var o in objs)
            {
                // A fill that is not a string, or that does not parse as a gradient, leaves cur
                // null.
                var cur = Eff(doc, o, "Fill") is string s && GradientPaint.TryParse(s, out var g) ? g : null;
                // Nothing is written when the transform returns null or a value equal to the
                // current paint.
                if (cur != null && f(cur) is { } next && next != cur)
                {
                    // The new paint is formatted back into a Fill string, one Batch for each
                    // object.
                    Batch(doc, new[] { o }, "Fill", next.Format(), d);
                }
            }
        }
        // The index is clamped again per object. With stopIndex 3 and a two-stop gradient, stop 1
        // is the one edited.
        void EditStop(Func<GradientColorStop, GradientColorStop> f, string d) =>
            Edit(g => g.WithStop(Math.Clamp(stopIndex, 0, g.Stops.Count - 1),
                f(g.Stops[Math.Clamp(stopIndex, 0, g.Stops.Count - 1)])), d);

        // Convert the selected paint to another gradient shape, or strip it for a flat color
        // (the first stop's color survives).
        void Type(string? kind)
        {
            // Each object is converted on its own and keeps its own colours where it can.
            foreach (var o in objs)
            {
                // A non-string fill gives a null cur.
                var cur = Eff(doc, o, "Fill") as string;
                // g is null when the fill is not a gradient.
                var g = cur != null && GradientPaint.TryParse(cur, out var gp) ? gp : null;
                // Conversions: "none" keeps the first stop's colour, or the fill as it is. An
                // existing gradient only flips Radial and keeps its stops. A non-empty flat colour
                // that is neither a picture nor a pattern becomes a gradient of that colour.
                // Anything else starts from "@accent1".
                var next = kind switch
                {
                    "none" => g?.Stops[0].Color ?? cur,
                    "linear" or "radial" when g != null => (g with { Radial = kind == "radial" }).Format(),
                    "linear" or "radial" when cur != null && cur.Length > 0
                        && !PicturePaint.TryParse(cur, out _) && !PatternPaint.IsPattern(cur)
                        => MakeGradient(cur, kind == "radial", theme),
                    "linear" or "radial" => MakeGradient("@accent1", kind == "radial", theme),
                    _ => cur,
                };
                // Only changed fills are written, so choosing the current type records nothing.
                if (next != cur)
                {
                    // Each converted object gets its own Batch named "Gradient Type".
                    Batch(doc, new[] { o }, "Fill", next, "Gradient Type");
                }
            }
        }

        // These values are matched inside Type.
        var choices = new List<ChoiceOption>
        {
            new("No gradient", "none"),
            new("Linear", "linear"),
            new("Radial", "radial"),
        };
        // Ten stop entries are offered whatever the real count. ChooseStop clamps the choice to
        // the stops the gradient actually has.
        var stopChoices = Enumerable.Range(0, 10).Select(i => new ChoiceOption($"Stop {i + 1}", i)).ToList();

        // The reader gives one value, from the chosen stop of the first gradient. None is not
        // allowed, and a null colour writes "#FFFFFF".
        var color = new ColorEditor("Stop color", theme,
                () => (IReadOnlyList<string?>)new[] { S()?.Color },
                v => EditStop(s2 => s2 with { Color = v ?? "#FFFFFF" }, "Gradient Stop Color"))
            { AllowNone = false };
        // When there is no gradient, the reader returns an empty list.
        var position = new NumberEditor("Position",
                () => (IReadOnlyList<double>)(S() is { } s2 ? new[] { s2.Offset } : Array.Empty<double>()),
                v => EditStop(s2 => s2 with { Offset = v }, "Gradient Stop Position"))
            { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0, Step = 5 };
        // Transparency is stored per stop as 0..100, separately from any alpha in the stop's
        // colour.
        var transparency = new NumberEditor("Transparency",
                () => (IReadOnlyList<double>)(S() is { } s2 ? new[] { s2.Transparency } : Array.Empty<double>()),
                v => EditStop(s2 => s2 with { Transparency = v }, "Gradient Stop Transparency"))
            { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0, Step = 5,
                Hint = "0% = opaque, 100% = clear; fades the stop even when its color is a theme color" };

        // Choosing a stop refreshes the stop editors to that stop's fields.
        ChoiceEditor? picker = null;
        // ChooseStop is called by the picker and by both stop buttons.
        void ChooseStop(int i)
        {
            // With no gradient, the count defaults to 1, so the index settles at 0.
            stopIndex = Math.Clamp(i, 0, (Cur()?.Stops.Count ?? 1) - 1);
            // The picker can be null only before its own assignment below. It is declared first
            // because its writer calls ChooseStop.
            picker?.Refresh();
            // The three stop editors are refreshed so they show the newly chosen stop.
            color.Refresh();
            position.Refresh();
            transparency.Refresh();
        }
        // The picker shows no entry when no gradient is selected.
        picker = new ChoiceEditor("Stop", stopChoices,
            () => new[] { Cur() == null ? null : (object?)stopIndex },
            v => ChooseStop(v is int i ? i : 0));

        // Type reads each object's kind. Angle lists linear gradients only, and radial paints keep
        // their value. An angle is normalised into 0..359, so -90 becomes ((−90 % 360) + 360) %
        // 360 = 270 and 450 becomes 90. Add stop edits every gradient and then moves the picker
        // one stop on, clamped to the new count.
        return new PropertySection("Gradient fill", "fgrad")
            .Add(new ChoiceEditor("Type", choices,
                () => objs.Select(o => (object?)(Eff(doc, o, "Fill") is string s && GradientPaint.TryParse(s, out var g)
                    ? (g.Radial ? "radial" : "linear") : "none")).ToList(),
                v => Type(v as string)))
            .Add(new NumberEditor("Angle",
                () => objs.Select(o => Eff(doc, o, "Fill") is string s && GradientPaint.TryParse(s, out var g) && !g.Radial ? (double?)g.Angle : null)
                    .OfType<double>().ToList(),
                v => Edit(g => g.Radial ? g : g with { Angle = ((v % 360) + 360) % 360 }, "Gradient Angle"))
                { Unit = "°", Minimum = 0, Maximum = 359, Decimals = 0, Step = 15 })
            .Add(picker)
            .Add(color)
            .Add(position)
            .Add(transparency)
            .Add(new ActionEditor("Stops")
            {
                ReadInfo = () => Cur() is { } g ? $"{g.Stops.Count} stops" : "Choose a gradient type first",
                Buttons = new[]
                {
                    new ActionButton("Add stop", new RelayCommand(() => { Edit(g => g.AddStop(), "Add Gradient Stop"); ChooseStop(stopIndex + 1); }), "Add"),
                    new ActionButton("Remove stop", new RelayCommand(() =>
                    {
                        // The chosen stop is removed from every selected gradient, with the index
                        // clamped to each gradient's own count.
                        Edit(g => g.RemoveStop(Math.Clamp(stopIndex, 0, g.Stops.Count - 1)), "Remove Gradient Stop");
                        // The same index is chosen again, so after removing the last stop the
                        // selection clamps down to the new last stop.
                        ChooseStop(stopIndex);
                    }), "Delete"),
                },
            });
    }

    /// <summary>
    /// Size, Position and Accessibility are always built, and Crop is added when images are
    /// selected.
    /// </summary>
    private static IReadOnlyList<PropertySection> SizePages(MainViewModel m, DocumentViewModel doc, List<SlideObject> objs)
    {
        // A missing effective value reads as 0.
        double Num(SlideObject o, string p) => Convert.ToDouble(Eff(doc, o, p) ?? 0d);
        // Size and position writes go through MainViewModel's Sel properties. Visible is the
        // inverse of HiddenFromScreenReaders, so unticking it writes true. Alt text made only of
        // whitespace stores null. Each accessibility edit is one CompositeCommand over all
        // selected objects.
        var pages = new List<PropertySection>
        {
            new PropertySection("Size", "ssize")
                .Add(new NumberEditor("Width", () => objs.Select(o => Num(o, "Width")).ToList(), v => m.SelWidth = v)
                    { Unit = "px", Minimum = 1, Decimals = 1 })
                .Add(new NumberEditor("Height", () => objs.Select(o => Num(o, "Height")).ToList(), v => m.SelHeight = v)
                    { Unit = "px", Minimum = 1, Decimals = 1 })
                .Add(new NumberEditor("Rotation", () => objs.Select(o => Num(o, "Rotation")).ToList(), v => m.SelRotation = v)
                    { Unit = "°", Step = 15, Decimals = 1 })
                .Add(new BoolEditor("Aspect", () => objs.Select(o => o.LockAspectRatio).ToList(), v => m.SelLockAspect = v)
                    { Text = "Lock aspect ratio" }),
            new PropertySection("Position", "spos")
                .Add(new NumberEditor("Horizontal", () => objs.Select(o => Num(o, "X")).ToList(), v => m.SelX = v) { Decimals = 1 })
                .Add(new NumberEditor("Vertical", () => objs.Select(o => Num(o, "Y")).ToList(), v => m.SelY = v) { Decimals = 1 }),
            // Accessibility is structural, not a look, so it is written straight onto the object
            // whatever the breakpoint.
            new PropertySection("Accessibility", "sa11y")
                .Add(new BoolEditor("Visible", () => objs.Select(o => !o.Accessibility.HiddenFromScreenReaders).ToList(),
                    v => doc.Execute(new CompositeCommand("Accessibility",
                        objs.Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.HiddenFromScreenReaders), !v)).ToList())))
                    { Text = "Object is visible to accessibility tools" })
                .Add(new TextEditor("Alt text", () => objs.Select(o => o.Accessibility.AltText).ToList(),
                    v => doc.Execute(new CompositeCommand("Alt Text", objs.Select(o =>
                        SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.AltText), string.IsNullOrWhiteSpace(v) ? null : v)).ToList())))
                    { MultiLine = true, Hint = "Tip: keep alt text under 150 characters" }),
        };
        // Crop is Size and Position's own page, as in PowerPoint: four percentages that slide
        // the visible window across the picture's own intrinsic box.
        var imgs = objs.OfType<ImageObject>().ToList();
        // The Crop page exists only when the selection holds at least one ImageObject, and it
        // reads and writes only those images.
        if (imgs.Count > 0)
        {
            // Index 1 places Crop between Size and Position.
            pages.Insert(1, new PropertySection("Crop", "scrop")
                .Add(CropEditor("Left", "CropLeft"))
                .Add(CropEditor("Top", "CropTop"))
                .Add(CropEditor("Right", "CropRight"))
                .Add(CropEditor("Bottom", "CropBottom")));
        }
        // CropEditor is a local function and can be used above this return, even though it is
        // declared below it.
        return pages;

        // Each editor reads one crop side per image, from that image's state, and passes the
        // property name to Get.
        NumberEditor CropEditor(string label, string prop) => new(label,
            () => imgs.Select(i => StateLook.CropFor(i, doc.StateFor(i)).Get(prop)).ToList(),
            v =>
            {
                // Through the image look's state seam, as one undo step.
                doc.Execute(new CompositeCommand("Crop",
                    StateLook.SetPicture(imgs, doc.StateFor, prop, v, "Crop")));
                // SealMerge is called after the crop composite, as after the other single edits.
                doc.Undo.SealMerge();
            })
        { Unit = "%", Minimum = 0, Maximum = 90, Decimals = 1 };
    }
}
