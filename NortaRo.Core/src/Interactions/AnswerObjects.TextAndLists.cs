/*
 * Builds undoable commands that bring a quiz question's answer objects on the slide into line with
 * its spec, and carries edits back the other way. RowOrder and Sync read a map from Key to slide
 * object and append to a shared command list, so nothing changes until those commands run. TextFor
 * and WriteText map the same roles in opposite directions; seqNumber is only read, never written
 * back. RefreshLists changes drop-downs directly rather than through commands. For deletions,
 * PartsOf collects the parts of the objects being deleted, Refers says whether any of them removes
 * real content, and Forget yields the commands that drop those items and the objects still tied to
 * them.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// The question's objects. A question defines its fields, options and points once,
/// and its slide objects show them.
/// </summary>
public static partial class AnswerObjects
{
    /// <summary>
    /// Moves each row's objects so that rows sit top to bottom in spec order, reusing the rows'
    /// current positions. Nothing happens when the question type has no row roles, any row lacks
    /// its anchor object, or there are fewer than two rows.
    /// </summary>
    static void RowOrder(QuizQuestionObject q, Dictionary<Key, SlideObject> byKey, List<IModelCommand> cmds)
    {
        if (RowRoles(q.QuestionType) is not { } rr) return;
        var rows = RowIds(q).Select(id => byKey.TryGetValue(new Key(rr.Item1, id, null), out var a) ? a : null).ToList();
        if (rows.Any(a => a is null) || rows.Count < 2) return;
        // The available slots are the anchors' positions sorted by Y, then by X; row i in spec
        // order takes slot i. Example: A at (0,100) and B at (0,0) give slots (0,0),(0,100), so A
        // moves by dy -100 and B by +100.
        var spots = rows.Select(a => (a!.X, a.Y)).OrderBy(p => p.Y).ThenBy(p => p.X).ToList();
        var moves = new List<(SlideObject Owner, double Dx, double Dy)>();
        for (var i = 0; i < RowIds(q).Count; i++)
        {
            var (dx, dy) = (spots[i].X - (double)rows[i]!.X, spots[i].Y - (double)rows[i]!.Y);
            // Shifts under half a unit on both axes count as already in place, so rows that are
            // already ordered produce no command.
            if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5) continue;
            // Every object of the row whose role is in the companion set gets the anchor's delta,
            // so a row's parts move together.
            foreach (var (k, o) in byKey)
                if (k.ItemId == RowIds(q)[i] && rr.Item2.Contains(k.Role))
                    moves.Add((o, dx, dy));
        }
        if (moves.Count == 0) return;
        // The deltas are stored rather than target positions, so undo subtracts exactly what redo
        // added.
        cmds.Add(new DelegateCommand("Put rows in order",
            () => { foreach (var (o, dx, dy) in moves) { o.X += dx; o.Y += dy; } },
            () => { foreach (var (o, dx, dy) in moves) { o.X -= dx; o.Y -= dy; } }));
    }

    /// <summary>
    /// Compares every keyed object with what the spec says it should hold and adds a command only
    /// for real differences, so a second run with no changes adds nothing.
    /// </summary>
    static void Sync(QuizQuestionObject q, Dictionary<Key, SlideObject> byKey, List<IModelCommand> cmds)
    {
        var s = q.Spec ?? new QuestionSpec();
        foreach (var (k, o) in byKey)
        {
            // A null from TextFor means the role takes no text from the spec, and the object's
            // text is left alone. Only the plain text is replaced through WithPlainText.
            if (TextFor(q, k) is { } t && o.Text is { } rt && rt.PlainText != t)
                cmds.Add(SetText(o, rt.WithPlainText(t)));

            switch (o)
            {
                case DropdownObject dd:
                {
                    if (k.Role == "matchChoice")
                        SetItems(dd, MatchOptions(s).Select(x => x.Text).ToList(), cmds);
                    else if (k.Role == "seqChoice")
                        SetItems(dd, s.Items.Select(x => x.Text).ToList(), cmds);
                    break;
                }
                case RadioButtonObject rb:
                {
                    if (k.Role != "cell") break;
                    // A cell's group comes from its row's item id, and the group is left as it is
                    // when that id is null. Its value comes from the scale point id, which cells
                    // are expected to carry.
                    if (rb.GroupName != k.ItemId && k.ItemId is string group)
                        cmds.Add(SetPropertyCommand.Create(rb, nameof(RadioButtonObject.GroupName), group, "Link answer object"));
                    if (rb.Value != k.ScaleId)
                        cmds.Add(SetPropertyCommand.Create(rb, nameof(RadioButtonObject.Value), k.ScaleId!, "Link answer object"));
                    break;
                }
                case ImageObject img:
                {
                    if (k.Role == "image" && s.ImageAssetId is string asset && img.AssetId != asset)
                        cmds.Add(SetPropertyCommand.Create(img, nameof(ImageObject.AssetId), asset, "Change hotspot picture"));
                    break;
                }
                case TextEntryObject when k.Role == "entry":
                    // The link is stored on the question rather than on the object, so the entry
                    // field is found through the question's InputObjectId.
                    if (q.InputObjectId != o.Id)
                        cmds.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.InputObjectId), o.Id, "Link answer field"));
                    break;
                case HotspotObject when k.Role == "area":
                    // An area with no region of the same id in the spec is not linked.
                    if (s.Regions.FirstOrDefault(r => r.Id == k.ItemId) is { } region && region.ObjectId != o.Id)
                        cmds.Add(SetPropertyCommand.Create(region, nameof(HotspotRegion.ObjectId), o.Id, "Link hotspot area"));
                    break;
            }
        }
    }

    static void SetItems(DropdownObject dd, List<string> items, List<IModelCommand> cmds)
    {
        // Blank entries are dropped and the rest are trimmed before comparing, so whitespace-only
        // edits to options do not rewrite the list.
        var clean = items.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
        if (dd.Items.SequenceEqual(clean)) return;
        // The whole list is swapped, and undo restores the list object that was there before.
        var before = dd.Items;
        cmds.Add(new DelegateCommand("Update drop-down list", () => dd.Items = clean, () => dd.Items = before));
    }

    static IModelCommand SetText(SlideObject o, RichText after)
    {
        var before = o.Text;
        return new DelegateCommand("Update answer text", () => o.Text = after, () => o.Text = before);
    }

    /// <summary>
    /// Returns the text an object with this key should show, or null when there is no spec, the
    /// item is not found, or the role takes no text.
    /// </summary>
    public static string? TextFor(QuizQuestionObject q, Key k)
    {
        if (q.Spec is not { } s) return null;
        // matchItem tries pairs first, then distractors. For seqNumber, FirstOrDefault on a tuple
        // gives (null, 0) on a miss, hence the x-not-null check; a hit at index 2 gives "3.".
        // wbPiece falls back to an empty string instead of null.
        return k.Role switch
        {
            "statement" => s.Items.FirstOrDefault(i => i.Id == k.ItemId)?.Text,
            "scale" => s.Scale.FirstOrDefault(i => i.Id == k.ItemId)?.Text,
            "matchPrompt" => s.Pairs.FirstOrDefault(p => p.Id == k.ItemId)?.Prompt,
            "matchItem" => s.Pairs.FirstOrDefault(p => p.Id == k.ItemId)?.Answer
                ?? s.Distractors.FirstOrDefault(d => d.Id == k.ItemId)?.Text,
            "seqItem" => s.Items.FirstOrDefault(i => i.Id == k.ItemId)?.Text,
            "seqNumber" => s.Items.Select((x, i) => (x, i)).FirstOrDefault(t => t.x.Id == k.ItemId) is { x: not null } hit
                ? $"{hit.i + 1}." : null,
            "wbSentence" => SentenceText(s),
            "wbWord" => WordText(s, k.ItemId!),
            "wbPiece" => PieceText(s, k.ItemId!) ?? "",
            _ => null
        };
    }

    /// <summary>Put an edited object's text back on the question.</summary>
    public static bool WriteText(QuizQuestionObject q, Key k, string text)
    {
        // Returns true only when a spec item was found and updated. Unknown roles, missing items
        // and seqNumber give false.
        if (q.Spec is not { } s) return false;
        switch (k.Role)
        {
            // The item guard applies to both statement and seqItem, since both live in Items.
            case "statement" or "seqItem" when s.Items.FirstOrDefault(i => i.Id == k.ItemId) is { } it:
                it.Text = text; return true;
            case "scale" when s.Scale.FirstOrDefault(i => i.Id == k.ItemId) is { } sc:
                sc.Text = text; return true;
            case "matchPrompt" when s.Pairs.FirstOrDefault(p => p.Id == k.ItemId) is { } pr:
                pr.Prompt = text; return true;
            // Uses the same lookup order as TextFor, so an id found in Pairs never reaches
            // Distractors.
            case "matchItem":
                if (s.Pairs.FirstOrDefault(p => p.Id == k.ItemId) is { } pair) { pair.Answer = text; return true; }
                if (s.Distractors.FirstOrDefault(d => d.Id == k.ItemId) is { } d) { d.Text = text; return true; }
                break;
            case "wbSentence": return WriteSentence(s, text);
            case "wbPiece": return WritePiece(s, k.ItemId!, text);
            case "wbWord": return WriteWord(s, k.ItemId!, text);
        }
        return false;
    }

    /// <summary>
    /// Refresh the item lists of any option drop-downs after the answer options changed.
    /// No-op when nothing changed. Returns whether it did.
    /// </summary>
    public static bool RefreshLists(Slide slide, QuizQuestionObject q)
    {
        if (!IsNative(q) || q.Spec is not { } s) return false;
        var changed = false;
        foreach (var dd in Owned(slide, q).OfType<DropdownObject>())
        {
            // Only matchChoice and seqChoice drop-downs take a list; others are skipped.
            var items = dd.AnswerOf!.Role switch
            {
                "matchChoice" => MatchOptions(s).Select(x => x.Text).ToList(),
                "seqChoice" => s.Items.Select(x => x.Text).ToList(),
                _ => null
            };
            if (items is null) continue;
            // Cleaning matches SetItems, so both paths produce identical lists for the same spec.
            var clean = items.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
            if (dd.Items.SequenceEqual(clean)) continue;
            dd.Items = clean;
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Yields the parts in the form Forget takes, read from objects before they go.
    /// </summary>
    public static IReadOnlyList<AnswerPart> PartsOf(Slide slide, IReadOnlySet<string> ids) =>
        slide.AllObjects().Where(o => ids.Contains(o.Id) && o.AnswerOf is not null)
            .Select(o => o.AnswerOf!).ToList();

    public static bool Refers(Slide slide, QuizQuestionObject q, IReadOnlySet<string> ids) =>
        IsNative(q) && Owned(slide, q).Any(o => ids.Contains(o.Id) && RemovesContent(q, o.AnswerOf!));

    /// <summary>An answer object whose deletion removes a real option, not just a frame around one.</summary>
    static bool RemovesContent(string role) =>
        role switch
        {
            "cell" or "area" or "image" or "entry" or "seqNumber" or "wbSentence" or "wbBlank" or "wbPiece" => false,
            _ => role == "aoRow" || !AnswerRoles.IsFrame(role)
        };

    /// <summary>
    /// Words that come from the sentence count as frames. A wbWord removes content only when its
    /// item is a distractor.
    /// </summary>
    static bool RemovesContent(QuizQuestionObject q, AnswerPart p) =>
        RemovesContent(p.Role)
        && (p.Role != "wbWord" || q.Spec?.Distractors.Any(d => d.Id == p.ItemId) == true);

    /// <summary>Remove the answer tracking for the item a deleted answer object referred to.</summary>
    public static IEnumerable<IModelCommand> Forget(Slide slide, QuizQuestionObject q,
                                                    IReadOnlySet<string> ids, IReadOnlyList<AnswerPart> deleted)
    {
        // This is an iterator, so nothing is looked up or yielded until the result is enumerated,
        // and a non-native question or one without a spec yields nothing.
        if (!IsNative(q) || q.Spec is not { } s) yield break;
        var owned = Owned(slide, q).ToList();
        // Several deleted objects can share one item, such as a row's prompt and its drop-down.
        // This set keeps the item from being removed twice.
        var done = new HashSet<string>(StringComparer.Ordinal);
        foreach (var p in deleted.Where(x => x.QuestionId == q.Id && RemovesContent(q, x)))
        {
            var k = Key.Of(p);
            if (k.ItemId is not { } item || !done.Add(item)) continue;
            // Scale ids are checked only for scale roles. Other ids are tried in Pairs, then
            // Distractors, then Items, and at most one removal is made.
            if (k.Role == "scale" && s.Scale.FirstOrDefault(x => x.Id == item) is { } sp)
            {
                yield return new RemoveItemCommand<QuizChoice>(s.Scale, sp, "Remove scale point");
            }
            else if (s.Pairs.FirstOrDefault(x => x.Id == item) is { } pair)
            {
                yield return new RemoveItemCommand<MatchPair>(s.Pairs, pair, "Remove pair");
            }
            else if (s.Distractors.FirstOrDefault(d => d.Id == item) is { } d)
            {
                yield return new RemoveItemCommand<QuizChoice>(s.Distractors, d, "Remove distractor");
            }
            else if (s.Items.FirstOrDefault(x => x.Id == item) is { } it)
            {
                yield return new RemoveItemCommand<QuizChoice>(s.Items, it, "Remove item");
            }
            // Objects already among the deleted ids are skipped. A match on ScaleId means that
            // removing a scale point also deletes that point's cell in every row.
            foreach (var o in owned.Where(x => !ids.Contains(x.Id) && (x.AnswerOf!.ItemId == item || x.AnswerOf.ScaleId == item)))
                if (ChoiceObjects.FindList(slide, o) is { } list)
                    yield return new RemoveItemCommand<SlideObject>(list, o, "Delete answer object");
        }
    }
}
