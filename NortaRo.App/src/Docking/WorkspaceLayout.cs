using System.Text.Json.Serialization;
using NortaRo.App.Services;

namespace NortaRo.App.Docking;

/// <summary>The mutable state of one panel.</summary>
public sealed class PanelState
{
    internal PanelState(string id)
    {
        Id = id;
    }

    public string Id { get; }
    public PanelMode Mode { get; internal set; }
    public PanelMode ModeBeforeHide { get; internal set; }
    public PanelBounds? FloatBounds { get; internal set; }
}

/// <summary>The mutable state of one slot. For a region, <see cref="Size"/> is its width or
/// height in pixels; for a side slot it is a proportional weight.</summary>
public sealed class SlotState
{
    internal SlotState(string id, double size)
    {
        Id = id;
        Size = size;
    }

    public string Id { get; }
    public bool Collapsed { get; internal set; }
    public double Size { get; internal set; }

    /// <summary>For a slot marked <see cref="SlotDescriptor.CollapsedOnFixedSlides"/>: whether its
    /// collapsed state still follows the slide mode instead of a manual choice.</summary>
    public bool FollowsSlideMode { get; internal set; }
}

/// <summary>
/// The workspace document model: which panel sits where and in which size.
///
/// <para>Exactly one of the three modes — docked, floating or hidden — is set per panel, so a
/// panel can never be visible twice.</para>
///
/// <para>The model is purely computational: no dependency property, no <c>Window</c>, no
/// <c>Dispatcher</c>, and no file IO.</para>
/// </summary>
public sealed class WorkspaceLayout
{
    /// <summary>Accuracy of pixel comparisons.</summary>
    private const double SizeEpsilon = 0.5;

    private const double WeightEpsilon = 1e-3;

    /// <summary>The smallest weight a side slot keeps.</summary>
    private const double MinWeight = 0.05;

    private readonly Dictionary<string, PanelState> _panels = [];
    private readonly Dictionary<string, SlotState> _slots = [];

    public WorkspaceLayout(IPanelRegistry registry)
    {
        Registry = registry;
        Reset(raise: false);
    }

    public IPanelRegistry Registry { get; }

    /// <summary>Raised after every change to the layout.</summary>
    public event EventHandler<LayoutChangedEventArgs>? Changed;

    public PanelState GetPanel(string id) =>
        _panels.TryGetValue(id, out var state) ? state : throw new KeyNotFoundException($"Unknown panel '{id}'.");

    public SlotState GetSlot(string id) =>
        _slots.TryGetValue(id, out var state) ? state : throw new KeyNotFoundException($"Unknown slot '{id}'.");

    public bool Knows(string panelId) => _panels.ContainsKey(panelId);

    public PanelMode ModeOf(string panelId) => GetPanel(panelId).Mode;

    /// <summary>Whether <paramref name="panelId"/> is effectively rolled out of the layout. The
    /// answer concerns the slot the panel sits in, so it holds for its stacked siblings too.</summary>
    public bool IsCollapsed(string panelId) => IsSlotCollapsed(Registry.FindPanel(panelId)?.SlotId ?? panelId);

    public bool IsSlotCollapsed(string slotId)
    {
        var descriptor = Registry.FindSlot(slotId);
        // A region collapses only when its descriptor allows it; side slots always can. Unknown
        // slots count as expanded.
        return descriptor is not null && (descriptor.CollapsesRegion || !descriptor.IsRegion) && GetSlot(slotId).Collapsed;
    }

    /// <summary>Whether the slot holds anything — a directly docked panel or a child slot that is
    /// itself occupied.</summary>
    public bool IsSlotOccupied(string slotId)
    {
        // Throws KeyNotFoundException if the registry lists a panel this layout has no state for.
        if (Registry.PanelsInSlot(slotId).Any(p => _panels[p.Id].Mode == PanelMode.Docked))
        {
            return true;
        }
        // Recurses through child slots, so a slot is occupied when any descendant holds a docked
        // panel.
        return Registry.Slots.Any(s => s.ParentId == slotId && IsSlotOccupied(s.Id));
    }

