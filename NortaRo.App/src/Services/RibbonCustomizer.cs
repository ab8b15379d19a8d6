using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Fluent;

namespace NortaRo.App.Services;

/// <summary>
/// The user's ribbon layout: tab order plus hidden tabs and groups and user-created groups.
/// An empty layout is the default.
/// </summary>
public sealed class RibbonLayoutSettings
{
    /// <summary>Every built-in main tab, in order, reduced to its visible header. Empty = the default order.</summary>
    public List<string> TabOrder { get; set; } = new();

    /// <summary>Headers of built-in main tabs the user hid from the ribbon.</summary>
    public List<string> HiddenTabs { get; set; } = new();

    /// <summary>
    /// Built-in groups the user hid from the ribbon, as <c>"&lt;tab header&gt;/&lt;group header&gt;"</c>
    /// (headers are only unique within a tab, so the tab part keeps identically-named groups apart).
    /// </summary>
    public List<string> HiddenGroups { get; set; } = new();

    /// <summary>Own groups built from the commands of the real ribbon (Customize ribbon…).</summary>
    public List<CustomRibbonGroup> CustomGroups { get; set; } = new();

    public bool IsDefault =>
        TabOrder.Count == 0 && HiddenTabs.Count == 0 && HiddenGroups.Count == 0 && CustomGroups.Count == 0;

    public RibbonLayoutSettings Clone() => new()
    {
        TabOrder = TabOrder.ToList(),
        HiddenTabs = HiddenTabs.ToList(),
        HiddenGroups = HiddenGroups.ToList(),
        CustomGroups = CustomGroups.Select(g => new CustomRibbonGroup
        {
            Tab = g.Tab,
            Name = g.Name,
            Commands = g.Commands.ToList(),
        }).ToList(),
    };

    /// <summary>The stable identity of a built-in group for <see cref="HiddenGroups"/>.</summary>
    public static string GroupKey(string tab, string group) => tab + "/" + group;
}

/// <summary>
/// A user-created ribbon group on one of the built-in tabs. Its commands are picked from the existing
/// ribbon by key (<c>Path &gt; Header</c>), i.e. as references to the real buttons, never copies.
/// </summary>
public sealed class CustomRibbonGroup
{
    /// <summary>Header of the built-in tab the group is added to.</summary>
    public string Tab { get; set; } = "";

    public string Name { get; set; } = "";

    /// <summary>The commands as <c>Path &gt; Header</c>; a reference that no longer resolves is skipped.</summary>
    public List<string> Commands { get; set; } = new();
}

/// <summary>
/// Rearranges the already-built ribbon: tabs can be moved, shown or hidden, and groups can be hidden.
/// Hiding only toggles <see cref="UIElement.Visibility"/>, so command bindings, keytips and quick-access
/// items keep working and toggling back restores the exact built tab.
/// </summary>
public static partial class RibbonCustomizer
{
    /// <summary>
    /// Which elements <see cref="Show"/> hid versus which were already hidden by design (e.g. the
    /// None/Interactive screen-type option tabs), so visibility can be toggled back exactly.
    /// </summary>
    private static readonly ConditionalWeakTable<UIElement, object> s_hidden = new();

    /// <summary>
    /// Holds the built-in tab order per ribbon, captured on first request and never refreshed.
    /// </summary>
    private static readonly ConditionalWeakTable<Ribbon, List<string>> s_default = new();

    /// <summary>
    /// Marker on the <see cref="Fluent.RibbonGroupBox.Tag"/> of a user-built group, so the committed layout
    /// can be applied again after every tab rebuild. The built-in groups never carry it.
    /// </summary>
    public const string CustomMarker = "NortaRo.CustomRibbonGroup";

    /// <summary>Stable identity of a command for cross-references: where it lives and its header.</summary>
    public static string CommandKey(Views.CommandEntry entry) => entry.Path + " > " + entry.Header;

    /// <summary>
    /// All commands of the real ribbon only: our own groups never feed their commands back into the picker,
    /// which would read as a command moving from its original place to a copy (it stays where it always was).
    /// </summary>
    public static IReadOnlyList<Views.CommandEntry> CommandIndex(Ribbon ribbon) =>
        Views.CommandSearch.Index(ribbon, g => !Equals(g.Tag, CustomMarker));

