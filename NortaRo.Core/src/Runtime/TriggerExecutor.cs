/*
 * Runs one slide's triggers in response to events that a host reports. Each event method uses
 * FireWhere to pick the matching triggers from every layer, checks their conditions and chosen
 * branch, and runs their actions in order. A Wait action suspends the current action list as a
 * Hold, which Schedule turns into a timer; Advance later resumes it and then, through Hold.After,
 * runs the remaining triggers from the same firing. Actions can raise further events recursively,
 * limited by a depth counter. Jump actions fire slideLeave, and unless that is cancelled the
 * executor marks itself Left and drops all pending timers.
 */
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime
{
    public sealed class TriggerExecutor
    {
        /// <summary>
        /// Passed through to ConditionEvaluator when resolving values and applying variable
        /// adjustments; it may be null.
        /// </summary>
        public Func<int, int, int>? NextInt { get; set; }

        public TriggerExecutor(Slide slide, IEnumerable<Variable> variables, RuntimeState? state = null)
        {
            // Triggers are collected in AllLayers order, and that order sets the firing order
            // within each event.
            _slide = slide;
            foreach (var l in slide.AllLayers())
                foreach (var t in l.Triggers)
                    _triggers.Add((t, l));
            // A supplied state is shared and keeps its existing variable values; only variables it
            // lacks get their defaults.
            State = state ?? new RuntimeState();
            foreach (var v in variables)
            {
                // A later variable with the same name replaces the earlier definition.
                _vars[v.Name] = v;
                if (!State.Variables.ContainsKey(v.Name))
                    State.Variables[v.Name] = v.DefaultValue;
            }
            // The base layer starts visible and can never be hidden or shown by actions.
            _visibleLayers.Add(slide.BaseLayer.Id);
        }

        // -- Public entry points ----------------------------------------

        public bool IsLayerVisible(string layerId) => _visibleLayers.Contains(layerId);

        // -- FireWhere --------------------------------------------------

        public void FireWhere(string eventType, Func<TriggerEvent, Layer, bool> match)
        {
            // The match list is fixed before any trigger runs, but on/off is checked per trigger,
            // so a trigger disabled by an earlier one in the same firing is skipped.
            var matched = _triggers
                .Where(e => EventType(e.Trigger.Event) == eventType && match(e.Trigger.Event, e.Layer))
                .ToList();
            RunQueue(matched, 0, eventType);
        }

        /// <summary>
        /// When a trigger suspends on a wait, the rest of the queue moves into that hold's After
        /// callback, so later triggers run only once the wait has finished. With three matches
        /// where the second waits 2s, the first runs at once, and the second's remaining actions
        /// and then the third run after Advance passes 2s.
        /// </summary>
        private void RunQueue(List<(Trigger Trigger, Layer Layer)> matched, int from, string eventType)
        {
            for (int i = from; i < matched.Count; i++)
            {
                // Re-checked before each trigger because an earlier one may have left the slide.
                if (Left) return;
                int next = i + 1;
                var h = ExecTrigger(matched[i].Trigger, matched[i].Layer, eventType);
                if (h != null)
                {
                    int captured = next;
                    h.After = () => RunQueue(matched, captured, eventType);
                    return;
                }
            }
        }

        // -- Action execution (returns suspension or hold) --------------

        private Hold? RunList(IReadOnlyList<TriggerAction> list, int from, Layer layer, out double seconds)
        {
            seconds = 0;
            for (int i = from; i < list.Count; i++)
            {
                // Cleared before each action and again after use, so a wait consumed by a nested
                // list cannot suspend this outer list.
                _waitFor = null;
                RunAction(list[i], layer);
                if (_waitFor is double s)
                {
                    _waitFor = null;
                    seconds = s;
                    // Resumes at the action after the Wait, on the same layer.
                    return new Hold(list, i + 1, layer);
                }
            }
            return null;
        }

        /// <summary>
        /// Registers the hold as a timer due at Time plus seconds; the sequence number breaks ties
        /// between equal due times in scheduling order. It returns the hold so the caller can
        /// attach After afterwards, which works because timers run only inside Advance.
        /// </summary>
        private Hold Schedule(Hold h, double seconds)
        {
            _timers.Add((Time + seconds, ++_timerSeq, () =>
            {
                if (Left) return;
                var next = RunList(h.List, h.Next, h.Layer, out double s);
                // A further wait yields a new hold, and the original After is invoked lazily
                // through it, so a callback assigned later is still honoured.
                if (next != null) Schedule(next, s).After = () => h.After?.Invoke();
                else h.After?.Invoke();
            }));
            return h;
        }

        // -- Time -------------------------------------------------------

        public double Time { get; private set; }
        public bool Paused { get; set; }

        public double Speed
        {
            get => _speed;
            // Values are normalised by PlaybackSpeeds.Sanitize before being stored.
            set => _speed = PlaybackSpeeds.Sanitize(value);
        }

        public int PendingWaits => _timers.Count;
        private double _speed = 1;

        public void Advance(double seconds)
        {
            // The target time comes from TriggerSemantics, which takes pause state and speed into
            // account.
            double end = Time + TriggerSemantics.WaitElapsed(seconds, Paused, Speed);
            while (_timers.Count > 0 && !Left)
            {
                // The timer list is rescanned after every run because a callback can add timers.
                // For example, with end at 5, a timer due at 1 that schedules a 2s wait creates
                // one due at 3, which also runs in this call; the 1e-9 tolerance absorbs rounding.
                var due = _timers.Where(t => t.Due <= end + 1e-9).OrderBy(t => t.Due).ThenBy(t => t.Seq).FirstOrDefault();
                if (due.Run == null) break;
                _timers.Remove(due);
                // Time moves to each due time before running, so nested waits are measured from
                // it; Math.Max keeps it from moving backwards for overdue timers.
                Time = Math.Max(Time, due.Due);
                due.Run();
            }
            // Time reaches the target even when leaving the slide stopped the loop early.
            Time = end;
        }

        // -- Event firings ----------------------------------------------

        public void FocusGained(string objectId) =>
            FireWhere("focusGained", (e, _) => e is FocusGainedEvent fe && fe.ObjectId == objectId);

        public void FocusLost(string objectId) =>
            FireWhere("focusLost", (e, _) => e is FocusLostEvent fe && fe.ObjectId == objectId);

        public void DragTo(string draggedId, string? targetId)
        {
            // The last known drag-over target is passed to DragOverStep, which yields the enter
            // and leave steps to fire; the map is updated before each firing.
            _dragOver.TryGetValue(draggedId, out var before);
            foreach (var (kind, target) in TriggerSemantics.DragOverStep(before, targetId))
            {
                if (kind == DragOverKind.DraggedOver) _dragOver[draggedId] = target!;
                else _dragOver.Remove(draggedId);
                FireWhere("dragOver", (e, _) =>
                    e is DragOverEvent d && TriggerSemantics.DragOverFires(d, draggedId, target, kind));
                if (Left) return;
            }
        }

        public void DragStart(string draggedId) =>
            FireWhere("dragStart", (e, _) => e is DragStartEvent d && TriggerSemantics.DragStartFires(d, draggedId));

        public void Drop(string draggedId, string? targetId)
        {
            // Clearing the drag-over target first makes any leave firings happen before the drop.
            DragTo(draggedId, null);
            if (!Left)
                FireWhere("drop", (e, _) => e is DropEvent d && TriggerSemantics.DropFires(d, draggedId, targetId));
        }

        public void Click(string objectId) =>
            FireWhere("click", (e, _) => e is ClickEvent c && c.ObjectId == objectId);

        // Lifecycle event: a layer's timeline starts.
        public void TimelineStarts(string layerId) =>
            FireWhere("timelineStarts", (e, owner) => e is TimelineStartsEvent t && ResolveLayer(t.TargetId, owner) == layerId);

        public void KeyPress(string key, bool shift = false, bool ctrl = false, bool alt = false) =>
            FireWhere("keyPress", (e, _) => e is KeyPressEvent k && TriggerSemantics.KeyMatches(k, key, shift, ctrl, alt));

        public bool SetVariable(string name, VarValue value)
        {
            // Returns false for a name that is missing from either the state or the definitions.
            if (!State.Variables.TryGetValue(name, out var old) || !_vars.TryGetValue(name, out var def))
                return false;
            // The value is converted to the variable's declared type; an unchanged result fires
            // nothing.
            var converted = value.ConvertTo(def.Type);
            if (converted == old) return false;
            State.Variables[name] = converted;
            // Fires after storing, so triggers read the new value.
            FireWhere("variableChange", (e, _) => e is VariableChangeEvent v && v.VariableName == name);
            return true;
        }

        public bool SetObjectState(string objectId, string stateName)
        {
            string old = State.GetObjectState(objectId);
            // State names compare without regard to case, so a change that only alters case is
            // ignored.
            if (string.Equals(old, stateName, StringComparison.OrdinalIgnoreCase))
                return false;
            State.ObjectStates[objectId] = stateName;
            // The lookups differ only for the changed object: old gives its previous state, new
            // gives the one just set, and other objects read their current state.
            FireWhere("stateChange", (e, _) => e is StateChangeEvent s && TriggerSemantics.StateEventFires(
                s, objectId, id => id == objectId ? old : State.GetObjectState(id),
                id => id == objectId ? stateName : State.GetObjectState(id)));
            return true;
        }

        // -- Trigger / action execution ---------------------------------

        public bool IsTriggerOn(Trigger t) => _trigOn.TryGetValue(t.Id, out var on) ? on : t.Enabled;

        private Hold? ExecTrigger(Trigger t, Layer layer, string eventType)
        {
            if (!IsTriggerOn(t))
            {
                // Disabled triggers are still traced, with no condition results and branch -1.
                Trace.Add(new TriggerTraceEntry(t.Id, eventType, TriggerRunResult.Off, _depth, Array.Empty<bool>(), -1));
                return null;
            }
            // Condition results are evaluated separately for the trace; SelectBranch chooses the
            // actions.
            var results = t.Conditions.Select(c => ConditionEvaluator.Evaluate(c, State)).ToList();
            var (result, selected, actions) = TriggerSemantics.SelectBranch(t, State);
            Trace.Add(new TriggerTraceEntry(t.Id, eventType, result, _depth, results, selected));
            var h = RunList(actions, 0, layer, out double secs);
            return h != null ? Schedule(h, secs) : null;
        }

        /// <summary>
        /// With no layer given, actions run as if owned by the base layer.
        /// </summary>
        public void RunAction(TriggerAction action, Layer? layer = null)
        {
            layer ??= _slide.BaseLayer;
            var type = ActionType(action);
            // Past the limit the action is logged as blocked and not run, which ends runaway
            // chains such as two variables that keep changing each other.
            if (_depth > DepthLimit)
            {
                Errors.Add("Trigger recursion limit reached (possible loop).");
                Actions.Add(new ExecutedAction(type, _depth, true));
                return;
            }
            Actions.Add(new ExecutedAction(type, _depth, false));

            // The depth covers every nested firing that the action causes, and finally restores it
            // even if the action throws.
            _depth++;
            try
            {
                DoAction(action, layer);
            }
            finally { _depth--; }
        }

        private void DoAction(TriggerAction action, Layer layer)
        {
            switch (action)
            {
                case AdjustVariableAction av:
                    if (State.Variables.TryGetValue(av.VariableName, out var cur) &&
                        _vars.TryGetValue(av.VariableName, out var meta) &&
                        meta.Access != VariableAccess.ReadOnly)
                    {
                        // Without an index, the operation receives 0.
                        var index = av.Index == null ? VarValue.FromNumber(0) : ConditionEvaluator.Resolve(av.Index, State, NextInt);
                        var next = ConditionEvaluator.ApplyOperation(cur, av.Operation,
                            ConditionEvaluator.Resolve(av.Value, State, NextInt), index, NextInt);
                        SetVariable(av.VariableName, next);
                    }
                    break;
                case ResetVariablesAction rv:
                    // An empty variable name resets every variable; each reset fires
                    // variableChange only if the value actually changes.
                    foreach (var v in _vars.Values.ToList())
                        if (string.IsNullOrEmpty(rv.VariableName) || v.Name == rv.VariableName)
                            SetVariable(v.Name, v.DefaultValue);
                    break;
                case ChangeStateAction cs when cs.ChoiceId == null:
                    SetObjectState(cs.ObjectId, cs.StateName);
                    break;
                case ShowLayerAction sl:
                    // The layer must be another layer of this slide and not already visible;
                    // timelineStarts fires before the layerVisibility event.
                    if (sl.LayerId != _slide.BaseLayer.Id &&
                        !_slide.Layers.All(l => l.Id != sl.LayerId) && _visibleLayers.Add(sl.LayerId))
                    {
                        FireWhere("timelineStarts", (e, owner) =>
                            e is TimelineStartsEvent t && ResolveLayer(t.TargetId, owner) == sl.LayerId);
                        FireLayerVisibility(sl.LayerId, true);
                    }
                    break;
                case HideLayerAction hl:
                    // With no layer id, the action hides the layer that owns the trigger.
                    string id = hl.LayerId ?? layer.Id;
                    if (id != _slide.BaseLayer.Id && _visibleLayers.Remove(id))
                        FireLayerVisibility(id, false);
                    break;
                case ToggleTriggerAction tt when !string.IsNullOrEmpty(tt.TriggerId):
                    var target = _triggers.Select(x => x.Trigger).FirstOrDefault(x => x.Id == tt.TriggerId);
                    // The current state is the override if one exists, otherwise the trigger's
                    // Enabled flag; an unknown id counts as on, so toggling it records off.
                    bool on = _trigOn.TryGetValue(tt.TriggerId, out var o) ? o : target?.Enabled ?? true;
                    _trigOn[tt.TriggerId] = tt.Operation switch
                    {
                        TriggerToggle.Enable => true,
                        TriggerToggle.Disable => false,
                        _ => !on
                    };
                    break;
                case WaitAction wa:
                    // RunList picks this up after the action returns and suspends the list.
                    _waitFor = WaitSeconds(wa.Seconds);
                    break;
                case SetLanguageAction sl:
                    Language = sl.Language;
                    break;
                // Takes effect only while a slideLeave firing is in progress.
                case CancelJumpAction when _pendingLeave != null:
                    _pendingLeave.Cancel = true;
                    break;
                case JumpToSlideAction or JumpToSceneAction or NextSlideAction or PreviousSlideAction:
                    Leave();
                    break;
            }
        }

        private void Leave()
        {
            if (Left) return;
            // The outer request is saved and restored so that a jump inside slideLeave triggers
            // gets its own cancel flag.
            var outer = _pendingLeave;
            var req = _pendingLeave = new LeaveRequest();
            try
            {
                FireWhere("slideLeave", (_, _) => true);
            }
            finally { _pendingLeave = outer; }
            // Unless a slideLeave trigger cancelled the jump, the executor stops processing and
            // pending waits are discarded.
            if (!req.Cancel)
            {
                Left = true;
                _timers.Clear();
            }
        }

        /// Delay seconding contract: NaN/Infinity never hang, negatives
        /// clamp to zero, and long waits cap at one hour.
        public static double WaitSeconds(double seconds)
        {
            if (!double.IsFinite(seconds)) return 0;
            return Math.Clamp(seconds, 0, 3600);
        }

        private void FireLayerVisibility(string layerId, bool shown)
        {
            if (Left) return;
            // A visibility event with no layer id refers to the layer that owns it.
            FireWhere("layerVisibility", (e, owner) =>
                e is LayerVisibilityEvent lv && lv.Shown == shown && (lv.LayerId ?? owner.Id) == layerId);
        }

        /// <summary>
        /// No target means the owning layer, and the slide's own id maps to its base layer.
        /// </summary>
        private string ResolveLayer(string? target, Layer owner) =>
            target == null ? owner.Id : target == _slide.Id ? _slide.BaseLayer.Id : target;

        public Slide Slide => _slide;
        public RuntimeState State { get; }
        public bool Left { get; private set; }
        public int Depth => _depth;
        public string? Language { get; private set; }

        public List<TriggerTraceEntry> Trace { get; } = new();
        public List<ExecutedAction> Actions { get; } = new();
        public List<string> Errors { get; } = new();

        // -- Helpers ----------------------------------------------------

        public const int DepthLimit = 40;

        /// <summary>
        /// Unknown event types map to an empty string, which none of the firing methods here use.
        /// </summary>
        public static string EventType(TriggerEvent e) => e switch
        {
            ClickEvent => "click",
            TimelineStartsEvent => "timelineStarts",
            KeyPressEvent => "keyPress",
            VariableChangeEvent => "variableChange",
            StateChangeEvent => "stateChange",
            LayerVisibilityEvent => "layerVisibility",
            SlideLeaveEvent => "slideLeave",
            FocusGainedEvent => "focusGained",
            FocusLostEvent => "focusLost",
            DragOverEvent => "dragOver",
            DragStartEvent => "dragStart",
            DropEvent => "drop",
            _ => string.Empty
        };

        /// <summary>
        /// For example, ShowLayerAction becomes "showLayer"; a type named exactly "Action" becomes
        /// an empty string.
        /// </summary>
        public static string ActionType(TriggerAction a)
        {
            string n = a.GetType().Name;
            if (n.EndsWith("Action", StringComparison.Ordinal)) n = n[..^6];
            return n.Length == 0 ? n : char.ToLowerInvariant(n[0]) + n[1..];
        }

        // -- State ------------------------------------------------------

        private readonly Slide _slide;
        private readonly List<(Trigger Trigger, Layer Layer)> _triggers = new();
        private readonly Dictionary<string, Variable> _vars = new(StringComparer.Ordinal);
        /// <summary>
        /// Runtime enable/disable overrides set by toggle actions, keyed by trigger id.
        /// </summary>
        private readonly Dictionary<string, bool> _trigOn = new(StringComparer.Ordinal);
        private readonly HashSet<string> _visibleLayers = new(StringComparer.Ordinal);
        /// <summary>
        /// Pending resumptions: due time, tie-break sequence and callback.
        /// </summary>
        private readonly List<(double Due, int Seq, Action Run)> _timers = new();
        /// <summary>
        /// The target each dragged object is currently over, keyed by dragged id.
        /// </summary>
        private readonly Dictionary<string, string> _dragOver = new(StringComparer.Ordinal);

        private int _depth;
        private LeaveRequest? _pendingLeave;
        /// <summary>
        /// A one-shot signal from a Wait action to the RunList loop that ran it.
        /// </summary>
        private double? _waitFor;
        private int _timerSeq;

        /// <summary>
        /// A suspended action list with the index to resume from; After runs once the whole list
        /// finishes.
        /// </summary>
        private sealed class Hold(IReadOnlyList<TriggerAction> list, int next, Layer layer)
        {
            public IReadOnlyList<TriggerAction> List { get; } = list;
            public int Next { get; } = next;
            public Layer Layer { get; } = layer;
            public Action? After { get; set; }
        }

        /// <summary>
        /// Set by CancelJump to veto the slide leave in progress.
        /// </summary>
        private sealed class LeaveRequest
        {
            public bool Cancel;
        }
    }
}
