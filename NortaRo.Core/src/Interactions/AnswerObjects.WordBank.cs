using System.Globalization;
using System.Text;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Slide objects that make up the answer parts of a native interaction.
/// </summary>
public static partial class AnswerObjects
{
    // ---- Word bank layout ---------------------------------------------
    //
    // One sentence with a blank box over each of its gaps, and a row of
    // word tiles to drag into them.

    /// <summary>Indexes of the blanks that accept the given word.</summary>
    public static IReadOnlyList<int> BlanksFor(QuestionSpec s, string word)
    {
        // A null word is treated as empty, and surrounding spaces never count against a match.
        var cmp = s.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var w = (word ?? string.Empty).Trim();
        // The index counts blanks only, so literal text parts do not shift it; this is the slot
        // position used as the answer key.
        return [.. InteractionScoring.ParseTemplate(s.Template)
            .Where(p => p.IsBlank)
            .Select((b, i) => (b, i))
            .Where(t => t.b.Alternatives.Any(a => string.Equals(a, w, cmp)))
            .Select(t => t.i)];
    }

    /// <summary>
    /// Turns a tile-to-slot placement into a slot-to-word answer. Keys are
    /// slot positions ("0", "1").
    /// </summary>
    public static Dictionary<string, string> WordBankAnswer(
        QuestionSpec s, IReadOnlyDictionary<string, string> placement)
    {
        // ToDictionary throws if two word items share an ItemId.
        var byTile = WordItems(s).ToDictionary(w => w.ItemId, w => w.Word, StringComparer.Ordinal);
        var o = new Dictionary<string, string>(StringComparer.Ordinal);

        // Tiles are visited in ordinal key order, so when two tiles name the same slot, the later
        // tile always wins, whatever the input dictionary's order.
        foreach (var (tile, slot) in placement
            .OrderBy(kv => kv.Key, StringComparer.Ordinal))
        {
            // Unknown tiles and tiles with no slot are dropped, so an unplaced tile leaves its
            // slot unanswered.
            if (byTile.TryGetValue(tile, out var word) && !string.IsNullOrEmpty(slot))
            {
                o[slot] = word;
            }
        }
        return o;
    }

    /// <summary>
    /// The reverse of <see cref="WordBankAnswer"/>: each answered slot takes
    /// the first unused tile carrying its word, and an unanswered slot stays
    /// empty.
    /// </summary>
    public static Dictionary<string, string> WordBankPlacement(
        QuestionSpec s, IReadOnlyDictionary<string, string> answer)
    {
        var items = WordItems(s);
        var used = new HashSet<string>(StringComparer.Ordinal);
        var o = new Dictionary<string, string>(StringComparer.Ordinal);
        // Only slots "0" to blanks-1 are read, so any other answer key is ignored.
        var blanks = InteractionScoring.ParseTemplate(s.Template).Count(p => p.IsBlank);
        for (var i = 0; i < blanks; i++)
        {
            var slot = i.ToString(CultureInfo.InvariantCulture);
            if (!answer.TryGetValue(slot, out var word) || string.IsNullOrEmpty(word))
            {
                continue;
            }
            // Tiles are tried in WordItems order, and a tile is used once. With two blanks
            // answered "cat" and two "cat" tiles, each blank gets its own tile. With only one such
            // tile, the second blank stays unplaced.
            foreach (var (tile, tileWord) in items)
            {
                // The match is exact ordinal, whatever CaseSensitive says, because the answer
                // holds tile words.
                if (!used.Contains(tile) && tileWord == word)
                {
                    used.Add(tile);
                    o[tile] = slot;
                    break;
                }
            }
        }
        return o;
    }

    private static Insets SentencePadding => new RichText().Padding;

