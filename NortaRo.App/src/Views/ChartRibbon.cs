using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Fluent;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// Lays a chart object's properties out as ribbon groups: the other included sections each as a group,
/// the chart section as one group of compact columns, then a group each for the axis and legend, the
/// number format and the bound values, and finally the group of further sections.
/// </summary>
public static class ChartRibbon
{
    /// <summary>The width given to the controls of the narrow columns.</summary>
    public const double NarrowWidth = 104;

    /// <summary>
    /// The width given to the controls of the title and axis column and of the bound value group.
    /// </summary>
    public const double TextWidth = 130;

    /// <summary>
    /// Returns false when there is no "chart" section, leaving the tab untouched.
    /// </summary>
    public static bool TryBuild(RibbonTabItem tab, PropertiesViewModel p)
    {
        var chart = p.Sections.FirstOrDefault(s => s.Key == "chart");
        if (chart is null) return false;

        // Sections listed in the group of further sections, so they do not also get a group of their own.
        var more = ObjectTabCuration.MoreSections.Select(m => m.Item1).ToHashSet();

        foreach (var s in p.Sections)
        {
            // The chart section is laid out separately below, and sections in the further-sections
            // group are skipped here so they appear only once.
            if (s == chart || !ObjectTabCuration.IncludeSection(s) || more.Contains(s.Key)) continue;
            var group = new RibbonGroupBox { Header = s.Header, Icon = RibbonSectionHost.Find(s.Icon) };
            foreach (var e in s.Editors.Where(e => ObjectTabCuration.IncludeEditor(s, e))) RibbonRows.Add(group, e, s.Icon);
            RibbonRows.Align(group);
            // A section whose editors are all filtered out adds no empty group.
            if (group.Items.Count > 0) tab.Groups.Add(group);
        }

        var group0 = new RibbonGroupBox { Header = chart.Header, Icon = RibbonSectionHost.Find(chart.Icon) };
        var editors0 = chart.Editors.Where(e => ObjectTabCuration.IncludeEditor(chart, e)).ToList();
        // Action editors go first as plain buttons and are left out of every column below.
        foreach (var e in editors0.OfType<ActionEditor>()) RibbonSectionHost.AddEditor(group0, e, chart.Icon);

        // Type, title and axes, then legend, labels and gridlines, each its own column of compact rows.
        foreach (var (labels, width) in Columns) AddColumn(group0, chart, Pick(editors0, labels), width);
        // Editors not claimed by a column or by the layout, format or bound groups land in a last
        // column at their own width, so no included editor is dropped.
        AddColumn(group0, chart, editors0.Where(e => e is not ActionEditor && !Columns.Any(c => c.Labels.Contains(e.Label)) && !BoundLabels.Contains(e.Label) && !LayoutLabels.Contains(e.Label) && !FormatLabels.Contains(e.Label)).ToList(), 0);
        tab.Groups.Add(group0);

        // Axis and legend: where the legend sits, and the range of the value axis.
        var layout = Pick(editors0, LayoutLabels);
        if (layout is { Count: > 0 })
        {
            var col = new RibbonGroupBox { Header = "Legend and Axis", Icon = RibbonSectionHost.Find("Icon.ChartBar") };
            AddColumn(col, chart, layout, NarrowWidth); tab.Groups.Add(col);
        }

        // How the chart's numbers read.
        var format = Pick(editors0, FormatLabels);
        if (format is { Count: > 0 })
        {
            var col = new RibbonGroupBox { Header = "Number Format", Icon = RibbonSectionHost.Find("Icon.ChartData") };
            AddColumn(col, chart, format, NarrowWidth); tab.Groups.Add(col);
        }

        // What a bound chart reads its series and categories from, in a column of its own.
        var bound = Pick(editors0, BoundLabels);
        if (bound is { Count: > 0 })
        {
            var col = new RibbonGroupBox { Header = "Bound Value", Icon = RibbonSectionHost.Find("Icon.Variables") };
            AddColumn(col, chart, bound, TextWidth); tab.Groups.Add(col);
        }

        ObjectTabCuration.AddMoreGroup(tab, p, ObjectTabCuration.MoreSections, "the chart");
        return true;
    }
    // Type, text size and variable; then title and axes; then legend, data labels and gridlines.
    static readonly (string[] Labels, double Width)[] Columns =
    {
        (new[] { "Type", "Text size", "Variable" }, NarrowWidth),
        (new[] { "Title", "Category axis", "Value axis" }, TextWidth),
        (new[] { "Legend", "Data labels", "Gridlines" }, 0),
    };
    static readonly string[] BoundLabels = { "Bound series", "Bound category" };
    static readonly string[] LayoutLabels = { "Legend position", "Axis minimum", "Axis maximum" };
    static readonly string[] FormatLabels = { "Number", "Prefix", "Suffix" };

    /// <summary>
    /// Follows the order of labels, not of editors, and skips labels with no matching editor; for
    /// example labels A, B, C with only C and A present yield [A, C].
    /// </summary>
    static List<PropertyEditor> Pick(List<PropertyEditor> editors, string[] labels)
        => labels.Select(l => editors.FirstOrDefault(e => e.Label == l)).OfType<PropertyEditor>().ToList();

    /// <summary>One column of rows, optionally with its controls narrowed (0 leaves them their own width).</summary>
    static void AddColumn(RibbonGroupBox group, PropertySection section, IReadOnlyList<PropertyEditor> editors, double controlWidth)
    {
        var sub = new RibbonGroupBox();
        foreach (var e in editors) RibbonRows.Add(sub, e, section.Icon);
        RibbonRows.Align(sub);
        // The rows are built in a scratch group so RibbonRows can align them, then each is moved
        // into the target group; it is detached from the scratch group first because a WPF element
        // can have only one logical parent.
        foreach (var item in sub.Items.Cast<object>().ToList())
        {
            sub.Items.Remove(item);
            // Only the controls in grid column 2 of an aligned row are narrowed, leaving the
            // labels as they are.
            if (controlWidth > 0 && item is Grid g) foreach (var c in g.Children.OfType<FrameworkElement>().Where(c => Grid.GetColumn(c) == 2)) c.Width = controlWidth;
            group.Items.Add(item);
        }
    }
}