    /// <summary>The panels a slot lays out together, in order. Hidden and floating panels do not
    /// occupy their slot.</summary>
    public IEnumerable<PanelDescriptor> DockedPanels(string slotId) =>
        Registry.PanelsInSlot(slotId).Where(p => _panels[p.Id].Mode == PanelMode.Docked);

    /// <summary>Whether at least one window of the application is active.</summary>
    public bool IsFocused { get; private set; }

    public void SetFocused(bool focused)
    {
        if (IsFocused == focused)
        {
            return;
        }
        IsFocused = focused;
        Raise(LayoutChangeKind.Focus);
    }

    /// <summary>
    /// Takes the panel out of its slot into a free window. It keeps the place it had before, so
    /// it is back exactly where it came from when it is docked again.
    /// </summary>
    public void Float(string panelId, PanelBounds? bounds = null)
    {
        var panel = GetPanel(panelId);
        // Invalid or missing bounds fall back to the last remembered ones, which may be null.
        var target = bounds is { IsValid: true } ? bounds : panel.FloatBounds;
        bool changed = panel.Mode != PanelMode.Floating || target != panel.FloatBounds;
        panel.Mode = PanelMode.Floating;
        // Keeps ModeBeforeHide in step so that a later Hide and Show returns the panel floating.
        panel.ModeBeforeHide = PanelMode.Floating;
        panel.FloatBounds = target;
        if (changed)
        {
            Raise(LayoutChangeKind.Mode, panelId: panelId);
        }
    }

    /// <summary>
    /// Puts the panel back into its structural position: into its slot and out of any floating
    /// window or the hidden state. Docking a collapsed panel expands its slot, because a panel
    /// would otherwise vanish without any visible reply.
    /// </summary>
    public void Dock(string panelId)
    {
        var panel = GetPanel(panelId);
        var slot = GetSlot(SlotOf(panelId));

        // A collapsed slot counts as a change even when the panel is already docked, because
        // expanding it alters what is visible.
        bool changed = panel.Mode != PanelMode.Docked || slot.Collapsed;
        panel.Mode = PanelMode.Docked;
        panel.ModeBeforeHide = PanelMode.Docked;
        // Expanding a collapsed slot through Dock is a manual choice, so the slot stops following
        // the slide mode.
        if (slot.Collapsed)
        {
            slot.FollowsSlideMode = false;
        }
        slot.Collapsed = false;
        if (changed)
        {
            Raise(LayoutChangeKind.Mode, panelId: panelId);
        }
    }

    public void Hide(string panelId)
    {
        var panel = GetPanel(panelId);
        if (panel.Mode == PanelMode.Hidden)
        {
            return;
        }
        // Hide never records Hidden here, since it returns early when the panel is already hidden.
        panel.ModeBeforeHide = panel.Mode;
        panel.Mode = PanelMode.Hidden;
        Raise(LayoutChangeKind.Mode, panelId: panelId);
    }

    /// <summary>
    /// Makes the panel visible again. A panel that was floating before it was hidden reappears
    /// floating; every other one returns to its slot — which is what "hide, then show" promises.
    /// </summary>
    public void Show(string panelId)
    {
        var panel = GetPanel(panelId);
        if (panel.Mode != PanelMode.Hidden)
        {
            return;
        }
        // Float and Dock raise the Mode change themselves, so Show raises nothing of its own.
        if (panel.ModeBeforeHide == PanelMode.Floating)
        {
            Float(panelId);
        }
        else
        {
            Dock(panelId);
        }
    }

    public void ToggleVisible(string panelId)
    {
        if (ModeOf(panelId) == PanelMode.Hidden)
        {
            Show(panelId);
        }
        else
        {
            Hide(panelId);
        }
    }

    public void ToggleFloat(string panelId)
    {
        if (ModeOf(panelId) == PanelMode.Floating)
        {
            Dock(panelId);
        }
        else
        {
            Float(panelId);
        }
    }

    /// <summary>Rolls the panel's slot out of the layout.</summary>
    public void Collapse(string panelId) => SetSlotCollapsed(SlotOf(panelId), true, panelId);

    /// <summary>Rolls the panel's slot back into the layout.</summary>
    public void Expand(string panelId) => SetSlotCollapsed(SlotOf(panelId), false, panelId);

