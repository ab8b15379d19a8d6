using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels.Properties;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Builds a ribbon tab's groups out of the active selection's property sections. The Design tab owns the
/// same mechanism for the real rule, so a section a developer adds lands on Design the moment it exists.
/// </summary>
public sealed class RibbonSectionHost(RibbonTabItem tab)
{
    private readonly RibbonTabItem _tab = tab;
    private PropertiesViewModel? _source;
    private bool _queued;

    /// <summary>
    /// A tab clicked a couple of times a session profits by its groups being built on first selection rather than at start-up.
    /// Defaults to <see cref="LazyRibbonTabs.Enabled"/>.
    /// </summary>
    public bool RebuildOnlyWhenSelected { get; init; } = LazyRibbonTabs.Enabled;

    /// <summary>A bounded cache of built groups, keyed by the sections they were built from.</summary>
    public const int CacheSize = 6;
    private readonly List<(object[] Key, RibbonGroupBox[] Groups, List<Action> Listeners)> _cache = [];
    private readonly List<Action> _uncachedListeners = [];

    /// <summary>Which sections and editors this tab shows; both default to everything.</summary>
    public Func<PropertySection, bool>? SectionFilter { get; init; }
    public Func<PropertySection, PropertyEditor, bool>? EditorFilter { get; init; }

    /// <summary>Lays command-group groups ahead of the settings.</summary>
    public Action<RibbonTabItem, PropertiesViewModel>? Prepend { get; init; }

    /// <summary>Gives every numeric editor the same row height, with the name where it is easy to see.</summary>
    public bool AlignedRows { get; init; }

    /// <summary>
    /// What this tab is called for the thing under the cursor — a value, not a fixed "Selection".
    /// The Design tab takes it from the resolved layer, so it always agrees with the banner beside
    /// it rather than blinking on a separate copy of the same words.
    /// </summary>
    public Func<PropertiesViewModel, object?>? HeaderFor { get; init; }

    /// <summary>
    /// Lets a sibling own a group that does not fit the editor loop — the Design tab's arrangement
    /// pads, which need position-aware commands and a pad the developer can actually hit. When the
    /// hook takes it, it is responsible for the groups having <c>RibbonGroupBox.Tag</c> set (the
    /// central move sorts on it). The prepend and append points still fire.
    /// </summary>
    public Func<RibbonTabItem, PropertiesViewModel, bool>? CustomLayout { get; init; }

    /// <summary>Lays groups after the settings, for the operations on the selection.</summary>
    public Action<RibbonTabItem, PropertiesViewModel>? Append { get; init; }

    /// <summary>Points a caption at its glyph, resolved at the end of the key below. The Design tab's caption language.</summary>
    public Func<PropertySection, PropertyEditor, string?>? IconFor { get; init; }

    public void Attach(PropertiesViewModel source)
    {
        // Handlers are unhooked before the cache check so a re-attach to the same source does not
        // subscribe twice.
        if (_source is not null)
        {
            _source.Sections.CollectionChanged -= OnSections;
            _source.SectionsRetargeted -= OnRetargeted;
            _source.PropertyChanged -= OnSourceChanged;
        }
        // Stale groups must not outlive their subject, and a remembered arrangement must not hand a dead source's section back to the next selection.
        if (!ReferenceEquals(_source, source))
        {
            // Attaching the same source again keeps the cache, so a repeated Attach reuses built
            // groups.
            _cache.Clear();
        }

        _source = source;

        // Attach with null detaches: the tab is emptied by Rebuild and nothing is subscribed.
        if (_source is not null)
        {
            _source.Sections.CollectionChanged += OnSections;
            _source.SectionsRetargeted += OnRetargeted;
            _source.PropertyChanged += OnSourceChanged;
        }
        Rebuild();
    }