    /// <summary>
    /// Fixed layout of a word bank: the sentence, a blank over each gap, and
    /// the word tiles below.
    /// </summary>
    private static void PlanWordBank(
        QuestionSpec s, double x0, double y0, double w, Project project,
        Action<string, string?, string?, double, double, double, double,
               Func<SlideObject>> add)
    {
        var flow = Flow(project);
        var text = SentenceText(s);
        var pad = SentencePadding;
        // Floors the wrap width at WordHeight so a narrow or negative width never reaches the text
        // flow.
        var textW = Math.Max(WordHeight, w - pad.Left - pad.Right);
        var sentenceH = Math.Ceiling(flow.TextHeight(text, FontSize, textW) + pad.Top + pad.Bottom);

        add("wbSentence", null, null, x0, y0, w, sentenceH, () => Sentence(text));

        // One blank box over each gap in the laid-out sentence.
        var boxes = flow.RunBoxes(text, FontSize, textW, GapRuns(text));
        for (var i = 0; i < boxes.Count; i++)
        {
            // Gap boxes are relative to the text area, so the sentence origin and padding are
            // added back here.
            var b = BlankBox(boxes[i], x0, y0, pad);
            var n = i + 1;
            add("wbBlank", i.ToString(CultureInfo.InvariantCulture), null,
                b.X, b.Y, b.W, b.H, () => Target("Blank " + n));
        }

        // Word tiles below the sentence, wrapping to a new row when full.
        var tiles = WordItems(s);
        // Capped at the row width so one long word cannot overflow the layout.
        var tileW = Math.Min(TileWidth(s, flow), w);
        double tx = x0, ty = y0 + sentenceH + 24;
        foreach (var (tile, word) in Turned(tiles))
        {
            // tx > x0 keeps at least one tile on each row. The 0.5 allows for rounding, so a tile
            // ending exactly at the edge stays on the row.
            if (tx > x0 && tx + tileW > x0 + w + 0.5)
            {
                tx = x0;
                ty += WordHeight + 12;
            }
            add("wbWord", tile, null, tx, ty, tileW, WordHeight,
                () => DragItem(word, "Word: " + word));
            // The offset moves by the same tile width each time, because every tile has that
            // width.
            tx += tileW + RowGap;
        }
    }

    /// <summary>
    /// A gap's box on the slide, widened by 2 points on each side and rounded
    /// to whole points.
    /// </summary>
    private static (double X, double Y, double W, double H) BlankBox(
        ValueTuple<double, double, double, double> gap, double x0, double y0, Insets pad) =>
        (Math.Round(x0 + pad.Left + gap.Item1 - 2), Math.Round(y0 + pad.Top + gap.Item2),
         Math.Round(gap.Item3 + 4), Math.Round(gap.Item4));

    /// <summary>
    /// The sentence text box. No default Fill is set.
    /// </summary>
    private static TextBoxObject Sentence(string text) => new()
    {
        Name = "Sentence",
        Text = RichText.FromPlain(text, FontSize, false, Ink),
    };