    /// <summary>
    /// Whether the fixed slides take the responsive layout. Slots marked
    /// <see cref="SlotDescriptor.CollapsedOnFixedSlides"/> are collapsed while it is off.
    /// </summary>
    public bool IsResponsiveSlide { get; private set; }

    /// <summary>
    /// Switches the fixed-slide layout mode. Slots that still follow the mode switch their
    /// collapsed state with it; ones the user expanded or collapsed themselves keep their choice.
    /// </summary>
    public void SetSlideMode(bool responsive)
    {
        if (IsResponsiveSlide == responsive)
        {
            return;
        }
        IsResponsiveSlide = responsive;
        foreach (var descriptor in Registry.Slots.Where(d => d.CollapsedOnFixedSlides))
        {
            var state = _slots[descriptor.Id];
            // Collapsed == responsive picks the slots whose state disagrees with the new mode:
            // responsive means expanded, fixed means collapsed. Slots already in the right state
            // raise no event.
            if (state.FollowsSlideMode && state.Collapsed == responsive)
            {
                // Each switched slot raises its own Collapse change, and the persistence writes
                // those through at once, so one mode switch can save once per affected slot.
                state.Collapsed = !responsive;
                Raise(LayoutChangeKind.Collapse,
                      panelId: Registry.PanelsInSlot(descriptor.Id).FirstOrDefault()?.Id,
                      slotId: descriptor.Id);
            }
        }
    }

    public void ToggleCollapse(string panelId)
    {
        if (IsCollapsed(panelId))
        {
            Expand(panelId);
        }
        else
        {
            Collapse(panelId);
        }
    }

    /// <summary>Remembers where a floating panel sits, without switching its mode — this is how
    /// the window's own move is recorded.</summary>
    public void SetFloatBounds(string panelId, PanelBounds bounds)
    {
        var panel = GetPanel(panelId);
        if (!bounds.IsValid || panel.FloatBounds == bounds)
        {
            return;
        }
        panel.FloatBounds = bounds;
        Raise(LayoutChangeKind.FloatBounds, panelId: panelId);
    }

    /// <summary>
    /// Writes pixel sizes back into the sizing model — what a sash drag and the restore from a
    /// previous session do. For a side slot this re-weights the slot.
    /// </summary>
    public void ApplyMeasuredSizes(IReadOnlyDictionary<string, double> measuredPixels)
    {
        bool changed = false;

        // Regions: one value per slot.
        foreach (var (slotId, measured) in measuredPixels.Where(
                     kv => Registry.FindSlot(kv.Key) is { IsRegion: true } && double.IsFinite(kv.Value) && kv.Value > 0))
        {
            var state = GetSlot(slotId);
            // The stored size never drops below the region's MinSize, even when the measurement is
            // smaller.
            double value = Math.Max(measured, Registry.FindSlot(slotId).MinSize);
            // Changes below half a pixel are ignored, so layout jitter does not raise SlotSize or
            // restart the save timer.
            if (Math.Abs(state.Size - value) >= SizeEpsilon)
            {
                state.Size = value;
                changed = true;
            }
        }

        // Sides: measured pixels are proportional shares within the parent — renormalized so
        // they sum up to the parent's weight again.
        foreach (var siblings in measuredPixels
                     .Where(kv => Registry.FindSlot(kv.Key) is { IsRegion: false } &&
                                  double.IsFinite(kv.Value) && kv.Value > 0)
                     .GroupBy(kv => Registry.FindSlot(kv.Key).ParentId))
        {
            var list = siblings.ToList();
            double measuredSum = list.Sum(kv => kv.Value);
            double weightSum = list.Sum(kv => _slots[kv.Key].Size);
            foreach (var (slotId, measured) in list)
            {
                // Scales each measured share onto the group's current weight total, so the
                // parent's overall weight stays the same. Example: measured 300 and 100 px on
                // weights 1.0 and 1.0 give 1.5 and 0.5. Siblings absent from the dictionary keep
                // their weight and are not part of the sum.
                double weight = measured / measuredSum * weightSum;
                if (Math.Abs(_slots[slotId].Size - weight) >= WeightEpsilon)
                {
                    _slots[slotId].Size = weight;
                    changed = true;
                }
            }
        }

        if (changed)
        {
            Raise(LayoutChangeKind.SlotSize);
        }
    }

