using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Adaptive sizing for <see cref="RibbonGroupBox"/>. It names the groups, normalises the size definitions of
/// their controls, gives collapsed groups their large icons and generates the tab's reduce order.
/// </summary>
public static class RibbonAdaptive
{
    /// <summary>
    /// Edge length, in device-independent pixels, of the custom icon size given to groups that have
    /// none, so their collapsed button shows a 32 by 32 large icon.
    /// </summary>
    public const double FoldedIconSize = 32d;

    /// <summary>
    /// Marks tabs whose reduce order this class wrote, so a later Apply regenerates it while an
    /// order set by hand is kept; the weak table lets the tab be collected.
    /// </summary>
    private static readonly ConditionalWeakTable<RibbonTabItem, object> Generated = new();
    private static readonly ConditionalWeakTable<RibbonTabItem, Func<IReadOnlyList<RibbonGroupBox>, string>> Builders = new();

    /// <summary>
    /// Keeps a control at its middle size, with its caption, in every state of its group.
    /// </summary>
    public static readonly DependencyProperty KeepCaptionProperty =
        DependencyProperty.RegisterAttached("KeepCaption", typeof(bool), typeof(RibbonAdaptive), new PropertyMetadata(false));

    /// <summary>
    /// Keeps a control at its largest size through every state of its group.
    /// </summary>
    public static readonly DependencyProperty KeepLargeProperty =
        DependencyProperty.RegisterAttached("KeepLarge", typeof(bool), typeof(RibbonAdaptive), new PropertyMetadata(false));

    /// <summary>
    /// Installs a builder that computes the reduce order of <paramref name="tab"/> instead of the generated one.
    /// </summary>
    public static void SetReduceOrderBuilder(RibbonTabItem tab, Func<IReadOnlyList<RibbonGroupBox>, string> builder)
        => Builders.AddOrUpdate(tab, builder);

    /// <summary>
    /// Safe to call again on the same tab: names, icons, size definitions, icon sizes and the
    /// MinWidth binding are only set where nothing is set yet.
    /// </summary>
    public static void Apply(RibbonTabItem tab)
    {
        // Snapshot of the groups, so the index used in generated names and the list handed to the
        // reduce order builder stay stable while groups are changed.
        var groups = new List<RibbonGroupBox>(tab.Groups);
        for (var i = 0; i < groups.Count; i++)
        {
            var g = groups[i];
            if (string.IsNullOrEmpty(g.Name))
            {
                // The index prefix keeps names unique when headers repeat or sanitise to nothing;
                // a group at index 2 headed "Insert & Media" becomes "G2_InsertMedia".
                g.Name = $"G{i}_{Sanitize(g.Header as string)}";
            }
            if (g.Icon is null)
            {
                var icon = FirstIcon(g);
                if (icon is not null)
                {
                    g.Icon = icon;
                }
            }
            // Runs before the items are normalised, so it sees the item icons as they stand.
            GiveLargeIcon(g);
            foreach (var item in g.Items.OfType<DependencyObject>())
            {
                Normalize(item);
            }
            // Must follow Normalize: it only sees buttons whose definition is already middle,
            // small, small.
            KeepLoneCaption(g);
            RibbonFormAlign.Install(g);

            // The minimum width keeps room for the header caption and the dialog launcher.
            if (BindingOperations.GetMultiBindingExpression(g, FrameworkElement.MinWidthProperty) is null)
            {
                var binding = new MultiBinding { Converter = HeaderWidthConverter.Instance, ConverterParameter = g };
                binding.Bindings.Add(new Binding("State") { Source = g });
                binding.Bindings.Add(new Binding("Header") { Source = g });
                binding.Bindings.Add(new Binding("IsLauncherVisible") { Source = g });
                g.SetBinding(FrameworkElement.MinWidthProperty, binding);
            }
        }
        // A custom builder always wins, even over a reduce order set in markup.
        if (Builders.TryGetValue(tab, out var customBuilder))
        {
            tab.ReduceOrder = customBuilder(groups);
        }
        else if (string.IsNullOrWhiteSpace(tab.ReduceOrder) || Generated.TryGetValue(tab, out _))
        {
            // Regenerated only when the tab had no order or the last one came from here, so a
            // hand-written order is never overwritten.
            tab.ReduceOrder = GenerateReduceOrder(groups);
            Generated.AddOrUpdate(tab, new object());
        }
    }

