using System.Windows;
using NortaRo.Core.Model;
namespace NortaRo.App.Docking;

/// <summary>Routed/attached properties shared by visual-tree elements (the name avoids any collision with
/// WPF-provided attached-property helpers).</summary>
public static class DockingProperties
{
    /// <summary>
    /// Inherits lets any descendant of the window read the layout without setting it on every
    /// element.
    /// </summary>
    public static readonly DependencyProperty LayoutProperty =
        DependencyProperty.RegisterAttached("Layout", typeof(WorkspaceLayout), typeof(DockingProperties),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    public static WorkspaceLayout? GetLayout(DependencyObject d) => (WorkspaceLayout?)d.GetValue(LayoutProperty);
    public static void SetLayout(DependencyObject d, WorkspaceLayout? value) => d.SetValue(LayoutProperty, value);

    /// <summary>The controller; inherited like Layout so visual-tree elements anywhere in the window can
    /// reach it.</summary>
    public static readonly DependencyProperty ControllerProperty =
        DependencyProperty.RegisterAttached("Controller", typeof(WorkspaceController), typeof(DockingProperties),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    /// <summary>
    /// Returns null for elements outside a tree that has the controller set.
    /// </summary>
    public static WorkspaceController? GetController(DependencyObject d) => (WorkspaceController?)d.GetValue(ControllerProperty);
    public static void SetController(DependencyObject d, WorkspaceController? value) => d.SetValue(ControllerProperty, value);

    /// <summary>
    /// Slot is not inherited, so it applies only to the element it is set on.
    /// </summary>
    public static readonly DependencyProperty SlotProperty =
        DependencyProperty.RegisterAttached("Slot", typeof(string), typeof(DockingProperties), new PropertyMetadata(null));
    public static string? GetSlot(DependencyObject d) => (string?)d.GetValue(SlotProperty);
    public static void SetSlot(DependencyObject d, string? value) => d.SetValue(SlotProperty, value);

    /// <summary>
    /// Not inherited either; each splitter or bridge carries its own pair.
    /// </summary>
    public static readonly DependencyProperty SplitterBetweenProperty =
        DependencyProperty.RegisterAttached("SplitterBetween", typeof(string), typeof(DockingProperties), new PropertyMetadata(null));

    /// <summary>A stack's two slot ids joined by '|' (e.g. "source|plan"). Set on both the splitter and the
    /// hide/show bridge between a vertically stacked pair.</summary>
    public static string? GetSplitterBetween(DependencyObject d) => (string?)d.GetValue(SplitterBetweenProperty);
    public static void SetSplitterBetween(DependencyObject d, string? value) => d.SetValue(SplitterBetweenProperty, value);

    /// <summary>The panel id associated with the element.</summary>
    public static readonly DependencyProperty PanelIdProperty =
        DependencyProperty.RegisterAttached("PanelId", typeof(string), typeof(DockingProperties), new PropertyMetadata(null));
    /// <summary>
    /// Not inherited; null when no panel id is set on the element itself.
    /// </summary>
    public static string? GetPanelId(DependencyObject d) => (string?)d.GetValue(PanelIdProperty);
    public static void SetPanelId(DependencyObject d, string? value) => d.SetValue(PanelIdProperty, value);
}