    /// <summary>
    /// Grows the slot of a docked panel until it holds at least <paramref name="fraction"/> of
    /// its parent, measured against its occupied, expanded siblings. Only sides take part.
    /// Returns whether the size changed.
    /// </summary>
    public bool EnsureShare(string panelId, double fraction)
    {
        var slotId = SlotOf(panelId);
        var descriptor = Registry.FindSlot(slotId);
        if (descriptor is not { IsRegion: false, ParentId: { } parent } || ModeOf(panelId) != PanelMode.Docked)
        {
            return false;
        }

        fraction = Math.Clamp(fraction, MinWeight, 0.9);
        var siblings = Registry.Slots.Where(s =>
            s.ParentId == parent && s.Id != slotId && IsSlotOccupied(s.Id) && !IsSlotCollapsed(s.Id));

        // Only occupied, expanded siblings count; with none there is no share to measure against.
        double rest = siblings.Sum(s => _slots[s.Id].Size);
        if (rest <= 0)
        {
            return false;
        }

        var state = _slots[slotId];
        // Solves needed / (needed + rest) = fraction. Example: siblings weigh 2.0 and fraction is
        // 0.25, so needed = 2.0 * 0.25 / 0.75 ≈ 0.667, a quarter of the new total of about 2.667.
        // Clamping to at most 0.9 keeps the divisor from reaching zero.
        double needed = rest * fraction / (1 - fraction);
        // The tolerance keeps a slot that is already large enough from raising a change.
        if (state.Size >= needed - WeightEpsilon)
        {
            return false;
        }
        state.Size = needed;
        Raise(LayoutChangeKind.SlotSize, panelId: panelId, slotId: slotId);
        return true;
    }

    /// <summary>
    /// Gives near-equal shares. Regions return to their default size; sides all get the mean
    /// weight of the given sides.
    /// </summary>
    public bool EvenOut(IReadOnlyCollection<string> slotIds)
    {
        var slots = slotIds.Where(id => Registry.FindSlot(id) is not null).ToList();
        bool changed = false;

        foreach (var id in slots.Where(id => Registry.FindSlot(id).IsRegion))
        {
            var descriptor = Registry.FindSlot(id);
            if (Math.Abs(_slots[id].Size - descriptor.DefaultSize) >= SizeEpsilon)
            {
                _slots[id].Size = descriptor.DefaultSize;
                changed = true;
            }
        }

        var sides = slots.Where(id => !Registry.FindSlot(id).IsRegion).ToList();
        // A single side is already its own mean, so nothing is evened out.
        if (sides.Count > 1)
        {
            double mean = sides.Average(id => _slots[id].Size);
            foreach (var id in sides.Where(id => Math.Abs(_slots[id].Size - mean) >= WeightEpsilon))
            {
                _slots[id].Size = mean;
                changed = true;
            }
        }

        if (changed)
        {
            Raise(LayoutChangeKind.SlotSize);
        }
        return changed;
    }

    /// <summary>Returns every panel and slot to the layout a fresh install starts with.</summary>
    public void Reset() => Reset(raise: true);

    // ------------------------------------------------------------------ persistence

    public WorkspaceSettings Export() => new()
    {
        Version = WorkspaceSettings.CurrentVersion,
        Panels = Registry.Panels.Select(d => _panels[d.Id]).Select(p => new PanelSettings
        {
            Id = p.Id,
            Mode = p.Mode.ToString(),
            ModeBeforeHide = p.ModeBeforeHide.ToString(),
            FloatBounds = p.FloatBounds,
        }).ToList(),
        Slots = Registry.Slots.Select(d => _slots[d.Id]).Select(s => new SlotSettings
        {
            Id = s.Id,
            Collapsed = s.Collapsed,
            Size = s.Size,
            FollowsSlideMode = s.FollowsSlideMode,
        }).ToList(),
    };

