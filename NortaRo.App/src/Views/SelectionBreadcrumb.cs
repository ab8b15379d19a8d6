using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.Views;

/// <summary>
/// <para>The viewer strip for responsive editing.</para>
/// <para>
/// A responsive element is nested — <i>Page → block → block → text box</i> — so this
/// strip shows the breadcrumb of the current selection: the leftmost segment is the
/// slide, the rightmost the selected object. Clicking a segment selects that object.
/// The strip is shown only for responsive slides with a selection.
/// </para>
/// </summary>
public sealed class SelectionBreadcrumb : Border
{
    /// <summary>
    /// Any slide change rebuilds the strip.
    /// </summary>
    public static readonly DependencyProperty SlideProperty =
        DependencyProperty.Register(nameof(Slide), typeof(Slide), typeof(SelectionBreadcrumb),
            new PropertyMetadata(null, (d, _) => ((SelectionBreadcrumb)d).Rebuild()));

    /// <summary>The live selection model — observed, never assigned.</summary>
    public static readonly DependencyProperty SelectionProperty =
        DependencyProperty.Register(nameof(Selection), typeof(SelectionModel), typeof(SelectionBreadcrumb),
            new PropertyMetadata(null, OnSelection));

    /// <summary>The canvas-editor undo stack; the strip is rebuilt whenever it changes.</summary>
    public static readonly DependencyProperty UndoProperty =
        DependencyProperty.Register(nameof(Undo), typeof(UndoManager), typeof(SelectionBreadcrumb),
            new PropertyMetadata(null, OnUndo));

    public Slide? Slide
    {
        get => (Slide?)GetValue(SlideProperty);
        set => SetValue(SlideProperty, value);
    }
    public SelectionModel? Selection
    {
        get => (SelectionModel?)GetValue(SelectionProperty);
        set => SetValue(SelectionProperty, value);
    }
    public UndoManager? Undo
    {
        get => (UndoManager?)GetValue(UndoProperty);
        set => SetValue(UndoProperty, value);
    }

    /// <summary>The labels of the clickable segments, left to right.</summary>
    public IReadOnlyList<string> Segments =>
        _panel.Children.OfType<Button>().Select(b => b.Tag as string ?? string.Empty).ToList();

    private readonly StackPanel _panel = new() { Orientation = Orientation.Horizontal };

    public SelectionBreadcrumb()
    {
        Child = _panel;
        Padding = new Thickness(8, 2, 8, 2);
        Visibility = Visibility.Collapsed;
        AutomationProperties.SetName(this, "Structure navigator");
    }

    // Follow the model's Changed event so the strip tracks every selection change.
    private static void OnSelection(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var bar = (SelectionBreadcrumb)d;
        // Moving the handler from the old model to the new one keeps the strip from following a
        // stale selection.
        if (e.OldValue is SelectionModel old) old.Changed -= bar.OnChanged;
        if (e.NewValue is SelectionModel model) model.Changed += bar.OnChanged;
        bar.Rebuild();
    }

    private static void OnUndo(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var bar = (SelectionBreadcrumb)d;
        if (e.OldValue is UndoManager old) old.Changed -= bar.OnUndoChanged;
        // The strip is not rebuilt here; it rebuilds only on the next undo change.
        if (e.NewValue is UndoManager next) next.Changed += bar.OnUndoChanged;
    }

    private void OnChanged(object? sender, System.EventArgs e) => Rebuild();

    // Undo and redo rewrite the document, so the path to the selection may have changed.
    private void OnUndoChanged(object? sender, UndoChangedEventArgs e) => Rebuild();

    private void Rebuild()
    {
        // Re-resolve the background before any early return, so a hidden strip
        // still picks up the current theme.
        _panel.Children.Clear();
        Background = (TryFindResource("PaneBackgroundBrush") as Brush) ?? Brushes.Transparent;
        // Fixed-layout slides, or an empty selection, collapse the strip.
        if (Slide is not { Mode: SlideLayoutMode.Responsive } || Selection?.Primary is not { } primary)
        {
            Visibility = Visibility.Collapsed;
            return;
        }
        // The path runs from the slide root down to the selected object, so index 0 is the root.
        var path = StructurePath.To(Slide, primary);
        Visibility = Visibility.Visible;
        for (int i = 0; i < path.Count; i++)
        {
            var o = path[i];
            var parent = i > 0 ? path[i - 1] : null;
            // Every segment after the first gets a separator in front of it.
            if (i > 0)
                _panel.Children.Add(new TextBlock { Text = "›", Margin = new Thickness(4, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center, Opacity = 0.6 });

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            // The icon can depend on the parent, so the same kind of object may show a different
            // icon in different places.
            var key = StructurePath.IconKey(o, parent);
            // A missing key or resource leaves the segment as text only.
            if (key != null && TryFindResource(key) is ImageSource icon)
                content.Children.Add(new Image { Source = icon, Width = 16, Height = 16,
                    Margin = new Thickness(0, 0, 4, 0) });
            // A root container is always labelled "Page". Other objects without a name fall back
            // to their kind.
            var label = i == 0 && o is ContainerObject ? "Page"
                : string.IsNullOrEmpty(o.Name) ? o.Kind : o.Name;
            content.Children.Add(new TextBlock { Text = label,
                FontWeight = ReferenceEquals(o, primary) ? FontWeights.SemiBold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center });

            // Copied into a local so each click handler selects its own segment.
            var captured = o;
            // Tag holds the label that Segments reads back.
            var crumb = new Button { Content = content, Tag = label,
                Padding = new Thickness(5, 2, 5, 2), Background = Brushes.Transparent,
                BorderThickness = new Thickness(0), ToolTip = $"Select {label} (Esc selects the parent)" };
            crumb.Click += (_, _) => Selection?.Select(captured);
            AutomationProperties.SetName(crumb, label);
            _panel.Children.Add(crumb);
        }
    }
}
