using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Builds the slide objects a native question is answered with: every answer field, prompt, choice,
/// area and target becomes its own slide object, filed under a stable slot key of its question.
/// </summary>
public static partial class AnswerObjects
{
    public const double RowHeight = 44, RowGap = 12;
    public const double FontSize = 20;
    private const string Accent = "@accent1";
    private const string Ink = "#1F2937";
    private const double Full = 100;
    private const double DragItemWidth = 220;
    public const char Gap = '\u2007';
    public const double WordFontSize = 18;
    public const double WordHeight = 40;

    /// <summary>Question types the planner generates objects for.</summary>
    public static bool Supports(QuestionType type) => type is
        QuestionType.FillIn or QuestionType.MatchingDragDrop or QuestionType.MatchingDropDown
        or QuestionType.SequenceDragDrop or QuestionType.SequenceDropDown or QuestionType.Numeric
        or QuestionType.Hotspot or QuestionType.WordBank or QuestionType.Likert
        or QuestionType.ShortAnswer or QuestionType.Essay or QuestionType.Ranking;

    /// <summary>The types the learner answers by typing into a text entry field.</summary>
    public static bool IsText(QuestionType type) =>
        type is QuestionType.FillIn or QuestionType.Numeric or QuestionType.ShortAnswer or QuestionType.Essay;

    /// <summary>The types the learner answers by dragging objects onto targets.</summary>
    public static bool IsDrag(QuestionType type) => type is
        QuestionType.MatchingDragDrop or QuestionType.SequenceDragDrop
        or QuestionType.WordBank or QuestionType.Ranking;

    /// <summary>True when the objects are this runtime's to manage: the question asked for them and the
    /// type has a native layout.</summary>
    public static bool IsNative(QuizQuestionObject q) => q.AnswerObjects && Supports(q.QuestionType);

    /// <summary>True when the question's answer objects can be generated on this slide.</summary>
    public static bool CanUse(Slide slide, QuizQuestionObject q)
    {
        // A question with no home for its objects on this slide, or of a type with no layout,
        // cannot use generated objects.
        if (!Supports(q.QuestionType) || !HasHome(slide, q)) return false;
        // A picture laid over the slide, or regions already bound to objects, keep their own areas.
        if (q.QuestionType == QuestionType.Hotspot && (q.Spec?.OverSlide == true
            || (q.Spec?.Regions.Any(r => r.ObjectId != null) ?? false))) return false;
        // A fill-in that already points at an input object keeps that object.
        return q.QuestionType != QuestionType.FillIn || q.InputObjectId == null;
    }

    /// <summary>The objects that belong to this question, in slide order.</summary>
    public static IEnumerable<SlideObject> Owned(Slide slide, QuizQuestionObject q) =>
        slide.AllObjects().Where(o => o.AnswerOf?.QuestionId == q.Id);

    public static SlideObject? Find(Slide slide, QuizQuestionObject q, string role, string? itemId = null, string? scaleId = null) =>
        Owned(slide, q).FirstOrDefault(o => Key.Of(o.AnswerOf) == new Key(role, itemId, scaleId));

    /// <summary>The native question an object answers for, or null.</summary>
    public static QuizQuestionObject? OwnerOf(Slide slide, SlideObject o)
    {
        var part = o.AnswerOf;
        // Only a question that is native answers for the object. Objects pointing at a non-native
        // question get null.
        return part is null ? null : slide.AllObjects().OfType<QuizQuestionObject>()
            .FirstOrDefault(q => q.Id == part.QuestionId && IsNative(q));
    }

    /// <summary>The slots every part of the question occupies, with stable names.</summary>
    public static IReadOnlyList<Key> Keys(QuizQuestionObject q) =>
        Plan(q, 0, 0, 600, 400, null).Select(p => p.Key).ToList();