    /// <summary>
    /// Captures the built-in layout once (before <see cref="Install"/> touches it) so the customize panel
    /// can offer a faithful default to restore. Safe to call repeatedly.
    /// </summary>
    /// <summary>The items sorted by their place in <paramref name="order"/>; items it does not
    /// name keep their relative place after the named ones.</summary>
    public static List<string> Order(IReadOnlyList<string> items, IReadOnlyList<string> order) =>
        items.OrderBy(i => order.ToList().IndexOf(i) is var at and >= 0 ? at : int.MaxValue).ToList();

    public static IReadOnlyList<string> DefaultOrder(Ribbon ribbon) => s_default.GetValue(ribbon, r =>
        MainTabs(r).Select(t => HeaderOf(t.Header)).ToList());

    public static void Install(Ribbon ribbon, SettingsService settings)
    {
        // Must run before Apply moves any tab, otherwise the captured "default" would be the
        // user's order.
        DefaultOrder(ribbon);
        var layout = settings.Current.Ribbon;
        if (layout is null || layout.IsDefault)
        {
            return;
        }

        // Hidden and user-built groups need the groups of every tab, so each main tab is built once up front.
        if (layout.HiddenGroups.Count > 0 || layout.CustomGroups.Count > 0)
        {
            foreach (var tab in MainTabs(ribbon))
            {
                // Built tabs are needed only when groups are hidden or added; a plain reorder or
                // tab hide avoids building them.
                Tabs.LazyRibbonTabs.Ensure(tab);
            }
        }

        Apply(ribbon, layout);
    }

    public static string HeaderOf(object? header) => header?.ToString() ?? string.Empty;

    /// <summary>The customizable main tabs: ungrouped, titled children of the ribbon (master tabs are excluded).</summary>
    public static List<Fluent.RibbonTabItem> MainTabs(Ribbon ribbon) =>
        ribbon.Tabs.Where(t => t.Group is null && t is not Tabs.MasterTab && HeaderOf(t.Header).Length > 0).ToList();

    /// <summary>Applies visibility and order. Idempotent; <see cref="RibbonLayoutSettings.IsDefault"/> is the identity.</summary>
    public static void Apply(Ribbon ribbon, RibbonLayoutSettings settings)
    {
        var tabs = MainTabs(ribbon);
        var headers = tabs.Select(t => HeaderOf(t.Header)).ToList();
        // Sorts the current headers by the default order first, then by the saved order, so tabs
        // missing from the saved list keep their default relative position.
        var target = Order(Order(headers, DefaultOrder(ribbon)), settings.TabOrder);
        // The targets reuse the index slots the main tabs already occupy, so master and contextual
        // tabs between them are never displaced.
        var targetIndex = tabs.Select(t => ribbon.Tabs.IndexOf(t)).OrderBy(i => i).ToList();
        var selected = ribbon.SelectedTabItem;

        // Two Move calls per misplaced tab: the first clears a destination another tab still occupies (the
        // targets span the tabs' current index range), the second puts the tab where the order wants it.
        for (var i = 0; i < target.Count; i++)
        {
            var tab = tabs[headers.IndexOf(target[i])];
            var from = ribbon.Tabs.IndexOf(tab);
            var to = targetIndex[i];
            if (from != to)
            {
                // Moving from before to after the destination and back swaps the two tabs: e.g.
                // from 1 to 3 shifts indexes 2 and 3 down, then moving 3+1 back to 1 restores the
                // displaced tab to the vacated slot.
                ribbon.Tabs.Move(from, to);
                ribbon.Tabs.Move(to + 1, from);
            }
        }

        var visible = 0;
        foreach (var tab in tabs)
        {
            var header = HeaderOf(tab.Header);
            // Header comparison is exact and case-sensitive; a renamed tab loses its hidden state.
            var hidden = settings.HiddenTabs.Contains(header);
            Show(tab, !hidden);
            if (!hidden)
            {
                visible++;
            }

            foreach (var group in tab.Groups)
            {
                Show(group, !settings.HiddenGroups.Contains(RibbonLayoutSettings.GroupKey(header, HeaderOf(group.Header))));
            }
        }

        // Never leave the ribbon without a main tab; the first one comes back as a last resort.
        if (visible == 0 && tabs.Count > 0)
        {
            // Only forces visibility through Show, so a tab hidden by design rather than by this
            // class stays hidden.
            Show(tabs[0], true);
        }

        ApplyCustomGroups(ribbon, tabs, settings.CustomGroups);

        // Keeps the user's tab when it survived; otherwise the first visible ungrouped tab is
        // selected, or none if every one is hidden.
        if (selected is not null && ribbon.Tabs.Contains(selected) && selected.Visibility == Visibility.Visible)
        {
            ribbon.SelectedTabItem = selected;
        }
        else if (selected is null || selected.Visibility != Visibility.Visible)
        {
            ribbon.SelectedTabItem = ribbon.Tabs.FirstOrDefault(t => t.Group is null && t.Visibility == Visibility.Visible);
        }
    }

