/*
 * Draws a ruler that maps slide coordinates to screen pixels as Origin + value × Zoom, and picks a
 * tick step so that labeled ticks sit at least about 50 pixels apart. Callers push state in
 * through Update, SetMarker, SetSelection and SetTextMarkers, and each of these skips the redraw
 * when nothing changed. On a horizontal ruler that has text markers, a button press hit-tests the
 * indent markers and tab stops, or adds a stop on an empty click, and then starts a drag. Each
 * mouse move rebuilds the markers from the snapshot taken when the drag began. Release sorts the
 * tabs and raises a final TextMarkersChanged. A nested selector element cycles the alignment given
 * to new stops.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

// A ruler driven by the surface's zoom origin and length, so the numbers stay
// glued to the slide as you zoom. The horizontal ruler also carries the text
// area of the edited text, its indent markers and its tab stops, all draggable.
public sealed class Ruler : FrameworkElement
{
  /// <summary>
  /// Init-only, so the ruler's direction is fixed once it is constructed.
  /// </summary>
  public Orientation Orientation { get; init; }
  /// <summary>
  /// Screen pixel where slide coordinate 0 falls; it can be negative when the slide is scrolled
  /// left or up.
  /// </summary>
  public double Origin { get; private set; }
  public double Length { get; private set; }
  /// <summary>
  /// Screen pixels per slide unit.
  /// </summary>
  public double Zoom { get; private set; } = 1.0;
  /// <summary>
  /// Slide-space position of the live-resize cue; NaN hides it.
  /// </summary>
  public double Marker { get; private set; } = double.NaN;
  public (double Start, double End) Selection { get; private set; } = (double.NaN, double.NaN);

  public void Update(double origin, double zoom, double length)
  {
    // Exact comparison lets repeated identical calls during scrolling skip the redraw.
    if (origin == Origin && zoom == Zoom && length == Length)
    {
      return;
    }

    Origin = origin;
    Zoom = zoom;
    Length = length;
    InvalidateVisual();
  }

  public void SetMarker(double value)
  {
    // Equals is used instead of == because NaN == NaN is false, so clearing the cue again and
    // again would otherwise redraw every time.
    if (value.Equals(Marker))
    {
      return;
    }

    Marker = value;
    InvalidateVisual();
  }

  // Slide-space range of the selection; NaN/NaN clears it.
  public void SetSelection(double start, double end)
  {
    // Equals treats NaN as equal to NaN, so a repeated clear with (NaN, NaN) returns early.
    if (start.Equals(Selection.Start) && end.Equals(Selection.End))
    {
      return;
    }

    Selection = (start, end);
    InvalidateVisual();
  }

  // theme-aware colors
  public void SetColors(Brush background, Brush foreground)
  {
    _background = background;
    _foreground = foreground;
    // The tick pen depends on the foreground, so it is rebuilt and frozen here instead of being
    // changed in place.
    _tickPen = new Pen(foreground, 1);
    _tickPen.Freeze();
    InvalidateVisual();
  }

  private Brush _background = Brushes.WhiteSmoke;
  private Brush _foreground = Brushes.DimGray;
  /// <summary>
  /// Alpha 60 of 255 keeps the highlight translucent, so the ticks and numbers drawn over it stay
  /// readable.
  /// </summary>
  private Brush _highlight = new SolidColorBrush(Color.FromArgb(60, 0x3B, 0x82, 0xF6));
  private Pen _tickPen = new Pen(Brushes.DimGray, 1);

  // Snap the tick interval to a nice step.
  private static readonly double[] s_steps =
  [
    1, 2, 5, 10, 20, 25, 50, 100, 200, 250, 500, 1000, 2000
  ];

  protected override void OnRender(DrawingContext dc)
  {
    var w = ActualWidth;
    var h = ActualHeight;
    var horizontal = Orientation == Orientation.Horizontal;
    dc.DrawRectangle(_background, null, new Rect(0, 0, w, h));

    // A zoom of zero or less would divide by zero when the tick range is worked out below, so only
    // the background is drawn.
    if (Zoom <= 0)
    {
      return;
    }

    var along = horizontal ? w : h;
    var across = horizontal ? h : w;

    // selected range behind the tick marks, so slide numbers stay legible
    if (!double.IsNaN(Selection.Start))
    {
      // Example: Origin 40, Zoom 2 and Selection (10, 30) give a = 60 and b = 100, a 40-pixel
      // band; Math.Max keeps an empty or reversed range visible as 1 pixel.
      var a = Origin + (Selection.Start * Zoom);
      var b = Origin + (Selection.End * Zoom);
      dc.DrawRectangle(_highlight, null, horizontal
        ? new Rect(a, 0, Math.Max(1, b - a), h)
        : new Rect(0, a, w, Math.Max(1, b - a)));
    }

    // text area behind the tick marks (horizontal ruler only)
    if (horizontal)
    {
      DrawTextArea(dc, h);
    }

    // smallest step whose on-screen spacing is at least ~50px
    var step = s_steps.FirstOrDefault(s => (s * Zoom) >= 50, 5000.0);
    // Steps that divide by 5 are split into fifths and the rest into halves: 200 gives 40, 25
    // gives 5, 2 gives 1, 1 gives 0.5.
    var sub = step / (step % 5 == 0 && step >= 5 ? 5 : 2);
    // The first slide value at or before screen pixel 0, snapped down to a multiple of sub. Origin
    // 40, Zoom 2 and sub 5 give floor(-4) × 5 = -20. The value end is the slide value at the far
    // edge.
    var start = Math.Floor(-Origin / Zoom / sub) * sub;
    var end = (along - Origin) / Zoom;
    var typeface = new Typeface("Segoe UI");
    var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
    var tickPen = _tickPen;
    for (var v = start; v <= end; v += sub)
    {
      // Rounding and then adding 0.5 puts the 1-pixel line in the middle of a device pixel so it
      // is not blurred across two.
      var pos = Math.Round(Origin + (v * Zoom)) + 0.5;
      // A tick is labeled when v is a whole multiple of step; the tolerance absorbs the
      // floating-point drift from adding sub over and over.
      var labeled = Math.Abs((v / step) - Math.Round(v / step)) < 1e-6;
      var tick = labeled ? across * 0.55 : across * 0.25;
      if (horizontal)
      {
        dc.DrawLine(tickPen, new Point(pos, h - tick), new Point(pos, h));
      }
      else
      {
        dc.DrawLine(tickPen, new Point(w - tick, pos), new Point(w, pos));
      }

      if (labeled)
      {
        var text = new FormattedText(
          ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture),
          CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 9, _foreground, dpi);
        if (horizontal)
        {
          dc.DrawText(text, new Point(pos + 2, 1));
        }
        else
        {
          // rotated -90 so numbers read bottom-to-top
          dc.PushTransform(new RotateTransform(-90, 1, pos - 2));
          // The rotation pivots on the same point the text is drawn at, so the label turns around
          // its own corner next to the tick.
          dc.DrawText(text, new Point(1, pos - 2));
          dc.Pop();
        }
      }
    }

    // edge line
    var edgePen = new Pen(_foreground, 1);
    if (horizontal)
    {
      dc.DrawLine(edgePen, new Point(0, h - 0.5), new Point(w, h - 0.5));
    }
    else
    {
      dc.DrawLine(edgePen, new Point(w - 0.5, 0), new Point(w - 0.5, h));
    }

    // tab stops + indent markers (horizontal ruler only)
    if (horizontal)
    {
      DrawTextMarkers(dc, h);
    }

    // live-resize position cue
    if (!double.IsNaN(Marker))
    {
      // Drawn last so the cue stays on top of the ticks, the selection and the markers.
      var pos = Math.Round(Origin + (Marker * Zoom)) + 0.5;
      var pen = new Pen(Brushes.OrangeRed, 1);
      if (horizontal)
      {
        dc.DrawLine(pen, new Point(pos, 0), new Point(pos, h));
      }
      else
      {
        dc.DrawLine(pen, new Point(0, pos), new Point(w, pos));
      }
    }
  }

  private static readonly Brush s_textArea = Freeze(new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)));
  private static readonly Brush s_markerFill = Freeze(new SolidColorBrush(Color.FromRgb(243, 244, 246)));

  private double ScreenX(double slideX) => Origin + (slideX * Zoom);
  /// <summary>
  /// Returns 0 when Zoom is not positive, so hit tests do not divide by zero.
  /// </summary>
  private double SlideX(double screenX) => Zoom > 0 ? (screenX - Origin) / Zoom : 0;

  // Tab stop positions are measured from here.
  private static double TabOrigin(RulerTextMarkers m) => m.TextLeft + m.Body + m.TabOffset;

  private void DrawTextArea(DrawingContext dc, double h)
  {
    if (_text is not { } m)
    {
      return;
    }

    // TextLeft and TextRight are slide coordinates; converting them makes the band follow zoom and
    // scroll like the ticks do.
    var left = ScreenX(m.TextLeft);
    var right = ScreenX(m.TextRight);
    dc.DrawRectangle(s_textArea, null, new Rect(left, 1, Math.Max(1, right - left), Math.Max(1, h - 2)));
  }

  // Indent markers and tab stops, drawn in slide space via the text area.
  RulerTextMarkers? _text;
  private void DrawTextMarkers(DrawingContext dc, double h)
  {
    if (_text is not { } m)
    {
      return;
    }

    var pen = new Pen(_foreground, 1);
    var tabPen = new Pen(_foreground, 2) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
    // Tab positions are offsets from this point, not from TextLeft.
    var origin = TabOrigin(m);

    // default tab ticks every 48 units past the last stop, up to the text's right edge
    for (var t = (Math.Floor((m.Tabs.Count == 0 ? 0 : m.Tabs.Max(t => t.Position)) / 48) + 1) * 48;
      origin + t <= m.TextRight;
      t += 48)
    {
      // The default ticks start at the next multiple of 48 past the largest stop: a largest stop
      // of 100 gives (floor(100/48) + 1) × 48 = 144. With no stops they start at 48.
      var x = Math.Round(ScreenX(origin + t)) + 0.5;
      dc.DrawLine(pen, new Point(x, h - 4), new Point(x, h - 1.5));
    }

    // each stop, with its alignment glyph
    foreach (var tab in m.Tabs)
    {
      var x = Math.Round(ScreenX(origin + tab.Position)) + 0.5;
      dc.DrawLine(tabPen, new Point(x, h * 0.45), new Point(x, h * 0.85));
      DrawTabGlyph(dc, tabPen, _foreground, tab.Align, x, h * 0.85);
    }

    // The first-line indent is a downward triangle in the top third. The body indent is an upward
    // triangle with a box below it; the box is the left-indent handle. HitTextPart tests the same
    // vertical bands.
    var first = Math.Round(ScreenX(m.TextLeft + m.FirstLine)) + 0.5;
    var body = Math.Round(ScreenX(m.TextLeft + m.Body)) + 0.5;
    dc.DrawGeometry(s_markerFill, pen, Triangle(first, 0.5, h * 0.32, true));
    dc.DrawGeometry(s_markerFill, pen, Triangle(body, h * 0.36, h * 0.66, false));
    dc.DrawRectangle(s_markerFill, pen, new Rect(body - 4, h * 0.66, 8, Math.Max(2, (h * 0.92) - (h * 0.66))));
  }

  private static void DrawTabGlyph(
    DrawingContext dc,
    Pen pen,
    Brush dot,
    TabAlign align,
    double x,
    double bottom)
  {
    // The foot of a left tab points right, the foot of a right tab points left, and center and
    // decimal tabs have a foot on both sides; decimal also gets a dot.
    var (left, right) = align switch
    {
      TabAlign.Right => (x - 5, x + 1),
      TabAlign.Decimal or TabAlign.Center => (x - 4, x + 4),
      _ => (x - 1, x + 5)
    };
    dc.DrawLine(pen, new Point(left, bottom), new Point(right, bottom));
    if (align == TabAlign.Decimal)
    {
      dc.DrawEllipse(dot, null, new Point(x + 3.5, bottom - 4), 1.3, 1.3);
    }
  }

  /// <summary>
  /// When down is true, the flat edge is at top and the tip at bottom; when it is false, the other
  /// way round. The geometry is frozen before it is returned.
  /// </summary>
  private static Geometry Triangle(double x, double top, double bottom, bool down)
  {
    var g = new StreamGeometry();
    using (var c = g.Open())
    {
      if (down)
      {
        c.BeginFigure(new Point(x - 4, top), true, true);
        c.LineTo(new Point(x + 4, top), true, false);
        c.LineTo(new Point(x, bottom), true, false);
      }
      else
      {
        c.BeginFigure(new Point(x - 4, bottom), true, true);
        c.LineTo(new Point(x + 4, bottom), true, false);
        c.LineTo(new Point(x, top), true, false);
      }
    }

    g.Freeze();
    return g;
  }

  // ------------------------------------------------------------------ editing

  private TextDrag? _textDrag;
  /// <summary>
  /// Alignment given to stops added by clicking; it starts as the enum's default value.
  /// </summary>
  private TabAlign _newTabAlign;
  private RulerTabSelector? _selector;

  /// <summary>
  /// Reflects in-progress drag edits as well, because _text is updated on every move.
  /// </summary>
  public RulerTextMarkers? TextMarkers => _text;

  public bool IsDraggingTextMarker => _textDrag != null;

  // Alignment given to a tab stop added by clicking the ruler.
  public TabAlign NewTabAlign
  {
    get => _newTabAlign;
    set
    {
      _newTabAlign = value;
      _selector?.InvalidateVisual();
      if (_selector != null)
      {
        _selector.ToolTip = TabName(value) + " (click to change)";
      }
    }
  }

  public event EventHandler<RulerTextChange>? TextMarkersChanged;

  public void SetTextMarkers(RulerTextMarkers? markers)
  {
    if (markers == null && _textDrag != null)
    {
      _textDrag = null;
      if (IsMouseCaptured)
      {
        ReleaseMouseCapture();
      }

      Cursor = null;
    }

    // While a drag is running, incoming markers are ignored, so the drag's state is not
    // overwritten. SequenceEqual also compares the stops one by one, beyond the Equals check.
    if (_textDrag != null
      || (Equals(markers, _text) && (markers == null || markers.Tabs.SequenceEqual(_text!.Tabs))))
    {
      return;
    }

    _text = markers;
    if (_selector != null)
    {
      // Hidden rather than Collapsed keeps the selector's layout space, so the layout does not
      // shift when text editing starts or stops.
      _selector.Visibility = markers == null ? Visibility.Hidden : Visibility.Visible;
      _selector.InvalidateVisual();
    }

    InvalidateVisual();
  }

  public FrameworkElement CreateTabSelector()
  {
    // Created on the first call; later calls return the same instance, which SetTextMarkers and
    // NewTabAlign keep updated.
    _selector ??= new RulerTabSelector(this)
    {
      Visibility = _text == null ? Visibility.Hidden : Visibility.Visible,
      ToolTip = TabName(_newTabAlign) + " (click to change)"
    };
    return _selector;
  }

  private static string TabName(TabAlign align) => align switch
  {
    TabAlign.Center => "Center Tab",
    TabAlign.Right => "Right Tab",
    TabAlign.Decimal => "Decimal Tab",
    _ => "Left Tab"
  };

  /// <summary>
  /// The order of the checks settles overlaps. If both indent markers share an x and the click is
  /// at half height, the first two checks fail on Y and Hanging wins. Tab stops match within 4
  /// pixels, below 30% of the height; the nearest one wins.
  /// </summary>
  public RulerTextPart HitTextPart(Point p, out int tab)
  {
    tab = -1;
    var m = _text;
    if (m == null || Orientation != Orientation.Horizontal)
    {
      return RulerTextPart.None;
    }

    // Falls back to the declared Height before the first layout pass.
    var h = ActualHeight > 0 ? ActualHeight : Height;
    var first = ScreenX(m.TextLeft + m.FirstLine);
    var body = ScreenX(m.TextLeft + m.Body);
    if (Math.Abs(p.X - body) <= 5 && p.Y >= h * 0.65)
    {
      return RulerTextPart.LeftIndent;
    }

    if (Math.Abs(p.X - first) <= 5 && p.Y < h * 0.35)
    {
      return RulerTextPart.FirstLine;
    }

    if (Math.Abs(p.X - body) <= 5 && p.Y >= h * 0.3)
    {
      return RulerTextPart.Hanging;
    }

    if (Math.Abs(p.X - first) <= 5 && p.Y < h * 0.65)
    {
      return RulerTextPart.FirstLine;
    }

    var best = double.MaxValue;
    for (var i = 0; i < m.Tabs.Count; i++)
    {
      var distance = Math.Abs(p.X - ScreenX(TabOrigin(m) + m.Tabs[i].Position));
      if (distance <= 4 && distance < best && p.Y >= h * 0.3)
      {
        best = distance;
        tab = i;
      }
    }

    return tab < 0 ? RulerTextPart.None : RulerTextPart.Tab;
  }

  protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
  {
    base.OnMouseLeftButtonDown(e);
    if (TextMouseDown(e.GetPosition(this)))
    {
      e.Handled = true;
    }
  }

  /// <summary>
  /// Returns true when the click was consumed; a click outside the text area returns false, so the
  /// event can pass on.
  /// </summary>
  public bool TextMouseDown(Point p)
  {
    if (_text is not { } m)
    {
      return false;
    }

    var part = HitTextPart(p, out var tab);
    var added = false;
    if (part == RulerTextPart.None)
    {
      // a click on empty ruler inside the text area adds a stop
      var x = SlideX(p.X);
      // Two slide units of slack let a click just outside the text edges still count.
      if (x < m.TextLeft - 2 || x > m.TextRight + 2)
      {
        return false;
      }

      // Example: TextLeft 10, Body 20, TabOffset 0 put the tab origin at 30, so a click at slide x
      // 100 adds a stop at 70. Clicks at or before the origin are consumed but add nothing.
      var position = Math.Round(x - TabOrigin(m));
      if (position <= 0)
      {
        return true;
      }

      var tabs = m.Tabs.ToList();
      tabs.Add(new TabStop(position, _newTabAlign));
      tab = tabs.Count - 1;
      // The new stop is appended unsorted so tab can index it during the drag; TextMouseUp sorts
      // the list.
      _text = m with { Tabs = tabs };
      part = RulerTextPart.Tab;
      added = true;
    }

    // Start is the snapshot every move is worked out from. Moved starts true for an added stop, so
    // release reports it even if the mouse never moved.
    _textDrag = new TextDrag { Part = part, Tab = tab, Start = _text, Moved = added };
    CaptureMouse();
    Cursor = Cursors.SizeWE;
    InvalidateVisual();
    if (added)
    {
      TextMarkersChanged?.Invoke(this, new RulerTextChange(part, _text, false));
    }

    return true;
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    var p = e.GetPosition(this);
    if (_textDrag == null)
    {
      // Only the hover cursor changes when no drag is running.
      Cursor = HitTextPart(p, out _) != RulerTextPart.None ? Cursors.SizeWE : null;
      return;
    }

    if (e.LeftButton == MouseButtonState.Pressed)
    {
      TextMouseMove(p);
    }
  }

  public void TextMouseMove(Point p)
  {
    var drag = _textDrag;
    if (drag == null)
    {
      return;
    }

    var start = drag.Start;
    // The position is relative to TextLeft and clamped to the text width, so indents cannot leave
    // the text area.
    var x = Math.Clamp(Math.Round(SlideX(p.X) - start.TextLeft), 0, start.Width);
    RulerTextMarkers next;
    switch (drag.Part)
    {
      case RulerTextPart.FirstLine:
        // When IndentsTogether is set, either marker moves both indents to the same spot.
        next = start.IndentsTogether
          ? start with { FirstLine = x, Body = x }
          : start with { FirstLine = x };
        break;
      case RulerTextPart.Hanging:
        next = start.IndentsTogether
          ? start with { FirstLine = x, Body = x }
          : start with { Body = x };
        break;
      case RulerTextPart.LeftIndent:
        // moves both indents together, keeping the first line inside the text
        var delta = Math.Max(x - start.Body, -start.FirstLine);
        next = start with { Body = start.Body + delta, FirstLine = Math.Min(start.Width, start.FirstLine + delta) };
        break;
      case RulerTextPart.Tab:
        // dragging a stop well off the ruler removes it
        var h = ActualHeight > 0 ? ActualHeight : Height;
        // Fourteen pixels of margin above or below the ruler are needed before a stop counts as
        // removed.
        drag.Removing = p.Y < -14 || p.Y > h + 14;
        var tabs = start.Tabs.ToList();
        // A stop is kept at least 1 unit past the tab origin and at most at the text's right edge.
        var position = Math.Max(1, Math.Round(SlideX(p.X) - TabOrigin(start)));
        position = Math.Min(position, start.TextRight - TabOrigin(start));
        // Each move starts from the snapshot, so dragging back onto the ruler brings the removed
        // stop back.
        if (drag.Removing)
        {
          tabs.RemoveAt(drag.Tab);
        }
        else
        {
          tabs[drag.Tab] = tabs[drag.Tab] with { Position = position };
        }

        next = start with { Tabs = tabs };
        break;
      default:
        return;
    }

    // When nothing changed, Moved stays as it was and no event is raised.
    if (next == _text && next.Tabs.SequenceEqual(_text.Tabs))
    {
      return;
    }

    drag.Moved = true;
    _text = next;
    InvalidateVisual();
    TextMarkersChanged?.Invoke(this, new RulerTextChange(drag.Part, next, false));
  }

  protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
  {
    base.OnMouseLeftButtonUp(e);
    if (_textDrag == null)
    {
      return;
    }

    // Applies the release position before ending the drag, so the last move is not lost.
    TextMouseMove(e.GetPosition(this));
    TextMouseUp();
    e.Handled = true;
  }

  protected override void OnLostMouseCapture(MouseEventArgs e)
  {
    base.OnLostMouseCapture(e);
    // TextMouseUp clears _textDrag before it releases capture, so the nested call that releasing
    // capture can trigger returns early.
    TextMouseUp();
  }

  public void TextMouseUp()
  {
    var drag = _textDrag;
    if (drag == null)
    {
      return;
    }

    _textDrag = null;
    if (IsMouseCaptured)
    {
      ReleaseMouseCapture();
    }

    Cursor = null;
    if (_text is { } m && drag.Part == RulerTextPart.Tab)
    {
      // Stops are sorted only after a tab drag, because adding and moving stops leaves the list
      // out of order.
      _text = m with { Tabs = m.Tabs.OrderBy(t => t.Position).ToList() };
    }

    InvalidateVisual();
    if (drag.Moved && _text != null)
    {
      // true marks the final change; the moves before it raised false.
      TextMarkersChanged?.Invoke(this, new RulerTextChange(drag.Part, _text, true));
    }
  }

  private static Brush Freeze(Brush b)
  {
    b.Freeze();
    return b;
  }

  private sealed class TextDrag
  {
    public RulerTextPart Part;
    /// <summary>
    /// Snapshot of the markers at button down; assigned at once in TextMouseDown.
    /// </summary>
    public RulerTextMarkers Start = null!;
    public bool Removing;
    public bool Moved;
    /// <summary>
    /// Index into Start.Tabs of the stop being dragged, or -1 for an indent drag.
    /// </summary>
    public int Tab = -1;
  }

  // Button beside the ruler that cycles the alignment of new tab stops.
  private sealed class RulerTabSelector : FrameworkElement
  {
    private readonly Ruler _owner;

    public RulerTabSelector(Ruler owner)
    {
      _owner = owner;
      Cursor = Cursors.Hand;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      // Cycles Left, Center, Right, Decimal and back to Left; any other value restarts at Left.
      _owner.NewTabAlign = _owner.NewTabAlign switch
      {
        TabAlign.Left => TabAlign.Center,
        TabAlign.Center => TabAlign.Right,
        TabAlign.Right => TabAlign.Decimal,
        _ => TabAlign.Left
      };
      e.Handled = true;
    }

    protected override void OnRender(DrawingContext dc)
    {
      var w = ActualWidth;
      var h = ActualHeight;
      // A transparent fill makes the whole box respond to clicks, not just the drawn strokes.
      dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
      var pen = new Pen(_owner._foreground, 2);
      var x = Math.Round(w / 2) + 0.5;
      var top = h * 0.25;
      var bottom = h * 0.7;
      dc.DrawRectangle(null, new Pen(_owner._foreground, 1), new Rect(2.5, 2.5, Math.Max(1, w - 5), Math.Max(1, h - 5)));
      dc.DrawLine(pen, new Point(x, top), new Point(x, bottom));
      DrawTabGlyph(dc, pen, _owner._foreground, _owner.NewTabAlign, x, bottom);
    }
  }
}
