using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Fluent;

namespace NortaRo.App.Tabs;

/// <summary>
/// How a ribbon tab's content gets built.
///
/// By default every tab's `.xaml` is loaded and applied up front. Behind
/// <see cref="Enabled"/> the content is instead built when the tab is first
/// shown or selected.
///
/// Code that reaches tab content through typed fields must therefore be gated
/// on <see cref="ILazyRibbonTab.IsContentLoaded"/>.
/// </summary>
public static class LazyRibbonTabs
{
    public const string LazyVariable = "NORTARO_LAZY_RIBBON";
    public const string EagerVariable = "NORTARO_EAGER_RIBBON";

    // Deferral is off unless the lazy variable is set to "1".
    private static bool s_enabled =
        Environment.GetEnvironmentVariable(LazyVariable) == "1";

    /// <summary>
    /// Whether the eager variable leaves deferral permitted.
    /// </summary>
    public static bool AllowedByEnvironment =>
        Environment.GetEnvironmentVariable(EagerVariable) != "1";

    /// <summary>
    /// The thread override wins over the process-wide value, and the setter only changes the
    /// process-wide value, so a thread with an override keeps it after a set.
    /// </summary>
    public static bool Enabled
    {
        get => t_enabled ?? s_enabled;
        set => s_enabled = value;
    }

    /// <summary>
    /// Per-thread override of <see cref="Enabled"/>; null falls back to the
    /// process-wide value.
    /// </summary>
    [ThreadStatic]
    private static bool? t_enabled;

    /// <summary>
    /// Passing null removes this thread's override; the value is per thread, so a test thread can
    /// flip deferral without affecting the UI thread of another test.
    /// </summary>
    public static void SetForThread(bool? enabled) => t_enabled = enabled;

    /// <summary>
    /// Keeps the tab's header (and KeyTip) but no body. Call from the tab's
    /// constructor *instead of* `InitializeComponent`.
    /// </summary>
    /// <returns>False when deferral is off and the caller must build immediately.</returns>
    public static bool Defer(
        RibbonTabItem tab,
        object header,
        string keyTip,
        bool buildWhenVisible = true)
    {
        // Nothing is touched when deferral is off: the header and KeyTip then come from the tab's
        // own XAML once the caller builds it.
        if (!Enabled)
        {
            return false;
        }

        tab.Header = header;
        tab.KeyTip = keyTip;

        // Also build when the tab first becomes visible, so its groups and key
        // tips exist before it is selected.
        if (buildWhenVisible)
        {
            tab.IsVisibleChanged += OnVisibleChanged;
        }

        return true;
    }

    /// <summary>
    /// Builds the content when the user opens the tab. Each tab forwards
    /// `OnPropertyChanged` here so there is exactly one place that knows this.
    /// </summary>
    public static void OnPropertyChanged(RibbonTabItem tab, DependencyPropertyChangedEventArgs e)
    {
        if (ReferenceEquals(e.Property, RibbonTabItem.IsSelectedProperty)
            && e.NewValue is true)
        {
            Ensure(tab);
        }
    }