    /// <summary>
    /// Moves the placed blanks back over the sentence's gaps and grows the
    /// sentence to fit its text, as one undoable command.
    /// </summary>
    private static void Reflow(
        QuizQuestionObject q, Dictionary<Key, SlideObject> byKey,
        List<IModelCommand> cmds, Project project)
    {
        var s = q.Spec;
        if (s is null || !byKey.TryGetValue(new Key("wbSentence", null, null), out var sentence))
        {
            return;
        }
        var text = SentenceText(s);
        // The font size is taken from the first run of the placed sentence, so an operator's font
        // change reflows the blanks. An empty sentence falls back to FontSize.
        var fontSize = sentence.Text?.Paragraphs.SelectMany(p => p.Runs).FirstOrDefault()?.FontSize
            ?? FontSize;
        var pad = sentence.Text?.Padding ?? SentencePadding;
        var flow = Flow(project);
        var textW = Math.Max(WordHeight, sentence.Width - pad.Left - pad.Right);
        var height = Math.Ceiling(flow.TextHeight(text, fontSize, textW) + pad.Top + pad.Bottom);
        var moves = new List<ValueTuple<SlideObject, (double X, double Y, double W, double H),
            (double X, double Y, double W, double H)>>();

        // Grow, never shrink: the height may be the operator's own.
        if (height > sentence.Height + 0.5)
        {
            // Old and new bounds are both stored, so undo restores exactly what was there.
            moves.Add((sentence,
                (sentence.X, sentence.Y, sentence.Width, sentence.Height),
                (sentence.X, sentence.Y, sentence.Width, height)));
        }
        var boxes = flow.RunBoxes(text, fontSize, textW, GapRuns(text));
        for (var i = 0; i < boxes.Count; i++)
        {
            // A blank the operator deleted is not recreated here; it is just skipped.
            if (!byKey.TryGetValue(new Key("wbBlank", i.ToString(CultureInfo.InvariantCulture), null), out var box))
            {
                continue;
            }
            // Integers: this pass otherwise walks a blank half a point every
            // design-time reload for as long as the two rounding paths differ.
            var b = BlankBox(boxes[i], sentence.X, sentence.Y, pad);
            var cur = (box.X, box.Y, box.Width, box.Height);
            // The 0.5 tolerance, together with the whole-point boxes, keeps a blank that is
            // already in place from being moved again.
            if (Math.Abs(cur.X - b.X) > 0.5 || Math.Abs(cur.Y - b.Y) > 0.5
                || Math.Abs(cur.Width - b.W) > 0.5 || Math.Abs(cur.Height - b.H) > 0.5)
            {
                moves.Add((box, cur, b));
            }
        }

        // No command is queued when nothing moved, so a reload adds no empty undo step.
        if (moves.Count == 0)
        {
            return;
        }
        cmds.Add(new DelegateCommand("Place blanks",
            () => { foreach (var (o, _, now) in moves) { o.X = now.X; o.Y = now.Y; o.Width = now.W; o.Height = now.H; } },
            () => { foreach (var (o, was, _) in moves) { o.X = was.X; o.Y = was.Y; o.Width = was.W; o.Height = was.H; } }));
    }

    /// <summary>
    /// <c>true</c> when the placed sentence no longer has as many gaps as the
    /// template has blanks. <c>false</c> when the question is not a native
    /// word bank or no sentence with text is placed.
    /// </summary>
    public static bool SentenceLostBlanks(Slide slide, QuizQuestionObject q)
    {
        if (!IsNative(q) || q.QuestionType != QuestionType.WordBank
            || q.Spec is not { } s
            || Find(slide, q, "wbSentence", null, null) is not { Text: { } rt })
        {
            return false;
        }
        // The placed text is compared, not the template, so editing the sentence box away from the
        // template's gap count is caught here.
        return GapRuns(rt.PlainText).Count != InteractionScoring.ParseTemplate(s.Template).Count(p => p.IsBlank);
    }

    /// <summary>
    /// Up to five descriptions of the parts (<see cref="Keys"/>) not yet placed
    /// on the slide; none for a question that is not native.
    /// </summary>
    public static IReadOnlyList<string> MissingParts(Slide slide, QuizQuestionObject q)
    {
        if (!IsNative(q))
        {
            return [];
        }
        // The lookup is by full Key, so the role, item and scale must all match for a part to
        // count as placed.
        var have = Owned(slide, q).Select(o => Key.Of(o.AnswerOf)).ToHashSet();
        // Distinct comes after lowercasing, so several missing parts of one role are listed once.
        return [.. Keys(slide, q).Where(k => !have.Contains(k))
            .Select(k => AnswerRoles.Describe(k.Role).ToLowerInvariant()).Distinct().Take(5)];
    }

    // ---- Word bank, responsive layout ----------------------------------

    private static double TileWidth(QuestionSpec s, ISentenceFlow flow) =>
        Math.Ceiling(Math.Max(80,
            WordItems(s).Select(x => flow.TextWidth(x.Word, WordFontSize)).DefaultIfEmpty(0).Max())
            + 32); // click padding

