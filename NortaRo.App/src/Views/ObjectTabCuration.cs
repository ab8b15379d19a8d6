using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Per-object-type curation for the contextual Object tab: which sections
/// show on it, the banner with the selection summary and an "All properties"
/// jump into the panel, and a More group holding further sections.
/// </summary>
public static class ObjectTabCuration
{
    /// <summary>
    /// The contextual group a section's settings belong in, by its section
    /// key.
    /// </summary>
    public static IReadOnlyDictionary<string, string> SectionHome { get; } =
        new Dictionary<string, string>
        {
            ["general"] = "Object", ["charactereditor"] = "Object",
            ["geometry"] = "Size & Layout", ["container"] = "Size & Layout",
            ["overrides"] = "Size & Layout",
            ["fill"] = "Format", ["effects"] = "Format",
            ["text"] = "Home", ["picture"] = "Picture Format",
            ["media"] = "Options", ["shape"] = "Object",
            ["hotspot"] = "Object", ["checkbox"] = "Object", ["radio"] = "Object",
            ["entry"] = "Object", ["slider"] = "Object", ["marker"] = "Object",
            ["dial"] = "Object", ["chart"] = "Object", ["timer"] = "Object",
            ["progress"] = "Object", ["dropdown"] = "Object", ["zoomregion"] = "Object",
            ["scroll"] = "Object", ["web"] = "Object", ["websandbox"] = "Object",
            ["panorama"] = "Object", ["panohotspots"] = "Object", ["equation"] = "Object",
            ["markerlabel"] = "Object", ["tooltip"] = "Object", ["buttonset"] = "Object",
            ["tabs"] = "Object", ["tabspanel"] = "Object",
            ["quiz"] = "Object", ["scoring"] = "Object", ["qbank"] = "Object",
            ["timing"] = "Object", ["a11y"] = "Object",
        };

    /// <summary>
    /// Editors, by label, that are left off the Object tab.
    /// </summary>
    public static IReadOnlySet<string> ElsewhereEditors { get; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Lock ratio", "Entrance", "Entrance from", "Entrance time",
            "Exit", "Exit from", "Exit time", "Reporting ID",
        };

    /// <summary>
    /// Sections offered in the final More group of the Object tab.
    /// </summary>
    public static IReadOnlyList<(string Key, string Caption, string Icon)> MoreSections { get; } =
        new (string, string, string)[]
        {
            ("a11y", "Accessibility", "Icon.Accessibility"),
            ("tooltip", "Tooltip", "Icon.Tooltip"),
            ("buttonset", "Button set", "Icon.ButtonSet"),
        };

    /// <summary>
    /// A section key that is missing from SectionHome is excluded, just like keys whose home is
    /// another contextual group.
    /// </summary>
    public static bool IncludeSection(PropertySection s)
        => SectionHome.TryGetValue(s.Key, out string? home) && home == "Object";

    /// <summary>The editors hidden from the tab: choices lists and the
    /// editors listed in <see cref="ElsewhereEditors"/>.</summary>
    public static bool IncludeEditor(PropertySection s, PropertyEditor e)
    {
        if (e is ChoicesEditor) return false;
        if (ElsewhereEditors.Contains(e.Label)) return false;
        return true;
    }

    /// <summary>Titles the tab per the selection: "Object" (nothing or
    /// several), "3D Properties", "Question Properties", else the kind.</summary>
    public static string TitleFor(PropertiesViewModel p)
    {
        // A comma in the subtitle means several objects are selected, so the generic "Object"
        // title is used.
        if (!string.IsNullOrEmpty(p.Subtitle) && !p.Subtitle.Contains(','))
        {
            if (string.Equals(p.Subtitle, "3D model", StringComparison.OrdinalIgnoreCase))
                return "3D Properties";
            if (string.Equals(p.Subtitle, "Question", StringComparison.OrdinalIgnoreCase))
                return "Question Properties";
            // Only the first character is upper-cased and the rest kept, so "text box" becomes
            // "Text box".
            return char.ToUpperInvariant(p.Subtitle[0]) + p.Subtitle[1..];
        }
        return "Object";
    }