    /// <summary>
    /// Applies persisted settings. Unknown panels and slots disappear, new ones start at their
    /// defaults — old settings files stay usable after a feature was added or removed. Without
    /// settings the layout is reset to its defaults.
    /// </summary>
    public void Import(WorkspaceSettings? settings)
    {
        // Starts from defaults so that panels and slots missing from the file, or added later,
        // begin at their defaults rather than keeping the previous state.
        Reset(raise: false);
        if (settings is { } imported)
        {
            foreach (var stored in imported.Panels.Where(p => _panels.ContainsKey(p.Id)))
            {
                var state = _panels[stored.Id];
                state.Mode = ParseMode(stored.Mode, PanelMode.Docked);
                var before = ParseMode(stored.ModeBeforeHide, PanelMode.Docked);
                // A panel hidden before it was hidden has no place to return to, so Show would
                // fall back to docking it; storing Docked states that directly.
                state.ModeBeforeHide = before == PanelMode.Hidden ? PanelMode.Docked : before;
                state.FloatBounds = stored.FloatBounds is { IsValid: true } bounds ? bounds : null;
                // Version 1 files did not yet hide panels whose default is hidden, so a docked
                // state there is treated as never chosen.
                if (imported.Version < 2 && state.Mode == PanelMode.Docked && Registry.FindPanel(state.Id).HiddenByDefault)
                {
                    state.Mode = PanelMode.Hidden;
                }
                // Older defaults hid these tool windows. A hidden state persisted from those
                // defaults would keep them out of reach, so they reappear.
                if (imported.Version < 5 && state.Mode == PanelMode.Hidden && state.Id is "issues" or "translation" or "accessibility")
                {
                    state.Mode = PanelMode.Docked;
                }
            }
            foreach (var stored in imported.Slots.Where(s => _slots.ContainsKey(s.Id)))
            {
                var descriptor = Registry.FindSlot(stored.Id);
                var state = _slots[stored.Id];
                // Only slots that may collapse take the stored flag, the same rule IsSlotCollapsed
                // applies.
                state.Collapsed = stored.Collapsed && (descriptor.CollapsesRegion || !descriptor.IsRegion);
                // Sizes below the minimum, NaN or infinity keep the default set by Reset; the
                // minimum is MinSize in pixels for a region and MinWeight for a side.
                if (double.IsFinite(stored.Size) && stored.Size >= (descriptor.IsRegion ? descriptor.MinSize : MinWeight))
                {
                    state.Size = stored.Size;
                }
                // The bottom dock used to default to a flat 230 px strip. That value from an older
                // settings file is not a user choice, so it follows the new default.
                if (imported.Version < 4 && descriptor.Id == "bottom" && Math.Abs(stored.Size - 230) < SizeEpsilon)
                {
                    state.Size = descriptor.DefaultSize;
                }
                if (descriptor.CollapsedOnFixedSlides)
                {
                    // Settings from before version 3 carry no mode mark: the old defaults are the mode.
                    state.FollowsSlideMode = imported.Version < 3 ? !stored.Collapsed : stored.FollowsSlideMode;
                    // A following slot ignores the stored collapsed flag and takes the state of
                    // the current slide mode, so a file saved in the other mode does not leave it
                    // wrong.
                    if (state.FollowsSlideMode)
                    {
                        state.Collapsed = !IsResponsiveSlide;
                    }
                }
            }
        }
        // Raised even for null settings, so the persistence saves the reset layout immediately.
        Raise(LayoutChangeKind.Reset);
    }

    // ------------------------------------------------------------------ internals

    private string SlotOf(string panelId) =>
        Registry.FindPanel(panelId)?.SlotId ?? throw new KeyNotFoundException($"Unknown panel '{panelId}'.");

    private void SetSlotCollapsed(string slotId, bool collapsed, string panelId)
    {
        var state = GetSlot(slotId);
        // An explicit choice always wins over the slide-mode marker.
        state.FollowsSlideMode = false;
        if (state.Collapsed == collapsed)
        {
            return;
        }
        state.Collapsed = collapsed;
        Raise(LayoutChangeKind.Collapse, panelId: panelId, slotId: slotId);
    }

