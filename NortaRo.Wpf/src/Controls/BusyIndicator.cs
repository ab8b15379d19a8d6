/*
 * Draws a square WPF busy indicator: a private Ring element paints the track, an optional logo
 * plate and the arc, and an Image on top shows Logo or, when it is null, the default from
 * AppLogoDrawing. The Ring reads brushes, thickness and progress from its owner each time it is
 * invalidated. Progress is clamped to 0..1 and then animated into DisplayedProgress, which is the
 * value the ring draws. In indeterminate mode a fixed SpinArc is drawn instead, and a
 * RotateTransform on the ring turns it. UpdateMotion runs on load, unload, visibility changes and
 * flag changes, and it runs the spin only while the control is indeterminate, active, visible and
 * loaded.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// A busy indicator: a determinate ring fed by <see cref="Progress"/> (the arc grows clockwise from 12 o'clock) with an
/// indeterminate spinning arc as fallback, and a centred <see cref="Logo"/>. The ring is drawn directly; the logo is its
/// only logical child.
/// </summary>
public class BusyIndicator : FrameworkElement
{
	public const double DefaultSize = 72;
	/// <summary>
	/// Arc length drawn while indeterminate, as a fraction of the full circle (0.28 × 360 ≈ 101
	/// degrees).
	/// </summary>
	public const double SpinArc = 0.28;

	public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
		nameof(IsIndeterminate), typeof(bool), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(true, new PropertyChangedCallback((d, _) => ((BusyIndicator)d).UpdateMotion())));

	/// <summary>
	/// The coerce callback runs before the change callback, so OnProgressChanged always gets a
	/// value in 0..1: 1.5 becomes 1, -0.2 becomes 0 and NaN becomes 0.
	/// </summary>
	public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
		nameof(Progress), typeof(double), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback((d, e) => ((BusyIndicator)d).OnProgressChanged((double)e.NewValue)), new CoerceValueCallback((_, v) => Clamp01((double)v))));

	/// <summary>
	/// This is the value the ring actually draws. It trails Progress while an ease-out animation is
	/// running, and every change repaints the ring.
	/// </summary>
	public static readonly DependencyProperty DisplayedProgressProperty = DependencyProperty.Register(
		nameof(DisplayedProgress), typeof(double), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback((d, _) => ((BusyIndicator)d)._ring.InvalidateVisual())));

	public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
		nameof(IsActive), typeof(bool), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(true, new PropertyChangedCallback((d, _) => ((BusyIndicator)d).UpdateMotion())));

	public static readonly DependencyProperty ArcBrushProperty = DependencyProperty.Register(
		nameof(ArcBrush), typeof(Brush), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(Frozen(Color.FromRgb(0x25, 0x63, 0xEB)), new PropertyChangedCallback((d, _) => ((BusyIndicator)d)._ring.InvalidateVisual())));

	public static readonly DependencyProperty TrackBrushProperty = DependencyProperty.Register(
		nameof(TrackBrush), typeof(Brush), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(Frozen(Color.FromArgb(0x33, 0x25, 0x63, 0xEB)), new PropertyChangedCallback((d, _) => ((BusyIndicator)d)._ring.InvalidateVisual())));

	public static readonly DependencyProperty LogoBackgroundProperty = DependencyProperty.Register(
		nameof(LogoBackground), typeof(Brush), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(null, new PropertyChangedCallback((d, _) => ((BusyIndicator)d)._ring.InvalidateVisual())));

	/// <summary>
	/// Zero or less means ThicknessFor derives the thickness from the size. It affects arrange
	/// because LogoSide shrinks the logo as the ring gets thicker.
	/// </summary>
	public static readonly DependencyProperty RingThicknessProperty = DependencyProperty.Register(
		nameof(RingThickness), typeof(double), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

	/// <summary>
	/// Setting Logo to null restores the default image instead of leaving the Image empty.
	/// </summary>
	public static readonly DependencyProperty LogoProperty = DependencyProperty.Register(
		nameof(Logo), typeof(ImageSource), typeof(BusyIndicator),
		new FrameworkPropertyMetadata(null, new PropertyChangedCallback((d, e) => ((BusyIndicator)d)._logo.Source = (ImageSource?)e.NewValue ?? AppLogoDrawing.CreateImage())));

	public static readonly Duration SpinDuration = new(TimeSpan.FromSeconds(1.2));
	private readonly Ring _ring;
	private readonly Image _logo;
	/// <summary>
	/// Tracks whether the rotation animation is running, so UpdateMotion starts or stops it only
	/// when the desired state changes.
	/// </summary>
	private bool _spinning;
	private readonly RotateTransform _rotate = new();

	public BusyIndicator()
	{
		// The ring rotates about its own centre. Since the track is a full circle, only the arc
		// appears to move.
		_ring = new Ring(this) { RenderTransform = _rotate, RenderTransformOrigin = new Point(0.5, 0.5) };
		_logo = new Image { Source = AppLogoDrawing.CreateImage(), Stretch = Stretch.Uniform };
		RenderOptions.SetBitmapScalingMode(_logo, BitmapScalingMode.HighQuality);
		AddVisualChild(_ring);
		AddVisualChild(_logo);
		// The logo is also a logical child, and LogicalChildren reports it, so it takes part in
		// the logical tree as well as the visual one.
		AddLogicalChild(_logo);
		Focusable = false;
		// IsVisible and IsLoaded have no property callbacks here, so these events are how their
		// changes reach the spin decision.
		IsVisibleChanged += (_, _) => UpdateMotion();
		Loaded += (_, _) => UpdateMotion();
		Unloaded += (_, _) => UpdateMotion();
		AutomationProperties.SetName(this, "Loading");
	}

	public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
	public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
	public double DisplayedProgress { get => (double)GetValue(DisplayedProgressProperty); set => SetValue(DisplayedProgressProperty, value); }
	public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
	public Brush ArcBrush { get => (Brush)GetValue(ArcBrushProperty); set => SetValue(ArcBrushProperty, value); }
	public Brush TrackBrush { get => (Brush)GetValue(TrackBrushProperty); set => SetValue(TrackBrushProperty, value); }
	public Brush? LogoBackground { get => (Brush?)GetValue(LogoBackgroundProperty); set => SetValue(LogoBackgroundProperty, value); }
	public double RingThickness { get => (double)GetValue(RingThicknessProperty); set => SetValue(RingThicknessProperty, value); }
	public ImageSource? Logo { get => (ImageSource?)GetValue(LogoProperty); set => SetValue(LogoProperty, value); }

	/// <summary>Whether the indeterminate arc is currently animating (off while hidden / pre-Loaded).</summary>
	public bool IsSpinning => _spinning;

	/// <summary>
	/// An explicit thickness wins; otherwise it is 7% of the side, rounded, with a minimum of 3. A
	/// side of 72 gives 5.04, rounded to 5; a side of 30 gives 2.1, which the minimum raises to 3.
	/// </summary>
	public double ThicknessFor(double side) => RingThickness > 0 ? RingThickness : Math.Max(3, Math.Round(side * 0.07));

	protected override int VisualChildrenCount => 2;
	/// <summary>
	/// Index 0 is drawn first, so the logo paints over the ring.
	/// </summary>
	protected override Visual GetVisualChild(int index) => index == 0 ? _ring : _logo;
	protected override IEnumerator LogicalChildren => new Image[] { _logo }.GetEnumerator();

	protected override Size MeasureOverride(Size availableSize)
	{
		double side = Math.Min(availableSize.Width, availableSize.Height);
		// Only one dimension infinite, such as (∞, 40), gives 40. Both infinite, or a non-positive
		// side, falls back to DefaultSize.
		if (double.IsInfinity(side))
			side = double.IsInfinity(availableSize.Width) && double.IsInfinity(availableSize.Height) ? DefaultSize : Math.Min(availableSize.Width, availableSize.Height);
		if (double.IsInfinity(side) || side <= 0)
			side = DefaultSize;
		_ring.Measure(new Size(side, side));
		double logoSize = LogoSide(side);
		_logo.Measure(new Size(logoSize, logoSize));
		return new Size(side, side);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		double side = Math.Min(finalSize.Width, finalSize.Height);
		// Centres the square in a non-square slot. For 100×60, side is 60, rx is 20 and ry is 0.
		double rx = (finalSize.Width - side) / 2, ry = (finalSize.Height - side) / 2;
		_ring.Arrange(new Rect(rx, ry, side, side));
		double logoSize = LogoSide(side);
		_logo.Arrange(new Rect(rx + (side - logoSize) / 2, ry + (side - logoSize) / 2, logoSize, logoSize));
		return finalSize;
	}

	/// <summary>
	/// The logo takes 68% of the ring's inner diameter. With side 72 and thickness 5, that is (72 −
	/// 10) × 0.68 = 42.16.
	/// </summary>
	private double LogoSide(double side) => Math.Max(0, (side - 2 * ThicknessFor(side)) * 0.68);

	private void OnProgressChanged(double value)
	{
		// Decreases, and any change while unloaded or inactive, jump straight to the value. The
		// running animation is cleared first because it would otherwise keep overriding the local
		// value.
		if (!IsLoaded || !IsActive || value < DisplayedProgress)
		{
			BeginAnimation(DisplayedProgressProperty, null);
			DisplayedProgress = value;
			return;
		}
		var animation = new DoubleAnimation(value, new Duration(TimeSpan.FromMilliseconds(320)))
		{
			EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
		};
		animation.Freeze();
		// SnapshotAndReplace starts from the currently shown animated value, so quick successive
		// updates keep moving forward without snapping back.
		BeginAnimation(DisplayedProgressProperty, animation, HandoffBehavior.SnapshotAndReplace);
	}

	private void UpdateMotion()
	{
		bool shouldSpin = IsIndeterminate && IsActive && IsVisible && IsLoaded;
		// Even without a spin transition the ring repaints, because toggling IsIndeterminate
		// switches between SpinArc and DisplayedProgress.
		if (shouldSpin == _spinning)
		{
			_ring.InvalidateVisual();
			return;
		}
		_spinning = shouldSpin;
		if (shouldSpin)
		{
			var animation = new DoubleAnimation(0, 360, SpinDuration) { RepeatBehavior = RepeatBehavior.Forever };
			animation.Freeze();
			_rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
		}
		else
		{
			_rotate.BeginAnimation(RotateTransform.AngleProperty, null);
			// Resetting the angle to 0 makes a determinate arc start at 12 o'clock again after
			// spinning.
			_rotate.Angle = 0;
		}
		_ring.InvalidateVisual();
	}

	/// <summary>
	/// Returns object because a CoerceValueCallback must return the boxed coerced value.
	/// </summary>
	private static object Clamp01(double v) => double.IsNaN(v) ? 0 : Math.Clamp(v, 0, 1);

	private static Brush Frozen(Color c)
	{
		var b = new SolidColorBrush(c);
		b.Freeze();
		return b;
	}

	/// <summary>A circular arc from 12 o'clock, <paramref name="fraction"/> of a circle, clockwise.</summary>
	public static Geometry Arc(Point c, double r, double fraction)
	{
		fraction = Math.Clamp(fraction, 0, 1);
		// A fraction this close to 1 draws a full ellipse, because an arc whose end point equals
		// its start would draw nothing.
		if (fraction >= 0.9999) return new EllipseGeometry(c, r, r);
		var start = new Point(c.X, c.Y - r);
		var angle = fraction * 2 * Math.PI;
		// The angle runs clockwise from the top, and screen y grows downward. For a fraction of
		// 0.25 the angle is π/2, so the end is (c.X + r, c.Y), at 3 o'clock.
		var end = new Point(c.X + r * Math.Sin(angle), c.Y - r * Math.Cos(angle));
		var geometry = new StreamGeometry();
		using (StreamGeometryContext context = geometry.Open())
		{
			context.BeginFigure(start, isFilled: false, isClosed: false);
			// The large-arc flag is set past half a circle; without it, a 0.75 arc would take the
			// short way round. The last two arguments stroke the segment and leave the join
			// unsmoothed.
			context.ArcTo(end, new Size(r, r), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
		}
		geometry.Freeze();
		return geometry;
	}

	private sealed class Ring : FrameworkElement
	{
		private readonly BusyIndicator owner;
		public Ring(BusyIndicator owner) => this.owner = owner;

		protected override void OnRender(DrawingContext dc)
		{
			double side = Math.Min(ActualWidth, ActualHeight);
			if (side <= 0) return;
			double thickness = owner.ThicknessFor(side);
			var center = new Point(ActualWidth / 2, ActualHeight / 2);
			// The radius is measured to the middle of the stroke so the whole stroke fits inside
			// the square. With side 72 and thickness 5, the radius is 33.5 and the outer edge sits
			// at 36.
			double radius = (side - thickness) / 2;

			if (owner.LogoBackground is { } plate)
				dc.DrawEllipse(plate, null, center, radius - thickness / 2, radius - thickness / 2);
			if (owner.TrackBrush is { } track)
				dc.DrawEllipse(null, new Pen(track, thickness), center, radius, radius);
			Brush? arc = owner.ArcBrush;
			if (arc is null) return;
			double fraction = owner.IsIndeterminate ? SpinArc : owner.DisplayedProgress;
			// Near-zero progress draws nothing at all, not even the round end caps.
			if (fraction <= 0.001) return;
			var pen = new Pen(arc, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
			dc.DrawGeometry(null, pen, Arc(center, radius, fraction));
		}
	}
}