    /// <summary>
    /// Orders the groups for reduction: groups holding a gallery lead with their parenthesised names, then the
    /// groups from last to first, twice, then once more from the last down to the second.
    /// </summary>
    public static string GenerateReduceOrder(IReadOnlyList<RibbonGroupBox> groups)
    {
        var steps = new List<string>();
        foreach (var g in groups.Where(g => g.Items.OfType<object>().Any(i => i is InRibbonGallery)))
        {
            // Six steps per gallery group, so galleries shrink in six steps before any group is
            // reduced as a whole.
            for (var i = 0; i < 6; i++)
            {
                steps.Add("(" + g.Name + ")");
            }
        }
        for (var pass = 0; pass < 2; pass++)
        {
            for (var i = groups.Count - 1; i >= 0; i--)
            {
                steps.Add(groups[i].Name);
            }
        }
        // Stops at index 1, so this third pass never reaches the first group.
        for (var i = groups.Count - 1; i >= 1; i--)
        {
            steps.Add(groups[i].Name);
        }
        // Steps are collected in the reverse of their final order. For groups A, B and C, the
        // first two passes give C,B,A,C,B,A and the third C,B; reversed, the string is
        // "B,C,A,B,C,A,B,C".
        steps.Reverse();
        return string.Join(",", steps);
    }

    public static bool GetKeepCaption(DependencyObject d) => (bool)d.GetValue(KeepCaptionProperty);
    public static void SetKeepCaption(DependencyObject d, bool v) => d.SetValue(KeepCaptionProperty, v);

    public static bool GetKeepLarge(DependencyObject d) => (bool)d.GetValue(KeepLargeProperty);
    public static void SetKeepLarge(DependencyObject d, bool v) => d.SetValue(KeepLargeProperty, v);

