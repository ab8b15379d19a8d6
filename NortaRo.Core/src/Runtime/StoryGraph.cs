using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Everything the learner can step through, made explicit.
/// The course's real structure is trigger actions; this is that structure as data, so an
/// author can SEE it (the story-map tab), test it (<see cref="Unreachable"/>) and keep it honest.
/// </summary>
/// <remarks>
/// It is a FUNCTION of the project — no mirrored graph to let rot. Every caller asks it fresh.
/// </remarks>
public static class StoryGraph
{
    /// <summary>Scene-to-scene connections (between slides the author actually wired) — each the slides driving it.</summary>
    public static IReadOnlyList<SceneLink> SceneLinks(Project project, IReadOnlyList<StoryEdge> edges)
    {
        // Which scene does each slide belong to.
        var sceneOf = new Dictionary<string, string>();
        foreach (Scene sc in project.Scenes)
            foreach (Slide s in sc.Slides)
                sceneOf[s.Id] = sc.Id;

        var links = new Dictionary<(string, string), SceneLink>();
        var order = new List<(string, string)>();
        foreach (StoryEdge e in edges)
        {
            // Flow edges are the implicit slide order, and keeping them would link every scene to
            // the next one in the course.
            if (e.Kind == StoryEdgeKind.Flow) continue;     // author's wiring only
            if (!sceneOf.TryGetValue(e.FromSlideId, out string? fromScene)) continue;
            if (!sceneOf.TryGetValue(e.ToSlideId, out string? toScene)) continue;
            // Routes that stay inside one scene are left out; only crossings between scenes count.
            if (fromScene == toScene) continue;       // inside one scene is not a scene link
            var key = (fromScene, toScene);
            // A repeated scene pair keeps the label of the first edge that produced it and only
            // its Count grows.
            if (links.TryGetValue(key, out SceneLink existing))
                links[key] = existing with { Count = existing.Count + 1 };
            else { links[key] = new SceneLink(fromScene, toScene, 1, e.Label); order.Add(key); }
        }
        // Links come out in the order each scene pair was first seen, not dictionary order.
        return order.Select(k => links[k]).ToList();
    }

    /// <summary>Every edge, for every slide, against the project as it stands now.</summary>
    /// <remarks>
    /// A pure function of the project, so recomputing is safe and the shape stays right
    /// after an edit.
    /// </remarks>
    public static IReadOnlyList<StoryEdge> Edges(Project project)
    {
        var slides = project.AllSlides().ToList();
        var index = slides.Select((s, i) => (s.Id, i)).GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.First().i);
        var edges = new List<StoryEdge>();
        var seen = new HashSet<StoryEdge>();
        var idx = new ProjectIndex(project);