    /// <summary>
    /// The template's non-empty literal text runs, trimmed, keyed by the
    /// index of the blank they precede.
    /// </summary>
    public static IReadOnlyList<(string ItemId, string Text)> Pieces(QuestionSpec s)
    {
        var o = new List<(string ItemId, string Text)>();
        foreach (var (idx, raw) in LiteralRuns(s.Template))
        {
            // Runs that are empty or only whitespace get no piece. The piece indexes can therefore
            // skip numbers, and PieceText returns null for those.
            var t = raw.Trim();
            if (t.Length > 0)
            {
                o.Add((idx.ToString(CultureInfo.InvariantCulture), t));
            }
        }
        return o;
    }

    /// <summary>
    /// The template's literal text runs by the blank they precede; the last
    /// run follows the last blank.
    /// </summary>
    private static List<(int Run, string Text)> LiteralRuns(string template)
    {
        // This always returns blanks + 1 runs, empty ones included. Run n is the text before blank
        // n, and the last run is the text after the last blank.
        var o = new List<(int, string)>();
        var n = 0;
        var run = new StringBuilder();
        foreach (var (blank, part) in Tokens(template))
        {
            if (blank)
            {
                o.Add((n, run.ToString()));
                run.Clear();
                n++;
            }
            else
            {
                run.Append(part);
            }
        }
        o.Add((n, run.ToString()));
        return o;
    }

    private static string? PieceText(QuestionSpec s, string item) =>
        Pieces(s).FirstOrDefault(p => p.ItemId == item).Text;

    private static bool WritePiece(QuestionSpec s, string item, string text)
    {
        // NumberStyles.None rejects signs and spaces in the item. Text holding "[[" or "]]" is
        // refused outright.
        if (!int.TryParse(item, NumberStyles.None, CultureInfo.InvariantCulture, out var idx)
            || text.Contains("[[", StringComparison.Ordinal)
            || text.Contains("]]", StringComparison.Ordinal))
        {
            return false;
        }
        var sb = new StringBuilder();
        var blanks = 0;
        var done = false;
        var pending = new StringBuilder();
        void Flush()
        {
            var seg = pending.ToString();
            pending.Clear();
            // Only the non-blank run at the index is replaced. An empty or all-space run there is
            // not, and the call returns false, matching Pieces, which gives such runs no piece.
            if (blanks == idx && !done && seg.Trim().Length > 0)
            {
                // The run's own leading and trailing whitespace is kept, so the spacing against
                // the neighbouring blanks is unchanged.
                var head = seg[..^seg.TrimStart().Length];
                var tail = seg[seg.TrimEnd().Length..];
                sb.Append(head).Append(text.Trim()).Append(tail);
                done = true;
                return;
            }
            sb.Append(seg);
        }
        foreach (var (blank, part) in Tokens(s.Template))
        {
            if (blank)
            {
                Flush();
                sb.Append(part);
                blanks++;
            }
            else
            {
                pending.Append(part);
            }
        }
        // The run after the last blank is flushed here, since no blank follows it.
        Flush();
        // The template is left untouched unless a replacement was made.
        if (done)
        {
            s.Template = sb.ToString();
        }
        return done;
    }

    /// <summary>
    /// The width one piece wants, rounded up so valid text never clips.
    /// </summary>
    private static double PieceWidth(string text, double fontSize, Insets pad, ISentenceFlow flow) =>
        Math.Ceiling(flow.TextWidth(text, fontSize) + pad.Left + pad.Right + 6); // text-box caret slack

