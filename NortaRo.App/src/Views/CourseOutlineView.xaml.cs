/*
 * A virtualizing WPF panel that lays item containers out as a grid of equal-sized cards and keeps
 * containers only for items whose rows fall near the scroll viewport. MeasureOverride settles the
 * card slot, asks WantedRange for the index range inside the padded visible band, lets Realize
 * generate and drop containers through the ItemContainerGenerator, then grows the shared card size
 * from the children's desired sizes. ArrangeOverride places each kept child in its grid cell.
 * Scroll events and card growth go through QueueRecheck, which re-measures only when the wanted
 * range differs from the realized one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NortaRo.Core.Runtime;

namespace NortaRo.App.Views;

/// <summary>
/// A panel that realizes only the card rows near the viewport, so a card grid
/// with many items does not build a container for every card.
/// </summary>
public sealed class VirtualizingCardPanel : VirtualizingPanel
{
    /// <summary>
    /// Fallback card size used until a container has been measured; changing it re-runs measure.
    /// </summary>
    public static readonly DependencyProperty EstimatedCardSizeProperty =
        DependencyProperty.Register(
            nameof(EstimatedCardSize),
            typeof(Size),
            typeof(VirtualizingCardPanel),
            new FrameworkPropertyMetadata(
                new Size(224, 170),
                FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Margin subtracted from each cell only in Slots, since arrange gives children the full cell;
    /// registered without AffectsMeasure, so changing it triggers no layout.
    /// </summary>
    public static readonly DependencyProperty CardInsetProperty =
        DependencyProperty.Register(
            nameof(CardInset),
            typeof(Thickness),
            typeof(VirtualizingCardPanel),
            new PropertyMetadata(default(Thickness)));

    /// <summary>
    /// The NaN default keeps fill mode off; see IsFill.
    /// </summary>
    public static readonly DependencyProperty TargetCardWidthProperty =
        DependencyProperty.Register(
            nameof(TargetCardWidth),
            typeof(double),
            typeof(VirtualizingCardPanel),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Fraction of the viewport height added above and below it; 0.5 on a 600-pixel viewport widens
    /// the band by 300 pixels on each side. It is a plain property, so changing it triggers no
    /// layout.
    /// </summary>
    public double BufferRatio { get; set; } = 0.5;

    public VirtualizingCardPanel()
    {
        Loaded += (_, _) => HookViewer();
        Unloaded += (_, _) => UnhookViewer();
    }

    private ScrollViewer? _viewer;
    /// <summary>
    /// Tallest desired height among children measured at the fill slot width; 0 means none has been
    /// measured for the current slot.
    /// </summary>
    private double _fillHeight;
    /// <summary>
    /// Coalesces QueueRecheck calls so at most one dispatcher callback is pending.
    /// </summary>
    private bool _recheckQueued;

    public Size EstimatedCardSize
    {
        get => (Size)GetValue(EstimatedCardSizeProperty);
        set => SetValue(EstimatedCardSizeProperty, value);
    }

    public Thickness CardInset
    {
        get => (Thickness)GetValue(CardInsetProperty);
        set => SetValue(CardInsetProperty, value);
    }

    /// <summary>
    /// When finite and positive, cards fill the panel width instead of using
    /// the measured card size.
    /// </summary>
    public double TargetCardWidth
    {
        get => (double)GetValue(TargetCardWidthProperty);
        set => SetValue(TargetCardWidthProperty, value);
    }

    private bool IsFill => double.IsFinite(TargetCardWidth) && TargetCardWidth > 0;

    /// <summary>
    /// Number of containers currently kept, not the number of items.
    /// </summary>
    public int RealizedCount => InternalChildren.Count;

    /// <summary>
    /// Card width in fill mode, from CardGrid.FillWidth; NaN when fill mode is off or before the
    /// first measure.
    /// </summary>
    private double _fillSlot = double.NaN;

    /// <summary>
    /// Running maximum of the children's desired sizes in non-fill mode; Empty until the first
    /// child is measured and again after a Reset.
    /// </summary>
    private Size _card = Size.Empty;

    public Size CardSize
    {
        get
        {
            if (IsFill && double.IsFinite(_fillSlot))
            {
                // Width comes from the slot and height from the tallest measured child, falling
                // back to the estimated height until one is measured.
                return new Size(_fillSlot, _fillHeight > 0 ? _fillHeight : EstimatedCardSize.Height);
            }

            return _card.IsEmpty ? EstimatedCardSize : _card;
        }
    }

    /// <summary>
    /// Not cached: each call reads the current item count and card size, so callers rebuild it
    /// after either may have changed.
    /// </summary>
    private CardGrid Grid(double width) => new(ItemCount, CardSize.Width, CardSize.Height, width);

    /// <summary>
    /// Zero when the panel is not the items host of an ItemsControl.
    /// </summary>
    private int ItemCount => ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;

    /// <summary>
    /// Item and on-screen position for every card, even unmaterialized ones.
    /// </summary>
    public IEnumerable<(object Item, Rect Bounds)> Slots()
    {
        ItemsControl? owner = ItemsControl.GetItemsOwner(this);
        if (owner is null)
        {
            yield break;
        }

        // Uses ActualWidth, so the bounds reflect the last layout pass.
        CardGrid grid = Grid(ActualWidth);
        Size size = CardSize;
        Thickness inset = CardInset;
        for (int i = 0; i < owner.Items.Count; i++)
        {
            (double left, double top) = grid.Position(i);
            // Insets larger than the card clamp the size to zero instead of producing a negative
            // Rect size, which would throw.
            double width = Math.Max(0, size.Width - inset.Left - inset.Right);
            double height = Math.Max(0, size.Height - inset.Top - inset.Bottom);
            yield return (owner.Items[i], new Rect(left + inset.Left, top + inset.Top, width, height));
        }
    }

    private void HookViewer()
    {
        ScrollViewer? viewer = FindViewer();
        // The same viewer, including both being null, means there is nothing to rewire, which also
        // avoids subscribing twice.
        if (ReferenceEquals(viewer, _viewer))
        {
            return;
        }

        UnhookViewer();
        _viewer = viewer;
        if (_viewer is not null)
        {
            _viewer.ScrollChanged += OnScrollChanged;
        }
        // The visible band depends on the viewer, so the realized range must be recomputed.
        InvalidateMeasure();
    }

    private void UnhookViewer()
    {
        if (_viewer is not null)
        {
            _viewer.ScrollChanged -= OnScrollChanged;
        }
        _viewer = null;
    }

    private ScrollViewer? FindViewer()
    {
        // Walks up the visual parents, so the nearest enclosing ScrollViewer wins.
        for (DependencyObject? current = VisualTreeHelper.GetParent(this); current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is ScrollViewer viewer)
            {
                return viewer;
            }
        }
        return null;
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e) => QueueRecheck();

    /// <summary>
    /// The scroll viewport expressed in the panel's own coordinate space, padded by
    /// <see cref="BufferRatio"/>. Null before both have been laid out — the panel then
    /// falls back to realizing a screenful of rows.
    /// </summary>
    private (double Top, double Bottom)? VisibleBand()
    {
        // Any of these means there is no laid-out viewport to map yet, so the caller falls back to
        // its first-screen guess.
        if (_viewer is null || !_viewer.IsLoaded || _viewer.ViewportHeight <= 0
            || PresentationSource.FromVisual(this) is null)
        {
            return null;
        }

        try
        {
            // Maps the viewport rectangle from viewer coordinates into the panel's; with the
            // content scrolled down 400 pixels, the viewport top maps to about 400 in panel space.
            GeneralTransform? transform = _viewer.TransformToDescendant(this);
            if (transform is null)
            {
                return null;
            }

            Rect viewport = transform.TransformBounds(
                new Rect(0, 0, _viewer.ViewportWidth, _viewer.ViewportHeight));
            double pad = viewport.Height * BufferRatio;
            return (viewport.Top - pad, viewport.Bottom + pad);
        }
        catch (InvalidOperationException)
        {
            // TransformToDescendant throws when the panel is not a descendant of the viewer; that
            // case is treated like no layout yet.
            return null;
        }
    }

    private (int First, int Last) WantedRange(CardGrid grid)
    {
        if (grid.Count == 0)
        {
            // An empty range, with Last below First, which Realize treats as nothing to keep.
            return (0, -1);
        }

        (double Top, double Bottom)? band = VisibleBand();
        // With 4 cards per row and 30 items, the fallback is indices 0 to 7, two rows.
        return band is { } b
            ? grid.VisibleRange(b.Top, b.Bottom)
            // Before first layout: assume a screenful so the initial paint is right.
            : (0, Math.Min(grid.Count - 1, grid.PerRow * 2 - 1));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Retries the hook when the Loaded-time HookViewer found no viewer.
        if (_viewer is null && IsLoaded)
        {
            HookViewer();
        }

        double width = double.IsInfinity(availableSize.Width) ? double.PositiveInfinity : availableSize.Width;
        bool fill = IsFill;
        if (fill)
        {
            double slot = CardGrid.FillWidth(width, TargetCardWidth);
            // A slot change of half a pixel or less is ignored, so rounding jitter does not reset
            // the measured height. A real change clears _fillHeight, because heights measured at
            // the old width no longer apply.
            if (!double.IsFinite(_fillSlot) || Math.Abs(slot - _fillSlot) > 0.5)
            {
                _fillSlot = slot;
                _fillHeight = 0;
            }
        }
        else
        {
            _fillSlot = double.NaN;
        }

        // Built with the size known before this pass; it is rebuilt below if the children grow the
        // card.
        CardGrid grid = Grid(width);
        (int first, int last) = WantedRange(grid);
        // Realize runs before the measure loop so newly generated containers are measured in the
        // same pass.
        Realize((first, last));

        bool sizeChanged = false;
        foreach (UIElement child in InternalChildren)
        {
            if (fill)
            {
                // Width is fixed to the slot and height is unbounded, so wrapping content reports
                // its natural height at that width.
                child.Measure(new Size(_fillSlot, double.PositiveInfinity));
                if (child.DesiredSize.Height > _fillHeight + 0.5)
                {
                    _fillHeight = child.DesiredSize.Height;
                    sizeChanged = true;
                }
            }
            else
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size desired = child.DesiredSize;
                Size current = CardSize;
                // The card only grows. With a card of 224x170 and a child wanting 240x150, the
                // result is 240x170. The first measured child replaces the estimate outright.
                if (_card.IsEmpty
                    || desired.Width > current.Width + 0.5
                    || desired.Height > current.Height + 0.5)
                {
                    _card = new Size(
                        Math.Max(_card.IsEmpty ? 0 : _card.Width, desired.Width),
                        Math.Max(_card.IsEmpty ? 0 : _card.Height, desired.Height));
                    sizeChanged = true;
                }
            }
        }

        if (sizeChanged)
        {
            grid = Grid(width);
            // A larger card can change which items fit the band, so a deferred recheck decides
            // whether another measure is needed.
            QueueRecheck();
        }

        // With an unbounded width the grid's own width is reported; otherwise the width is capped
        // at the available width.
        return new Size(
            double.IsInfinity(width) ? grid.Width : Math.Min(width, Math.Max(grid.Width, 0)),
            grid.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        CardGrid grid = Grid(finalSize.Width);
        IItemContainerGenerator generator = ItemContainerGenerator;
        Size card = CardSize;

        for (int i = 0; i < InternalChildren.Count; i++)
        {
            // Child i sits at generator position (i, 0) because children are kept in generator
            // order; a negative index means the child maps to no item and is skipped.
            int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
            if (index < 0)
            {
                continue;
            }
            (double x, double y) = grid.Position(index);
            // Every child gets the same full card cell; CardInset is not applied here.
            InternalChildren[i].Arrange(new Rect(x, y, card.Width, card.Height));
        }

        // The scroll viewport moves without a layout pass; keep realization
        // tracking it.
        (int first, int last) = WantedRange(grid);
        (int realizedFirst, int realizedLast) = _realized;
        if (first != realizedFirst || last != realizedLast)
        {
            QueueRecheck();
        }

        return finalSize;
    }

    private void QueueRecheck()
    {
        if (_recheckQueued)
        {
            return;
        }

        _recheckQueued = true;
        // Deferred through the dispatcher so several scroll events or measure passes collapse into
        // one check.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, () =>
        {
            // Cleared first so a later event can queue a new check even if this one triggers a
            // measure.
            _recheckQueued = false;
            (int first, int last) = WantedRange(Grid(ActualWidth));
            (int realizedFirst, int realizedLast) = _realized;
            if (first != realizedFirst || last != realizedLast)
            {
                // Only a changed range costs a measure; scrolling within the realized rows does
                // not.
                InvalidateMeasure();
            }
        });
    }

    /// <summary>
    /// Inclusive index range kept by the last Realize; (0, -1) means none. It is also reset after
    /// any item change so the next comparison sees a difference.
    /// </summary>
    private (int First, int Last) _realized = (0, -1);

    /// <summary>Keep materialized containers exactly the indices in <paramref name="range"/>.</summary>
    private void Realize((int First, int Last) range)
    {
        UIElementCollection children = InternalChildren;
        IItemContainerGenerator generator = ItemContainerGenerator;

        if (range.Last >= range.First)
        {
            GeneratorPosition start = generator.GeneratorPositionFromIndex(range.First);
            // Offset 0 means the item at range.First already has a container at start.Index.
            // Otherwise a new container belongs just after the realized child at start.Index.
            int childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
            using (generator.StartAt(start, GeneratorDirection.Forward, allowStartAtRealizedItem: true))
            {
                for (int index = range.First; index <= range.Last; index++, childIndex++)
                {
                    // Stops early if the generator yields no UIElement, leaving the rest of the
                    // range without containers.
                    if (generator.GenerateNext(out bool isNew) is not UIElement child)
                    {
                        break;
                    }

                    // Already-realized items are stepped over, but childIndex still advances
                    // because their container occupies that slot.
                    if (isNew)
                    {
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                }
            }
        }

        // Remove containers that scrolled out of range.
        for (int i = children.Count - 1; i >= 0; i--)
        {
            // Walks backwards so removing child i does not shift the children still to be checked.
            GeneratorPosition position = new(i, 0);
            int index = generator.IndexFromGeneratorPosition(position);
            if (index < range.First || index > range.Last)
            {
                // Generator and children are updated together so child i keeps matching generator
                // position (i, 0).
                generator.Remove(position, 1);
                RemoveInternalChildRange(i, 1);
            }
        }

        _realized = range;
    }

    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
        switch (args.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                // Drops only the containers that existed for the changed items.
                if (args.ItemUICount > 0)
                {
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                if (args.ItemUICount > 0)
                {
                    // The moved container is removed at its old position and is generated again
                    // when Realize next covers that index.
                    RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                // A Reset may replace every item, so the learned card sizes are discarded and the
                // estimate applies again.
                _card = Size.Empty;
                _fillHeight = 0;
                break;
        }

        _realized = (0, -1);
        base.OnItemsChanged(sender, args);
    }

    public void BringCardIntoView(int index) => BringIndexIntoView(index);

    /// <summary>
    /// Brings the grid cell of the card at <paramref name="index"/> into view,
    /// whether or not its container is realized.
    /// </summary>
    protected override void BringIndexIntoView(int index)
    {
        // Out-of-range indices are ignored rather than throwing.
        if (index < 0 || index >= ItemCount)
        {
            return;
        }
        (double left, double top) = Grid(ActualWidth).Position(index);
        Rect cell = new(left, top, CardSize.Width, CardSize.Height);
        BringIntoView(cell);
    }
}
