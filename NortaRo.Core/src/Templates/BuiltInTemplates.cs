/*
 * Turns a table of eight fixed template specs into complete template packages and themes, each
 * built on demand. A spec first becomes a CourseTheme through BuildTheme: its colors, fonts,
 * effects, radius tokens and title style, plus alternate, light or dark, and high-contrast color
 * variants. Build wraps that theme in a package with a content master, a feedback master and
 * variant entries whose ThemeVariantId values must match the ids BuildTheme gives its variants.
 * BuildSamples then lays out six sample slides in a scratch project, using helpers that share one
 * context passed by ref. Infos reads the same table without building anything.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>
/// Eight complete, distinct, loadable templates. Each one is a <see cref="TemplatePackage"/>
/// (theme + masters + samples) built from a compact spec, and each ships three or four
/// variants derived from that same theme by the library, so the light/dark/high-contrast
/// switch eight templates × three–four variants is one code path.
///
/// <see cref="Infos"/> is a lightweight summary that needs no template to be built.
/// </summary>
public static class BuiltInTemplates
{
    /// <summary>
    /// Font fallback stacks used for major fonts, as given by each spec, and for minor fonts, where
    /// Serif is picked only when the minor face is Georgia.
    /// </summary>
    private static readonly string[] Sans  = { "system-ui", "sans-serif" };
    private static readonly string[] Serif = { "Georgia", "serif" };

    /// <summary>
    /// One row of the template table. Accents and AltAccents are read at indexes 0 to 5, so each
    /// needs at least six entries. DarkBase picks both the base color map and which opposite-mode
    /// variant gets built.
    /// </summary>
    private sealed record Spec(
        string Id, string Name, string Description,
        string[] Categories, string[] Tags, bool Featured,
        string Dark1, string Light1, string Dark2, string Light2, string[] Accents, string Link, bool DarkBase,
        string Major, string Minor, string[] MajorFallback,
        TemplateStyle Style, string Effects, double RadiusMd, int TitleWeight,
        TextCase TitleCase, TemplateDecoration Deco,
        string AltName, string[] AltAccents, string Topic);

    /// <summary>
    /// Order here sets the order of All() and Infos. Lookups by Id use Array.Find, which returns
    /// the first match, so a repeated Id would hide later rows.
    /// </summary>
    private static readonly Spec[] s_specs =
    {
        new("builtin-blank", "Blank", "A neutral starting point with no decoration: white, near-black text and one blue accent.",
            new[] { "Minimal" }, new[] { "blank", "plain", "neutral" }, true,
            "#111827", "#FFFFFF", "#1F2937", "#F3F4F6",
            new[] { "#2563EB", "#0891B2", "#16A34A", "#D97706", "#7C3AED", "#6B7280" }, "#1D4ED8", false,
            "Segoe UI Semibold", "Segoe UI", Sans,
            new TemplateStyle(), "Standard", 8, 700, TextCase.None, TemplateDecoration.None,
            "Teal", new[] { "#0F766E", "#2563EB", "#CA8A04", "#BE123C", "#7C3AED", "#6B7280" }, "Your topic"),

        new("builtin-clean", "Clean", "Airy and quiet: lots of whitespace, thin rules and a teal accent.",
            new[] { "Minimal", "Education" }, new[] { "clean", "light", "whitespace" }, true,
            "#1E293B", "#FAFAF7", "#334155", "#EEF1F0",
            new[] { "#0F766E", "#0369A1", "#B45309", "#9F1239", "#6D28D9", "#64748B" }, "#0F766E", false,
            "Segoe UI", "Segoe UI", Sans,
            new TemplateStyle { Radius = 4, CardPadding = 24, Gap = 20, Pad = 40, CardFill = "@background" },
            "Flat", 4, 600, TextCase.None, TemplateDecoration.Hairline,
            "Warm", new[] { "#9A3412", "#0F766E", "#4D7C0F", "#9F1239", "#6D28D9", "#64748B" }, "Clear thinking"),

        new("builtin-corporate", "Corporate", "Formal and trustworthy: a navy band, serif headings and a gold highlight.",
            new[] { "Business", "Compliance" }, new[] { "corporate", "navy", "formal" }, true,
            "#0F2440", "#FFFFFF", "#1E3A5F", "#EEF2F7",
            new[] { "#1E3A8A", "#B7791F", "#475569", "#0F766E", "#9B2C2C", "#6B21A8" }, "#1D4ED8", false,
            "Georgia", "Segoe UI", Serif,
            new TemplateStyle { Radius = 6, CardStroke = "@border", Pad = 40 },
            "Standard", 6, 700, TextCase.None, TemplateDecoration.Band,
            "Forest", new[] { "#14532D", "#B7791F", "#475569", "#1E3A8A", "#9B2C2C", "#6B21A8" }, "Quarterly update"),

        new("builtin-bold", "Bold", "High contrast and loud: heavy type, square corners and a magenta and yellow palette.",
            new[] { "Business", "Marketing" }, new[] { "bold", "contrast", "loud" }, false,
            "#0A0A0A", "#FFFFFF", "#1A1A1A", "#F4F4F0",
            new[] { "#C2185B", "#FFD600", "#111111", "#0057FF", "#00796B", "#E65100" }, "#0033CC", false,
            "Segoe UI Black", "Segoe UI", Sans,
            new TemplateStyle { Radius = 0, CardStroke = "@text", CardPadding = 24, HeroMinHeight = 520 },
            "Outline", 0, 800, TextCase.Upper, TemplateDecoration.Bar,
            "Electric", new[] { "#0057FF", "#FF6D00", "#111111", "#C2185B", "#00796B", "#6A1B9A" }, "Make it count"),

        new("builtin-soft", "Soft", "Rounded and friendly: cream, sage and peach with gentle shadows.",
            new[] { "Education", "Micro-learning" }, new[] { "soft", "pastel", "friendly", "rounded" }, false,
            "#3B2A3F", "#FFF9F0", "#5B4561", "#F6EBDD",
            new[] { "#4D7C5B", "#C2603E", "#7C5C92", "#3F7F8C", "#9A6B00", "#8A7F72" }, "#7A3E8F", false,
            "Segoe UI Semibold", "Segoe UI", Sans,
            new TemplateStyle { Radius = 16, CardStroke = null, CardFill = "@surface", CardPadding = 24, Gap = 20 },
            "Soft", 16, 600, TextCase.None, TemplateDecoration.None,
            "Lavender", new[] { "#6D4C9F", "#C2603E", "#4D7C5B", "#3F7F8C", "#9A6B00", "#8A7F72" }, "A gentle start"),

        new("builtin-dark", "Dark", "Dark by default: near-black surfaces, cyan and violet accents and light text.",
            new[] { "Dark", "Business" }, new[] { "dark", "night", "cyan" }, true,
            "#0B1220", "#E6EDF7", "#141C2E", "#C9D3E3",
            new[] { "#22D3EE", "#A78BFA", "#34D399", "#FBBF24", "#F87171", "#94A3B8" }, "#7DD3FC", true,
            "Segoe UI Semibold", "Segoe UI", Sans,
            new TemplateStyle { Radius = 10, CardStroke = "@border", CardFill = "@surface" },
            "Elevated", 10, 700, TextCase.None, TemplateDecoration.Band,
            "Violet", new[] { "#A78BFA", "#22D3EE", "#34D399", "#FBBF24", "#F87171", "#94A3B8" }, "After hours"),

        new("builtin-academic", "Academic", "Restrained and scholarly: ivory paper, ink text, burgundy accent and a serif face.",
            new[] { "Education" }, new[] { "academic", "serif", "ivory", "lecture" }, false,
            "#231F20", "#FBF8F1", "#3A3435", "#F0E9DA",
            new[] { "#7B1E3A", "#8A6D1D", "#2F5D50", "#35507A", "#6B4E71", "#6E6A63" }, "#7B1E3A", false,
            "Georgia", "Georgia", Serif,
            new TemplateStyle { Radius = 2, CardPadding = 20, CardStroke = "@border" },
            "Flat", 2, 700, TextCase.None, TemplateDecoration.Hairline,
            "Slate", new[] { "#35507A", "#8A6D1D", "#2F5D50", "#7B1E3A", "#6B4E71", "#6E6A63" }, "Introduction to the subject"),

        new("builtin-micro", "Micro-learning", "Mobile-first cards with big touch targets and one vivid violet accent.",
            new[] { "Micro-learning", "Education" }, new[] { "micro", "mobile", "cards", "bite-sized" }, true,
            "#0F172A", "#FFFFFF", "#1E293B", "#F1F5F9",
            new[] { "#6D28D9", "#0369A1", "#047857", "#B45309", "#B91C1C", "#64748B" }, "#5B21B6", false,
            "Segoe UI Semibold", "Segoe UI", Sans,
            new TemplateStyle { Radius = 16, MinTap = 48, CardPadding = 24, MinCard = 240, Gap = 20, CardStroke = null, CardFill = "@surface" },
            "Soft", 16, 700, TextCase.None, TemplateDecoration.None,
            "Coral", new[] { "#BE123C", "#0369A1", "#047857", "#B45309", "#6D28D9", "#64748B" }, "Five minutes on safety"),
    };

    /// <summary>
    /// Builds every template again on each call, so callers get new package objects rather than a
    /// shared instance.
    /// </summary>
    public static IReadOnlyList<TemplatePackage> All() => s_specs.Select(Build).ToList();

    /// <summary>
    /// Returns null for an unknown id; otherwise a newly built package.
    /// </summary>
    public static TemplatePackage? Create(string id) => Array.Find(s_specs, s => s.Id == id) is { } s ? Build(s) : null;

    /// <summary>Built-in themes are fonts and colors applied on their own.</summary>
    public static CourseTheme? CreateTheme(string id) => Array.Find(s_specs, s => s.Id == id) is { } s ? BuildTheme(s) : null;

    /// <summary>The whole theme for a spec, built once so <see cref="Build"/> and
    /// <see cref="CreateTheme"/> can never disagree about what a template looks like.</summary>
    private static CourseTheme BuildTheme(Spec s)
    {
        // Formats uses First, which throws InvalidOperationException if no preset effect scheme
        // has the spec's Effects name. The minor font fallback is derived from the face name
        // rather than stored in the spec.
        var theme = new CourseTheme
        {
            Name = s.Name,
            BuiltIn = false,
            Author = "NortaRo",
            Colors = new ColorScheme
            {
                Dark1 = s.Dark1, Light1 = s.Light1, Dark2 = s.Dark2, Light2 = s.Light2,
                Accent1 = s.Accents[0], Accent2 = s.Accents[1], Accent3 = s.Accents[2],
                Accent4 = s.Accents[3], Accent5 = s.Accents[4], Accent6 = s.Accents[5],
                Hyperlink = s.Link,
            },
            Map = s.DarkBase ? ColorMap.Dark() : new ColorMap(),
            Fonts = new FontScheme
            {
                Major = new FontSet { Latin = s.Major, Fallbacks = s.MajorFallback.ToList() },
                Minor = new FontSet { Latin = s.Minor, Fallbacks = s.Minor == "Georgia" ? Serif.ToList() : Sans.ToList() },
            },
            Formats = DesignPresets.EffectSchemes().First(e => e.Name == s.Effects).Scheme,
        };

        // Radius scale derived from one value. RadiusMd 16 gives sm 4, md 16, lg 32. RadiusMd 6
        // gives sm 4 and lg 16, because 12 is below the 16 floor. RadiusMd 0 gives sm 0, md 0, lg
        // 16. The value 9999 for full makes corners fully round.
        theme.Tokens.Radius = new Dictionary<string, double>
        {
            ["none"] = 0, ["sm"] = Math.Min(4, s.RadiusMd), ["md"] = s.RadiusMd,
            ["lg"] = Math.Max(16, s.RadiusMd * 2), ["full"] = 9999,
        };
        // Layout tokens come from the spec's TemplateStyle, so templates using the default style
        // share its ContentMax and Gap.
        theme.Tokens.ContentMaxWidth = s.Style.ContentMax;
        theme.Tokens.GapDefault = s.Style.Gap;

        // The title style may be missing from the theme's text styles; in that case weight and
        // case are left as the theme defines them.
        var title = theme.TextStyles.Find("title");
        if (title != null)
        {
            title.Weight = s.TitleWeight;
            // TextCase.None is stored as null, which leaves no case override, so only Bold ends up
            // with an explicit Upper.
            title.Case = s.TitleCase == TextCase.None ? null : s.TitleCase;
        }

        var colors = theme.Colors;
        // The blank template gets no alternate variant even though its spec carries AltName and
        // AltAccents. Build applies the same Id check before adding the "alt" package variant.
        if (s.Id != "builtin-blank")
        {
            var altAccents = colors.Clone();
            // The page background is Dark1 for dark-base specs and Light1 otherwise. If the hex
            // does not parse, opaque white is used.
            var bg = Rgba.TryParse(s.DarkBase ? s.Dark1 : s.Light1, out var bgC) ? bgC : new Rgba(255, 255, 255, 255);
            // Each alternate color is pushed to at least 4.5:1 contrast against that background. A
            // hex that fails to parse falls back to the background color itself before being
            // adjusted.
            string Lift(string hex) => ThemeColorMath.EnsureContrast(Rgba.TryParse(hex, out var c) ? c : bg, bg, 4.5).ToHex();
            for (var i = 0; i < 6; i++) altAccents.SetSlot("accent" + (i + 1), Lift(s.AltAccents[i]));
            // The alternate hyperlink reuses the first alternate accent, so links match the
            // variant's main accent.
            altAccents.Hyperlink = Lift(s.AltAccents[0]);
            // The variant gets its map from Clone rather than holding theme.Map itself.
            theme.Variants.Add(new ColorSchemeVariant { Id = "alt", Name = s.AltName, Kind = VariantKind.Custom, Colors = altAccents, Map = theme.Map.Clone() });
        }

        if (s.DarkBase)
        {
            // Dark-base specs get a fixed light palette instead of a derived one. It is paired
            // with a default ColorMap under the id "light", which Build's variant entry refers to.
            var light = new ColorScheme
            {
                Dark1 = "#111827", Light1 = "#FFFFFF", Dark2 = "#1F2937", Light2 = "#F1F5F9",
                Accent1 = "#0E7490", Accent2 = "#6D28D9", Accent3 = "#047857",
                Accent4 = "#B45309", Accent5 = "#B91C1C", Accent6 = "#475569", Hyperlink = "#0E7490",
            };
            theme.Variants.Add(new ColorSchemeVariant { Id = "light", Name = "Light", Kind = VariantKind.Custom, Colors = light, Map = new ColorMap() });
        }
        else
        {
            // Light-base specs get the library's derived dark variant. Build refers to it by the
            // id "dark".
            theme.Variants.Add(DesignPresets.DarkVariant(theme));
        }

        // Blank and Soft get no high-contrast variant. Build checks the same two ids before adding
        // its "hc" entry, so the two conditions must change together.
        if (s.Id != "builtin-blank" && s.Id != "builtin-soft")
            theme.Variants.Add(DesignPresets.HighContrastVariant(theme));

        return theme;
    }

    private static TemplatePackage Build(Spec s)
    {
        // The theme is built once here and reused: it goes into the package, and its Id is handed
        // to both masters and every variant entry.
        var theme = BuildTheme(s);
        var pkg = new TemplatePackage
        {
            Manifest = new TemplateManifest
            {
                Id = s.Id, Name = s.Name, Description = s.Description, Author = "NortaRo",
                License = "Included with NortaRo", Categories = s.Categories.ToList(), Tags = s.Tags.ToList(),
            },
        };
        pkg.Themes.Add(theme);

        // The content master takes the spec's style. The top decoration is added before the master
        // is stored, so the master is already complete when it reaches the package.
        var master = TemplateLayoutCatalog.CreateContentMaster(s.Name, theme.Id, s.Style);
        AddDecoration(master, s);
        pkg.Masters.Add(master);
        pkg.Masters.Add(TemplateLayoutCatalog.CreateFeedbackMaster(s.Name + " Feedback", theme.Id));

        // The base variant is added first, and the Manifest default below depends on that order.
        pkg.Variants.Add(new TemplateVariant { Name = s.Name, ThemeId = theme.Id, Mode = s.DarkBase ? "dark" : "light" });
        if (s.Id != "builtin-blank") pkg.Variants.Add(new TemplateVariant { Name = s.AltName, ThemeId = theme.Id, ThemeVariantId = "alt", Mode = s.DarkBase ? "dark" : "light" });
        // Picks the opposite mode. A dark-base spec gets "Light" pointing at "light", and any
        // other spec gets "Dark" pointing at "dark". This gives Blank two package variants, Soft
        // three and every other template four.
        pkg.Variants.Add(new TemplateVariant { Name = s.DarkBase ? "Light" : "Dark", ThemeId = theme.Id, ThemeVariantId = s.DarkBase ? "light" : "dark", Mode = s.DarkBase ? "light" : "dark" });
        if (s.Id != "builtin-blank" && s.Id != "builtin-soft") pkg.Variants.Add(new TemplateVariant { Name = "High Contrast", ThemeId = theme.Id, ThemeVariantId = "hc", Mode = "hc" });
        // Pointing the default at index 0 makes the spec's own palette the one a new project
        // starts with.
        pkg.Manifest.DefaultVariantId = pkg.Variants[0].Id;

        // Samples are built last because BuildSamples copies this package's themes and masters
        // into its scratch project.
        pkg.Samples = BuildSamples(pkg, s);
        return pkg;
    }

    private static void AddDecoration(SlideMaster m, Spec s)
    {
        // Hairline is a 1-unit strip in the border color, Band a 6-unit strip and Bar a 12-unit
        // strip in primary. Any other decoration gets height 0, and the method returns without
        // adding a shape.
        var (h, fill) = s.Deco switch
        {
            TemplateDecoration.Hairline => (1.0, "@border"),
            TemplateDecoration.Band => (6.0, "@primary"),
            TemplateDecoration.Bar => (12.0, "@primary"),
            _ => (0.0, ""),
        };
        if (h <= 0) return;
        // The shape name is built from the enum, giving for example "Top band". It is locked and
        // set to fill the width, with a fixed height, across the top edge.
        m.Decorations.Add(new ShapeObject { Name = "Top " + s.Deco.ToString().ToLowerInvariant(), X = 0, Y = 0, Width = 1280, Height = h, Fill = fill, Stroke = null, StrokeWidth = 0, Locked = true, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Fixed });
    }

    // ---------------- samples ----------------

    /// <summary>Per-build state for the sample helpers.</summary>
    private struct sampleContext
    {
        /// <summary>
        /// Content master whose layouts supply every sample slide's layout through LayoutFor.
        /// </summary>
        public SlideMaster master;
        /// <summary>
        /// Single scene that collects all sample slides in build order.
        /// </summary>
        public Scene scene;
        /// <summary>
        /// Scratch project holding the package's themes and masters, so layout lookups and
        /// LayoutApplier can resolve them.
        /// </summary>
        public Project p;
        /// <summary>
        /// Theme whose text styles size and color all sample text.
        /// </summary>
        public CourseTheme theme;
        /// <summary>
        /// Results, in the order AddSample was called.
        /// </summary>
        public List<TemplateSample> samples;
    }

    private static List<TemplateSample> BuildSamples(TemplatePackage pkg, Spec s)
    {
        // The context is a struct passed by ref to every helper, so all of them read the same
        // master, theme and project set up here.
        var c = new sampleContext();

        c.p = new Project { Title = s.Name };
        c.p.ThemeLibrary.Themes.AddRange(pkg.Themes);
        foreach (var m in pkg.Masters) c.p.Masters.Add(m);

        c.scene = new Scene { Name = "Samples" };
        c.p.Scenes.Add(c.scene);
        // Index 0 is the content master added first in Build. The feedback master is never used
        // for samples.
        c.master = pkg.Masters[0];
        c.theme = pkg.Themes[0];
        c.samples = new List<TemplateSample>();

        // Six slides are built in this order, each filled and then registered once through
        // AddSample with a kind and a group.
        var title = AddSlide("Title", "title", ref c);
        FillPlaceholder(title, "Title", s.Topic, ref c);
        FillPlaceholder(title, "Subtitle", "Replace this subtitle with a short promise to the learner", ref c);
        AddSample(title, "section", "Start", ref c);

        var obj = AddSlide("Objectives", "objectives", ref c);
        FillPlaceholder(obj, "Title", "What you will learn", ref c);
        FillPlaceholder(obj, "Intro", "By the end of this lesson you will be able to:", ref c);
        FillPlaceholder(obj, "Objectives", "Explain the main idea in your own words\nApply it to a realistic situation\nCheck your own understanding", ref c);
        AddSample(obj, "content", "Start", ref c);

        var body = AddSlide("Title and Content", "titleContent", ref c);
        FillPlaceholder(body, "Title", "Key idea", ref c);
        FillPlaceholder(body, "Content", "Replace this text with your own content.\nKeep each point short and concrete.\nOne idea per slide reads best on a phone.", ref c);
        AddSample(body, "content", "Content", ref c);

        var grid = AddSlide("Card Grid", "cardGrid", ref c);
        FillPlaceholder(grid, "Title", "Four things to remember", ref c);
        FillCard(grid, "Card 1", "Plan", "Decide what you want to achieve before you begin.", ref c);
        FillCard(grid, "Card 2", "Do", "Take one small step and see what happens.", ref c);
        FillCard(grid, "Card 3", "Check", "Compare the result with your plan.", ref c);
        FillCard(grid, "Card 4", "Improve", "Adjust and try again.", ref c);
        AddSample(grid, "content", "Content", ref c);

        var tl = AddSlide("Timeline", "timeline", ref c);
        FillPlaceholder(tl, "Title", "How it works", ref c);
        FillCard(tl, "Step 1", "1. Start", "Describe the first step.", ref c);
        FillCard(tl, "Step 2", "2. Practise", "Describe the second step.", ref c);
        FillCard(tl, "Step 3", "3. Review", "Describe the third step.", ref c);
        FillCard(tl, "Step 4", "4. Finish", "Describe the last step.", ref c);
        AddSample(tl, "content", "Content", ref c);

        var end = AddSlide("Summary", "end", ref c);
        FillPlaceholder(end, "Title", "Summary", ref c);
        FillPlaceholder(end, "Summary", "Replace this with the two or three points learners should take away.", ref c);
        AddSample(end, "section", "End", ref c);

        // Speaker notes are cleared on every sample slide before the list is returned.
        foreach (var smp in c.samples) smp.Slide.Notes = null;
        return c.samples;
    }

    /// <summary>
    /// First throws if the master has no layout with this TypeKey, so each key used by BuildSamples
    /// must exist in the content master.
    /// </summary>
    private static SlideLayout LayoutFor(string key, ref sampleContext c) => c.master.Layouts.First(l => l.TypeKey == key);

    private static Slide AddSlide(string name, string key, ref sampleContext c)
    {
        // The slide is added to the scene before the layout is applied. Apply receives the project
        // so it can resolve the layout's masters and theme.
        var slide = Slide.CreateResponsive(name);
        c.scene.Slides.Add(slide);
        LayoutApplier.Apply(c.p, slide, LayoutFor(key, ref c));
        return slide;
    }

    private static RichText MakeText(string styleId, string text, TextAlign align, ref sampleContext c)
    {
        // A style's weight of 600 or more renders bold. The title weights of 600 to 800 are all
        // bold, while a weight such as 400 is not.
        var style = c.theme.TextStyles.Resolve(styleId, c.theme.Fonts);
        return RichText.FromPlain(text, style.SizePx, style.Weight >= 600, style.Color, align, style.Font, VerticalTextAlign.Top);
    }

    /// <summary>Fills a layout placeholder, carrying the placeholder's own alignment
    /// (the centred title) and its text style across.</summary>
    private static void FillPlaceholder(Slide slide, string phName, string text, ref sampleContext c)
    {
        // The layout id set by LayoutApplier is assumed to resolve, hence the null-forgiving
        // operator. Both First calls throw if the named placeholder or its matching object is
        // absent.
        var layout = c.p.FindLayout(slide.LayoutId)!;
        var idx = layout.Placeholders.First(x => x.Name == phName).Idx;
        var obj = slide.AllObjects().First(x => x.PlaceholderIdx == idx);
        // Keeps the object's text style, defaulting to "body", and the alignment of its first
        // existing paragraph, defaulting to Left, so a centred title stays centred.
        obj.Text = MakeText(obj.TextStyleId ?? "body", text, obj.Text?.Paragraphs.FirstOrDefault()?.Align ?? TextAlign.Left, ref c);
    }

    /// <summary>Fills a cardGrid cell placeholder, which contains a heading text box and a body text box.</summary>
    private static void FillCard(Slide slide, string phName, string heading, string body, ref sampleContext c)
    {
        var layout = c.p.FindLayout(slide.LayoutId)!;
        var idx = layout.Placeholders.First(x => x.Name == phName).Idx;
        // The cast throws if the placeholder object is not a container. The heading is appended
        // before the body, which sets their order inside the card.
        var card = (ContainerObject)slide.AllObjects().First(x => x.PlaceholderIdx == idx);
        card.Children.Add(new TextBoxObject { Name = "Heading", WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, TextStyleId = "heading3", Text = MakeText("heading3", heading, TextAlign.Left, ref c) });
        card.Children.Add(new TextBoxObject { Name = "Text", WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, TextStyleId = "body", Text = MakeText("body", body, TextAlign.Left, ref c) });
    }

    /// <summary>
    /// Kind and group are passed through unchanged. Callers ignore the returned sample, since the
    /// list in the context already holds it.
    /// </summary>
    private static TemplateSample AddSample(Slide slide, string kind, string? group, ref sampleContext c)
    {
        var sample = new TemplateSample { Slide = slide, Kind = kind, Group = group };
        c.samples.Add(sample);
        return sample;
    }

    /// <summary>
    /// Computed once when the class is first used, from the spec table alone. It passes each spec's
    /// own Categories and Tags arrays through.
    /// </summary>
    public static IReadOnlyList<BuiltInTemplateInfo> Infos { get; } = s_specs
        .Select(s => new BuiltInTemplateInfo(s.Id, s.Name, s.Description, s.Categories, s.Tags, s.Featured))
        .ToList();
}