    /// <summary>
    /// Responsive layout of a word bank: a wrapping line of sentence pieces
    /// and blanks, and a wrapping pool of word tiles.
    /// </summary>
    private static List<RNode> PlanWordBankResponsive(QuestionSpec s, Project project)
    {
        var flow = Flow(project);
        var tw = TileWidth(s, flow);
        var pad = SentencePadding;
        var pieces = Pieces(s).ToDictionary(p => p.ItemId, p => p.Text, StringComparer.Ordinal);
        var blanks1 = InteractionScoring.ParseTemplate(s.Template).Count(p => p.IsBlank);
        var line = new List<RNode>();
        // The loop runs to blanks1 inclusive so the piece after the last blank is laid out; the i
        // < blanks1 check below stops an extra blank.
        for (var i = 0; i <= blanks1; i++)
        {
            var item = i.ToString(CultureInfo.InvariantCulture);
            if (pieces.TryGetValue(item, out var cur))
            {
                // A per-iteration copy for the factory closure.
                var cur2 = cur;
                var n = i + 1;
                line.Add(new RNode(new Key("wbPiece", item, null), () => Label(cur2, "Sentence " + n, TextAlign.Left, FontSize),
                    Sz(SizeMode.Percent, Full, SizeMode.Hug, WordHeight, WordHeight, PieceWidth(cur, FontSize, pad, flow))));
            }
            if (i < blanks1)
            {
                var n = i + 1;
                line.Add(new RNode(new Key("wbBlank", item, null),
                    () => Target("Blank " + n), Sz(SizeMode.Fixed, tw, SizeMode.Fixed, WordHeight)));
            }
        }

        // Every authored word gets a tile in the pool.
        var pool = Turned(WordItems(s))
            .Select(w => { var word = w.Word; return new RNode(new Key("wbWord", w.ItemId, null),
                () => DragItem(word, "Word: " + word), Sz(SizeMode.Fixed, tw, SizeMode.Fixed, WordHeight)); })
            .ToList();

        return
        [
            new RNode(new Key("wbLine", null, null), () => Frame("Sentence", LayoutDirection.Row, 6, AlignItems.Center, JustifyContent.Start, WrapMode.Wrap), Keep, line),
            new RNode(new Key("aoPool", null, null), () => Frame("Words to drag", LayoutDirection.Row, RowGap, AlignItems.Stretch, JustifyContent.Start, WrapMode.Wrap), Keep, pool),
        ];
    }

    private static void FitWordBankResponsive(
        QuizQuestionObject q, Dictionary<Key, SlideObject> byKey,
        List<IModelCommand> cmds, Project project)
    {
        if (q.Spec is not { } s)
        {
            return;
        }
        var flow = Flow(project);
        var tw = TileWidth(s, flow);
        foreach (var (key, o) in byKey)
        {
            if (key.Role == "wbPiece" && PieceText(s, key.ItemId) is { } cur)
            {
                // The wanted cap uses the placed piece's own font and padding, so it follows
                // operator changes just like Reflow does.
                var wantCap = PieceWidth(cur, o.Text?.Paragraphs.SelectMany(p => p.Runs).FirstOrDefault()?.FontSize ?? FontSize,
                    o.Text?.Padding ?? SentencePadding, flow);
                // Only percent-width pieces have a MaxWidth cap to fit; other modes are left as
                // the operator set them.
                if (o.WidthMode == SizeMode.Percent && Math.Abs(o.MaxWidth - wantCap) > 0.5)
                {
                    cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.MaxWidth), wantCap, "Fit sentence text"));
                }
                continue;
            }
            // Only fixed-width blanks are resized to the tile width, so a blank the operator
            // switched to another width mode is left alone.
            if (key.Role != "wbBlank" || o.WidthMode != SizeMode.Fixed || Math.Abs(o.Width - tw) <= 0.5)
            {
                continue;
            }
            cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.Width), tw, "Fit blank"));
        }
    }

    /// <summary>Sizing that leaves an object as it is.</summary>
    private static readonly Action<SlideObject> Keep = _ => { };

    private static RNode Item(string role, string? item, string? scale,
        Func<SlideObject> make, Action<SlideObject> size) =>
        new(new Key(role, item, scale), make, size, null);

    private static RNode Dock(string role, string? item, string? scale,
        Func<SlideObject> make, List<RNode> children) =>
        new(new Key(role, item, scale), make, Keep, children);

    public readonly partial record struct Key(string Role, string? ItemId, string? ScaleId)
    {
        public static Key Of(AnswerPart p) => new(p.Role, p.ItemId, p.ScaleId);
    }
}