    /// <summary>
    /// Appends the user's groups to their tabs. Rebuild-safe: the previous user groups of every tab are
    /// removed first (see <see cref="Views.RibbonGroupRelease"/>), groups without a tab or name are skipped,
    /// and commands that no longer exist are left out.
    /// </summary>
    private static void ApplyCustomGroups(Ribbon ribbon, List<Fluent.RibbonTabItem> tabs, List<CustomRibbonGroup> groups)
    {
        foreach (var tab in ribbon.Tabs)
        {
            // Every tab is scanned, not only main tabs, and ToList snapshots the groups before
            // removal changes the collection.
            foreach (var old in tab.Groups.Where(g => Equals(g.Tag, CustomMarker)).ToList())
            {
                Views.RibbonGroupRelease.Remove(tab, old);
            }
        }

        if (groups is null || groups.Count <= 0)
        {
            return;
        }

        // Duplicate command keys resolve to their first occurrence, so a custom button always
        // targets the earliest matching command.
        var index = CommandIndex(ribbon).GroupBy(CommandKey).ToDictionary(g => g.Key, g => g.First());
        foreach (var custom in groups)
        {
            // The first tab with a matching header wins; a custom group whose tab is gone is
            // dropped without error.
            var tab = tabs.FirstOrDefault(t => HeaderOf(t.Header) == custom.Tab);
            if (tab is null || string.IsNullOrWhiteSpace(custom.Name))
            {
                continue;
            }

            var group = new Fluent.RibbonGroupBox
            {
                Header = custom.Name,
                Tag = CustomMarker,
            };
            // Commands are added in saved order; an empty or fully unresolved list still adds an
            // empty named group.
            foreach (var key in custom.Commands)
            {
                if (!index.TryGetValue(key, out var entry))
                {
                    continue;
                }

                // A copy, not the live control: Fluent's internals (e.g. Button.HitTestCore's default
                // context menu) touch `this` outside dispatcher access as soon as the button is realized.
                var refCopy = new Fluent.Button
                {
                    Header = entry.Header,
                    Command = entry.Command,
                    CommandParameter = entry.Parameter,
                    Tag = CustomMarker,
                    ToolTip = entry.ToolTip.Length > 0 ? entry.ToolTip : entry.Header,
                    SizeDefinition = new Fluent.RibbonControlSizeDefinition(
                        Fluent.RibbonControlSize.Middle, Fluent.RibbonControlSize.Large, Fluent.RibbonControlSize.Large),
                };
                // A non-image icon, such as a vector element, is left off rather than shared
                // between two parents.
                if (entry.Icon is System.Windows.Media.ImageSource icon)
                {
                    refCopy.Icon = icon;
                }

                // The large icon comes from the source button, when the command has one.
                if (entry.Source is Fluent.Button host && host.LargeIcon is System.Windows.Media.ImageSource large)
                {
                    refCopy.LargeIcon = large;
                }

                group.Items.Add(refCopy);
                if (group.Icon is null)
                {
                    // The group's collapsed icon is the first command that brought one.
                    group.Icon = refCopy.Icon;
                }
            }

            tab.Groups.Add(group);
        }
    }

    /// <summary>Hides or shows one tab or group; showing only brings back what this class hid itself.</summary>
    private static void Show(UIElement element, bool visible)
    {
        if (visible)
        {
            // Only elements this class collapsed are restored, so tabs hidden by design stay
            // hidden when a layout shows everything.
            if (s_hidden.TryGetValue(element, out _))
            {
                element.Visibility = Visibility.Visible;
                s_hidden.Remove(element);
            }
        }
        else if (element.Visibility == Visibility.Visible)
        {
            element.Visibility = Visibility.Collapsed;
            s_hidden.AddOrUpdate(element, true);
        }
    }
}