    /// <summary>
    /// Builds the tab content as soon as it becomes visible. Tabs that stay
    /// hidden remain unbuilt.
    /// </summary>
    private static void OnVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true
            || sender is not RibbonTabItem tab)
        {
            return;
        }

        // Deferred to Background priority so a tab that flickers visible and then hidden within
        // one layout pass is not built; the check inside drops it if it is hidden again.
        tab.Dispatcher.BeginInvoke(() =>
        {
            if (!tab.IsVisible)
            {
                return;
            }

            // Unhooked only once the build actually runs, so a visibility change that was skipped
            // still leaves the handler in place for the next one.
            tab.IsVisibleChanged -= OnVisibleChanged;
            Ensure(tab);
        }, DispatcherPriority.Background);
    }

    /// <summary>
    /// Builds the content of any tab and runs a pending refill. Idempotent;
    /// safe on a tab that was never deferred (it is already built, and
    /// <see cref="IsStale"/> still applies).
    /// </summary>
    public static void Ensure(RibbonTabItem tab)
    {
        // A tab that never implements ILazyRibbonTab, or is already built, falls through to the
        // refill check only.
        if (tab is ILazyRibbonTab { IsContentLoaded: false } lazy)
        {
            lazy.LoadContent();
        }

        // The refill is removed before it runs, so a refill that marks the tab stale again queues
        // a new one instead of being lost, and an exception from it does not leave it queued.
        if (tab is not null && s_stale.TryGetValue(tab, out var refill))
        {
            s_stale.Remove(tab);
            refill();
        }
    }

    // ------------------------------------------------------------------
    // Refill on open
    // ------------------------------------------------------------------

    private static readonly ConditionalWeakTable<RibbonTabItem, Action> s_stale = new();

    /// <summary>
    /// Queues <paramref name="refill"/> to run the next time the tab is ensured,
    /// replacing any refill already queued for it.
    /// </summary>
    public static void MarkStale(RibbonTabItem tab, Action refill) =>
        s_stale.AddOrUpdate(tab, refill);

    /// <summary>
    /// Drops a pending refill without running it.
    /// </summary>
    public static void ClearStale(RibbonTabItem tab) => s_stale.Remove(tab);

    /// <summary>
    /// The table holds tabs weakly, so a queued refill never keeps a discarded tab alive.
    /// </summary>
    public static bool IsStale(RibbonTabItem tab) => s_stale.TryGetValue(tab, out _);

    // ------------------------------------------------------------------
    // Open-on-select without touching callers
    // ------------------------------------------------------------------

    /// <summary>
    /// Builds a tab the moment it is *selected*, so callers keep doing what
    /// they did before (`Ribbon.SelectedTabItem = …`).
    /// </summary>
    public static void TrackSelection(Ribbon ribbon)
    {
        ribbon.SelectedTabChanged += (_, _) =>
        {
            // SelectedTabItem can be null when the selection is cleared; Ensure tolerates a null
            // tab.
            Ensure(ribbon.SelectedTabItem);
        };
    }

    // ------------------------------------------------------------------
    // The test runner's whole-ribbon view
    // ------------------------------------------------------------------

    /// <summary>
    /// Builds every remaining tab *without* selecting any.
    /// </summary>
    public static void LoadAll(Ribbon ribbon)
    {
        var built = false;

        // The list is copied first so building a tab cannot invalidate the enumeration of the
        // ribbon's tab collection.
        foreach (var tab in ribbon.Tabs.ToList())
        {
            // Recorded before Ensure, since afterwards every tab reports loaded.
            built |= tab is ILazyRibbonTab { IsContentLoaded: false };
            Ensure(tab);
        }

        // Let the dispatcher work through what the batch queued before returning.
        if (built && !ribbon.Dispatcher.HasShutdownStarted)
        {
            // A synchronous no-op at DataBind priority returns only after all queued work at
            // higher priority has run, including bindings the new content queued.
            ribbon.Dispatcher.Invoke(static () => { }, DispatcherPriority.DataBind);
        }
    }

    /// <summary>
    /// Runs <paramref name="action"/> once the tab's content exists. Typed
    /// fields on a deferred tab are null until it builds, so anything above them
    /// must queue.
    /// </summary>
    public static void WhenBuilt(RibbonTabItem tab, Action action)
    {
        // Built tabs, and tabs that are not lazy at all, run the action at once on the calling
        // thread.
        if (tab is not ILazyRibbonTab { IsContentLoaded: false } lazy)
        {
            action();
            return;
        }

        EventHandler? handler = null;
        handler = (_, _) =>
        {
            // Unsubscribed first so the action runs once even if ContentLoaded is raised again.
            lazy.ContentLoaded -= handler;
            action();
        };
        lazy.ContentLoaded += handler;
    }

    /// <summary>
    /// Once the tab is built, registers its names in the window's name scope so
    /// they resolve from the window. Names the window already has are kept.
    /// </summary>
    public static void ShareNames(FrameworkElement window, RibbonTabItem tab)
    {
        WhenBuilt(tab, () =>
        {
            // Either scope can be missing, for example a window without its own name scope; then
            // nothing is shared.
            if (NameScope.GetNameScope(window) is not { } scope
                || NameScope.GetNameScope(tab) is not IEnumerable<KeyValuePair<string, object>> own)
            {
                return;
            }

            // Copied to a list because registering in the window's scope could otherwise touch the
            // scope being enumerated when both are the same object.
            foreach (var (name, element) in own.ToList())
            {
                if (scope.FindName(name) is null)
                {
                    scope.RegisterName(name, element);
                }
            }
        });
    }

    // ------------------------------------------------------------------
    // Eager prefetch
    // ------------------------------------------------------------------

    public static bool AllLoaded(Ribbon ribbon) =>
        ribbon.Tabs.All(t => t is not ILazyRibbonTab { IsContentLoaded: false } && !IsStale(t));

    /// <summary>
    /// Builds exactly one unbuilt tab per queued idle callback (see
    /// <see cref="LoadWhenIdle"/>): yields between tabs so input can interleave
    /// and re-reads the tab list each turn, so a tab built meanwhile is never
    /// built twice. Queues another callback until none remain.
    /// </summary>
    private static void PrefetchNext(Ribbon ribbon)
    {
        // Stale tabs are not picked here, only unbuilt ones; a pending refill waits for its tab to
        // be ensured.
        var next = ribbon.Tabs.FirstOrDefault(t => t is ILazyRibbonTab { IsContentLoaded: false });
        if (next is null)
        {
            return;
        }

        Ensure(next);
        // Rescheduling at ApplicationIdle rather than looping lets input run between tabs.
        ribbon.Dispatcher.BeginInvoke(() => PrefetchNext(ribbon), DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Runs <paramref name="handler"/> when each tab that is *currently*
    /// deferred gets built; tabs that are already built are skipped.
    /// </summary>
    public static void WhenLoaded(Ribbon ribbon, Action<RibbonTabItem> handler)
    {
        foreach (var tab in ribbon.Tabs)
        {
            if (tab is ILazyRibbonTab { IsContentLoaded: false } lazy)
            {
                var captured = tab;
                // The handler stays subscribed; it runs again if the tab raises ContentLoaded
                // again.
                lazy.ContentLoaded += (_, _) => handler(captured);
            }
        }
    }

    /// <summary>
    /// Builds the remaining tabs after the ribbon is otherwise usable.
    /// </summary>
    public static void LoadWhenIdle(Ribbon ribbon)
    {
        // One tab per idle callback, so input is processed between tabs.
        ribbon.Dispatcher.BeginInvoke(() => PrefetchNext(ribbon), DispatcherPriority.ApplicationIdle);
    }
}