        // Describe runs only inside this scope, so every label is built against the index of the
        // project as it stands now.
        using (TriggerDescriber.UseIndex(idx))
        {
            // slide-to-slide pairs with an explicit action (so the default Next doesn't duplicate them)
            var triggerNext = new HashSet<(string, string)>();

            for (int i = 0; i < slides.Count; i++)
            {
                Slide from = slides[i];
                foreach (Trigger tr in from.AllTriggers())
                {
                    // a trigger with conditions only acts when one is true, so every action in it is an
                    // OPTION, not a consequence — show each as its own route (that is the point of
                    // branching, and the map should show the course's story, not one branch of it)
                    IEnumerable<TriggerAction> actions = tr.Conditions.Count > 0
                        ? tr.AllActions() : new[] { tr.Action };
                    foreach (TriggerAction a in actions)
                        switch (a)
                        {
                            // A jump to an id not in this project adds no edge.
                            case JumpToSlideAction j when index.TryGetValue(j.SlideId, out int to):
                                Add(from, to, StoryEdgeKind.Jump, tr);
                                break;
                            case JumpToSceneAction j:
                                Scene? sc = idx.FindScene(j.SceneId);
                                // A scene is entered at its first slide here; a missing or empty
                                // scene adds no edge.
                                if (sc != null && sc.Slides is { Count: > 0 } && index.TryGetValue(sc.Slides[0].Id, out int t0))
                                    Add(from, t0, StoryEdgeKind.Jump, tr);
                                break;
                            case NextSlideAction:
                                Add(from, i + 1, StoryEdgeKind.Next, tr);
                                break;
                            case PreviousSlideAction:
                                Add(from, i - 1, StoryEdgeKind.Previous, tr);
                                break;
                        }
                }
            }

            // The ordinary Next arrow: i → i+1 unless an explicit Next action already drew it.
            // This is what makes the map read as THE COURSE — the author laid the slides out one
            // after another and expects the story to connect.
            for (int i = 0; i + 1 < slides.Count; i++)
                if (!triggerNext.Contains((slides[i].Id, slides[i + 1].Id)))
                    edges.Add(new StoryEdge(slides[i].Id, slides[i + 1].Id, StoryEdgeKind.Flow, "Next slide in order", null));

            // Returning here is fine because Add is a local function; the using block still
            // disposes the describer index on return.
            return edges;

            void Add(Slide from, int toIndex, StoryEdgeKind kind, Trigger t)
            {
                // Indices past either end mean there is no neighbouring slide (Previous on the
                // first slide, Next on the last), so nothing is drawn.
                if (toIndex < 0 || toIndex >= slides.Count) return;
                // A Next or Previous that lands back on its own slide is dropped, but a Jump to
                // itself is kept because the author named that target.
                if (slides[toIndex].Id == from.Id && kind != StoryEdgeKind.Jump) return; // a slide's Next→Previous isn't a journey
                var edge = new StoryEdge(from.Id, slides[toIndex].Id, kind,
                    TriggerDescriber.Describe(t, project), t.Id);
                // StoryEdge equality decides duplicates, so the same route from the same trigger
                // with the same kind and label is listed once.
                if (!seen.Add(edge)) return;
                edges.Add(edge);
                // Only Next edges go into triggerNext; the default-order pass checks it so an
                // explicit Next is never drawn twice alongside its Flow edge.
                if (kind == StoryEdgeKind.Next) triggerNext.Add((from.Id, slides[toIndex].Id));
            }
        }
    }

    /// <summary>Slides no route reaches.</summary>
    /// <remarks>
    /// Returns an empty list when a slide runs script: script can send the learner anywhere,
    /// so any "unreachable" answer would be a guess.
    /// </remarks>
    public static IReadOnlyList<Slide> Unreachable(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        HashSet<string>? reached = Reachable(project);
        if (reached is null) return new List<Slide>();
        return project.AllSlides().Where(s => !reached.Contains(s.Id)).ToList();
    }

    /// <returns>the reached ids; <c>null</c> when a slide's script makes it a guess</returns>
    public static HashSet<string>? Reachable(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var slides = project.AllSlides().ToList();
        var reached = new HashSet<string>(StringComparer.Ordinal);
        if (slides.Count == 0) return reached;

        // script can go anywhere → the honest answer is "don't ask here"
        if (slides.Any(Isl)) return null;

        var index = new Dictionary<string, int>(StringComparer.Ordinal);
        // TryAdd keeps the first slide for a duplicated id, so later copies never get their own
        // index.
        for (int i = 0; i < slides.Count; i++) index.TryAdd(slides[i].Id, i);
        PlayerSettings p = project.Player;

        var walkers = Enumerable.Range(0, slides.Count).Where(Isn).ToList();
        int resultIdx = project.Quiz.ResultSlideId is { } rid && index.TryGetValue(rid, out int rix) ? rix : -1;

        var queue = new Queue<int>();
        bool anyMenu = false;
        HashSet<string>? inMenu = p.CustomMenu is null ? null : CourseMenus.SlideIdsInMenu(project);
        // With no start slide set, the walk begins at the first slide in project order.
        Next(project.GetStartSlide() is { } st ? index[st.Id] : 0);

        // Each lightbox link is the entry point of its own branch, and nothing in the main chain
        // necessarily points at it.
        foreach (PlayerLink k in p.Links)
            if (k.Kind == PlayerLinkKind.LightboxSlide) NextByRef(k.SlideId);

        while (queue.Count > 0)
        {
            int i = queue.Dequeue();
            Slide s = slides[i];
            EffectivePlayerFeatures ef = (s.PlayerOptions ?? SlidePlayerOptions.Default).Resolve(p);

            // what the player's own chain does from here, given what this slide allows
            bool nx = !p.BarNavigationLocked && (ef.Next || ef.Swipe || p.EnableKeyboardNav);
            bool pv = !p.BarNavigationLocked && (ef.Prev || ef.Swipe || p.EnableKeyboardNav);
            if (nx && PlayerTriggers.UsesBuiltIn(s, PlayerNavButton.Next)
                || s.Advance == SlideAdvance.Automatically)        // audio drives its own next
                Next(Step(i, +1));
            if (pv && PlayerTriggers.UsesBuiltIn(s, PlayerNavButton.Previous))
                Next(Step(i, -1));

            // reachable from the menu?
            if (ef.Menu && p.Navigation == NavigationRestriction.Free && !anyMenu)
            {
                // The free menu is opened only once; after the first slide that shows it, every
                // visible menu slide is already queued.
                anyMenu = true;
                for (int k = 0; k < slides.Count; k++)
                    if (Iso(slides[k]) && !slides[k].Hidden) Next(k);
            }
            else if (ef.Menu && p.Navigation == NavigationRestriction.Restricted)
            {
                // a restricted menu only opens the next slide the learner would see
                int j = Step(i, +1);
                // Step skips hidden slides, so a restricted menu moves to the next visible slide,
                // or to nothing at the end.
                if (j >= 0 && Iso(slides[j])) Next(j);
            }

            // to the result slide — the player's own quiz flow reaches it, which no slide action names
            if (resultIdx >= 0 && walkers.Contains(i)) Next(resultIdx);

            // to every slide a trigger can name
            foreach (Trigger t in Triggers(s).Where(t => t.Enabled))
                foreach (TriggerAction a in t.AllActions())
                    switch (a)
                    {
                        case JumpToSlideAction j: NextByRef(j.SlideId); break;
                        // a scene is entered at its start slide when that slide is in it
                        case JumpToSceneAction j: NextScene(j.SceneId); break;
                        case NextSlideAction: Next(Step(i, +1)); break;
                        case PreviousSlideAction: Next(Step(i, -1)); break;
                        case LightboxSlideAction l: NextByRef(l.SlideId); break;
                        // Restart goes to the start slide, or to the first slide when none is set,
                        // matching the walk's own starting point.
                        case RestartCourseAction: Next(index[(project.GetStartSlide() ?? slides[0]).Id]); break;
                        case RetryQuizAction or ReviewQuizAction:
                            // Retry and review can land on any walker, so all of them become
                            // reachable.
                            foreach (int k in walkers) Next(k);
                            break;
                    }

            // links inside every object's rich text are real wiring too
            foreach (SlideObject o in s.AllObjects())
                foreach (TextLink hit in RichTextLinks.Find(o.Text))
                {
                    // Only slide links count; links of other kinds or that fail to parse add
                    // nothing.
                    HyperlinkTarget? target = HyperlinkTarget.Parse(hit.Spec.Link);
                    if (target?.Kind == LinkKind.Slide) NextByRef(target.Value);
                }
        }
        return reached;

        void Next(int k)
        {
            // Reached is updated when a slide is queued, not when it is dequeued, so every slide
            // is walked at most once even in cycles.
            if (k < 0 || k >= slides.Count || !reached.Add(slides[k].Id)) return;
            queue.Enqueue(k);
        }
        void NextByRef(string? id) { if (id is not null && index.TryGetValue(id, out int k)) Next(k); }

        void NextScene(string sceneId)
        {
            Scene? scene = project.Scenes.FirstOrDefault(sc => sc.Id == sceneId);
            if (scene?.Slides is not { Count: > 0 }) return;
            // A start slide id that is not in the scene falls back to the scene's first slide.
            NextByRef(scene.Slides.Any(x => x.Id == scene.StartSlideId)
                ? scene.StartSlideId : scene.Slides[0].Id);
        }

        int Step(int from, int step)      // next slide the learner would actually see
        {
            // Example: from slide 2 stepping +1 with slide 3 hidden returns 4; if every later
            // slide is hidden it returns -1, which Next ignores.
            for (int k = from + step; k >= 0 && k < slides.Count; k += step)
                if (!slides[k].Hidden) return k;
            return -1;
        }
        // walkers: every drawn slide, and a native one only when it holds a quiz question
        bool Isn(int k) => slides[k].Draw is null
            ? slides[k].AllObjects().Any(o => o is QuizQuestionObject)
            : true;
        // the menu gate (see CourseMenus): a custom menu decides; else the slide's own flag.
        bool Iso(Slide s) => inMenu is null ? s.ShowInMenu : inMenu.Contains(s.Id);

        // True when any enabled trigger of the slide, its layout or its master runs ExecuteJavaScript.
        bool Isl(Slide s) => Triggers(s)
            .Where(static t => t.Enabled)
            .SelectMany(static t => t.AllActions())
            .Any(static a => a is ExecuteJavaScriptAction);

        IEnumerable<Trigger> Triggers(Slide s)
        {
            SlideLayout? layout = project.FindLayout(s.LayoutId);
            SlideMaster? master = layout is null ? null
                : project.Masters.FirstOrDefault(m => m.Layouts.Contains(layout));
            return s.AllTriggers()
                .Concat(layout?.Triggers ?? new System.Collections.ObjectModel.ObservableCollection<Trigger>())
                .Concat(master?.Triggers ?? new System.Collections.ObjectModel.ObservableCollection<Trigger>());
        }
    }
}