    private void Reset(bool raise)
    {
        _panels.Clear();
        _slots.Clear();
        foreach (var descriptor in Registry.Panels)
        {
            _panels[descriptor.Id] = new PanelState(descriptor.Id)
            {
                Mode = descriptor.HiddenByDefault ? PanelMode.Hidden : PanelMode.Docked,
            };
        }
        foreach (var descriptor in Registry.Slots)
        {
            // Collapsed uses IsResponsiveSlide, which Reset leaves alone, so a reset slot matches
            // the current mode.
            _slots[descriptor.Id] = new SlotState(descriptor.Id, descriptor.DefaultSize)
            {
                FollowsSlideMode = descriptor.CollapsedOnFixedSlides,
                Collapsed = descriptor.CollapsedOnFixedSlides && !IsResponsiveSlide,
            };
        }
        if (raise)
        {
            Raise(LayoutChangeKind.Reset);
        }
    }

    private static PanelMode ParseMode(string? text, PanelMode fallback) =>
        Enum.TryParse<PanelMode>(text, out var parsed) && Enum.IsDefined(parsed) ? parsed : fallback;

    private void Raise(LayoutChangeKind kind, string? panelId = null, string? slotId = null) =>
        Changed?.Invoke(this, new LayoutChangedEventArgs(kind, panelId, slotId));
}

/// <summary>Persisted workspace state.</summary>
public sealed class WorkspaceSettings
{
    /// <summary>
    /// v2 hides panels that are hidden by default. v3 replaced the implicit detection of the
    /// slide-mode state with an explicit marker (<see cref="SlotSettings.FollowsSlideMode"/>).
    /// v4 moved the bottom dock off its flat 230 px default. v5 brings back tool windows that
    /// older defaults hid.
    /// </summary>
    public const int CurrentVersion = 5;

    /// <summary>
    /// Defaults to 1 so a file without a version is migrated by every step.
    /// </summary>
    public int Version { get; set; } = 1;
    public List<PanelSettings> Panels { get; set; } = [];
    public List<SlotSettings> Slots { get; set; } = [];
}

/// <summary>Persisted state of one panel.</summary>
public sealed class PanelSettings
{
    public string Id { get; set; } = "";
    public string Mode { get; set; } = nameof(PanelMode.Docked);
    public string ModeBeforeHide { get; set; } = nameof(PanelMode.Docked);
    public PanelBounds? FloatBounds { get; set; }
}

/// <summary>Persisted state of one slot.</summary>
public sealed class SlotSettings
{
    public string Id { get; set; } = "";
    public bool Collapsed { get; set; }
    public double Size { get; set; }
    public bool FollowsSlideMode { get; set; }
}

/// <summary>
/// Connects the document model to the settings service: it restores the layout once and then
/// writes it back after every change — size changes shortly after, so a sash drag does not
/// save on every tick.
/// </summary>
public sealed class WorkspacePersistence : IDisposable
{
    public static readonly TimeSpan SaveDelay = TimeSpan.FromMilliseconds(400);

    private readonly WorkspaceLayout _layout;
    private readonly SettingsService _settings;
    private readonly System.Windows.Threading.DispatcherTimer _timer;

    public WorkspacePersistence(WorkspaceLayout layout, SettingsService settings)
    {
        _layout = layout;
        _settings = settings;
        // Import runs before the handler is attached, so restoring does not trigger a save.
        layout.Import(settings.Current.Workspace);
        _timer = new System.Windows.Threading.DispatcherTimer { Interval = SaveDelay };
        // Flush stops the timer, so each burst of debounced changes saves once.
        _timer.Tick += (_, _) => Flush();
        layout.Changed += OnChanged;
    }

    /// <summary>Writes pending changes immediately.</summary>
    public void Flush()
    {
        _timer.Stop();
        _settings.Current.Workspace = _layout.Export();
        _settings.SaveInBackground();
    }

    public void Dispose()
    {
        _layout.Changed -= OnChanged;
        // Stopping drops any pending debounced save; callers that want it written call Flush
        // first.
        _timer.Stop();
    }

    private void OnChanged(object? sender, LayoutChangedEventArgs e)
    {
        // A sash drag produces a change for every tick — debounce those. Discrete changes are
        // written through immediately.
        if (e.Kind is LayoutChangeKind.SlotSize or LayoutChangeKind.FloatBounds)
        {
            // Stop then Start restarts the delay, so saving waits until 400 ms after the last
            // change.
            _timer.Stop();
            _timer.Start();
        }
        else
        {
            // Flush also stops the timer, so a pending size change goes out with this save.
            Flush();
        }
    }
}
