/*
 * Builds responsive slide layouts and slide masters from layout type keys. Create looks up the
 * key's info, makes a fresh LayoutBuilder with the style, lets Build add nodes for that key, then
 * adds a hidden footer band. Each builder method appends a node to a container and, for content
 * nodes, records a matching Placeholder whose index comes from one running counter, so a builder
 * serves exactly one layout. The master factories attach the created layouts to a content master
 * or fill in missing keys on the feedback master's layouts.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>
/// Builds the reusable layouts of a project template: the same node language the
/// authoring stack uses (ContainerObject trees, Placeholders flagged by kind), so
/// layouts are created, rendered, inherited, checked and exported with no special
/// cases. Nothing here paints point coordinates; the layout engine resolves the
/// structure into any course size.
/// </summary>
public static class TemplateLayoutCatalog
{
    /// <summary>
    /// Footer assigns this name to the band it creates, so the zone can be found by name in the
    /// finished tree.
    /// </summary>
    public const string FooterZoneName = "Footer zone";

    // ---------------------------------------------------------------- factories

    public static SlideLayout Create(string typeKey, TemplateStyle? style = null)
    {
        // Find returning null for the key ends in an ArgumentException that names the rejected
        // key.
        var info = LayoutTypeKeys.Find(typeKey)
            ?? throw new ArgumentException($"Unknown layout type '{typeKey}'.", nameof(typeKey));
        // A null style falls back to a default TemplateStyle, so every builder call below can read
        // style values without null checks.
        var s = style ?? new TemplateStyle();
        var b = new LayoutBuilder(s, info);
        // Build receives the looked-up info.Key, not the caller's string, and matches it against
        // exact literals; a key with no case leaves only the empty root.
        Build(b, info.Key);
        // The footer is added after Build, so its three placeholders are always the last ones and
        // its band is the last child of Root; "blank" gets no footer and so ends with no
        // placeholders at all.
        if (info.Key != "blank") b.Footer();
        var layout = b.Finish();
        // SuggestFor is set on the finished layout, after the builder has returned it.
        layout.SuggestFor = LayoutTypeKeys.SuggestFor(info.Key);
        return layout;
    }

    /// <summary>
    /// Creates one layout per entry of LayoutTypeKeys.All in that order, each with its own builder,
    /// so placeholder indices restart at 1 per layout; all of them share the same style.
    /// </summary>
    public static IReadOnlyList<SlideLayout> CreateAll(TemplateStyle? style = null)
        => LayoutTypeKeys.All.Select(i => Create(i.Key, style)).ToList();

    /// <summary>
    /// A content master: its layout set plus the slide master's five standard
    /// footer placeholders, so the UI has the Title / Body / Date / Footer /
    /// Slide Number zones every learning master offers.
    /// </summary>
    public static SlideMaster CreateContentMaster(string name, string themeId, TemplateStyle? style = null)
    {
        // The content master is built from fixed placeholders here, while its layouts come from
        // the responsive builder below.
        var master = new SlideMaster { Name = name, Kind = MasterKind.Content, ThemeId = themeId };
        // Master placeholder indices run 0 to 4 in add order: Title, Body, Date, Footer, Slide
        // Number.
        master.Placeholders.Add(MasterFactory.CreatePlaceholder(
            PlaceholderKind.Title, 0, "Title", 64, 40, 1152, 90, "Click to edit title style"));
        master.Placeholders.Add(MasterFactory.CreatePlaceholder(
            PlaceholderKind.Body, 1, "Body", 64, 150, 1152, 480,
            "Click to edit text styles\nSecond level\nThird level\nFourth level\nFifth level"));
        master.Placeholders.Add(MasterFactory.CreatePlaceholder(
            PlaceholderKind.Date, 2, "Date", 64, 660, 180, 32, null));
        master.Placeholders.Add(MasterFactory.CreatePlaceholder(
            PlaceholderKind.Footer, 3, "Footer", 300, 660, 680, 32, null));
        master.Placeholders.Add(MasterFactory.CreatePlaceholder(
            PlaceholderKind.SlideNumber, 4, "Slide Number", 1100, 660, 116, 32, null));
        // Layouts are added after the master's own placeholders; each layout keeps its own
        // placeholder list and numbering.
        foreach (var layout in CreateAll(style)) master.Layouts.Add(layout);
        return master;
    }

    /// <summary>The feedback master plus the course layout type each role belongs to.</summary>
    public static SlideMaster CreateFeedbackMaster(string name, string themeId)
    {
        var master = MasterFactory.CreateFeedbackMaster(name, themeId);
        foreach (var layout in master.Layouts)
        {
            // The ??= operators only fill gaps, so values the factory already set are kept; a role
            // that FeedbackKey does not map leaves TypeKey null.
            layout.TypeKey ??= FeedbackKey(layout.Role);
            // A missing MatchingName falls back to the layout's display name.
            layout.MatchingName ??= layout.Name;
        }
        return master;
    }

    /// <summary>
    /// Maps only the six feedback roles to course type keys; every other role gives null.
    /// </summary>
    public static string? FeedbackKey(LayoutRole role) => role switch
    {
        LayoutRole.FeedbackCorrect => "feedbackCorrect",
        LayoutRole.FeedbackIncorrect => "feedbackIncorrect",
        LayoutRole.FeedbackTryAgain => "feedbackTryAgain",
        LayoutRole.FeedbackReview => "feedbackReview",
        LayoutRole.FeedbackThankYou => "feedbackThankYou",
        LayoutRole.FeedbackResults => "feedbackResults",
        _ => null
    };

    // --------------------------------------------------------------- geometry

    private static void Build(LayoutBuilder b, string key)
    {
        switch (key)
        {
            case "blank":
                break;
            case "title":
                // Scale 1.0 keeps the title at 40 points; the picture is placed as a placeholder
                // but starts hidden.
                b.Hero(h => { b.Title(h, 1.0); b.Text(h, "Subtitle", "subtitle", "Click to add subtitle"); b.Picture(h, "Picture", 16.0 / 9, hidden: true); });
                break;
            case "titleContent":
                b.Title(b.Root);
                b.Body(b.Root, "Content");
                break;
            case "section":
                // A scale of 1.4 passes the 1.2 threshold in Title, so the section title is 48
                // points; the hero's minimum height is 0.6 times the style's hero height.
                b.Hero(h => { b.Title(h, 1.4); b.Text(h, "Text", "subtitle", "Click to add text"); }, 0.6);
                break;
            case "twoContent":
                b.Title(b.Root);
                // Both columns use the default grow of 1, so they split the row evenly.
                b.Row(b.Root, r => { b.Body(b.Column(r), "Left"); b.Body(b.Column(r), "Right"); });
                break;
            case "comparison":
                b.Title(b.Root);
                b.Row(b.Root, r =>
                {
                    // Each column stacks a bold 22-point heading3 text above its body, so the two
                    // sides line up.
                    var l = b.Column(r); b.Text(l, "Heading Left", "heading3", "Heading"); b.Body(l, "Content Left");
                    var c = b.Column(r); b.Text(c, "Heading Right", "heading3", "Heading"); b.Body(c, "Content Right");
                });
                break;
            case "titleOnly":
                b.Title(b.Root);
                break;
            case "contentCaption":
                b.Row(b.Root, r =>
                {
                    // The first column, with grow 1, holds the title and caption.
                    var c = b.Column(r); b.Title(c); b.Text(c, "Caption", "caption", "Click to add caption");
                    // Grow 2 gives the content column two thirds of the row against the caption
                    // column's one third.
                    b.Body(b.Column(r, 2), "Content");
                });
                break;
            case "pictureCaption":
                b.Title(b.Root);
                // Grows 3 and 2 split the row 3:2 between a 4:3 picture and its caption.
                b.Row(b.Root, r => { b.Picture(b.Column(r, 3), "Picture", 4.0 / 3); b.Text(b.Column(r, 2), "Caption", "caption", "Click to add caption"); });
                break;
            case "objectives":
                b.Title(b.Root);
                b.Text(b.Root, "Intro", "subtitle", "What learners will be able to do");
                b.Body(b.Root, "Objectives");
                break;
            case "quiz":
                b.Title(b.Root);
                b.Row(b.Root, r =>
                {
                    // The question slot uses the Quiz kind with a 240 minimum height, and takes
                    // three fifths of the row next to a hidden picture.
                    b.Slot(b.Column(r, 3), "Question", PlaceholderKind.Quiz, 240);
                    b.Picture(b.Column(r, 2), "Picture", 4.0 / 3, hidden: true);
                });
                break;
            case "results":
                b.Title(b.Root);
                // The two slots go straight into the row without columns; card: true gives each
                // grow 1, padding and card styling.
                b.Row(b.Root, r => { b.Slot(r, "Score", PlaceholderKind.Container, 160, card: true); b.Slot(r, "Breakdown", PlaceholderKind.Container, 160, card: true); });
                // The button row keeps its row direction on mobile and wraps instead of stacking.
                b.Row(b.Root, r => { b.Button(r, "Retry"); b.Button(r, "Continue"); }, stackMobile: false, wrap: true);
                break;
            case "scenario":
                b.Title(b.Root);
                b.Row(b.Root, r =>
                {
                    b.Picture(b.Column(r, 2), "Picture", 4.0 / 3);
                    // The narrative body and choices slot share one grow-3 column beside a grow-2
                    // picture.
                    var c = b.Column(r, 3); b.Body(c, "Narrative"); b.Slot(c, "Choices", PlaceholderKind.Container, 120);
                });
                break;
            case "video":
                b.Title(b.Root);
                b.Media(b.Root, "Video");
                b.Text(b.Root, "Caption", "caption", "Click to add caption");
                break;
            case "cardGrid":
                b.Title(b.Root);
                // Four cards in a wrapping grid; how many fit per line depends on each card's
                // MinCard minimum width.
                b.Grid(b.Root, g => { for (var i = 1; i <= 4; i++) b.Card(g, $"Card {i}"); });
                break;
            case "timeline":
                b.Title(b.Root);
                // step: true drops the card minimum width on mobile, where Steps turns into a
                // column.
                b.Steps(b.Root, s => { for (var i = 1; i <= 4; i++) b.Card(s, $"Step {i}", step: true); });
                break;
            case "quote":
                // No title here; the quote and attribution sit in a hero at half the style's hero
                // height.
                b.Hero(h => { b.Text(h, "Quote", "quote", "Click to add a quote"); b.Text(h, "Attribution", "caption", "Attribution"); }, 0.5);
                break;
            case "end":
                b.Hero(h => { b.Title(h); b.Body(h, "Summary"); b.Button(h, "Finish"); }, 0.7);
                break;
        }
    }

    // ------------------------------------------------------------------ builder

    public sealed class LayoutBuilder
    {
        /// <summary>
        /// Style values read by every builder method.
        /// </summary>
        private readonly TemplateStyle _s;
        private readonly SlideLayout _layout;
        /// <summary>
        /// Running placeholder counter for this layout; it only grows, so indices follow creation
        /// order starting at 1.
        /// </summary>
        private int _idx;

        internal LayoutBuilder(TemplateStyle s, LayoutTypeKeys.Info info)
        {
            _s = s;
            // The layout starts in responsive mode; role and names come from the type key info.
            _layout = new SlideLayout { Name = info.Name, MatchingName = info.Name, TypeKey = info.Key, Role = info.Role, Mode = SlideLayoutMode.Responsive };
            // Root fills the width but is capped at ContentMax and centred, and its height hugs
            // its content.
            Root = new ContainerObject
            {
                Name = info.Name, Role = ContainerRole.Column, Direction = LayoutDirection.Column,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100,
                MaxWidth = s.ContentMax, AlignSelf = AlignSelf.Center,
                Gap = s.Gap, Padding = Insets.Uniform(s.Pad), Preset = "template:" + info.Key
            };
            // Mobile uses the smaller PadMobile padding around the whole layout.
            Root.Overrides.Mobile.Padding = Insets.Uniform(s.PadMobile);
            _layout.Skeleton = Root;
        }

        public ContainerObject Root { get; }

        internal SlideLayout Finish() => _layout;

        // ---- containers ------------------------------------------------------

        private T Place<T>(ContainerObject parent, T node, PlaceholderKind kind, string name, string prompt, bool hidden = false) where T : SlideObject
        {
            // Pre-incrementing makes the first placeholder 1 and keeps node PlaceholderIdx equal
            // to the record's Idx.
            _idx++;
            node.Name = name;
            node.PlaceholderIdx = _idx;
            node.Hidden = hidden;
            // The placeholder's Visible is always the inverse of the node's Hidden flag.
            _layout.Placeholders.Add(new Placeholder { Idx = _idx, Kind = kind, Name = name, PromptText = prompt, Visible = !hidden });
            parent.Children.Add(node);
            return node;
        }

        /// <summary>Horizontal band: columns side by side, stacking on mobile.</summary>
        public ContainerObject Row(ContainerObject parent, Action<ContainerObject> fill, bool stackMobile = true, bool wrap = false)
        {
            var row = new ContainerObject
            {
                Name = "Row", Role = ContainerRole.Row, Direction = LayoutDirection.Row,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, Gap = _s.Gap,
                AlignItems = AlignItems.Start, WrapMode = wrap ? WrapMode.Wrap : WrapMode.NoWrap
            };
            // By default a row becomes a column on mobile.
            if (stackMobile) row.Overrides.Mobile.Direction = LayoutDirection.Column;
            // The row is attached before fill runs, so children added by fill go into a row that
            // is already in the tree.
            parent.Children.Add(row);
            fill(row);
            // Stretch on mobile is set only after fill has added children; an empty row keeps
            // Start alignment.
            if (stackMobile && row.Children.Count > 0) row.Overrides.Mobile.AlignItems = AlignItems.Stretch;
            return row;
        }

        /// <summary>
        /// grow sets this column's share of its row relative to its siblings, e.g. grows 1 and 2
        /// give a third and two thirds.
        /// </summary>
        public ContainerObject Column(ContainerObject row, double grow = 1)
        {
            var col = new ContainerObject
            {
                Name = "Column", Role = ContainerRole.Column, Direction = LayoutDirection.Column,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, Grow = grow,
                MinWidth = 0, Gap = _s.Gap
            }; // MinWidth 0 lets flex columns share width evenly rather than sizing to content
            row.Children.Add(col);
            return col;
        }

        public void Hero(Action<ContainerObject> fill, double minHeight = 1)
        {
            var hero = new ContainerObject
            {
                Name = "Hero", Role = ContainerRole.Column, Direction = LayoutDirection.Column,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100,
                Gap = _s.Gap, Padding = Insets.Uniform(_s.Pad), MinHeight = Math.Round(_s.HeroMinHeight * minHeight),
                Justify = JustifyContent.Center,
                AlignItems = _s.CenterHero ? AlignItems.Center : AlignItems.Start,
                Fill = _s.HeroFill, CornerRadius = _s.HeroFill == null ? 0 : _s.Radius
            };
            // Mobile minimum height is capped at 240: a desktop value of 400 becomes 240, while
            // 200 stays 200.
            hero.Overrides.Mobile.MinHeight = Math.Min(240, hero.MinHeight);
            hero.Overrides.Mobile.Padding = Insets.Uniform(_s.PadMobile);
            // A hero always attaches to Root, whatever the caller is building.
            Root.Children.Add(hero);
            fill(hero);
        }

        /// <summary>
        /// A grid keeps its wrapping row on mobile, unlike Steps, which turns into a column.
        /// </summary>
        public void Grid(ContainerObject parent, Action<ContainerObject> fill)
        {
            var grid = new ContainerObject
            {
                Name = "Cards", Role = ContainerRole.Grid, Direction = LayoutDirection.Row,
                WrapMode = WrapMode.Wrap, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug,
                Width = 100, Gap = _s.Gap, AlignItems = AlignItems.Stretch
            };
            parent.Children.Add(grid);
            fill(grid);
        }

        public void Steps(ContainerObject parent, Action<ContainerObject> fill)
        {
            var steps = new ContainerObject
            {
                Name = "Steps", Role = ContainerRole.Row, Direction = LayoutDirection.Row,
                WrapMode = WrapMode.Wrap, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug,
                Width = 100, Gap = _s.Gap, AlignItems = AlignItems.Stretch
            };
            steps.Overrides.Mobile.Direction = LayoutDirection.Column;
            parent.Children.Add(steps);
            fill(steps);
        }

        /// <summary>
        /// The footer zone every slide master offers: date, footer and slide
        /// number placeholders, hidden by default.
        /// </summary>
        public ContainerObject Footer()
        {
            // The footer uses Row's defaults, so it stacks on mobile and stays a non-wrapping row
            // on desktop.
            var band = Row(Root, r =>
            {
                // Grows 1 and 3 give the footer text three times the date's width.
                var date = Text(r, "Date", "caption", "Date"); date.Grow = 1; date.WidthMode = SizeMode.Fill;
                var footer = Text(r, "Footer", "caption", "Footer"); footer.Grow = 3; footer.WidthMode = SizeMode.Fill;
                // Alignment is set per paragraph and only when the box has text.
                if (footer.Text != null) foreach (var p in footer.Text.Paragraphs) p.Align = TextAlign.Center;
                var number = Text(r, "Slide Number", "caption", "%Project.SlideNumber%");
                // The slide number hugs its content instead of filling, so it takes only the space
                // its text needs.
                number.WidthMode = SizeMode.Hug; number.Width = 0;
                if (number.Text != null) foreach (var p in number.Text.Paragraphs) p.Align = TextAlign.Right;
                // Promote these three placeholders to the footer kinds and hide
                // them, matching real slide-master footer placeholders.
                foreach (var ph in _layout.Placeholders.TakeLast(3)) ph.Visible = false;
                // TakeLast and the ^ indices work because the three Text calls above were the last
                // Place calls; they turn the Text kind into the footer kinds in creation order.
                _layout.Placeholders[^3].Kind = PlaceholderKind.Date;
                _layout.Placeholders[^2].Kind = PlaceholderKind.Footer;
                _layout.Placeholders[^1].Kind = PlaceholderKind.SlideNumber;
                // The nodes are hidden to match their placeholders' Visible = false.
                foreach (var n in new SlideObject[] { date, footer, number }) n.Hidden = true;
            });
            band.Name = FooterZoneName;
            // The whole band is hidden too, not only its three children.
            band.Hidden = true;
            return band;
        }

        // ---- children --------------------------------------------------------

        public TextBoxObject Title(ContainerObject parent, double scale = 1)
            => TextNode(parent, "Title", PlaceholderKind.Title, "title", "Click to edit the title",
                scale > 1.2 ? 48 : 40, bold: true, align: _s.CenterHero && parent.Name == "Hero" ? TextAlign.Center : TextAlign.Left);

        /// <summary>
        /// Bodies are always 20-point, regular and left-aligned.
        /// </summary>
        public TextBoxObject Body(ContainerObject parent, string name)
            => TextNode(parent, name, PlaceholderKind.Body, "body", "Click to add text", 20, false, TextAlign.Left);

        /// <summary>
        /// Caption style gives 14 points and other styles 22; only heading3 is bold.
        /// </summary>
        public TextBoxObject Text(ContainerObject parent, string name, string styleId, string prompt)
            => TextNode(parent, name, PlaceholderKind.Text, styleId, prompt,
                styleId == "caption" ? 14 : 22, styleId == "heading3",
                _s.CenterHero && parent.Name == "Hero" ? TextAlign.Center : TextAlign.Left);

        private TextBoxObject TextNode(ContainerObject parent, string name, PlaceholderKind kind, string styleId, string prompt, double size, bool bold, TextAlign align)
        {
            var box = new TextBoxObject
            {
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, TextStyleId = styleId,
                Text = RichText.FromPlain(prompt, size, bold, "@muted", align, kind == PlaceholderKind.Title ? "+major" : null)
            };
            if (kind == PlaceholderKind.Title) // titles shrink first on small screens
            {
                box.FontMax = size;
                // Minimum title size is 62% of the maximum, rounded, but never below 24: 40 gives
                // 25 and 48 gives 30.
                box.FontMin = Math.Max(24, Math.Round(size * 0.62));
            }
            // Text boxes are never placed hidden, since Place is called without the flag.
            return Place(parent, box, kind, name, prompt);
        }

        /// <summary>
        /// Cover fit fills the box at the given aspect ratio, e.g. 4.0 / 3 or 16.0 / 9.
        /// </summary>
        public ImageObject Picture(ContainerObject parent, string name, double aspect, bool hidden = false)
            => Place(parent, new ImageObject
            {
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100,
                AspectRatio = aspect, CornerRadius = _s.Radius, Fit = MediaFit.Cover
            }, PlaceholderKind.Picture, name, "Click to add picture", hidden);

        /// <summary>
        /// Video slots always use a fixed 16:9 ratio.
        /// </summary>
        public VideoObject Media(ContainerObject parent, string name)
            => Place(parent, new VideoObject
            {
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100,
                AspectRatio = 16.0 / 9, CornerRadius = _s.Radius
            }, PlaceholderKind.Media, name, "Click to add video");

        /// <summary>
        /// The label is used as the node name, the placeholder name and the prompt; MinTap sets the
        /// minimum height.
        /// </summary>
        public ButtonObject Button(ContainerObject parent, string label)
            => Place(parent, new ButtonObject
            {
                WidthMode = SizeMode.Hug, HeightMode = SizeMode.Hug, Width = 0, MinHeight = _s.MinTap,
                MinWidth = 120, Fill = "@primary", CornerRadius = _s.Radius,
                Text = RichText.FromPlain(label, 18, true, "@onprimary", TextAlign.Center), TextStyleId = "button"
            }, PlaceholderKind.Button, label, label);

        /// <summary>Generic flexible area, optionally a white card.</summary>
        public ContainerObject Slot(ContainerObject parent, string name, PlaceholderKind kind, double minHeight, bool card = false)
        {
            // A plain slot has no padding and grow 0; a card slot gets CardPadding and grow 1, so
            // cards share a row.
            var slot = new ContainerObject
            {
                Direction = LayoutDirection.Column, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug,
                Width = 100, MinHeight = minHeight, Gap = _s.Gap,
                Padding = Insets.Uniform(card ? _s.CardPadding : 0), Grow = card ? 1 : 0
            };
            if (card) StyleCard(slot);
            return Place(parent, slot, kind, name, "Add content here");
        }

        public ContainerObject Card(ContainerObject parent, string name, bool step = false)
        {
            // Cards grow to share a row but keep at least MinCard width, which is what makes a
            // wrapping grid wrap.
            var card = new ContainerObject
            {
                Direction = LayoutDirection.Column, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug,
                Width = 100, Grow = 1, MinWidth = _s.MinCard, MinHeight = 120,
                Gap = _s.Gap / 2, Padding = Insets.Uniform(_s.CardPadding)
            };
            StyleCard(card);
            // Step cards drop their minimum width on mobile, where Steps stacks them.
            if (step) card.Overrides.Mobile.MinWidth = 0;
            return Place(parent, card, PlaceholderKind.Container, name, "Add content here");
        }

        private void StyleCard(ContainerObject c)
        {
            c.Fill = _s.CardFill;
            c.CornerRadius = _s.Radius;
            // A stroke is added only when the style defines one, always one unit wide.
            if (_s.CardStroke != null) { c.Stroke = _s.CardStroke; c.StrokeWidth = 1; }
        }
    }
}
