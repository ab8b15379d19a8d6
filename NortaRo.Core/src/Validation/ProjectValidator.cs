/*
 * Checks a project model and reports problems as error, warning and info issues, either in one
 * full pass or in time-boxed slices that fill a per-slide cache. Both public paths go through Run:
 * it swaps the project for a pruned copy, runs project-wide checks (duplicate ids, question banks,
 * reporting ids, theme) only on full passes, checks variable names on every pass, then walks each
 * slide through CheckSlide. After the slides, a full pass adds the rules that need the whole
 * project at once. The local Add and Warn helpers write into whatever list the captured issues
 * variable holds at that moment, and Run swaps that list per slide while caching.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Model.Operations;

namespace NortaRo.Core.Validation;

/// <summary>Validates the project model and reports structural issues.</summary>
public static class ProjectValidator
{
    /// <summary>Validates the whole project, slide by slide.</summary>
    public static IReadOnlyList<ValidationIssue> Validate(Project project) => Validate(project, null);

    /// <summary>
    /// The slides a learner can never open, as validation warnings. The first slide is the
    /// entry point; everything else must be reachable from it.
    /// </summary>
    public static IEnumerable<ValidationIssue> UnreachableSlideIssues(Project project)
    {
        // When bar navigation is locked, this hint goes on the end of every unreachable-slide
        // message. Otherwise the empty suffix leaves each message unchanged.
        var locked = project.Player.BarNavigationLocked
            ? " Navigation is Locked, so the player's Prev and Next do nothing: turn on 'Prev and Next work while locked' (Project Settings > Navigation) or add Next triggers."
            : string.Empty;
        // Produces one warning per slide that StoryGraph.Unreachable returns, attached to that
        // slide's id so the issue points at it.
        return Runtime.StoryGraph.Unreachable(project)
            .Select(slide => new ValidationIssue(IssueSeverity.Warning,
                "Slide '" + slide.Name + "' cannot be reached: no Next button, menu entry, trigger or link leads to it. Add a jump to it, show it in a free menu, or delete it." + locked, slide.Id));
    }

    /// <summary>
    /// Questions that report under one Reporting ID: the LMS receives one answer for them,
    /// or one question's answers and keeps none of the other questions' data.
    /// </summary>
    public static IEnumerable<ValidationIssue> DuplicateReportingIdIssues(Project project)
    {
        // Groups the flagged questions by their cleaned Reporting ID with ordinal comparison, so
        // one warning covers each shared ID. For example, questions 'A' and 'B' that both clean to
        // 'q1' give "2 questions report as 'q1' ('A', 'B')", attached to the first question's id.
        return Runtime.LrsRules.DuplicateReportingIds(project)
            .GroupBy(q => Runtime.LrsRules.CleanReportingId(q.ReportingId), StringComparer.Ordinal)
            .Select(g => new ValidationIssue(
                IssueSeverity.Warning,
                $"{g.Count()} questions report as '{g.Key}' ({string.Join(", ", g.Select(q => "'" + q.Name + "'"))}): give each its own Reporting ID, or the LMS mixes their answers.",
                g.First().Id));
    }

    /// <summary>
    /// Validates the whole project, stamping each slide's issues into <paramref name="cache"/>
    /// (keyed by its revision) and serving slides at an unchanged revision straight from it.
    /// Scene triggers and variable rules always run fresh.
    /// </summary>
    public static IReadOnlyList<ValidationIssue> Validate(Project project, ValidationCache? cache) =>
        Run(project, cache, null, out _)!;

    /// <summary>
    /// Spends at most <paramref name="budgetMs"/> on validating, serving every cached slide for
    /// free and stamping up to the budget's worth. The budget is what keeps a 300-slide
    /// course responsive: the pass finishes across ticks instead of stalling one. Returns how
    /// many slides are still unchecked; zero says the cache is complete and sufficient.
    /// </summary>
    public static int ValidateSome(Project project, ValidationCache cache, double budgetMs)
    {
        // Only the cached path can be time-boxed; a null cache throws here rather than silently
        // running a full pass.
        ArgumentNullException.ThrowIfNull(cache);
        // The issue list from a budgeted pass is thrown away: callers read results from the cache,
        // and the return value only counts the slides still waiting.
        _ = Run(project, cache, budgetMs, out var pending);
        return pending;
    }

    /// <summary>
    /// Shared engine for full and budgeted passes. It returns the collected issues, and through
    /// pending it reports how many uncached slides were skipped because the budget ran out. Without
    /// a cache, pending stays zero.
    /// </summary>
    private static IReadOnlyList<ValidationIssue>? Run(
        Project project, ValidationCache? cache, double? budgetMs, out int pending)
    {
        pending = 0;
        // The timestamp is taken before pruning, so the budget also pays for the prune and the
        // variable checks.
        var clock = System.Diagnostics.Stopwatch.GetTimestamp();
        // A budget without a cache is ignored: this call then runs as a full, uncached pass.
        var timeboxed = budgetMs is not null && cache is not null;
        // Every check below runs on the project returned here, not on the one passed in. With a
        // cache, the cache supplies that project instead of Prune being called directly.
        project = cache is null ? Integrity.HiddenObjects.Prune(project) : cache.Pruned(project);
        var issues = new List<ValidationIssue>();
        // The empty-project error belongs to full passes only, so budgeted slices never report it.
        if (!timeboxed && !project.AllSlides().Any())
        {
            Add("The project has no slides.");
        }

        // Ids must be unique across all of these kinds together, not just within one kind. A slide
        // and a variable sharing an id are reported as a duplicate.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        if (!timeboxed)
        {
        // Slides are enumerated once per kind of object here, so layers, objects and triggers from
        // every slide enter the same id set.
        foreach (var obj in project.Scenes.Cast<ModelObject>()
                     .Concat(project.AllSlides())
                     .Concat(project.AllSlides().SelectMany(s => s.AllLayers()))
                     .Concat(project.AllSlides().SelectMany(s => s.AllObjects()))
                     .Concat(project.AllSlides().SelectMany(s => s.AllTriggers()))
                     .Concat(project.Variables)
                     .Concat(project.Assets))
        {
            // HashSet.Add returns false on a repeat, so the second and every later holder of an id
            // each get their own error. The first holder gets none.
            if (!ids.Add(obj.Id))
            {
                Add($"Duplicate id '{obj.Id}'.", obj.Id);
            }
        }

            // These three checks look across the whole project, so budgeted slices skip them along
            // with the id check.
            issues.AddRange(QuestionValidator.CheckBanks(project));
            issues.AddRange(DuplicateReportingIdIssues(project));
            issues.AddRange(ThemeValidator.Check(project));
        }

        // Ordinal comparison, so 'Score' and 'score' count as different variables. The set also
        // feeds Known, which resolves variable references for every slide.
        var varNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var v in project.Variables)
        {
            // An invalid name is still added to varNames below, so references to it count as known
            // and are not reported twice.
            if (!Model.Variable.IsValidName(v.Name))
            {
                Add($"Invalid variable name '{v.Name}'.", v.Id);
            }

            // Every repeat after the first is reported, each under its own variable id.
            if (!varNames.Add(v.Name))
            {
                Add($"Duplicate variable '{v.Name}'.", v.Id);
            }
        }

        // Incremental path: slides are checked independently, so any slide whose revision is
        // unchanged reuses its cached answers and only the rest are walked. Each slide
        // stamps a fresh list so the cache holds exactly that slide's answers.
        var keep = cache is null ? null : new HashSet<string>(StringComparer.Ordinal);
        // Counts only the slides actually walked in this pass. Cached slides and slides over
        // budget are not counted.
        var checkedNow = 0;
        // Both variables point to one list object at first. Without a cache they never separate,
        // and every issue goes straight into complete.
        var complete = issues;
        // Each slide is handled in one of three ways: taken from the cache, deferred because the
        // budget is spent, or walked by CheckSlide.
        foreach (var slide in project.AllSlides())
        {
            if (cache is not null)
            {
                // Cached and deferred slides are recorded too, so every slide still in the project
                // goes into the set given to Retain after the loop.
                keep!.Add(slide.Id);
                // A cache hit costs no budget, so cached slides are served even after the budget
                // runs out.
                if (cache.TryGet(slide.Id, out var previous))
                {
                    complete.AddRange(previous);
                    continue;
                }

                // Budget spent: this slide is picked up by the next pass. Nothing is cached
                // against it, so validity still reads false.
                if (timeboxed && System.Diagnostics.Stopwatch.GetElapsedTime(clock).TotalMilliseconds >= budgetMs!.Value)
                {
                    pending++;
                    continue;
                }

                // Replacing the list behind the captured variable makes Add, Warn and the AddRange
                // calls inside CheckSlide write only this slide's issues, so the cache stores
                // exactly them.
                issues = new List<ValidationIssue>();
            }

            checkedNow++;
            CheckSlide(slide);
            if (cache is not null)
            {
                // The slide's own list is stored first and then appended to the combined result.
                cache.Set(slide.Id, issues);
                complete.AddRange(issues);
                // Switching back to the combined list is required: without it, the whole-project
                // rules after the loop would append into the last slide's cached list.
                issues = complete;
            }
        }

        if (cache is not null)
        {
            // Hands over the ids of every slide seen in this pass, whether cached, deferred or
            // walked.
            cache.Retain(keep!);
            // Budgeted slices and full passes report their slide counts to separate properties, so
            // a slice never overwrites a full pass's count.
            if (timeboxed) cache.LastSliceChecked = checkedNow;
            else cache.LastChecked = checkedNow;
        }

        // A budgeted pass exits before the whole-project rules, which must see every
        // slide's answers at once.
        if (timeboxed)
        {
            // For a budgeted pass, the list holds the variable-name issues plus the slides served
            // or checked so far. ValidateSome discards it.
            return issues;
        }

        // MasterTriggerValidator gets the same Known test as the slide checks, so variable
        // references resolve the same way everywhere.
        issues.AddRange(MasterTriggerValidator.Check(project, Known));
        issues.AddRange(ResultScopeValidator.Check(project));
        issues.AddRange(SymbolValidator.Check(project));
        issues.AddRange(UnreachableSlideIssues(project));
        return issues;

        // Collects every check for one slide into the current issues list. It reads project,
        // varNames and the Add and Warn helpers from Run, so it is only valid inside that method.
        void CheckSlide(Slide slide)
        {
            // Player-option findings come first in each slide's list, before layer and object
            // findings.
            issues.AddRange(CheckPlayerOptions(project, slide));
            // A responsive layer without a ResponsiveRoot is an error on each such layer,
            // including nested ones reached through AllLayers.
            if (slide.Mode == SlideLayoutMode.Responsive)
            {
                foreach (var layer in slide.AllLayers())
                {
                    if (layer.ResponsiveRoot is null)
                    {
                        Add($"Responsive slide '{slide.Name}' layer '{layer.Name}' must contain exactly one root container.", layer.Id);
                    }
                }
            }

            foreach (var obj in slide.AllObjects())
            {
                // A state passes if the object defines it or if StateNames treats it as built in.
                // Only a name failing both is reported.
                if (!obj.HasState(obj.InitialState) && !StateNames.IsBuiltIn(obj.InitialState))
                {
                    Warn($"'{obj.Name}' starts in unknown state '{obj.InitialState}'.", obj.Id);
                }

                // Returns deduplicated names, so an object with a NaN X and an infinite Y gives
                // one warning that mentions 'position' once.
                var badNumbers = NonFiniteProperties(obj);
                if (badNumbers.Count > 0)
                {
                    Warn($"'{obj.Name}' has a {string.Join(", ", badNumbers)} that is not a number (NaN or infinite); it is drawn nowhere until it is moved, resized or re-timed.", obj.Id);
                }

                // Only image and media objects carry an asset id here; any other object type
                // yields null and skips the lookup.
                var imageAsset = obj is ImageObject i ? i.AssetId : obj is MediaObject m ? m.AssetId : null;
                // A set id that FindAsset cannot resolve is an error. An unset id on a picture is
                // only the warning below.
                if (imageAsset is not null && project.FindAsset(imageAsset) is null)
                {
                    Add($"'{obj.Name}' references a missing asset.", obj.Id);
                }

                if (obj is ImageObject { AssetId: null })
                {
                    Warn($"Picture '{obj.Name}' has no image.", obj.Id);
                }

                issues.AddRange(EmbedValidator.Check(project, slide, obj));
                issues.AddRange(Model3DValidator.Check(project, obj));

                // Any object implementing IVariableBound is checked. Objects with no bound name
                // are skipped.
                var boundVariable = (obj as IVariableBound)?.VariableName;
                if (boundVariable is not null && !Known(boundVariable))
                {
                    Add($"'{obj.Name}' is bound to unknown variable '{boundVariable}'.", obj.Id);
                }

                // The run variable is optional; only a name that is set but unknown is reported.
                if (obj is TimerObject timer && timer.RunVariableName is { } runVariable && !Known(runVariable))
                {
                    Add($"Timer '{obj.Name}' is run by unknown variable '{runVariable}'.", obj.Id);
                }

                if (obj is QuizQuestionObject question)
                {
                    // Question checks run in a fixed order: content, freeform sources, answer
                    // objects, responsive layout, then word-bank blanks. The warnings appear in
                    // that order.
                    issues.AddRange(QuestionValidator.Check(question, project));
                    var missing = QuestionValidator.MissingFreeformObjects(question, slide);
                    // Null and empty results both mean nothing is missing.
                    if (missing is { Count: > 0 })
                    {
                        Warn($"Question '{question.Name}' is made from slide objects that are no longer on the slide: {string.Join(", ", missing)}.", question.Id);
                    }

                    var missingParts = Interactions.AnswerObjects.MissingParts(slide, question);
                    if (missingParts is { Count: > 0 })
                    {
                        Warn($"Question '{question.Name}' is missing answer objects on the slide ({string.Join(", ", missingParts)}); edit the question in the Form View to put them back.", question.Id);
                    }

                    foreach (var problem in Interactions.AnswerObjects.ResponsiveProblems(slide, question))
                    {
                        Warn($"Question '{question.Name}': {problem}.", question.Id);
                    }

                    if (Interactions.AnswerObjects.SentenceLostBlanks(slide, question))
                    {
                        Warn($"Word bank '{question.Name}': the sentence on the slide no longer shows every blank; edit the question in the Form View to restore it.", question.Id);
                    }
                }
            }

            if (slide.Mode == SlideLayoutMode.Responsive)
            {
                // The lambda adapts the local Warn to the Action that ValidateResponsive expects,
                // so its warnings land in this slide's list.
                ValidateResponsive(project, slide, (msg, id) => Warn(msg, id));
            }

            // DistinctBy keeps the first object for each id. Without it, ToDictionary would throw
            // on a repeated id, and duplicates are already reported by the full-pass id check.
            var objects = slide.AllObjects().DistinctBy(o => o.Id).ToDictionary(o => o.Id);
            // Cue ids and answer-choice ids are gathered from this slide only, so triggers can
            // refer only to cues and choices on their own slide.
            var cueIds = Media.MediaCues.AllIn(slide).Select(c => c.Id).ToHashSet();
            // Choice ids from every question on the slide share one set, so a trigger can name any
            // question's choice. The ChangeStateAction check below ties a choice to its owner.
            var choiceIds = slide.AllObjects().OfType<QuizQuestionObject>()
                .SelectMany(q => q.Choices).Select(c => c.Id).ToHashSet();
            foreach (var layer in slide.AllLayers())
            {
                // Accessibility labels and descriptions are resolved against this slide's objects
                // only.
                var labeller = layer.LabeledById;
                if (labeller is not null && !objects.ContainsKey(labeller))
                {
                    Warn($"Layer '{layer.Name}' is labeled by a missing object.", layer.Id);
                }

                var describer = layer.DescribedById;
                if (describer is not null && !objects.ContainsKey(describer))
                {
                    Warn($"Layer '{layer.Name}' is described by a missing object.", layer.Id);
                }

                // Only each layer's own Triggers are walked here; the slide's layers are reached
                // through AllLayers.
                foreach (var trigger in layer.Triggers)
                {
                    // Every trigger message starts with this prefix, so the slide is named even
                    // though the issue is attached to the trigger id.
                    var where = $"Trigger on '{slide.Name}'";
                    // Each reference is checked against its kind's scope.
                    foreach (var (part, _, reference) in Integrity.TriggerReferences.Of(trigger))
                    {
                        // Slides and scenes are looked up project-wide, and variables through
                        // Known. Objects, layers, cue points and choices must be on this slide. A
                        // layer reference equal to the slide's own id also counts as found. Kinds
                        // not listed here are treated as found.
                        var found = reference.Kind switch
                        {
                            Integrity.RefKind.Slide => project.FindSlide(reference.Id) is not null,
                            Integrity.RefKind.Scene => project.FindScene(reference.Id) is not null,
                            Integrity.RefKind.Layer => slide.FindLayer(reference.Id) is not null || reference.Id == slide.Id,
                            Integrity.RefKind.Object => objects.ContainsKey(reference.Id),
                            Integrity.RefKind.Variable => Known(reference.Id),
                            Integrity.RefKind.CuePoint => cueIds.Contains(reference.Id),
                            Integrity.RefKind.Choice => choiceIds.Contains(reference.Id),
                            _ => true,
                        };
                        if (!found)
                        {
                            // Names the scope that failed in the message; for example, a missing
                            // cue point reads "cue point not found on this slide (event)" when the
                            // part is Event.
                            var noun = reference.Kind switch
                            {
                                Integrity.RefKind.Object => "object not found on this slide",
                                Integrity.RefKind.Layer => "layer not found on this slide",
                                Integrity.RefKind.Variable => $"unknown variable '{reference.Id}'",
                                Integrity.RefKind.CuePoint => "cue point not found on this slide",
                                Integrity.RefKind.Choice => "answer choice not found on this slide",
                                _ => $"target {reference.Kind.ToString().ToLowerInvariant()} not found",
                            };
                            // A reference that cannot be resolved is an error rather than a
                            // warning, one per failed reference.
                            Add($"{where}: {noun} ({part.ToString().ToLowerInvariant()}).", trigger.Id);
                        }
                    }

                    // EmbedValidator decides whether the event is a hotspot problem; a non-null
                    // result is added as it stands.
                    if (EmbedValidator.CheckHotspotEvent(slide, trigger, trigger.Event) is { } hotspotIssue) issues.Add(hotspotIssue);

                    foreach (var action in trigger.AllActions())
                    {
                        // The language is trimmed before comparing, so ' fr' matches 'fr'.
                        // CourseLanguages is rebuilt for each action that sets a language.
                        if (action is SetLanguageAction language && !ProjectValidator.CourseLanguages(project).Contains(language.Language.Trim()))
                        {
                            Add($"{where}: the language '{language.Language}' is not one of the course's languages ({string.Join(", ", ProjectValidator.CourseLanguages(project))}); add it under Translations or pick another.", trigger.Id);
                        }
                        if (action is CancelJumpAction && trigger.Event is not SlideLeaveEvent)
                        {
                            Warn($"{where}: Cancel the jump only works in a 'user leaves the slide' trigger; here it does nothing.", trigger.Id);
                        }
                        // Checks only targets found on this slide. An unknown object id is already
                        // reported by the reference check above.
                        if (action is RotateModelAction turn && objects.TryGetValue(turn.ObjectId, out var turned) && turned is not Model3DObject)
                        {
                            Warn($"{where}: '{turned.Name}' is not a 3D model, so it cannot be rotated to a view.", trigger.Id);
                        }
                        // A target passes if it is a panorama or a video with Is360 set. Any other
                        // object found on the slide is warned about.
                        if (action is SetPanoramaViewAction view
                            && objects.TryGetValue(view.ObjectId, out var panorama)
                            && panorama is not PanoramaObject && panorama is not VideoObject { Is360: true })
                        {
                            Warn($"{where}: '{panorama.Name}' is not a 360° image or 360° video, so its view cannot be turned.", trigger.Id);
                        }

                        // Uses the same test as the initial-state check: the state must be defined
                        // on the object or be built in.
                        if (action is ChangeStateAction state
                            && objects.TryGetValue(state.ObjectId, out var stated)
                            && !stated.HasState(state.StateName)
                            && !StateNames.IsBuiltIn(state.StateName))
                        {
                            Warn($"{where}: '{stated.Name}' has no state '{state.StateName}'.", trigger.Id);
                        }

                        // Only state changes that name a choice are tested. The warning fires when
                        // the target is not a question, or is a question without that choice id.
                        if (action is ChangeStateAction
                            {
                                ChoiceId: { } choiceId,
                            } colour
                            && objects.TryGetValue(colour.ObjectId, out var slideObject)
                            && (slideObject is not QuizQuestionObject owner
                                || !owner.Choices.Any(c => c.Id == choiceId)))
                        {
                            Warn($"{where}: the choice does not belong to '{slideObject.Name}'.", trigger.Id);
                        }

                        // A motion path that was deleted leaves MoveAlongPath with nothing to
                        // follow at run time; warn at design time the same way a state change
                        // does, rather than failing silently on the learner's slide.
                        if (action is MoveAlongPathAction follow
                            && !string.IsNullOrEmpty(follow.AnimationId)
                            && objects.TryGetValue(follow.ObjectId, out var mover)
                            && !mover.Timeline.Paths.Any(p => p.Id == follow.AnimationId))
                        {
                            Warn($"{where}: the motion path of '{mover.Name}' it moves along no longer exists; pick another path.", trigger.Id);
                        }

                        // An emphasis that was deleted leaves PlayAnimation with nothing to
                        // play; the object would sit still with no design-time hint, so warn
                        // the same way a dead motion path is warned about.
                        if (action is PlayAnimationAction play
                            && !string.IsNullOrEmpty(play.AnimationId)
                            && objects.TryGetValue(play.ObjectId, out var player)
                            && !player.Timeline.Emphasis.Any(e => e.Id == play.AnimationId))
                        {
                            Warn($"{where}: the emphasis effect of '{player.Name}' it plays no longer exists; pick another effect.", trigger.Id);
                        }

                        // Read-only status and list-type fit are checked on their own, so one
                        // action can get both warnings.
                        if (action is AdjustVariableAction adjust)
                        {
                            // Read-only means either a built-in variable that BuiltInVariables
                            // does not mark writable, or a project variable with ReadOnly access.
                            // If FindVariable finds nothing, the comparison is false and no
                            // warning is given.
                            if ((BuiltInVariables.IsBuiltIn(adjust.VariableName) && !BuiltInVariables.IsWritable(adjust.VariableName))
                                || project.FindVariable(adjust.VariableName)?.Access == VariableAccess.ReadOnly)
                            {
                                Warn($"{where}: '{adjust.VariableName}' is read-only; the adjustment has no effect.", trigger.Id);
                            }

                            if (ListTypeIssue(project, adjust) is { } mismatch)
                            {
                                Warn($"{where}: {mismatch}", trigger.Id);
                            }
                        }
                    }

                    // The animation id may name either a motion path or an emphasis effect. The
                    // warning fires only when it matches neither on the object.
                    if (trigger.Event is AnimationCompletedEvent
                        {
                            AnimationId: { } trackedId,
                        } animationDone
                        && !string.IsNullOrEmpty(trackedId)
                        && objects.TryGetValue(animationDone.ObjectId, out var trackedObject)
                        && !trackedObject.Timeline.Paths.Any(p => p.Id == trackedId)
                        && !trackedObject.Timeline.Emphasis.Any(e => e.Id == trackedId))
                    {
                        // A trigger that waits forever is a quiet bug: flag it, like a state
                        // change aimed at a missing state.
                        Warn($"{where}: it waits for an animation of '{trackedObject.Name}' that no longer exists, so it never runs.", trigger.Id);
                    }

                    // Only drag-start triggers whose object is on this slide are checked, through
                    // HasDropTargets.
                    if (trigger.Event is DragStartEvent { ObjectId: var dragged }
                        && objects.TryGetValue(dragged, out var draggedObject)
                        && !HasDropTargets(slide, draggedObject))
                    {
                        Warn($"{where}: '{draggedObject.Name}' has no drop targets, so learners who tap instead of dragging cannot pick it up; add a drop or dragged over trigger with targets.", trigger.Id);
                    }

                    // Else and else-if branches are only warned about when there are no conditions
                    // at all, not checked any further.
                    if (trigger.ElseActions.Count > 0 && trigger.Conditions.Count == 0)
                    {
                        Warn($"{where}: else actions are ignored because the trigger has no conditions.", trigger.Id);
                    }

                    if (trigger.ElseIfs.Count > 0 && trigger.Conditions.Count == 0)
                    {
                        Warn($"{where}: else-if branches are ignored because the trigger has no conditions.", trigger.Id);
                    }

                    // Bracket balance is only tested when the conditions use groups, so flat
                    // condition lists never get this warning.
                    if (Runtime.ConditionEvaluator.HasGroups(trigger.Conditions) && !Runtime.ConditionEvaluator.GroupsBalanced(trigger.Conditions))
                    {
                        Warn($"{where}: the condition brackets do not pair up, so they are ignored (AND is checked before OR).", trigger.Id);
                    }

                    // Only a missing Value2 is flagged. Value2 itself is not compared with the
                    // lower bound.
                    if (trigger.Conditions.OfType<VariableCondition>().Any(c =>
                            c.Operator is CompareOperator.Between or CompareOperator.NotBetween && c.Value2 is null))
                    {
                        Warn($"{where}: 'between' condition has no upper bound.", trigger.Id);
                    }

                    // Each variable condition is checked separately, so several mismatched
                    // conditions give several warnings.
                    foreach (var cond in trigger.Conditions.OfType<VariableCondition>())
                    {
                        if (ListTypeIssue(project, cond) is { } listMismatch)
                        {
                            Warn($"{where}: {listMismatch}", trigger.Id);
                        }
                    }
                }
            }
        }

        // A name is known if a project variable uses it (compared ordinally) or BuiltInVariables
        // reports it as built in. Null is never known.
        bool Known(string? name) => name is not null && (varNames.Contains(name) || BuiltInVariables.IsBuiltIn(name));
        // Add writes errors and Warn writes warnings, both into whatever list issues points to at
        // the moment of the call.
        void Add(string message, string? id = null) => issues.Add(new ValidationIssue(IssueSeverity.Error, message, id));
        void Warn(string message, string? id = null) => issues.Add(new ValidationIssue(IssueSeverity.Warning, message, id));
    }

    /// <summary>Whether something on this slide reacts to dropping draggable <paramref name="o"/>.</summary>
    internal static bool HasDropTargets(Slide slide, SlideObject o) =>
        o.AnswerOf is not null
        || slide.AllObjects().OfType<QuizQuestionObject>().Any(q => q.Spec?.DragItems.Any(d => d.ObjectId == o.Id) == true)
        || slide.AllTriggers().Any(t =>
            (t.Event is DropEvent drop && drop.TargetIds is { Count: > 0 } && drop.ObjectId == o.Id)
            || (t.Event is DragOverEvent over && over.TargetIds is { Count: > 0 } && over.ObjectId == o.Id));

    /// <summary>
    /// Why a variable operation cannot do what it says on its variable's type, or <c>null</c>
    /// when it fits or the variable is unknown (other checks own that).
    /// </summary>
    public static string? ListTypeIssue(Project project, AdjustVariableAction a)
    {
        // An unresolved variable type returns null, leaving unknown variables to the reference
        // checks.
        if (Runtime.VariableOperators.TypeOf(project, a.VariableName) is not { } type)
        {
            return null;
        }

        if (Runtime.VariableOperators.Fits(a.Operation, type))
        {
            return null;
        }

        // If the variable is not a list, the operation is labelled as its list form, because it
        // only fits lists. If the variable is a list, the operation is labelled under that type.
        return type != VariableType.List
            ? $"'{Runtime.VariableOperators.Label(a.Operation, VariableType.List)}' only works on a list variable and '{a.VariableName}' is not a list, so the action has no effect."
            : $"'{a.VariableName}' is a list; '{Runtime.VariableOperators.Label(a.Operation, type)}' does not change a list, so the action has no effect.";
    }

    /// <summary>
    /// Why a condition's operator or item part cannot do what it says on its variable's
    /// type, or <c>null</c> when it fits or the variable is unknown.
    /// </summary>
    public static string? ListTypeIssue(Project project, VariableCondition c)
    {
        // As with actions, an unresolved type means no message here.
        if (Runtime.VariableOperators.TypeOf(project, c.VariableName) is not { } type)
        {
            return null;
        }

        // The count and item parts exist on lists only.
        if (c.Part != ListPart.Whole && type != VariableType.List)
        {
            // Reading Count or an item of a non-list variable is reported before the operator is
            // looked at.
            return $"the condition reads {(c.Part == ListPart.Count ? "the number of items" : "an item")} of '{c.VariableName}', which is not a list.";
        }

        // Non-list variables are only checked when they use Contains or NotContains; any other
        // operator is left to other checks.
        if (type != VariableType.List && c.Operator is not (CompareOperator.Contains or CompareOperator.NotContains))
        {
            return null;
        }

        // Whether the operator fits is decided by VariableOperators.Fits, using the type and the
        // list part.
        return Runtime.VariableOperators.Fits(c.Operator, type, c.Part)
            ? null
            : $"the condition on '{c.VariableName}' uses an operator that does not fit a {(type == VariableType.List ? "list" : type.ToString().ToLowerInvariant())}.";
    }
    /// <summary>Validates player-options combinations that can permanently strand the learner.</summary>
    public static IReadOnlyList<ValidationIssue> CheckPlayerOptions(Project project, Slide slide)
    {
        var issues = new List<ValidationIssue>();
        // Slide overrides, or the defaults when there are none, are resolved against the project's
        // player settings. Every check below reads the resolved values.
        var effective = (slide.PlayerOptions ?? SlidePlayerOptions.Default).Resolve(project.Player);
        // The final slide in AllSlides order is exempt from both navigation checks, since the
        // learner has nowhere further to go.
        var last = project.AllSlides().LastOrDefault() == slide;
        // Counts any trigger with a navigating action, enabled or not, including Previous.
        var hasNavigationTrigger = slide.AllTriggers().Any(t => t.AllActions().Any(a => a is NextSlideAction or JumpToSlideAction or JumpToSceneAction or PreviousSlideAction));
        var keyboardNav = project.Player.EnableKeyboardNav;
        // The stranding warning needs all of these at once: no Next button, menu, swipe or
        // keyboard navigation, no navigating trigger, user-paced advance, no Draw, and no question
        // on the slide.
        if (!last && !effective.Next && !effective.Menu && !effective.Swipe && !keyboardNav && !hasNavigationTrigger
            && slide.Advance == SlideAdvance.ByUser && slide.Draw is null
            && slide.AllObjects().All(o => o is not QuizQuestionObject))
        {
            issues.Add(new ValidationIssue(IssueSeverity.Warning, $"Slide '{slide.Name}' hides the Next button and the menu, and nothing on it moves on: the learner cannot leave it.", slide.Id));
        }
        // This is an info rather than a warning. It needs a visible Next button with no built-in
        // or own Next player trigger and no enabled trigger that moves forward from some event
        // other than a player button. Previous actions do not count here.
        if (!last && effective.Next
            && !Runtime.PlayerTriggers.UsesBuiltIn(slide, PlayerNavButton.Next)
            && !Runtime.PlayerTriggers.HasOwn(slide, PlayerNavButton.Next)
            && !slide.AllTriggers().Any(t => t.Enabled
                && t.Event is not PlayerButtonClickEvent
                && t.AllActions().Any(a => a is NextSlideAction or JumpToSlideAction or JumpToSceneAction))
            && slide.Advance == SlideAdvance.ByUser && slide.Draw is null)
        {
            issues.Add(new ValidationIssue(IssueSeverity.Info, $"Slide '{slide.Name}' shows the Next button, but it has no Next player trigger: the button does nothing.", slide.Id));
        }

        if (!effective.Submit && slide.AllObjects().OfType<QuizQuestionObject>().Any(q => q.SubmitWithPlayer))
        {
            issues.Add(new ValidationIssue(IssueSeverity.Warning, $"Slide '{slide.Name}' hides the player Submit button, but its question submits with the player.", slide.Id));
        }

        if (!effective.Seekbar && slide.PlayerOptions?.AllowSeeking == OptionOverride.On)
        {
            issues.Add(new ValidationIssue(IssueSeverity.Info, $"Slide '{slide.Name}' allows seeking, but its seekbar is hidden.", slide.Id));
        }

        // Only the slide's direct Layers are checked here, not the nested layers that AllLayers
        // would reach.
        foreach (var layer in slide.Layers)
        {
            if (!layer.DimBackground && layer.Presentation != LayerPresentation.Dialog)
            {
                issues.Add(new ValidationIssue(IssueSeverity.Info, $"Layer '{layer.Name}' on slide '{slide.Name}' turns the dim background off, but only dialog layers are dimmed.", layer.Id));
            }
        }

        return issues;
    }

    /// <summary>
    /// The property names on a slide object whose numbers are NaN or infinite. A
    /// number that is not a number fails every comparison the renderer makes, so the
    /// object is never drawn: neither on the slide nor where it is selected or resized
    /// on the canvas.
    /// </summary>
    public static IReadOnlyList<string> NonFiniteProperties(SlideObject o)
    {
        // Keeps the first-seen order position, size, rotation, timing, each at most once.
        var names = new List<string>();
        void Check(double v, string name)
        {
            if (!double.IsFinite(v) && !names.Contains(name))
            {
                names.Add(name);
            }
        }

        Check(o.X, "position");
        Check(o.Y, "position");
        Check(o.Width, "size");
        Check(o.Height, "size");
        Check(o.Rotation, "rotation");
        // Timing covers Start, and Duration only when one is set.
        Check(o.Timeline.Start, "timing");
        if (o.Timeline.Duration is { } d)
        {
            Check(d, "timing");
        }

        return names;
    }

    private static void ValidateResponsive(Project project, Slide slide, Action<string, string?> warn)
    {
        // A single minimum font size, set for the whole project, applies at every breakpoint.
        var min = project.Responsive.MinFontSize;
        foreach (var obj in slide.AllObjects())
        {
            // Objects that hold text but do not support it are skipped, as are objects without
            // text.
            if (obj.Text is not null && obj.SupportsText)
            {
                foreach (var bp in Responsive.PropertyCascade.Breakpoints)
                {
                    var res = Responsive.PropertyCascade.Resolve(obj, bp);
                    if (Responsive.FluidType.IsFluid(res))
                    {
                        // Fluid text is measured at FontMin when that is positive, otherwise at
                        // FontMax. For example, FontMin 0 and FontMax 10 against a minimum of 12
                        // warns about 10 px.
                        var basePx = res.FontMin > 0 ? res.FontMin : res.FontMax;
                        if (basePx < min)
                        {
                            warn($"'{obj.Name}' ({bp}): fluid text starts at {basePx:0.#} px, below the minimum readable size of {min:0.#} px; it is raised to {min:0.#} px.", obj.Id);
                            // Stops at the first breakpoint that fails, so each object gets at
                            // most one text-size warning.
                            break;
                        }
                    }
                    else if (Responsive.FluidType.SmallestRunSizeAt(obj, res, project.Responsive.FluidMaxWidth, project.Responsive) is { } smallest
                             && smallest < min - 0.001)
                    {
                        warn($"'{obj.Name}' ({bp}): text is {smallest:0.#} px, below the minimum readable size of {min:0.#} px.", obj.Id);
                        break;
                    }
                }
            }

            // Container with more than one child: flag if visual order diverges from DOM (reading) order.
            if (obj is ContainerObject c && c.Children.Count > 1)
            {
                // Every breakpoint where visual and reading order differ goes into one warning,
                // joined with '/'.
                var diverging = Responsive.PropertyCascade.Breakpoints
                    .Where(b => Responsive.ReadingOrder.Diverges(c, b)).ToList();
                if (diverging.Count > 0)
                {
                    warn($"'{c.Name}': the visual order at {string.Join("/", diverging)} differs from the reading (DOM) order, which follows Mobile. Check that screen-reader and keyboard order still make sense.", c.Id);
                }
            }
        }
    }

    /// <summary>Languages the course offers: the working language first, then every translation's.</summary>
    public static IReadOnlyList<string> CourseLanguages(Project project) =>
        new[] { string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language.Trim() }
            .Concat(project.Localization.Languages.Select(l => l.Code))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
}