    /// <summary>Leading banner: the live selection (icon, name, kind) beside
    /// an "All properties" jump to the Properties panel.</summary>
    public static void AddBanner(RibbonTabItem tab, PropertiesViewModel p)
    {
        tab.Header = TitleFor(p);
        RibbonGroupBox group = new() { Header = "Selected", Icon = RibbonSectionHost.Find("Icon.Properties") };
        // Builds a resource key from the subtitle words in title case, "3D model" giving
        // "Icon.3DModel"; RemoveEmptyEntries keeps w[0] from running on an empty word when spaces
        // repeat.
        string iconKey = "Icon." + string.Concat((p.Subtitle ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
        // A kind with no matching icon resource falls back to the generic properties icon.
        string icon = RibbonSectionHost.Find(iconKey) is not null ? iconKey : "Icon.Properties";
        StackPanel summary = new()
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(4, 4, 8, 0),
            MaxWidth = 220,
        };
        // The large variant is preferred at 32 px, and the plain icon is used when no large one
        // exists.
        summary.Children.Add(new Image
        {
            Source = RibbonSectionHost.Find(icon + ".Large") as System.Windows.Media.ImageSource
                     ?? RibbonSectionHost.Find(icon) as System.Windows.Media.ImageSource,
            Width = 32, Height = 32,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 8, 0),
        });
        StackPanel text = new();
        TextBlock name = new()
        {
            Text = p.Title,
            FontWeight = FontWeights.SemiBold, FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 170,
        };
        name.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        TextBlock kind = new()
        {
            Text = p.Subtitle, FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 170,
        };
        kind.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        text.Children.Add(name);
        text.Children.Add(kind);
        if (!string.IsNullOrEmpty(p.ContextBadge))
        {
            TextBlock badge = new()
            {
                Text = p.ContextBadge, FontSize = 11,
                Margin = new Thickness(0, 2, 0, 0),
            };
            badge.SetResourceReference(TextBlock.ForegroundProperty, "OverrideBrush");
            text.Children.Add(badge);
        }
        summary.Children.Add(text);
        group.Items.Add(summary);
        Fluent.Button all = new()
        {
            Header = "All properties",
            Icon = RibbonSectionHost.Find("Icon.Properties"),
            SizeDefinition = "Middle",
            Name = "AllPropertiesButton",
            ToolTip = "Every setting of the selection is in the Properties panel (right). "
                + "This opens it (even when it is collapsed, hidden or covered) and focuses its search box.",
        };
        // The command is set after construction so that the lambda can capture the button;
        // FocusPropertiesPanel then finds the window from it.
        all.Command = new RelayCommand(() => FocusPropertiesPanel(all));
        group.Items.Add(all);
        tab.Groups.Add(group);
    }

    /// <summary>Final group holding the given sections, each as a drop down
    /// with its icon and captioned tip; added only when it has any.</summary>
    public static void AddMoreGroup(RibbonTabItem tab, PropertiesViewModel p,
        IEnumerable<(string Key, string Caption, string Icon)> sections, string owner = "the selection")
    {
        RibbonGroupBox group = new()
        {
            Header = "More",
            Name = "ObjMore",
            Icon = RibbonSectionHost.Find("Icon.Settings"),
        };
        foreach ((string key, string caption, string icon) in sections)
        {
            PropertySection? section = p.Sections.FirstOrDefault(s => s.Key == key);
            if (section is null) continue;
            // A section dropped from the ribbon may already own a group from
            // an earlier rebuild - a second one would duplicate its settings.
            foreach (RibbonGroupBox stale in tab.Groups
                .Where(g => Equals(g.Header, section.Header)).ToList())
            {
                RibbonGroupRelease.Remove(tab, stale);
            }
            DropDownButton? button = SectionDropDown(section, caption, icon, owner, "Middle");
            if (button is not null) group.Items.Add(button);
        }
        // An empty More group would take up ribbon space for nothing, so it is added only when it
        // has something in it.
        if (group.Items.Count > 0) tab.Groups.Add(group);
    }

    /// <summary>A section's editors as a drop down, with the given icon and
    /// a captioned tip; null when no editor is shown.</summary>
    public static DropDownButton? SectionDropDown(PropertySection section, string caption,
        string icon, string owner, string size)
    {
        StackPanel panel = new() { Margin = new Thickness(8) };
        // Rows are laid out in a throwaway group so RibbonRows can add and align them. The items
        // are then moved into the drop-down panel.
        RibbonGroupBox tmp = new();
        foreach (PropertyEditor editor in section.Editors
            .Where(e => IncludeEditor(section, e)))
        {
            RibbonRows.Add(tmp, editor, section.Icon);
        }
        RibbonRows.Align(tmp);
        foreach (object item in tmp.Items.Cast<object>().ToList())
        {
            // Each item is removed from tmp before it is added to the panel, because a WPF element
            // cannot have two logical parents.
            tmp.Items.Remove(item);
            if (item is UIElement element) panel.Children.Add(element);
        }
        // A section whose editors are all filtered out yields no button, and callers skip it.
        if (panel.Children.Count == 0) return null;
        DropDownButton button = new()
        {
            Header = caption,
            Icon = RibbonSectionHost.Find(icon),
        };
        button.LargeIcon = RibbonSectionHost.Find(icon + ".Large") ?? RibbonSectionHost.Find(icon);
        button.SizeDefinition = size;
        button.ToolTip = section.Header + " settings of " + owner;
        AutomationProperties.SetName(button, caption);
        button.Items.Add(panel);
        return button;
    }

    /// <summary>Fixed group headers that never get a kind group.</summary>
    private static readonly string[] FixedHeaders =
        ["Selected", "General", "Accessibility", "Tooltip", "More"];

    /// <summary>Whether a group holds a section (kind group) as opposed to
    /// one of the fixed mixed groups.</summary>
    public static bool IsKindGroup(RibbonGroupBox g)
        => !FixedHeaders.Contains(g.Header as string);

