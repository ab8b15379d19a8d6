using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions
{
    /// <summary>
    /// Answer objects: the question's body parts (stem, choices, targets) become real
    /// SlideObjects placed above the question object, and each row's parts share one Y.
    /// </summary>
    public static partial class AnswerObjects
    {
        /// <summary>The native objects as a command that replaces each part's generated
        /// placement. Null when the question cannot map one object per part.</summary>
        public static IModelCommand? Convert(Slide slide, QuizQuestionObject q, Project? project = null)
        {
            // Conversion is one-way per question: an already native question, or one that cannot
            // map parts, yields no command.
            if (q.AnswerObjects || !CanUse(slide, q)) return null;
            if (slide.Mode == SlideLayoutMode.Responsive) return ConvertResponsive(slide, q, project);

            var layer    = ChoiceObjects.HomeLayer(slide, q)!;
            var (x, y, w, pad) = AnswerArea(q);
            var planned     = Plan(q, x, y, w, pad, project);
            // An empty plan returns null, so no composite with only the flag change is ever
            // created.
            if (planned.Count == 0) return null;

            var placed = planned.Select(p => (p.Key, Object: Place(p.Make(), p, q))).ToList();
            double bottom = placed.Max(m => m.Object.Y + m.Object.Height);
            // The question strip moves 16 units below the lowest part so the remaining form does
            // not overlap the new objects.
            double stripY = bottom + 16;
            // The old values are captured before any command runs, so undo restores the state
            // before conversion.
            var oldQ = (q.Y, q.Height, q.HeightMode, q.InputObjectId);
            var regionLinks = Links(q, placed.Select(m => (m.Key, m.Object)));
            // Parts are inserted right after the question, in plan order, so they stack directly
            // above it.
            int at = layer.Objects.IndexOf(q);
            var cmds = new List<IModelCommand>();
            for (int i = 0; i < placed.Count; i++)
                cmds.Add(new InsertItemCommand<SlideObject>(layer.Objects, placed[i].Object,
                    at + 1 + i, "Add answer object"));
            // Only an "entry" part becomes the question's input object; otherwise InputObjectId is
            // left unchanged.
            var entry = placed.FirstOrDefault(m => m.Key.Role == "entry").Object;
            cmds.Add(new DelegateCommand("Use answer objects", () =>
            {
                q.AnswerObjects = true;
                if (entry != null) q.InputObjectId = entry.Id;
                foreach (var (r, id, _) in regionLinks) r.ObjectId = id;
                q.Y = stripY;
                q.Height = WordHeight;
                q.HeightMode = SizeMode.Fixed;
            }, () =>
            {
                q.AnswerObjects = false;
                q.InputObjectId = oldQ.InputObjectId;
                foreach (var (r, _, oldId) in regionLinks) r.ObjectId = oldId;
                (q.Y, q.Height, q.HeightMode) = (oldQ.Y, oldQ.Height, oldQ.HeightMode);
            }));
            return new CompositeCommand("Use answer objects", cmds);
        }

        /// <summary>Hotspot regions whose area part became an object: each is retargeted
        /// to that object, keeping its previous object id for undo.</summary>
        static List<(HotspotRegion Region, string To, string? Old)> Links(
            QuizQuestionObject q, IEnumerable<(AnswerObjects.Key Key, SlideObject Object)> parts)
        {
            var links = new List<(HotspotRegion, string, string?)>();
            if (q.QuestionType != QuestionType.Hotspot || q.Spec is not { } spec) return links;
            foreach (var (key, o) in parts)
                if (key.Role == "area" && spec.Regions.FirstOrDefault(r => r.Id == key.ItemId) is { } region
                    && region.ObjectId != o.Id)
                    links.Add((region, o.Id, region.ObjectId));
            return links;
        }

        static SlideObject Place(SlideObject o, Planned p, QuizQuestionObject q)
        {
            // Bounds are rounded to whole units so parts placed from the same plan share exact
            // edges and Y values.
            o.X = Math.Round(p.X); o.Y = Math.Round(p.Y);
            o.Width = Math.Round(p.W); o.Height = Math.Round(p.H);
            o.AnswerOf = new AnswerPart { QuestionId = q.Id, Role = p.Key.Role,
                ItemId = p.Key.ItemId, ScaleId = p.Key.ScaleId };
            return o;
        }

        /// <summary>One-button path: raise helper text into a prompt box first (it
        /// would otherwise collide with the form on export), then convert.</summary>
        public static bool MakeNative(Slide slide, QuizQuestionObject q, Project? project = null)
        {
            if (q.AnswerObjects || !CanUse(slide, q)) return false;
            // The prompt box command runs outside the returned command, so it is not undone
            // together with the conversion.
            QuestionSlideGenerator.LinkPromptBox(slide, q)?.Execute();
            var cmd = Convert(slide, q, project); if (cmd == null) return false;
            cmd.Execute(); return true;
        }

        /// <summary>Keep the form in step with any edit: re-plan from the object's own
        /// bounds, then realign each row's parts to a shared Y and -- for word bank --
        /// reflow the flow when a part resizes.</summary>
        public static void Reconcile(Slide slide, QuizQuestionObject q, List<IModelCommand> cmds,
            Project? project = null)
        {
            if (IsNative(q) && slide.Mode == SlideLayoutMode.Responsive)
            {
                ReconcileResponsive(slide, q, cmds, project); return;
            }
            if (!IsNative(q) || ChoiceObjects.HomeLayer(slide, q) is not { } layer) return;

            var parts  = Owned(slide, q).ToList();
            var byKey  = new Dictionary<Key, SlideObject>();
            var strays = new List<SlideObject>();          // duplicates of the same part
            foreach (var o in parts)
                if (!byKey.TryAdd(Key.Of(o.AnswerOf), o)) strays.Add(o);

            var (x, _, w, pad) = AnswerArea(q);
            // Planning at y = 0 gives only relative offsets; e.g. parts planned at 40..200 give
            // rel = 40 and relHeight = 160.
            var planned = Plan(q, x, 0, w, pad, project); // relative heights
            if (planned.Count == 0) return;
            double rel = planned.Min(p => p.Y);
            double relHeight = planned.Max(p => p.Y + p.H) - rel;
            // Anchor the native group where its parts currently are; with no parts, just
            // above the question strip.
            double anchor = parts.Count > 0 ? parts.Min(o => o.Y) : Math.Max(0, q.Y - 16 - relHeight);
            // Re-planning at anchor - rel puts the topmost planned part exactly at the anchor, so
            // every target keeps the current group position.
            var positioned = Plan(q, x, anchor - rel, w, pad, project);
            var targets = positioned.ToDictionary(p => p.Key);

            // A missing part is added at its planned place, family by family; it is pushed
            // below the existing parts when it would overlap them.
            var toAdd = new List<(Key Key, SlideObject Object)>();
            foreach (var group in positioned.Where(p => !byKey.ContainsKey(p.Key))
                .GroupBy(p => p.Key.ItemId ?? "\0" + p.Key.Role))
            {
                var family = group.ToList();
                var first = family[0].Key;
                // A family entering an existing row lines up with its siblings there;
                // an image keeps its planned place.
                double dx = 0, dy = 0;
                // The sibling search only runs for parts with an item id; a default pair has a
                // null Value, which skips the row alignment branch.
                var same = first.ItemId == null ? default
                    : byKey.FirstOrDefault(kv => kv.Key.ItemId == first.ItemId
                        && SameColumnFamily(kv.Key.Role, first.Role));
                if (same.Value != null && targets.TryGetValue(same.Key, out var sameAt))
                    dy = same.Value.Y - sameAt.Y;
                else if (first.Role != "image")
                {
                    var existing = byKey.Values.Concat(toAdd.Select(f => f.Object)).ToList();
                    double top = family.Min(p => p.Y);
                    // This is a strict rectangle overlap test, so parts that only touch an edge
                    // are not pushed down.
                    if (existing.Any(o => family.Any(p => p.X < o.X + o.Width && o.X < p.X + p.W
                            && p.Y < o.Y + o.Height && o.Y < p.Y + p.H))
                        && existing.Count > 0)
                        dy = existing.Max(o => o.Y + o.Height) + RowGap - top;
                }
                foreach (var p in family)
                    toAdd.Add((p.Key, Place(p.Make(), p with { X = p.X + dx, Y = p.Y + dy }, q)));
            }

            if (toAdd.Count > 0)
            {
                // New parts land just above the topmost existing part; a new image goes
                // below every part so it stays behind them. A running index keeps the
                // added parts in plan order.
                int at = Math.Max(0, layer.Objects.IndexOf(q)) + 1;
                int topIdx = parts.Where(o => layer.Objects.Contains(o))
                    .Select(o => layer.Objects.IndexOf(o)).DefaultIfEmpty(-1).Max();
                if (topIdx >= 0) at = topIdx + 1;
                int underAt = parts.Where(o => layer.Objects.Contains(o))
                    .Select(o => layer.Objects.IndexOf(o)).DefaultIfEmpty(at).Min();
                foreach (var (key, o) in toAdd)
                {
                    bool img = key.Role == "image";
                    cmds.Add(new InsertItemCommand<SlideObject>(layer.Objects, o,
                        img ? underAt : at++, "Add answer object"));
                    // Inserting the image at or below at shifts the remaining objects up by one,
                    // so at must move too or later parts would land beneath it.
                    if (img) at++;   // an image is one object; later parts still go above it
                }
                // Added parts join byKey before RowOrder and Sync, so they are realigned together
                // with the existing parts.
                foreach (var (key, o) in toAdd) byKey[key] = o;      // rows realign below
            }

            RowOrder(q, byKey, cmds);
            Sync(q, byKey, cmds);
            if (q.QuestionType == QuestionType.WordBank) Reflow(q, byKey, cmds, project);

            // When parts were added, the question strip moves down below the parts that
            // share its columns; it is never moved up here.
            var all = byKey.Values.ToList();
            // Only parts whose horizontal span overlaps the strip count toward its new Y; parts in
            // other columns never push it down.
            double bottom = all.Count == 0 ? q.Y : all
                .Where(o => o.X < q.X + q.Width && q.X < o.X + o.Width)
                .Select(o => o.Y + o.Height).DefaultIfEmpty(q.Y).Max();
            // The one-unit tolerance stops sub-pixel differences from producing a move command;
            // the strip is never moved up.
            if (toAdd.Count > 0 && q.Y < bottom + 16 - 1)
            {
                double oldY = q.Y, newY = bottom + 16;
                cmds.Add(new DelegateCommand("Move question strip", () => q.Y = newY,
                    () => q.Y = oldY));
            }

            // Parts whose key is no longer planned, such as a deleted choice, are removed from
            // whatever list holds them; ToList guards the enumeration.
            foreach (var (key, o) in byKey.ToList())
                if (!targets.ContainsKey(key)
                    && ChoiceObjects.FindList(slide, o) is { } list)
                    cmds.Add(new RemoveItemCommand<SlideObject>(list, o, "Delete answer object"));
            foreach (var o in strays)
                cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.AnswerOf), null,
                    "Release answer object"));
        }

        // Pool parts (match items, sequence items, bank words) and row parts are
        // separate column families.
        static bool SameColumnFamily(string a, string b)
        {
            static bool Pool(string r) => r is "matchItem" or "seqItem" or "wbWord";
            // Two roles belong to the same family when both are pool roles or both are not.
            return Pool(a) == Pool(b);
        }

        static (string Rows, string[] Roles)? RowRoles(QuestionType type) => type switch
        {
            QuestionType.Likert => ("statement", new[] { "statement", "cell" }),
            QuestionType.MatchingDropDown => ("matchPrompt", new[] { "matchPrompt", "matchChoice" }),
            QuestionType.MatchingDragDrop => ("matchPrompt", new[] { "matchPrompt", "matchTarget" }),
            QuestionType.SequenceDropDown => ("seqChoice", new[] { "seqNumber", "seqChoice" }),
            QuestionType.SequenceDragDrop or QuestionType.Ranking
                => ("seqSlot", new[] { "seqNumber", "seqSlot" }),
            _ => null
        };

        static List<string> RowIds(QuizQuestionObject q) => q.QuestionType switch
        {
            QuestionType.Likert => q.Spec?.Items.Select(i => i.Id).ToList() ?? new(),
            QuestionType.MatchingDragDrop or QuestionType.MatchingDropDown
                => q.Spec?.Pairs.Select(p => p.Id).ToList() ?? new(),
            QuestionType.SequenceDragDrop or QuestionType.SequenceDropDown or QuestionType.Ranking
                => q.Spec?.Items.Select(i => i.Id).ToList() ?? new(),
            _ => new()
        };
    }
}
