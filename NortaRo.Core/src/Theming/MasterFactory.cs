/*
 * Builds the default slide masters: a content master with fixed and responsive layouts, and a
 * feedback master with one layout per feedback role. Every fixed placeholder comes from
 * CreatePlaceholder, which wraps a positioned template shape from Template and fills text
 * templates with styled prompt text. Once a master's layouts are complete, MarkDifferences
 * compares each layout placeholder with the master placeholder of the same kind, so it must run
 * last. Responsive layouts come from container presets whose leaf containers become numbered
 * placeholders.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Theming;

public static class MasterFactory
{
    static SlideObject Template(PlaceholderKind kind, double x, double y, double w, double h)
    {
        // Kinds without their own arm, such as Title, Body, Text, Quiz, Message, Footer and
        // SlideNumber, all get a TextBoxObject.
        SlideObject o = kind switch
        {
            PlaceholderKind.Picture => new ImageObject(),
            PlaceholderKind.Media => new VideoObject(),
            PlaceholderKind.Button => new ButtonObject(),
            PlaceholderKind.Container => new ContainerObject(),
            _ => new TextBoxObject()
        };
        o.X = x; o.Y = y; o.Width = w; o.Height = h; o.Name = kind.ToString();
        // Only text boxes receive a style id: Title maps to "title", Message to "feedback", and
        // every other kind ends up with "body", since the Body/Text/Quiz arm and the default arm
        // agree.
        if (o is TextBoxObject tb)
            tb.TextStyleId = kind switch { PlaceholderKind.Title => "title", PlaceholderKind.Body or PlaceholderKind.Text
                or PlaceholderKind.Quiz => "body", PlaceholderKind.Message => "feedback", _ => "body" };
        return o;
    }

    public static Placeholder CreatePlaceholder(PlaceholderKind kind, int idx, string name,
        double x, double y, double w, double h, string? prompt = null)
    {
        // A null name falls back to the kind name, and a null prompt to "Click to add " plus the
        // lowercased kind, so Footer gives "Click to add footer".
        var ph = new Placeholder
        {
            Idx = idx, Kind = kind, Name = name ?? kind.ToString(),
            PromptText = prompt ?? "Click to add " + kind.ToString().ToLowerInvariant(),
            Template = Template(kind, x, y, w, h)
        };
        // The Title kind passes 40, true and "+major" where every other kind passes 22, false and
        // null; all text prompts use "@muted", left alignment and top vertical alignment.
        if (ph.Template is TextBoxObject tb) tb.Text = RichText.FromPlain(ph.PromptText,
            kind == PlaceholderKind.Title ? 40 : 22, kind == PlaceholderKind.Title, "@muted", TextAlign.Left,
            kind == PlaceholderKind.Title ? "+major" : null, VerticalTextAlign.Top);
        return ph;
    }

    /// <summary>The default content master: title, body, footer/page placeholders and responsive layouts.</summary>
    public static SlideMaster CreateContentMaster(string name, string themeId)
    {
        // Master placeholders take indexes 0 to 3, while layout placeholders below start at 1.
        var m = new SlideMaster { Name = name, Kind = MasterKind.Content, ThemeId = themeId };

        // Master-level placeholders (inherited by every layout).
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 0, "Title", 64, 40, 1152, 90, "Click to edit title style"));
        // Each newline in the prompt starts a separate line of the prompt text.
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Body, 1, "Body", 64, 150, 1152, 480,
            "Click to edit text styles\nSecond level\nThird level\nFourth level\nFifth level"));
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Footer, 2, "Footer", 64, 660, 800, 32));
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.SlideNumber, 3, "Slide Number", 1100, 660, 116, 32));

        // Title slide — fixed.
        var titleLayout = Lay("Title Slide", LayoutRole.Title, SlideLayoutMode.Fixed);
        // Subtitle uses the Text kind, which has no master placeholder, so MarkDifferences skips
        // it.
        titleLayout.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 120, 240, 1040, 120));
        titleLayout.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Text, 2, "Subtitle", 120, 380, 1040, 60, "Click to add subtitle"));

        // Section header — fixed.
        var section = Lay("Section", LayoutRole.Section, SlideLayoutMode.Fixed);
        section.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 120, 280, 1040, 120));

        // Title and Content — fixed.
        var content = Lay("Title and Content", LayoutRole.Content, SlideLayoutMode.Fixed);
        content.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 64, 40, 1152, 90));
        content.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Body, 2, "Content", 64, 150, 1152, 480));

        // Two Content — fixed.
        var two = Lay("Two Content", LayoutRole.Standard, SlideLayoutMode.Fixed);
        two.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 64, 40, 1152, 90));
        two.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Body, 2, "Left", 64, 150, 560, 480));
        two.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Body, 3, "Right", 656, 150, 560, 480));

        // Quiz Question — fixed.
        var quiz = Lay("Quiz Question", LayoutRole.Quiz, SlideLayoutMode.Fixed);
        quiz.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Title, 1, "Title", 64, 40, 1152, 90));
        quiz.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Quiz, 2, "Question", 64, 150, 1152, 480));

        // Blank — fixed, no placeholders.
        Lay("Blank", LayoutRole.Blank, SlideLayoutMode.Fixed);

        // Responsive starters. Each is a skeleton of container placeholders.
        foreach (var (preset, label, role) in new[]
        {
            ("hero", "Hero", LayoutRole.Title),
            ("sidebar-content", "Sidebar + Content", LayoutRole.Standard),
            ("2-columns", "Two Columns", LayoutRole.Standard)
        })
            m.Layouts.Add(CreateResponsiveLayout(label, role, preset));

        // Responsive layouts start matching-by-name rather than honoring slide-type keys.
        foreach (var l in m.Layouts.Where(l => l.Mode == SlideLayoutMode.Responsive))
        { l.TypeKey = null; l.MatchingName = l.Name; }

        // This runs after every layout exists, including the responsive ones, because it only
        // visits layouts already in m.Layouts.
        MarkDifferences(m);
        return m;

        // Layouts are appended in call order, which fixes their order in the master; Blank is
        // added even though its return value is dropped. TypeKey is derived from the layout name.
        SlideLayout Lay(string n, LayoutRole role, SlideLayoutMode mode = SlideLayoutMode.Fixed)
        {
            var l = new SlideLayout
            {
                Name = n, Role = role, Mode = mode,
                TypeKey = Templates.LayoutTypeKeys.FromName(n), MatchingName = n
            };
            m.Layouts.Add(l);
            return l;
        }
    }

    /// <summary>Marks each layout placeholder's properties as local where they differ from the master's
    /// placeholder of the same kind; properties that match the master stay inherited.</summary>
    public static void MarkDifferences(SlideMaster master)
    {
        foreach (var layout in master.Layouts)
            foreach (var ph in layout.Placeholders)
            {
                // Layout placeholders without a template have nothing to compare and are skipped.
                if (ph.Template == null) continue;
                // Only the first master placeholder of the same kind is used. For example, the
                // Title Slide title at (120, 240) differs in position from the master title at
                // (64, 40).
                var mp = master.Placeholders.FirstOrDefault(x => x.Kind == ph.Kind);
                if (mp?.Template == null) continue;
                // Each overridable property that applies to both shapes is compared on its own.
                foreach (var p in OverridableProperties.All)
                    if (p.AppliesTo(ph.Template) && p.AppliesTo(mp.Template)
                        && !Equals(p.GetBase(ph.Template), p.GetBase(mp.Template)))
                        LayoutApplier.MarkLocal(ph.Template, p.Name);
            }
    }

    /// <summary>A responsive layout built from a preset skeleton with its container placeholders.</summary>
    public static SlideLayout CreateResponsiveLayout(string name, LayoutRole role, string presetId)
    {
        // TypeKey and MatchingName are not set here; CreateContentMaster sets them after adding
        // the layout.
        var l = new SlideLayout { Name = name, Role = role, Mode = SlideLayoutMode.Responsive };
        var skeleton = ContainerPresets.Create(presetId);
        int idx = 1;
        // Only leaf containers, those with no children, become placeholders, in SelfAndDescendants
        // order. The list is materialized before the loop so assigning PlaceholderIdx cannot
        // disturb the enumeration.
        foreach (var c in skeleton.SelfAndDescendants().OfType<ContainerObject>().Where(c => c.Children.Count == 0).ToList())
        {
            // PlaceholderIdx ties the skeleton container to the placeholder with the same Idx. For
            // a preset with three leaves this gives 1, 2 and 3.
            c.PlaceholderIdx = idx;
            l.Placeholders.Add(new Placeholder
            {
                Idx = idx, Kind = presetId == "hero" ? PlaceholderKind.Title : PlaceholderKind.Container,
                Name = c.Name, PromptText = "Add content here"
            });
            idx++;
        }
        // The skeleton keeps the containers whose PlaceholderIdx values were just set.
        l.Skeleton = skeleton;
        return l;
    }

    /// <summary>Feedback-master starters: Correct, Incorrect, Try Again, Review, Thank You, Results.</summary>
    public static SlideMaster CreateFeedbackMaster(string name, string themeId)
    {
        // The master carries its own Message (index 0) and Continue button; each layout below adds
        // its own copies at indexes 1 and 2.
        var m = new SlideMaster { Name = name, Kind = MasterKind.Feedback, ThemeId = themeId };
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Message, 0, "Message", 340, 220, 600, 160, "Feedback message"));
        m.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Button, 1, "Continue", 540, 420, 200, 48, "Continue"));

        foreach (var (label, role) in new[]
        {
            ("Correct", LayoutRole.FeedbackCorrect),
            ("Incorrect", LayoutRole.FeedbackIncorrect),
            ("Try Again", LayoutRole.FeedbackTryAgain),
            ("Review", LayoutRole.FeedbackReview),
            ("Thank You", LayoutRole.FeedbackThankYou),
            ("Results", LayoutRole.FeedbackResults)
        })
        {
            // Every feedback layout is modal and names "message" as its focus target.
            var l = new SlideLayout
            {
                Name = label, Role = role,
                Feedback = new FeedbackDefaults { Modal = true, FocusTarget = "message" }
            };
            // The null-forgiving operator holds because Message falls to the TextBoxObject arm in
            // Template, so a template always exists.
            var msg = CreatePlaceholder(PlaceholderKind.Message, 1, "Message", 340, 220, 600, 160, "Feedback message");
            // Correct, Incorrect and Try Again get a success, error or warning token; Review,
            // Thank You and Results share "@surface".
            msg.Template!.Fill = role switch
            {
                LayoutRole.FeedbackCorrect => "@success/a10",
                LayoutRole.FeedbackIncorrect => "@error/a10",
                LayoutRole.FeedbackTryAgain => "@warning/a10",
                _ => "@surface"
            };
            // Fill and corner radius are set only on the layout copy. Where they differ from the
            // master's Message template, MarkDifferences at the end can mark them local.
            msg.Template.CornerRadius = 8;
            l.Placeholders.Add(msg);
            l.Placeholders.Add(CreatePlaceholder(PlaceholderKind.Button, 2, "Continue", 540, 420, 200, 48, "Continue"));
            // Feedback layouts get their TypeKey from the role, while content layouts derive it
            // from the name.
            l.TypeKey = Templates.TemplateLayoutCatalog.FeedbackKey(role);
            l.MatchingName = label;
            m.Layouts.Add(l);
        }
        MarkDifferences(m);
        return m;
    }
}
