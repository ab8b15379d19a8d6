/*
 * Reorders slides by drag and drop on one root element. The constructor wires every handler. A
 * press records the slide card and pointer position. Moving far enough starts a Move drag that
 * carries the slide's view model. DragOver draws one insertion line on the half of the card under
 * the pointer. Drop works out the scene and index and hands the move to DocumentViewModel.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using NortaRo.App.ViewModels;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>
/// The programme's slide reordering: press a slide, drag it and drop it between two others,
/// or onto a scene to append it there. Moves of single slides and of marked groups all go
/// through DocumentViewModel. Shared by both flow views.
/// </summary>
internal sealed class SlideDrag
{
    /// <summary>
    /// A private data format, so DragOver and Drop turn away drags that did not start here.
    /// </summary>
    private const string Format = "NortaRo.SlideItem";

    private readonly System.Windows.FrameworkElement _root;
    private readonly bool _horizontal;

    /// <summary>
    /// Set on button down and cleared on button up or when a drag begins, so one press starts at
    /// most one drag.
    /// </summary>
    private System.Windows.Point? _start;
    private SlideItemViewModel? _pressed;
    private InsertionAdorner? _adorner;

    private SlideDrag(System.Windows.FrameworkElement root, bool horizontal)
    {
        _root = root;
        _horizontal = horizontal;
        root.AllowDrop = true;
        root.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // Null when the press is not on a slide card, and then OnMouseMove does nothing.
            _pressed = (FindItem(e.OriginalSource as DependencyObject)?.DataContext)
                as SlideItemViewModel;
            _start = e.GetPosition(root);
        };
        root.PreviewMouseLeftButtonUp += (_, _) => { _start = null; _pressed = null; };
        root.PreviewMouseMove += OnMouseMove;
        root.DragOver += OnDragOver;
        root.DragLeave += (_, _) => ClearAdorner();
        root.Drop += OnDrop;
    }

    public static void Attach(System.Windows.FrameworkElement root, bool horizontal)
    {
        // The instance is not kept anywhere; it stays alive through the handlers subscribed on the
        // root.
        new SlideDrag(root, horizontal);
    }

    private DocumentViewModel? Doc => _root.DataContext as DocumentViewModel;

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_start is not Point start || _pressed is null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        Vector delta = e.GetPosition(_root) - start;
        // The threshold is twice the system distance: with a minimum of 4, a drag starts only once
        // the pointer has moved 8 or more on either axis.
        if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance * 2 &&
            Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance * 2)
        {
            return;
        }

        SlideItemViewModel item = _pressed;
        // Cleared before DoDragDrop, which blocks until the drop or cancel, so later moves cannot
        // start a second drag.
        _start = null;
        _pressed = null;
        DragDrop.DoDragDrop(_root, new DataObject(Format, item), DragDropEffects.Move);
        // Also catches drags that were cancelled or dropped outside the root, where Drop never
        // runs here.
        ClearAdorner();
    }

    private static FrameworkElement? FindItem(DependencyObject? d)
    {
        while (d is not null)
        {
            if (d is FrameworkElement fe && fe.DataContext is SlideItemViewModel &&
                fe.Tag as string == "slide")
            {
                return fe;
            }
            // Content elements such as text runs are not Visuals, so the walk falls back to the
            // logical parent for them.
            d = d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }
        return null;
    }

    private (FrameworkElement? item, bool after) Locate(DragEventArgs e)
    {
        FrameworkElement? target = FindItem(e.OriginalSource as DependencyObject);
        if (target is null)
        {
            return (null, false);
        }

        Point p = e.GetPosition(target);
        // Picks the half the pointer is in: on a card 100 wide, X = 60 means insert after it.
        bool after = _horizontal ? p.X > target.ActualWidth / 2 : p.Y > target.ActualHeight / 2;
        return (target, after);
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(Format))
        {
            e.Effects = DragDropEffects.None;
            return;
        }
        e.Effects = DragDropEffects.Move;

        (FrameworkElement? item, bool after) = Locate(e);
        // Removing the previous line on every DragOver keeps at most one adorner in place.
        ClearAdorner();
        if (item is not null && AdornerLayer.GetAdornerLayer(item) is { } layer)
        {
            _adorner = new InsertionAdorner(item, after, _horizontal);
            layer.Add(_adorner);
        }
        e.Handled = true;
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        ClearAdorner();
        if (Doc is not { } doc || e.Data.GetData(Format) is not SlideItemViewModel item)
        {
            return;
        }

        (FrameworkElement? target, bool after) = Locate(e);
        // The whole marked group moves only when the dragged slide is one of several marked
        // slides; otherwise only that slide moves.
        IReadOnlyList<Slide> moved = item.IsMarked && doc.HasSeveralMarked
            ? doc.MarkedSlides
            : new[] { item.Slide };

        if (target?.DataContext is SlideItemViewModel onto && onto.Scene is { } scene)
        {
            // Onto a slide at index 2, a drop on its far half gives 3 and a drop on its near half
            // gives 2.
            int at = scene.Slides.IndexOf(onto.Slide) + (after ? 1 : 0);
            if (moved.Count > 1)
            {
                // Dropping a group onto one of its own marked slides does nothing.
                if (!onto.IsMarked)
                {
                    doc.MoveSlides(moved, scene, at);
                }
            }
            else
            {
                doc.MoveSlide(item.Slide, scene, at);
            }
        }
        else if (FindScene(e.OriginalSource as DependencyObject) is { } scenes)
        {
            if (moved.Count > 1)
            {
                doc.MoveSlides(moved, scenes.Scene, scenes.Scene.Slides.Count);
            }
            else
            {
                doc.MoveSlide(item.Slide, scenes.Scene, scenes.Scene.Slides.Count);
            }
        }
        e.Handled = true;
    }

    private static SceneItemViewModel? FindScene(DependencyObject? d)
    {
        while (d is not null)
        {
            if (d is FrameworkElement { DataContext: SceneItemViewModel scene })
            {
                return scene;
            }
            d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }
        return null;
    }

    private void ClearAdorner()
    {
        if (_adorner is null)
        {
            return;
        }
        // The layer is looked up from the adorned element, the same place OnDragOver added it.
        AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
        _adorner = null;
    }

    /// <summary>A line at the edge a slide would go in.</summary>
    private sealed class InsertionAdorner : Adorner
    {
        private readonly bool _after;
        private readonly bool _horizontal;

        public InsertionAdorner(UIElement adorned, bool after, bool horizontal) : base(adorned)
        {
            _after = after;
            _horizontal = horizontal;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Size s = AdornedElement.RenderSize;
            Brush brush = Application.Current?.TryFindResource("AccentBrush") as Brush
                          ?? Brushes.DodgerBlue;
            var pen = new Pen(brush, 3);
            if (_horizontal)
            {
                // In horizontal flow the line sits 4 outside the card's left or right edge. In
                // vertical flow it spans the width, inset 4 at each end.
                double x = _after ? s.Width + 4 : -4;
                dc.DrawLine(pen, new Point(x, 0), new Point(x, s.Height));
            }
            else
            {
                double y = _after ? s.Height : 0;
                dc.DrawLine(pen, new Point(4, y), new Point(s.Width - 4, y));
            }
        }
    }
}