    private static bool IsLarge(object item)
        => item is IRibbonControl c
           && c is DependencyObject d
           && RibbonProperties.GetSizeDefinition(d).Large == RibbonControlSize.Large;

    /// <summary>Columns an aligned group needs - ceil(n/3) over its
    /// items, large controls excluded.</summary>
    public static int RowColumns(RibbonGroupBox g)
        => (g.Items.Cast<object>().Count(i => !IsLarge(i)) + 2) / 3;

    /// <summary>Estimated group width: 240 px per column plus 70 px for each
    /// large entry.</summary>
    public static double EstimatedWidth(RibbonGroupBox g)
        => (RowColumns(g) * 240) + g.Items.Cast<object>().Count(IsLarge) * 70;

    /// <summary>Whether the kind groups together need more width than the
    /// band offers.</summary>
    public static bool IsCrowded(RibbonTabItem tab)
        => tab.Groups.Where(IsKindGroup).Sum(EstimatedWidth) > 700;

    /// <summary>The comma-separated group names in the order the ribbon
    /// reduces them: the first kind group and More, then the other kind
    /// groups, General, each kind group once more, and Selected and More
    /// last.</summary>
    public static string ReduceOrder(IReadOnlyList<RibbonGroupBox> groups)
    {
        RibbonGroupBox? Find(string header)
            => groups.FirstOrDefault(g => Equals(g.Header, header));
        List<RibbonGroupBox> kinds = groups.Where(IsKindGroup).ToList();
        List<string> steps = new();
        // Emits the group's Name, not its Header, once per reduction step; a missing group adds
        // nothing, so the list only names groups that exist.
        void Emit(RibbonGroupBox? g, int times)
        {
            if (g is null) return;
            for (int i = 0; i < times; i++) steps.Add(g.Name);
        }
        // Steps are collected from the last reduction backwards.
        Emit(Find("More"), 1);
        Emit(Find("Selected"), 1);
        for (int i = kinds.Count - 1; i >= 0; i--) Emit(kinds[i], 1);
        Emit(Find("General"), 3);
        // Walking the kind groups backwards past index 0 keeps the first kind group out of this
        // pass, so its two extra reductions are emitted separately and, after the reverse, come
        // before More's.
        for (int i = kinds.Count - 1; i >= 1; i--) Emit(kinds[i], 2);
        Emit(Find("More"), 2);
        if (kinds.Count > 0) Emit(kinds[0], 2);
        // Reversing turns the backwards collection into reduction order. With one kind group K and
        // Selected, General and More present, this yields
        // K,K,More,More,General,General,General,K,Selected,More.
        steps.Reverse();
        return string.Join(",", steps);
    }

    /// <summary>When the tab is crowded, turns every kind group after the
    /// first that needs more than two columns into a large drop down on the
    /// first kind group.</summary>
    public static void FoldWideGroups(RibbonTabItem tab, PropertiesViewModel p)
    {
        List<RibbonGroupBox> kindGroups = tab.Groups.Where(IsKindGroup).ToList();
        // With fewer than two kind groups there is no first group to fold into and no later group
        // to fold, so nothing changes.
        if (kindGroups.Count < 2 || !IsCrowded(tab)) return;
        foreach (RibbonGroupBox g in kindGroups.Skip(1).Where(g => RowColumns(g) > 2))
        {
            // The group is matched to its section by header, so a group whose header matches no
            // section stays on the tab.
            PropertySection? section = p.Sections.FirstOrDefault(s => Equals(s.Header, g.Header));
            if (section is null) continue;
            DropDownButton? button = SectionDropDown(section, section.Header, section.Icon, "the selection", "Large");
            // The group is removed only once a drop down exists, so a section that has no shown
            // editors keeps its group.
            if (button is null) continue;
            RibbonGroupRelease.Remove(tab, g);
            kindGroups[0].Items.Add(button);
        }
    }

    /// <summary>Reveals the Properties panel through the main window, or
    /// else brings the panel into view and focuses its first text box.</summary>
    private static void FocusPropertiesPanel(DependencyObject source)
    {
        Window? window = Window.GetWindow(source) ?? Application.Current?.MainWindow;
        // The main window has a dedicated reveal that also covers a collapsed or hidden panel.
        // Other windows fall back to a visual-tree search.
        if (window is MainWindow main)
        {
            main.RevealPropertiesPanel();
            return;
        }
        PropertiesPanel? panel = window is null ? null : FindChild<PropertiesPanel>(window);
        if (panel is null) return;
        panel.BringIntoView();
        FindChild<System.Windows.Controls.TextBox>(panel)?.Focus();
    }

    private static T? FindChild<T>(DependencyObject root) where T : DependencyObject
    {
        // Depth-first search that returns the first match in child order, or null when the subtree
        // holds no T.
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T t) return t;
            if (FindChild<T>(child) is T found) return found;
        }
        return null;
    }
}