    /// <summary>
    /// Gives <paramref name="item"/> a size definition that steps down with its group. Headed input controls
    /// and <see cref="KeepLargeProperty"/> stay large, <see cref="KeepCaptionProperty"/> stays middle; a flat
    /// large definition becomes large, large, middle and a flat middle one becomes middle, small, small. Any
    /// other explicit definition is left alone.
    /// </summary>
    public static void Normalize(DependencyObject item)
    {
        if (item is not IRibbonControl)
        {
            return;
        }
        // Headed combo boxes, spinners and text boxes stay large in every state, even over an
        // explicit definition, since only the large size lays out their header beside the field.
        if (item is ComboBox or Spinner or TextBox && item is IHeaderedControl { Header: string { Length: > 0 } })
        {
            RibbonProperties.SetSizeDefinition(item, new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large));
            return;
        }
        if (GetKeepLarge(item))
        {
            RibbonProperties.SetSizeDefinition(item, new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large));
            return;
        }
        if (GetKeepCaption(item))
        {
            RibbonProperties.SetSizeDefinition(item, new RibbonControlSizeDefinition(RibbonControlSize.Middle, RibbonControlSize.Middle, RibbonControlSize.Middle));
            return;
        }
        var sd = RibbonProperties.GetSizeDefinition(item);
        // A definition that already varies by state was set on purpose and is left as it is.
        if (sd.Large != sd.Middle || sd.Middle != sd.Small)
        {
            return;
        }
        if (sd.Large == RibbonControlSize.Large)
        {
            RibbonProperties.SetSizeDefinition(item, new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Middle));
        }
        else if (sd.Large == RibbonControlSize.Middle)
        {
            RibbonProperties.SetSizeDefinition(item, new RibbonControlSizeDefinition(RibbonControlSize.Middle, RibbonControlSize.Small, RibbonControlSize.Small));
        }
    }

    /// <summary>
    /// When a group has only one button that steps from middle to small, that button is pinned at
    /// middle so the group keeps its caption.
    /// </summary>
    private static void KeepLoneCaption(RibbonGroupBox g)
    {
        var buttons = g.Items.OfType<IRibbonControl>()
            .Where(i => i is Button or DropDownButton or ToggleButton)
            .Where(i =>
            {
                var sd = RibbonProperties.GetSizeDefinition(i);
                return sd.Large == RibbonControlSize.Middle && sd.Small == RibbonControlSize.Small;
            })
            .ToList();
        if (buttons.Count == 1)
        {
            RibbonProperties.SetSizeDefinition(buttons[0], new RibbonControlSizeDefinition(RibbonControlSize.Middle, RibbonControlSize.Middle, RibbonControlSize.Middle));
        }
    }

    /// <summary>Resolves the large icon of a watched group once it collapses.</summary>
    private static readonly DependencyProperty FoldWatcher =
        SelfWatch.Register("LargeIconWhenFolded", typeof(RibbonAdaptive), d =>
        {
            if (d is RibbonGroupBox { State: RibbonGroupBoxState.Collapsed } g) ResolveLargeIcon(g);
        });

    /// <summary>
    /// Gives a group a custom icon size of <see cref="FoldedIconSize"/> and resolves its large icon right away
    /// when it is collapsed or its icon is already indexed, otherwise once it collapses.
    /// </summary>
    internal static void GiveLargeIcon(RibbonGroupBox g)
    {
        // Only fills in an icon size that is not set locally; one set in markup stays.
        if (g.ReadLocalValue(RibbonProperties.IconSizeProperty) == DependencyProperty.UnsetValue)
        {
            RibbonProperties.SetIconSize(g, Fluent.IconSize.Custom);
            RibbonProperties.SetCustomIconSize(g, new Size(FoldedIconSize, FoldedIconSize));
        }
        if (g.ReadLocalValue(RibbonGroupBox.MediumIconProperty) != DependencyProperty.UnsetValue)
        {
            return;
        }
        // A collapsed group needs its icon now, and an indexed icon resolves cheaply. Without an
        // icon the attempt comes straight away, because the lookup then only checks the items. Any
        // other group waits for the collapse, which saves the resource scan.
        if (g.State == RibbonGroupBoxState.Collapsed || g.Icon is null || IconKeys.ContainsKey(g.Icon))
        {
            ResolveLargeIcon(g);
        }
        else
        {
            SelfWatch.Watch(g, FoldWatcher, RibbonGroupBox.StateProperty);
        }
    }

    /// <summary>True before the fold state can deliver the icon that still has to be resolved.</summary>
    public static bool IsLargeIconPending(RibbonGroupBox g)
        => g.ReadLocalValue(RibbonGroupBox.MediumIconProperty) == DependencyProperty.UnsetValue
           && BindingOperations.IsDataBound(g, FoldWatcher);

    private static void ResolveLargeIcon(RibbonGroupBox g)
    {
        // A medium icon set locally, whether by markup or an earlier resolve, is kept; this also
        // keeps repeated collapse notifications from binding again.
        if (g.ReadLocalValue(RibbonGroupBox.MediumIconProperty) != DependencyProperty.UnsetValue)
        {
            return;
        }
        // Prefers a resource named by the icon's key plus ".Large", so an "Icon.Save" icon uses
        // "Icon.Save.Large". The resource reference follows later changes to that resource.
        if (g.Icon is { } icon && IconKey(icon) is { } key && Application.Current?.TryFindResource(key + ".Large") is not null)
        {
            g.SetResourceReference(RibbonGroupBox.MediumIconProperty, key + ".Large");
            return;
        }
        foreach (var item in g.Items.OfType<DependencyObject>())
        {
            // Falls back to the first item with a non-null LargeIcon, found by reflection so that
            // any control type can supply one.
            if (item.GetType().GetProperty("LargeIcon") is { } p && p.GetValue(item) is not null)
            {
                g.SetBinding(RibbonGroupBox.MediumIconProperty, new Binding("LargeIcon") { Source = item });
                return;
            }
        }
    }

    /// <remarks>
    /// Built once per process from the pack dictionaries instead of scanning them on every call.
    /// </remarks>
    private static readonly Dictionary<object, string> IconKeys = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// A dictionary is scanned at most once, whether by the warm up or on demand; this is how both
    /// paths share the work.
    /// </summary>
    private static readonly HashSet<ResourceDictionary> ScannedDictionaries = new(ReferenceEqualityComparer.Instance);

    internal static string? IconKey(object icon)
    {
        var app = Application.Current;
        if (app is null)
        {
            return null;
        }
        if (IconKeys.TryGetValue(icon, out var cached))
        {
            return cached;
        }
        // Whatever the idle warm up has queued but not yet indexed is finished first, since
        // ScannedDictionaries already counts those dictionaries as taken.
        FinishWarm();
        // Still needed after FinishWarm: it picks up dictionaries merged into the application
        // resources after the warm up collected its queue.
        Scan(app.Resources);
        return IconKeys.GetValueOrDefault(icon);

        void Scan(ResourceDictionary rd)
        {
            if (ScannedDictionaries.Add(rd))
            {
                foreach (var key in SmallIconKeys(rd))
                {
                    Index(rd, key);
                }
            }
            foreach (var merged in rd.MergedDictionaries)
            {
                Scan(merged);
            }
        }
    }

    /// <summary>Indexes the pack icons in small chunks while the dispatcher is idle.</summary>
    /// <remarks>
    /// The same scan that fills <see cref="IconKeys"/> is spread over small idle chunks, and the remainder is
    /// finished in one go only when a fold needs the index before the warm up reaches it.
    /// </remarks>
    public static void WarmIconKeysWhenIdle(Dispatcher dispatcher)
    {
        var app = Application.Current;
        // Runs once per process; a second call, or a call with no application, does nothing.
        if (app is null || s_warm is not null)
        {
            return;
        }
        // Time budget per idle step, in milliseconds, so one step never holds the dispatcher for
        // long.
        const int Batch = 8;
        var pending = s_warm = new Queue<(ResourceDictionary Dictionary, Queue<string> Remaining)>();
        Collect(app.Resources);
        dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(Step));

        void Collect(ResourceDictionary rd)
        {
            if (ScannedDictionaries.Add(rd))
            {
                pending.Enqueue((rd, new Queue<string>(SmallIconKeys(rd))));
            }
            foreach (var merged in rd.MergedDictionaries)
            {
                Collect(merged);
            }
        }

        void Step()
        {
            // Reads the shared field again, because FinishWarm may have drained the queue since
            // this step was queued.
            var queue = s_warm;
            if (queue is null || queue.Count <= 0)
            {
                return;
            }
            var watch = Stopwatch.StartNew();
            while (queue.Count > 0 && watch.ElapsedMilliseconds < Batch)
            {
                var (rd, remaining) = queue.Peek();
                if (remaining.Count == 0)
                {
                    // A dictionary leaves the queue only once all its keys are indexed, so
                    // FinishWarm always finds its remaining keys.
                    queue.Dequeue();
                }
                else
                {
                    Index(rd, remaining.Dequeue());
                }
            }
            if (queue.Count > 0)
            {
                dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(Step));
            }
        }
    }

    private static Queue<(ResourceDictionary Dictionary, Queue<string> Remaining)>? s_warm;

    private static IEnumerable<string> SmallIconKeys(ResourceDictionary rd)
    {
        foreach (var key in rd.Keys)
        {
            // Only keys of the form "Icon.*" are indexed as small icons; their ".Large" companions
            // are left out.
            if (key is string s && s.StartsWith("Icon.", StringComparison.Ordinal) && !s.EndsWith(".Large", StringComparison.Ordinal))
            {
                yield return s;
            }
        }
    }

    private static void Index(ResourceDictionary rd, string key)
    {
        if (rd[key] is ImageSource icon)
        {
            // TryAdd keeps the first key met for an icon shared by several keys.
            IconKeys.TryAdd(icon, key);
        }
    }

    private static void FinishWarm()
    {
        while (s_warm is { Count: > 0 } pending)
        {
            var (rd, remaining) = pending.Dequeue();
            while (remaining.Count > 0)
            {
                Index(rd, remaining.Dequeue());
            }
        }
    }

    private static object? FirstIcon(RibbonGroupBox g)
    {
        foreach (var item in g.Items)
        {
            var type = item?.GetType();
            // An item's LargeIcon is preferred to its Icon; the first item offering either
            // supplies the group icon.
            if (type?.GetProperty("LargeIcon")?.GetValue(item) is { } large)
            {
                return large;
            }
            if (type?.GetProperty("Icon")?.GetValue(item) is { } icon)
            {
                return icon;
            }
        }
        return null;
    }

    /// <summary>
    /// Leaves letters and digits only; headers that are not strings use "Group".
    /// </summary>
    private static string Sanitize(string? s) => new((s ?? "Group").Where(char.IsLetterOrDigit).ToArray());

    /// <summary>
    /// The minimum width of a group that fits its header caption and, when visible, its dialog launcher.
    /// </summary>
    private sealed class HeaderWidthConverter : IMultiValueConverter
    {
        public static readonly HeaderWidthConverter Instance = new();

        public object Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Collapsed and quick access groups never show their caption.
            if (values.Length < 3
                || values[0] is not RibbonGroupBoxState state
                || state is RibbonGroupBoxState.Collapsed or RibbonGroupBoxState.QuickAccess)
            {
                return 0d;
            }
            if (values[1] is not string { Length: > 0 } header || parameter is not RibbonGroupBox g)
            {
                return 0d;
            }
            var dpi = VisualTreeHelper.GetDpi(g).PixelsPerDip;
            var headline = new FormattedText(
                header,
                culture,
                FlowDirection.LeftToRight,
                new Typeface(g.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                g.FontSize,
                Brushes.Black,
                dpi);
            // Widths in device-independent pixels: 16 for the header's padding and 18 more when
            // the dialog launcher shows. A header 40.2 wide with the launcher needs 41 + 16 + 18 =
            // 75.
            var dialog = values[2] is true ? 18 : 0;
            return Math.Ceiling(headline.WidthIncludingTrailingWhitespace) + 16 + dialog;
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
