using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Auto-shrinking text host: rebuilds its single child at a reduced scale when the content,
/// laid out at the available width, would be taller than the available height.
///
/// <para>
/// The child is rebuilt by the caller via the <c>build</c> factory delegate, which receives the
/// scale to apply, so the child can re-measure at the new size. The largest fitting scale is
/// found by bisection between 0.25 and 1.
/// </para>
/// </summary>
public sealed class ShrinkToFitText : FrameworkElement
{
    private readonly Func<double, FrameworkElement> _build;
    private FrameworkElement _child;
    private Size _fittedFor = new Size(double.NaN, double.NaN);

    public double Scale { get; private set; } = 1.0;

    public ShrinkToFitText(Func<double, FrameworkElement> build)
    {
        _build = build;
        _child = build(1.0);
        AddLogicalChild(_child);
        AddVisualChild(_child);
    }

    public FrameworkElement Content => _child;

    protected override IEnumerator LogicalChildren => new[] { _child }.GetEnumerator();
    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _child;

    protected override Size MeasureOverride(Size available)
    {
        if (double.IsInfinity(available.Height) || available.Height <= 0)
        {
            // Unconstrained height: always show at full size.
            _fittedFor = new Size(double.NaN, double.NaN);
            Use(1.0, null);
        }
        else if (available != _fittedFor)
        {
            // The NaN sentinel never compares equal, so the first bounded measure always fits.
            _fittedFor = available;
            Fit(available);
        }
        // Fit measured with unbounded height, so the chosen child is measured again against the
        // real size.
        _child.Measure(available);
        var size = _child.DesiredSize;
        return new Size(Math.Min(size.Width, available.Width),
                        Math.Min(size.Height, available.Height));
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _child.Arrange(new Rect(finalSize));
        return finalSize;
    }

    private void Fit(Size available)
    {
        // Infinite height gives the content's natural height at the given width, which is what
        // gets compared against the limit.
        var free = new Size(available.Width, double.PositiveInfinity);

        bool Fits(FrameworkElement element)
        {
            element.Measure(free);
            // The half-pixel allowance keeps layout rounding from rejecting a scale whose height
            // only just exceeds the limit.
            return element.DesiredSize.Height <= available.Height + 0.5;
        }

        // At full scale the current child is reused instead of rebuilt.
        var full = Scale == 1.0 ? _child : _build(1.0);
        if (Fits(full))
        {
            Use(1.0, full);
            return;
        }

        double low = 0.25;
        double high = 1.0;
        var best = _build(low);
        // The 0.25 build is kept and measured even if it still overflows, so the floor is used
        // when nothing larger fits.
        Fits(best);
        // Seven halvings of the 0.25–1 span leave an interval about 0.006 wide (0.75 / 128), so
        // the scale found is within that of the largest fitting one.
        for (int i = 0; i < 7; i++)
        {
            double mid = (low + high) / 2;
            var trial = _build(mid);
            if (Fits(trial))
            {
                low = mid;
                best = trial;
            }
            else
            {
                high = mid;
            }
        }
        Use(low, best);
    }

    private void Use(double scale, FrameworkElement? built)
    {
        if (scale == Scale && (built == null || ReferenceEquals(built, _child)))
            return;

        var next = built ?? _build(scale);
        // The old child is detached before the new one is attached, keeping the single child that
        // VisualChildrenCount reports.
        RemoveVisualChild(_child);
        RemoveLogicalChild(_child);
        _child = next;
        AddLogicalChild(_child);
        AddVisualChild(_child);
        Scale = scale;
    }
}