    private void OnSourceChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A null property name means every property changed, so the header is refreshed then as
        // well.
        if (e.PropertyName is nameof(PropertiesViewModel.Subtitle) or nameof(PropertiesViewModel.Title) or null)
        {
            UpdateHeader();
        }
    }

    private void UpdateHeader()
    {
        if (HeaderFor is null || _source is null) { return; }
        // Send priority so the caption changes ahead of queued layout work; the call is re-entered
        // on the UI thread and returns here.
        if (!_tab.Dispatcher.CheckAccess()) { _ = _tab.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, UpdateHeader); return; }
        object? header = HeaderFor(_source);
        // Assigning an equal header is skipped so the tab does not re-layout for an unchanged
        // caption.
        if (!Equals(_tab.Header, header)) { _tab.Header = header; }
    }

    /// <summary>
    /// A retarget keeps the same collection but swaps what it points at; treating it as a reset
    /// reuses the rebuild path.
    /// </summary>
    private void OnRetargeted(object? sender, EventArgs e) => OnSections(sender, new(NotifyCollectionChangedAction.Reset));

    private void OnSections(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateHeader();

        // Only from the UI thread: a notification from another thread falls through to the queued
        // rebuild, which marshals itself back.
        if (RebuildOnlyWhenSelected && !_tab.IsSelected && _tab.Dispatcher.CheckAccess())
        {
            LazyRibbonTabs.MarkStale(_tab, Rebuild);
            return;
        }

        // Sections arrive one notification per control when a document loads; rebuilding on each would redo the same work dozens of times.
        if (_queued) { return; }
        _queued = true;
        _ = _tab.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            _queued = false;
            Rebuild();
        });
    }

    /// <summary>
    /// Public so a ribbon language change can re-resolve the captions' icons without going through
    /// the source's section collection. TextBlock and the Fluent controls do not watch the image
    /// collection's keys, so an existing caption would otherwise keep the old language's glyph
    /// forever — the cache makes this cheap for the tabs the developer has not opened yet.
    /// </summary>
    public void Rebuild()
    {
        if (!_tab.Dispatcher.CheckAccess())
        {
            _ = _tab.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, Rebuild);
            return;
        }

        LazyRibbonTabs.ClearStale(_tab);
        RibbonGroupRelease.Clear(_tab);
        // Listeners from prepend, and from a custom layout with its append, belong to the groups
        // just cleared and are never reused, so they are dropped before the new build subscribes.
        Release(_uncachedListeners);
        // Nothing is rebuilt without a source, but the tab is already emptied above so no stale
        // groups remain.
        if (_source is null) { return; }
        UpdateHeader();
        PropertiesViewModel source = _source;
        _uncachedListeners.AddRange(Recording(() => Prepend?.Invoke(_tab, source)));

        // A sibling that answers the hook owns this tab's layout outright; an editor the loop
        // cannot draw (the arrangement pads) goes through here rather than the caller rebuilding
        // the tab behind this host's back.
        bool custom = false;
        // The lambda assigns custom, so the flag is only meaningful after Recording returns; a
        // null hook leaves it false and the normal loop runs.
        _uncachedListeners.AddRange(Recording(() => custom = CustomLayout?.Invoke(_tab, source) ?? false));
        // A custom layout is never cached, and its listeners all go to _uncachedListeners.
        if (custom)
        {
            _uncachedListeners.AddRange(Recording(() => Append?.Invoke(_tab, source)));
            RibbonPolish.Apply(_tab);
            return;
        }

        object[] key = CacheKey(source);
        // A hit replays groups whose bindings still point at the same section and editor
        // instances, which is why the key compares by reference.
        RibbonGroupBox[]? cached = TakeCached(key);
        if (cached is not null)
        {
            foreach (RibbonGroupBox group in cached) { _tab.Groups.Add(group); }
            // Downstream tabs read the arrangement to place themselves, so it has to replay: switching back must reproduce the earlier state.
            RibbonPolish.Apply(_tab);
            CacheHits++;
            return;
        }

        // Counted after Prepend has run, so the cached slice starts at the first section group.
        int before = _tab.Groups.Count;
        // The section listeners go with the cache entry rather than into _uncachedListeners, so
        // they stay live while their groups are cached and are released only on eviction or
        // replacement.
        List<Action> listeners = Recording(() => BuildSections(source));
        // Append's groups and the buttons it folds into section groups are stored with the cached
        // ones, so its listeners go with the cache entry too.
        listeners.AddRange(Recording(() => Append?.Invoke(_tab, source)));
        RibbonPolish.Apply(_tab);
        // Only groups added after the prepend point are cached; prepended groups are rebuilt every
        // time and never stored.
        Store(key, [.. _tab.Groups.Skip(before)], listeners);
    }

    private void BuildSections(PropertiesViewModel source)
    {
        foreach (PropertySection section in source.Sections)
        {
            if (SectionFilter?.Invoke(section) == false) { continue; }

            RibbonGroupBox group = new() { Header = section.Header, Icon = Find(section.Icon) };
            foreach (PropertyEditor editor in section.Editors)
            {
                if (EditorFilter?.Invoke(section, editor) == false) { continue; }
                if (AlignedRows) { RibbonRows.Add(group, editor, section.Icon, IconFor?.Invoke(section, editor)); }
                else { AddEditor(group, editor, section.Icon); }
            }
            if (AlignedRows) { RibbonRows.Align(group); }

            if (group.Items.Count > 0) { _tab.Groups.Add(group); }
        }
    }

    /// <summary>Counts remembered layouts answered, so the cache is demonstrably doing the work rather than sitting there unused.</summary>
    public int CacheHits { get; private set; }

    /// <summary>How many layouts are remembered — a testable handle on the otherwise-invisible cache.</summary>
    public int CachedLayouts => _cache.Count;

    private static object[] CacheKey(PropertiesViewModel source)
    {
        List<object> key = [];
        foreach (PropertySection section in source.Sections)
        {
            key.Add(section);
            foreach (PropertyEditor editor in section.Editors)
            {
                key.Add(editor);
                switch (editor)
                {
                    // Toggle and action rows build one control per item, so the item count is part
                    // of the key; the same editor object with a different number of items needs a
                    // fresh layout.
                    case ToggleRowEditor toggles: key.Add(toggles.Items.Count); break;
                    case ActionEditor actions: key.Add(actions.Buttons.Count); break;
                }
            }
        }
        return [.. key];
    }

    private static bool SameKey(object[] a, object[] b)
    {
        if (a.Length != b.Length) { return false; }
        for (int i = 0; i < a.Length; i++)
        {
            // A slot holding a boxed int is a count from CacheKey and compares by value; every
            // other slot is a section or editor and must be the same instance. Example: an
            // identical key but with 3 toggle items where there were 2 misses, because the built
            // row would have one toggle too few.
            if ((a[i], b[i]) is (int x, int y) ? x != y : !ReferenceEquals(a[i], b[i])) { return false; }
        }
        return true;
    }

    private RibbonGroupBox[]? TakeCached(object[] key)
    {
        // Entries are kept oldest first, so index 0 is always the least recently used.
        int index = _cache.FindIndex(c => SameKey(c.Key, key));
        if (index < 0) { return null; }
        (object[] Key, RibbonGroupBox[] Groups, List<Action> Listeners) found = _cache[index];
        // Move to the back of the queue so the entry being revisited is not the one the next new selection evicts.
        _cache.RemoveAt(index);
        _cache.Add(found);
        return found.Groups;
    }

    private void Store(object[] key, RibbonGroupBox[] groups, List<Action> listeners)
    {
        // An entry under an equal key is replaced rather than kept beside the fresh one.
        foreach (var stale in _cache.Where(c => SameKey(c.Key, key)).ToList())
        {
            Evict(stale);
        }
        _cache.Add((key, groups, listeners));
        // At most one entry is over the limit after each Add, so evicting the front once keeps the
        // cache at CacheSize.
        if (_cache.Count > CacheSize) { Evict(_cache[0]); }
    }

    private void Evict((object[] Key, RibbonGroupBox[] Groups, List<Action> Listeners) entry)
    {
        _cache.Remove(entry);
        // Eviction unsubscribes the entry's listeners; its groups were already removed from the
        // tab by RibbonGroupRelease.Clear.
        Release(entry.Listeners);
    }

    /// <summary>Resolves an icon to the image the Fluent controls draw, or nothing.</summary>
    internal static object? Find(string? key) => key is null ? null : Application.Current?.TryFindResource(key);

    /// <summary>Maps one property editor onto the Fluent control that renders it.</summary>
    public static void AddEditor(RibbonGroupBox group, PropertyEditor editor, string? icon)
    {
        switch (editor)
        {
            case NumberEditor number:
                group.Items.Add(Field(number, number.Label));
                break;

            case PairEditor pair:
                // A pair points at a position, and "4 by 2" reads unlike anything else —
                // naming the axis keeps the two numbers meaningful on their own.
                group.Items.Add(PairField(pair, first: true, label: $"{pair.Label} {pair.FirstLabel}"));
                group.Items.Add(PairField(pair, first: false, label: $"{pair.Label} {pair.SecondLabel}"));
                break;

            case InsetsEditor insets:
                group.Items.Add(Box(insets));
                break;

            case BoolEditor flag:
                group.Items.Add(Check(flag));
                break;

            case ChoiceEditor choice:
                group.Items.Add(Choice(choice, icon));
                break;

            case ColorEditor color:
                group.Items.Add(Color(color));
                break;

            case TextEditor text:
                group.Items.Add(Text(text));
                break;

            case ToggleRowEditor toggles:
                List<ToggleButton> controls = toggles.Items.Select(Toggle).ToList();
                foreach (ToggleButton control in controls) { group.Items.Add(control); }
                OnRetarget(toggles, () =>
                {
                    // Bounded by both counts; a retarget that changes the item count is caught by
                    // the cache key, so surplus items here are left unbound.
                    for (int i = 0; i < controls.Count && i < toggles.Items.Count; i++) { BindToggle(controls[i], toggles.Items[i]); }
                });
                break;

            case ActionEditor actions:
                List<Fluent.Button> buttons = [];
                foreach (ActionButton action in actions.Buttons)
                {
                    string? glyph = action.Icon ?? actions.Icon ?? icon;
                    Fluent.Button button = new()
                    {
                        Header = action.Text,
                        Icon = Find(glyph),
                        LargeIcon = Find($"{glyph}.Large") ?? Find(glyph),
                        Command = action.Command,
                        SizeDefinition = action.Primary ? "Large" : "Middle",
                        ToolTip = actions.Hint ?? action.Text
                    };
                    buttons.Add(button);
                    group.Items.Add(button);
                }
                OnRetarget(actions, () =>
                {
                    // Only the command is re-read; header, icon and size keep the values of the
                    // buttons as first built.
                    for (int i = 0; i < buttons.Count && i < actions.Buttons.Count; i++) { buttons[i].Command = actions.Buttons[i].Command; }
                });
                break;

            case AssetEditor asset:
                Fluent.Button browse = new()
                {
                    Icon = Find("Icon.Picture"),
                    SizeDefinition = "Middle"
                };
                // Called once at build and again on every retarget, so header, command and tooltip
                // always reflect the current asset editor.
                void Show()
                {
                    browse.Header = asset.BrowseText;
                    browse.Command = asset.BrowseCommand;
                    browse.ToolTip = $"{asset.Label}: {asset.Info}";
                }
                Show();
                OnRetarget(asset, Show);
                group.Items.Add(browse);
                break;

            default:
                group.Items.Add(new ContentControl { Content = editor, MinWidth = 160, Margin = new(2) });
                break;
        }
    }

    /// <summary>A property beside the image that names it, so a row can be scanned down the left edge.</summary>
    internal static FrameworkElement Labeled(string caption, FrameworkElement control, string? tip = null)
    {
        DockPanel row = new()
        {
            Margin = new(2, 1, 4, 1), Height = 24, LastChildFill = true, ToolTip = tip
        };
        TextBlock name = new()
        {
            Text = caption, VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new(0, 0, 6, 0), FontSize = 12
        };
        name.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        DockPanel.SetDock(name, Dock.Left);
        row.Children.Add(name);
        row.Children.Add(control);
        System.Windows.Automation.AutomationProperties.SetName(control, caption);
        return row;
    }

    /// <summary>Caption and value share one row; the notation makes it read as a property rather than a glyph.</summary>
    internal static Wpf.Controls.ScrubField Field(NumberEditor n, string label)
    {
        Wpf.Controls.ScrubField field = new()
        {
            Label = label,
            // Wide enough for the name, within fixed bounds.
            Width = Math.Clamp(64 + label.Length * 6.5, 104, 190),
            Margin = new(2, 1, 4, 1),
            Height = 24
        };
        BindNumber(field, n, label);
        OnRetarget(n, () => BindNumber(field, n, label));
        return field;
    }

    internal static Wpf.Controls.ScrubField PairField(PairEditor p, bool first, string label)
    {
        Wpf.Controls.ScrubField field = Field(first ? p.First : p.Second, label);
        // Field already registers a retarget that rebinds the original number; this second one
        // rebinds to whichever of the pair's numbers is current.
        OnRetarget(p, () => BindNumber(field, first ? p.First : p.Second, label));
        return field;
    }

    /// <summary>
    /// Once per control rather than once per selection change: re-binding a control that already has the binding makes
    /// the engine drop and recompute it. The scrub settings follow from the editor's own declaration.
    /// </summary>
    internal static void BindNumber(Wpf.Controls.ScrubField f, NumberEditor n, string label)
    {
        f.Step = n.Step; f.Decimals = n.Decimals; f.Minimum = n.Minimum;
        f.Maximum = n.Maximum; f.Unit = n.Unit ?? string.Empty;
        f.ToolTip = Tip(n, label);
        // A value typed beside a slider should be one undo entry, not a slider's worth —
        // the declaration is the caller's business, not the control's.
        f.BeginGestureCommand = n.BeginGestureCommand;
        f.EndGestureCommand = n.EndGestureCommand;
        f.ResetCommand = n.ResetCommand;
        // Everything above this is reassigned on every call because retargeting may change it;
        // only the value bindings are skipped when the source is unchanged.
        if (BindingOperations.GetBinding(f, Wpf.Controls.ScrubField.ValueProperty)?.Source == n) { return; }
        f.SetBinding(Wpf.Controls.ScrubField.ValueProperty, new System.Windows.Data.Binding(nameof(NumberEditor.Value)) { Source = n, Mode = System.Windows.Data.BindingMode.TwoWay });
        f.SetBinding(Wpf.Controls.ScrubField.IsMixedProperty, new System.Windows.Data.Binding(nameof(PropertyEditor.IsMixed)) { Source = n, Mode = System.Windows.Data.BindingMode.OneWay });
        f.SetBinding(Wpf.Controls.ScrubField.IsOverriddenProperty, new System.Windows.Data.Binding(nameof(PropertyEditor.IsOverridden)) { Source = n, Mode = System.Windows.Data.BindingMode.OneWay });
        f.SetBinding(Wpf.Controls.ScrubField.IsInheritedProperty, new System.Windows.Data.Binding(nameof(PropertyEditor.IsInherited)) { Source = n, Mode = System.Windows.Data.BindingMode.OneWay });
    }

    /// <summary>Re-reads the source under new editor objects. Needed because each layer builds its own editors.</summary>
    internal static void OnRetarget(System.ComponentModel.INotifyPropertyChanged source, Action pull) =>
        Listen(source, (_, e) => { if (string.IsNullOrEmpty(e.PropertyName)) { pull(); } });

    /// <summary>
    /// A listener that subscribes, and is recorded while a section is being built so it can be released when
    /// the section is rebuilt. Most of these subject-less editors live on PropertiesViewModel, which outlives
    /// every rebuild; without this they accumulated without bound across a session of selections.
    /// </summary>
    internal static void Listen(System.ComponentModel.INotifyPropertyChanged source, System.ComponentModel.PropertyChangedEventHandler handler)
    {
        source.PropertyChanged += handler;
        // Recorded only while a Recording call is active; outside one the subscription has no
        // matching unsubscribe here.
        s_listening?.Add(() => source.PropertyChanged -= handler);
    }

    /// <summary>
    /// Thread-static so a build on one dispatcher thread never records into another thread's list;
    /// null outside Recording, which makes Listen subscribe without recording.
    /// </summary>
    [ThreadStatic]
    private static List<Action>? s_listening;

    /// <summary>Everything a build subscribes to, so it can be unsubscribed wholesale when its groups are replaced.</summary>
    private static List<Action> Recording(Action build)
    {
        // The previous list is restored in finally, so nested Recording calls each collect only
        // their own listeners, and an exception in the build cannot leave later subscriptions
        // recorded into this list.
        List<Action>? previous = s_listening;
        List<Action> recorded = [];
        s_listening = recorded;
        try { build(); } finally { s_listening = previous; }
        return recorded;
    }

    private static void Release(List<Action> listeners)
    {
        foreach (var unsubscribe in listeners) { unsubscribe(); }
        listeners.Clear();
    }

    /// <summary>How many live subscriptions this host holds, for leak diagnostics; zero once a released section is dropped.</summary>
    public int ListenerCount => _uncachedListeners.Count + _cache.Sum(c => c.Listeners.Count);

    internal static void BindOptions(System.Windows.Controls.ComboBox box, ChoiceEditor c)
    {
        Combo.SetPlaceholder(box, c.Placeholder);
        // Same options instance means the existing bindings are still right; only the placeholder
        // above needed refreshing.
        if (ReferenceEquals(box.ItemsSource, c.Options)) { return; }
        // Replacing an ItemsSource out from under a live SelectedItem binding is what made the font box go blank;
        // the binding is dropped first and re-established, rather than trusted to survive the reassignment.
        BindingOperations.ClearBinding(box, System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
        box.ItemsSource = c.Options;
        box.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new System.Windows.Data.Binding(nameof(ChoiceEditor.Selected)) { Source = c, Mode = System.Windows.Data.BindingMode.TwoWay });
    }

    private static FrameworkElement Box(InsetsEditor i)
    {
        Wpf.Controls.BoxModelEditor box = new()
        {
            // The advanced per-corner view stays out of the ribbon; the side panel can still offer it.
            ShowInner = false,
            OuterLabel = i.Label.ToUpperInvariant(),
            Width = 132,
            Margin = new(2, 0, 4, 0),
            ToolTip = $"{i.Label}: click a side to type; the chain links all four sides",
            LinkIcon = System.Windows.Application.Current?.TryFindResource("Icon.Link") as System.Windows.Media.ImageSource,
            UnlinkIcon = System.Windows.Application.Current?.TryFindResource("Icon.Unlink") as System.Windows.Media.ImageSource
        };
        box.SetBinding(Wpf.Controls.BoxModelEditor.OuterProperty, new System.Windows.Data.Binding(nameof(InsetsEditor.Box)) { Source = i, Mode = System.Windows.Data.BindingMode.TwoWay });
        box.SetBinding(Wpf.Controls.BoxModelEditor.OuterMixedProperty, new System.Windows.Data.Binding(nameof(InsetsEditor.IsMixed)) { Source = i, Mode = System.Windows.Data.BindingMode.OneWay });
        box.SetBinding(Wpf.Controls.BoxModelEditor.IsLinkedProperty, new System.Windows.Data.Binding(nameof(InsetsEditor.Linked)) { Source = i, Mode = System.Windows.Data.BindingMode.TwoWay });
        return box;
    }

    /// <summary>The hover text a field carries on every surface; says what it does and, where useful, how to enter it.</summary>
    private static string Tip(PropertyEditor editor, string header) => editor.Hint is { Length: > 0 } hint
        ? $"{header}\n{hint}"
        : $"{header}{(editor is NumberEditor n && !string.IsNullOrEmpty(n.Unit) ? $" ({n.Unit})" : string.Empty)}\nDrag the label to scrub; type arithmetic like 120+20";

    private static Fluent.CheckBox Check(BoolEditor b)
    {
        // The ribbon's own idiom for an on/off value is a ToggleButton, but it toggles against a three-valued
        // IsChecked — and leaving that null on what is a plain bool put the button in its indeterminate style
        // on every checkbox (a grey square instead of a tick), even when the value is false. A CheckBox here
        // is two-valued, which is what BoolEditor is.
        Fluent.CheckBox check = new() { Header = b.Text ?? b.Label, IsThreeState = false, SizeDefinition = "Middle", ToolTip = b.Hint ?? b.Label };
        // Set while pushing the model value into the box so that the Click handler does not write
        // it straight back.
        bool updating = false;
        void Pull() { updating = true; check.IsChecked = b.Value; updating = false; }
        Pull();
        check.Click += (_, _) => { if (!updating) { b.Value = check.IsChecked ?? false; } };
        Listen(b, (_, e) => { if (e.PropertyName is nameof(BoolEditor.Value) or "" or null) { Pull(); } });
        return check;
    }

    private static UIElement Choice(ChoiceEditor c, string? icon)
    {
        // Segmented choices and choices with icons get a drop-down of checkable items; plain text
        // choices fall through to a combo box.
        if (c.Segmented || c.Options.Any(o => o.Icon is not null))
        {
            DropDownButton dd = new()
            {
                Header = $"{c.Label}: {c.Selected?.Label ?? c.Placeholder}",
                Icon = Find(c.Selected?.Icon ?? icon),
                SizeDefinition = "Middle",
                ToolTip = c.Hint ?? c.Label
            };
            void Rebuild()
            {
                dd.Header = $"{c.Label}: {c.Selected?.Label ?? c.Placeholder}";
                dd.Icon = Find(c.Selected?.Icon ?? icon);
                // Items are recreated on every selection change so that only the selected option
                // shows as checked.
                dd.Items.Clear();
                // Copied with ToList so a change to Options during the loop does not break the
                // enumeration.
                foreach (ChoiceOption option in c.Options.ToList())
                {
                    Fluent.MenuItem item = new() { Header = option.Label, Icon = Find(option.Icon), IsCheckable = true, IsChecked = ReferenceEquals(option, c.Selected) };
                    ChoiceOption captured = option;
                    item.Click += (_, _) => c.Selected = captured;
                    dd.Items.Add(item);
                }
            }
            Rebuild();
            Listen(c, (_, e) => { if (e.PropertyName is nameof(ChoiceEditor.Selected) or "" or null) { Rebuild(); } });
            return dd;
        }

        System.Windows.Controls.ComboBox box = new() { IsEditable = false, DisplayMemberPath = nameof(ChoiceOption.Label), MinWidth = 120, MaxWidth = 200, ToolTip = c.Hint ?? c.Label };
        BindOptions(box, c);
        // A placeholder change is pushed straight to the box; a retarget re-binds the options.
        // Choosing only changes Selected, which the binding already handles.
        Listen(c, (_, e) =>
        {
            if (e.PropertyName is nameof(ChoiceEditor.Placeholder))
            {
                Combo.SetPlaceholder(box, c.Placeholder);
            }
            else if (string.IsNullOrEmpty(e.PropertyName))
            {
                BindOptions(box, c);
            }
        });
        return Labeled(c.Label, box, c.Hint);
    }

    private static UIElement Color(ColorEditor c)
    {
        Wpf.Controls.ColorPicker picker = new()
        {
            AllowNone = c.AllowNone,
            AllowAlpha = c.AllowAlpha,
            Theme = c.Theme,
            ToolTip = c.Hint ?? c.Label
        };
        OnRetarget(c, () =>
        {
            picker.AllowNone = c.AllowNone;
            picker.AllowAlpha = c.AllowAlpha;
            picker.Theme = c.Theme;
        });
        System.Windows.Automation.AutomationProperties.SetName(picker, c.Label);
        picker.SetBinding(Wpf.Controls.ColorPicker.SelectedColorProperty, new System.Windows.Data.Binding(nameof(ColorEditor.Value)) { Source = c, Mode = System.Windows.Data.BindingMode.TwoWay });
        picker.SetBinding(Wpf.Controls.ColorPicker.IsMixedProperty, new System.Windows.Data.Binding(nameof(ColorEditor.IsMixed)) { Source = c });
        return Labeled(c.Label, picker, c.Hint);
    }

    private static UIElement Text(TextEditor t)
    {
        System.Windows.Controls.TextBox box = new()
        {
            Width = 170, VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
            ToolTip = t.Hint ?? t.Placeholder ?? t.Label, Tag = t.Placeholder
        };
        // Written back only on focus loss, so typing records one change per edit instead of one
        // per keystroke.
        box.SetBinding(System.Windows.Controls.TextBox.TextProperty, new System.Windows.Data.Binding(nameof(TextEditor.Value)) { Source = t, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus });
        return Labeled(t.Label, box, t.Hint);
    }

    /// <summary>One toggle of a set; each box owns its own item because a ribbon control cannot be shared between panels.</summary>
    private static ToggleButton Toggle(ToggleItem item)
    {
        ToggleButton toggle = new() { Header = item.Text };
        // A caller that passes no icon still earns one.
        toggle.Icon = Find(item.Icon) ?? Find("Icon.Check");
        toggle.SizeDefinition = "Small";
        toggle.ToolTip = item.Tooltip ?? item.Text;
        BindToggle(toggle, item);
        return toggle;
    }

    /// <summary>Re-points the toggle at the item it now presents. Guarded, because repeating an unchanged binding would make the engine recompute it.</summary>
    private static void BindToggle(ToggleButton toggle, ToggleItem item)
    {
        // Checked by source identity, so rebinding to the same item is a no-op and a new item
        // replaces the binding.
        if (BindingOperations.GetBinding(toggle, ToggleButton.IsCheckedProperty)?.Source == item) { return; }
        toggle.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(nameof(ToggleItem.IsChecked)) { Source = item, Mode = System.Windows.Data.BindingMode.TwoWay });
    }
}