    /// <summary>The slots the question occupies on this slide; a responsive slide takes them from its
    /// responsive plan, leaving out the frames.</summary>
    public static IReadOnlyList<Key> Keys(Slide slide, QuizQuestionObject q)
    {
        if (slide?.Mode != SlideLayoutMode.Responsive) return Keys(q);
        var n = PlanResponsive(q, null);
        // If the responsive plan comes back null, the fixed-layout keys are used instead, so a
        // responsive slide always yields a key list.
        return n is null ? Keys(q) : n.All().Where(k => !AnswerRoles.IsFrame(k.Key.Role)).Select(k => k.Key).ToList();
    }

    /// <summary>Each owned object's id, keyed by its slot name.</summary>
    public static IReadOnlyDictionary<string, string> PublishMap(Slide slide, QuizQuestionObject q)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        // A question that is not native gets an empty map.
        if (!IsNative(q)) return map;
        // Slots are taken from the slide's own layout mode, so on a responsive slide the frames
        // never appear in the map.
        var slots = Keys(slide, q).ToHashSet();
        foreach (var o in Owned(slide, q))
        {
            var k = Key.Of(o.AnswerOf!);
            // Objects whose key is no longer one of the question's slots are left out. When two
            // objects share a key, TryAdd keeps the first in slide order, so the map has one id
            // per slot.
            if (slots.Contains(k)) map.TryAdd(KeyString(k), o.Id);
        }
        return map;
    }

    /// <summary>How the question is answered, for the editor's plan panel.</summary>
    public static string Note(QuestionType type) => type switch
    {
        _ when IsText(type) => "The learner types the answer in the Text Entry field on the slide",
        QuestionType.MatchingDragDrop => "Each item has a drop target on the slide; the matches are objects the learner drags",
        QuestionType.WordBank => "The sentence is text on the slide; each blank is a drop target in it and the words are objects the learner drags",
        QuestionType.MatchingDropDown => "Each item is a text box with a Drop-down object beside it on the slide",
        QuestionType.SequenceDropDown => "Each position is a number with a Drop-down object on the slide",
        QuestionType.Hotspot => "Each area is a Hotspot object on the slide (over the picture)",
        QuestionType.Likert => "Each rating is a radio button on the slide; the statements and scale labels are text boxes",
        _ => "Each position is a drop target on the slide; the items are objects the learner drags"
    };

    /// <summary>The stable string form of a slot key, for logs and the publish map.</summary>
    public static string KeyString(Key k) => k.ItemId is null ? k.Role
        : k.ScaleId is null ? k.Role + ":" + k.ItemId : $"{k.Role}:{k.ItemId}:{k.ScaleId}";

    /// <summary>
    /// The match options for a question: each pair's answer, then the distractors.
    /// </summary>
    public static IReadOnlyList<(string Id, string Text)> MatchOptions(QuestionSpec s)
    {
        var list = new List<(string, string)>();
        list.AddRange(s.Pairs.Select(p => (p.Id, p.Answer)));
        list.AddRange(s.Distractors.Select(d => (d.Id, d.Text)));
        return list.AsReadOnly();
    }

    /// <summary>
    /// Rotates the list left by one, so a dragged item never starts beside its own target when
    /// there are two or more distinct entries. For example [A, B, C] becomes [B, C, A]. Lists of
    /// zero or one entry come back as a plain copy.
    /// </summary>
    private static List<T> Turned<T>(IReadOnlyList<T> list)
    {
        if (list.Count < 2) return [.. list];
        var turned = new List<T>();
        turned.AddRange(list.Skip(1));
        turned.Add(list[0]);
        return turned;
    }

    /// <summary>Lays out the objects of a question across the area it is given, each under its slot key.</summary>
    private static List<Planned> Plan(QuizQuestionObject q, double x0, double y0, double w, double h, Project? project)
    {
        var list = new List<Planned>();
        // A missing spec is treated as empty, so only the text entry types still produce an
        // object.
        var s = q.Spec ?? new QuestionSpec();
        switch (q.QuestionType)
        {
            case QuestionType.FillIn or QuestionType.ShortAnswer or QuestionType.Essay or QuestionType.Numeric:
                bool essay = q.QuestionType == QuestionType.Essay;
                // An essay takes the full width and 160 of height. Other typed answers are one row
                // high and at most 480 wide.
                double ew = essay ? w : Math.Min(w, 480);
                Add("entry", null, null, x0, y0, ew, essay ? 160 : RowHeight, () => Entry(q.QuestionType));
                break;

            case QuestionType.Hotspot:
            {
                // The picture is fitted into the area and centred across it; each region is placed
                // by its fractions of the picture's box.
                double iw = w, ih = Math.Max(160, h), ix = x0;
                if (s.ImageAssetId is { } assetId && project?.FindAsset(assetId) is { PixelWidth: > 0, PixelHeight: > 0 } a)
                {
                    // Scales the picture to fit inside both the width and the height. For example,
                    // an 800 by 400 picture in a 600 by 400 area gives k = min(0.75, 1) = 0.75, so
                    // it is 600 by 300 and ix = x0. A 400 by 800 picture gives k = 0.5, so it is
                    // 200 by 400 and ix = x0 + 200.
                    double k = Math.Min(w / a.PixelWidth, ih / a.PixelHeight);
                    iw = Math.Round(a.PixelWidth * k);
                    ih = Math.Round(a.PixelHeight * k);
                    ix = x0 + Math.Round((w - iw) / 2);
                }
                string? img = s.ImageAssetId;
                if (img != null)
                    Add("image", null, null, ix, y0, iw, ih, () => new ImageObject { AssetId = img, Name = "Hotspot picture" });
                foreach (var region in s.Regions)
                {
                    // Region fractions are relative to the fitted picture, not the whole area.
                    // Each area is at least RowGap (12) wide and high, so a zero-sized region can
                    // still be hit.
                    Add("area", region.Id, null, ix + region.X * iw, y0 + region.Y * ih,
                        Math.Max(RowGap, region.Width * iw), Math.Max(RowGap, region.Height * ih), () => Area(region));
                }
                break;
            }

            case QuestionType.Likert:
            {
                // Statements take 40% of the width and the scale columns share the rest evenly.
                double labels = Math.Round(w * 0.4);
                // Clamped to 1 so an empty scale does not divide by zero. In that case no scale or
                // cell objects are added, only statements.
                int c = Math.Max(1, s.Scale.Count);
                // For example, w = 600 gives labels = 240, and with three scale choices cell =
                // 120.
                double cell = (w - labels) / c;
                for (int i = 0; i < s.Scale.Count; i++)
                {
                    var sc = s.Scale[i];
                    Add("scale", sc.Id, null, x0 + labels + i * cell, y0, cell, 52, () => Label(sc.Text, "Scale " + sc.Text, TextAlign.Center, 18));
                }
                // Statement rows start below the 52-high scale header plus one gap.
                double y = y0 + 52 + RowGap;
                foreach (var statement in s.Items)
                {
                    Add("statement", statement.Id, null, x0, y, labels - 8, RowHeight, () => Label(statement.Text, "Statement " + statement.Text));
                    for (int i = 0; i < s.Scale.Count; i++)
                    {
                        var sc = s.Scale[i];
                        // The 32-wide radio button is centred in its cell. With cell = 120 it
                        // starts 44 into the cell.
                        Add("cell", statement.Id, sc.Id, x0 + labels + i * cell + (cell - 32) / 2, y, 32, RowHeight, () => Cell(statement, sc, s));
                    }
                    y += RowHeight + RowGap;
                }
                break;
            }

            case QuestionType.MatchingDropDown:
            {
                // Kept in quiz order, with each prompt sitting opposite its own dropdown.
                double promptW = Math.Round(w * 0.5);
                double mdy = y0;
                foreach (var pair in s.Pairs)
                {
                    Add("matchPrompt", pair.Id, null, x0, mdy, promptW - 8, RowHeight, () => Label(pair.Prompt, "Prompt: " + pair.Prompt));
                    Add("matchChoice", pair.Id, null, x0 + promptW + 8, mdy, w - promptW - 8, RowHeight,
                        () => Dropdown(MatchOptions(s).Select(o => o.Text), "Choice for " + pair.Prompt));
                    mdy += RowHeight + RowGap;
                }
                break;
            }

            case QuestionType.MatchingDragDrop:
            {
                // Each prompt beside its own target, in quiz order. The matches sit to the right in a
                // rotated order, so they must be dragged.
                double wide = Math.Round(w * 0.3);
                double mdy = y0;
                foreach (var pair in s.Pairs)
                {
                    Add("matchPrompt", pair.Id, null, x0, mdy, wide, RowHeight, () => Label(pair.Prompt, "Prompt: " + pair.Prompt));
                    Add("matchTarget", pair.Id, null, x0 + wide + 16, mdy, wide, RowHeight, () => Target("Target for " + pair.Prompt));
                    mdy += RowHeight + RowGap;
                }
                double oy = y0;
                // Every option, distractors included, is a dragged object.
                foreach (var (id, text) in Turned(MatchOptions(s)))
                {
                    string otext = text;
                    Add("matchItem", id, null, x0 + w - wide, oy, wide, RowHeight, () => DragItem(otext, "Match: " + otext));
                    oy += RowHeight + RowGap;
                }
                break;
            }

            case QuestionType.SequenceDropDown:
            {
                double ny = y0;
                for (int i = 0; i < s.Items.Count; i++)
                {
                    int number = i + 1;
                    Add("seqNumber", s.Items[i].Id, null, x0, ny, 48, RowHeight, () => Label($"{number}.", "Position " + number, TextAlign.Right));
                    Add("seqChoice", s.Items[i].Id, null, x0 + 60, ny, Math.Min(w - 60, 480), RowHeight,
                        () => Dropdown(s.Items.Select(c => c.Text), "Position for " + number));
                    ny += RowHeight + RowGap;
                }
                break;
            }

            case QuestionType.SequenceDragDrop:
            case QuestionType.Ranking:
            {
                // Numbered target slots on the left; the items sit to the right in a rotated order.
                double width = Math.Round((w - 60) * 0.47);
                double ty = y0;
                for (int i = 0; i < s.Items.Count; i++)
                {
                    int number = i + 1;
                    Add("seqNumber", s.Items[i].Id, null, x0, ty, 48, RowHeight, () => Label($"{number}.", "Position " + number, TextAlign.Right, FontSize));
                    Add("seqSlot", s.Items[i].Id, null, x0 + 60, ty, width, RowHeight, () => Target("Position " + number + " target"));
                    ty += RowHeight + RowGap;
                }
                double iy = y0;
                foreach (var choice in Turned(s.Items))
                {
                    Add("seqItem", choice.Id, null, x0 + w - width, iy, width, RowHeight, () => DragItem(choice.Text, "Item: " + choice.Text));
                    iy += RowHeight + RowGap;
                }
                break;
            }

            case QuestionType.WordBank:
                PlanWordBank(s, x0, y0, w, project, Add);
                break;
        }
        return list;

        void Add(string role, string? itemId, string? scaleId, double x, double y, double width, double height, Func<SlideObject> make)
        {
            // make runs at once, and the planned geometry then overwrites any position or size the
            // factory set.
            var o = make();
            o.X = x;
            o.Y = y;
            o.Width = width;
            o.Height = height;
            list.Add(new Planned(new Key(role, itemId, scaleId), o));
        }
    }

    /// <summary>The text entry field a typed answer goes in.</summary>
    static TextEntryObject Entry(QuestionType type) => new()
    {
        Name = "Answer field",
        Multiline = type == QuestionType.Essay,
        Placeholder = type == QuestionType.Numeric ? "Enter a number" : "Type your answer",
        Fill = "#FFFFFF",
        Stroke = "#94A3B8",
        StrokeWidth = 1,
        CornerRadius = 6,
        States = { Look("Hover", null, Accent), Look("Disabled", null, null, .6) }
    };

    static HotspotObject Area(HotspotRegion r) => new()
    {
        Name = string.IsNullOrWhiteSpace(r.Label) ? "Hotspot area" : r.Label,
        Shape = r.Shape == HotspotShape.Ellipse ? ShapeKind.Ellipse : ShapeKind.Rectangle,
        Polygon = r.Polygon
    };

    static TextBoxObject Label(string text, string name, TextAlign align = TextAlign.Left, double size = FontSize) => new()
    {
        Name = name,
        Text = RichText.FromPlain(text, size, align: align, color: Ink)
    };

    /// <summary>
    /// One cell of a Likert grid: a radio button in the statement's group whose value is the scale
    /// choice, with the scale's text as its accessible name.
    /// </summary>
    static RadioButtonObject Cell(QuizChoice statement, QuizChoice scale, QuestionSpec s)
    {
        var button = new RadioButtonObject
        {
            Name = $"Statement {s.Items.IndexOf(statement) + 1} · {scale.Text}",
            GroupName = statement.Id,
            Value = scale.Id,
            Text = RichText.FromPlain(string.Empty, 22)
        };
        button.Accessibility.AltText = scale.Text;
        foreach (var look in ChoiceObjects.DefaultStates()) button.States.Add(look);
        return button;
    }

    /// <summary>A dropdown listing the given items.</summary>
    static DropdownObject Dropdown(IEnumerable<string> items, string name) => new()
    {
        Name = name,
        Items = items.ToList(),
        Placeholder = "Select…",
        FontSize = WordFontSize,
        Fill = "#FFFFFF",
        Stroke = "#94A3B8",
        StrokeWidth = 1,
        CornerRadius = 6,
        States = { Look("Hover", null, Accent), Look("Disabled", null, null, .6) }
    };

    /// <summary>A drop target: a dashed, empty box that the learner's object is dragged onto.</summary>
    static ShapeObject Target(string name) => new()
    {
        Name = name,
        Fill = "#F8FAFC",
        Stroke = "#94A3B8",
        StrokeWidth = 2,
        StrokeDash = StrokeDash.Dash,
        CornerRadius = 8,
        States = { Look("DragOver", "#EEF2FF", Accent) }
    };

    /// <summary>
    /// A dragged object carrying its text, with hover and correct / incorrect drop looks.
    /// </summary>
    static ShapeObject DragItem(string text, string name) => new()
    {
        Name = name,
        Fill = "#EEF2FF",
        Stroke = "#6366F1",
        StrokeWidth = 1,
        CornerRadius = 8,
        Text = RichText.FromPlain(text, WordFontSize, align: TextAlign.Center, color: Ink, verticalAlign: VerticalTextAlign.Middle),
        States = { Look("Hover", null, Accent), Look("DropCorrect", "#DCFCE7", "#16A34A"), Look("DropIncorrect", "#FEE2E2", "#DC2626") }
    };

    static ObjectState Look(string name, string? fill = null, string? stroke = null, double? opacity = null)
    {
        var look = new ObjectState { Name = name };
        // Only the given properties are set, so the state changes just those and leaves the rest
        // of the object's look as it is.
        if (fill is not null) look.Props.Fill = fill;
        if (stroke is not null) look.Props.Stroke = stroke;
        if (opacity.HasValue) look.Props.Opacity = opacity;
        return look;
    }

    /// <summary>The place the answer objects go: inside the question's box, below its prompt unless the
    /// prompt lives in its own box.</summary>
    static (double X, double Y, double W, double H) AnswerArea(QuizQuestionObject q)
    {
        // The answer area is inset by RowGap on each side and is never narrower than 240, even in
        // a narrow question box.
        double x = q.X + RowGap, w = Math.Max(240, q.Width - RowGap * 2), y = q.Y + RowGap;
        // A prompt kept in its own box takes no space here, and neither does an empty prompt.
        if (q.PromptBoxId is null && q.Prompt.Length > 0)
            y += ChoiceObjects.RowHeight(q.Prompt, w) + RowGap;
        // Leaves WordHeight + 16 free at the bottom and never goes below 160 high. For example, a
        // box at Y = 0 with height 400 and a prompt-free area starting at y = 12 gives h = 400 −
        // 12 − 40 − 16 = 332.
        double h = Math.Max(160, q.Y + q.Height - y - WordHeight - 16);
        return (x, y, w, h);
    }
}
