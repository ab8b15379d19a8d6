using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    /// <summary>
    /// Freeform polygon building against the live canvas: adding a click
    /// point, building/rendering the draft, committing an object, keyboard
    /// undo-step / finish / cancel.
    /// </summary>
    /// <returns>Whether the press started (or edited) a freeform polygon.</returns>
    private bool TryFreeformMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (_freeformTool == FreeformTool.None || e.ChangedButton != MouseButton.Left)
        {
            return false;
        }

        e.Handled = true;

        // Double-click / click on the start point closes the polygon. (Angle
        // snapping can nudge a second point onto the start, so a closing
        // click that missed the exact start still finishes by click count.)
        if (_freeformTool == FreeformTool.Shape && _freeformPoints is { Count: > 0 })
        {
            if (NearFreeformStart(screen))
            {
                FinishFreeform(closed: true);
                return true;
            }

            if (e.ClickCount >= 2)
            {
                FinishFreeform();
                return true;
            }
        }

        _freeformPoints ??= new List<Point>();
        _freeformCorners ??= new List<int>();
        if (_freeformTool == FreeformTool.Scribble)
        {
            // A new stroke always starts a new shape.
            _freeformPoints.Clear();
            _freeformCorners.Clear();
        }
        else
        {
            // The press position is kept so that the first few pixels of motion before a 2px drag
            // is detected do not add traced points.
            _freeformPress = p;

            // Shift constrains a click to 45° off the previous point, the
            // same snap a dragged line gets.
            p = ConstrainFreeform(p);
        }

        // The corner index recorded here is where this click's points begin in the list. Backspace
        // later trims the list back to it, including any points traced while the button was held.
        _freeformCorners.Add(_freeformPoints.Count);
        _freeformPoints.Add(p);
        _freeformTracing = true;
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        return true;
    }

    private bool FreeformMouseMove(Point p)
    {
        if (_freeformTool == FreeformTool.None)
        {
            return false;
        }

        // The pointer is remembered separately from the rubber-band end, which
        // locks as soon as a vertex is placed: the Shift lock must still
        // re-evaluate when Shift goes down while the mouse is held.
        _freeformPointer = p;
        _freeformCursor = _freeformTracing ? p : ConstrainFreeform(p);
        if (_freeformPress is { } press)
        {
            // Once the mouse leaves the 2px dead zone, or once tracing has stopped, the pending
            // press is dropped and points start to accumulate.
            if (!_freeformTracing || (ToSurface(p) - ToSurface(press)).Length >= 2)
            {
                _freeformPress = null;
            }
            else
            {
                // Inside the dead zone the move is swallowed without adding a point or repainting,
                // so that a slightly shaky click stays a single vertex.
                return true;
            }
        }

        // Traced points are only added after 2 surface pixels of travel. This keeps slow drags
        // from producing dense runs of near-duplicate points.
        if (_freeformTracing && _freeformPoints is { Count: > 0 } points &&
            (ToSurface(p) - ToSurface(points[^1])).Length >= 2)
        {
            points.Add(p);
        }

        _surface.Cursor = System.Windows.Input.Cursors.Pen;
        _overlay.InvalidateVisual();
        return true;
    }

    private Point ConstrainFreeform(Point p)
    {
        return _freeformTool is FreeformTool.Shape && (Mods & ModifierKeys.Shift) != 0 &&
            _freeformPoints is { Count: > 0 } points
            ? ConstrainTo45(points[^1], p)
            : p;
    }

    /// <summary>
    /// Snaps <paramref name="to"/> to 45° increments from <paramref name="from"/>,
    /// like the primitive drag constrain but with rounded output.
    /// </summary>
    public static Point ConstrainTo45(Point from, Point to)
    {
        Vector d = to - from;
        // A zero-length offset has no direction to snap to, so the point comes back unchanged.
        if (d.Length < 1e-9)
        {
            return to;
        }

        // Atan2 is divided by π/4, rounded to the nearest whole step and multiplied back, which
        // picks one of the eight 45° directions.
        double angle = Math.Round(Math.Atan2(d.Y, d.X) / (Math.PI / 4)) * (Math.PI / 4);
        var unit = new Vector(Math.Cos(angle), Math.Sin(angle));
        // The projection of d onto the snapped direction keeps the pointer's distance along that
        // ray. For example, from (0,0) to (10,4) the angle rounds to 0°, so the result is (10,0).
        double length = d.X * unit.X + d.Y * unit.Y;
        Point snapped = from + unit * length;
        // Rounding to six decimals trims trig noise, so a snapped horizontal or vertical segment
        // keeps exactly the anchor's other coordinate instead of drifting by something like 1e-16.
        return new Point(Math.Round(snapped.X, 6), Math.Round(snapped.Y, 6));
    }

    private bool FreeformMouseUp(Point p)
    {
        if (_freeformTool == FreeformTool.None || !_freeformTracing)
        {
            return false;
        }

        _freeformTracing = false;
        _freeformPress = null;
        _surface.ReleaseMouseCapture();
        // Shape points are placed on press, so release only ends the trace. Only a scribble
        // finishes on mouse-up.
        if (_freeformTool != FreeformTool.Scribble)
        {
            return true;
        }

        // Scribble ends with the stroke: a point at the final mouse position,
        // and a short closing segment to the stroke's start when the path
        // comes back near it.
        if (_freeformPoints is { Count: > 0 } points &&
            (ToSurface(p) - ToSurface(points[^1])).Length > 0.5)
        {
            points.Add(p);
        }

        // A scribble counts as closed only with at least 4 points and an end within 8 surface
        // pixels of its start. Below that count, the shape would fall under the closed minimum of
        // 3 points once the end point is removed.
        bool closed = _freeformPoints is { Count: >= 4 } all &&
            (ToSurface(all[^1]) - ToSurface(all[0])).Length <= 8;
        if (closed)
        {
            // The end point sits almost on the start, so it is removed and the closing edge runs
            // straight back to the start.
            _freeformPoints!.RemoveAt(_freeformPoints.Count - 1);
        }

        FinishFreeform(closed);
        return true;
    }

    /// <summary>
    /// Where the rubber band should end: the pointer, Shift-constrained while
    /// no stroke is being traced.
    /// </summary>
    public Point? FreeformRubberBandEnd => _freeformCursor;

    /// <summary>
    /// Shift locks and unlocks the dragged end of a line while drawing a
    /// shape, like it does during the drag gesture.
    /// </summary>
    private void FreeformModifiersChanged(Key key)
    {
        if (key is not (Key.LeftShift or Key.RightShift) ||
            _freeformTool is not FreeformTool.Shape || _freeformTracing ||
            _freeformPointer is not { } p)
        {
            return;
        }

        _freeformCursor = ConstrainFreeform(p);
        _overlay.InvalidateVisual();
    }

    /// <summary>
    /// Backspace removes the most recent click point (unfinished shapes) so a
    /// bad click can be undone mid-draw; Enter or Escape finishes the shape.
    /// </summary>
    private bool FreeformKeyDown(Key key)
    {
        if (_freeformTool == FreeformTool.None)
        {
            return false;
        }

        FreeformModifiersChanged(key);
        switch (key)
        {
            case Key.Back:
                // Undo the last click step: drop the points placed since the
                // last corner.
                if (_freeformPoints is { Count: > 0 } backPoints && !_freeformTracing)
                {
                    // Without any recorded corners, only the single last point is removed.
                    List<int> backCorners = _freeformCorners ??= new List<int>();
                    int keep = backCorners.Count > 0 ? backCorners[^1] : backPoints.Count - 1;
                    backPoints.RemoveRange(keep, backPoints.Count - keep);
                    if (backCorners.Count > 0)
                    {
                        backCorners.RemoveAt(backCorners.Count - 1);
                    }

                    // Clearing the lists back to null when they are empty makes the next press
                    // start a fresh shape.
                    if (backPoints.Count == 0)
                    {
                        _freeformPoints = null;
                        _freeformCorners = null;
                    }
                }

                _overlay.InvalidateVisual();
                return true;
            case Key.Enter:
            case Key.Escape:
                // A shape with fewer than 2 points cannot be committed, so the key leaves the tool
                // instead.
                if (_freeformTool is FreeformTool.Shape && _freeformPoints is { Count: >= 2 })
                {
                    FinishFreeform();
                }
                else
                {
                    FreeformTool = FreeformTool.None;
                }

                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Commits the drawn shape and leaves the current freeform tool.
    /// </summary>
    public void FinishFreeform(bool closed = false)
    {
        FreeformTool tool = _freeformTool;
        // Copies are taken before the tool is reset, because setting FreeformTool to None may
        // clear the live lists.
        List<Point> points = _freeformPoints?.ToList() ?? new List<Point>();
        List<int> corners = _freeformCorners?.ToList() ?? new List<int>();
        // The tool is always left, even when nothing gets committed.
        FreeformTool = FreeformTool.None;
        // A closed shape needs 3 points and an open one needs 2. Shorter input is dropped
        // silently, although the tool is still left.
        if (tool == FreeformTool.None || points.Count < (closed ? 3 : 2))
        {
            return;
        }

        FreeformDrawn?.Invoke(this, new FreeformDrawing(tool, points, corners, closed));
    }

    /// <summary>Draft outline + rubber band of the shape being drawn.</summary>
    private void DrawFreeformDraft(DrawingContext dc, Brush accent)
    {
        if (_freeformTool == FreeformTool.None || _freeformPoints is not { Count: > 0 } points)
        {
            return;
        }

        List<Point> drawn = points.Select(ToSurface).ToList();
        var geometry = new StreamGeometry();
        using (StreamGeometryContext ctx = geometry.Open())
        {
            ctx.BeginFigure(drawn[0], isFilled: false, isClosed: false);
            if (drawn.Count > 1)
            {
                ctx.PolyLineTo(drawn.Skip(1).ToList(), isStroked: true, isSmoothJoin: true);
            }
        }

        geometry.Freeze();
        dc.DrawGeometry(null, new Pen(accent, 1.5)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        }, geometry);
        // The rubber band is drawn only between clicks. While tracing, the traced path already
        // reaches the pointer.
        if (_freeformTool is FreeformTool.Shape && _freeformCursor is { } cursor && !_freeformTracing)
        {
            dc.DrawLine(new Pen(accent, 1) { DashStyle = DashStyles.Dash }, drawn[^1], ToSurface(cursor));
        }

        // The polygon's start point gets a dot, filled while hovered — it is
        // what closes the shape.
        if (_freeformTool is FreeformTool.Shape)
        {
            bool hoverStart = _freeformCursor is { } hover && NearFreeformStart(ToSurface(hover));
            dc.DrawEllipse(hoverStart ? accent : Brushes.White, new Pen(accent, 1.5),
                drawn[0], 4.5, 4.5);
        }
    }

    public bool IsInteractionCacheActive => _interactionCaches.Count > 0;

    public IReadOnlyList<UIElement> InteractionCachedElements =>
        _interactionCaches.Select(c => c.Item1).ToList();

    /// <summary>
    /// Pins the current rasterization of expensive visuals as bitmap caches
    /// for the duration of a continuous interaction, so transforms compose
    /// bitmaps on the GPU instead of re-running text, path and vector draws
    /// every frame. Cheap elements (images, solid shapes) are left live:
    /// their geometry is already retained. Must balance
    /// <see cref="EndInteractionCache"/>.
    /// </summary>
    public void BeginInteractionCache()
    {
        // Any pending linger timeout is stopped, so an explicit interaction is not ended early by
        // a leftover pulse.
        _cacheLinger?.Stop();
        // A second Begin call is a no-op while caches are active. This means nesting does not
        // count, and a single End call releases all of them.
        if (!UseCompositionCache || _interactionCaches.Count > 0)
        {
            return;
        }

        // Devicewide factor for the page margin that must stay sharp; the
        // texture cap bounds memory on high-DPI, backed-up pages.
        double deviceScale = PresentationSource.FromVisual(this)?.CompositionTarget
            ?.TransformToDevice.M11 ?? 1;
        // The 0.25 floor stops extreme zoom-out from producing caches too blurry to use once
        // zoomed back.
        double scale = Math.Max(0.25, Zoom * deviceScale);
        foreach (UIElement visual in HeavyVisuals())
        {
            // An element that already carries a CacheMode belongs to another consumer, so it is
            // left alone and is not tracked here.
            if (visual.CacheMode is not null)
            {
                continue;
            }

            // The page is rendered at device scale only, not at zoom, because its margin has to
            // stay sharp independent of zoom.
            double textureScale = visual == _page ? deviceScale : scale;
            double maxSide = Math.Max(visual.RenderSize.Width, visual.RenderSize.Height);
            // An element that has not been laid out yet has no size to cache.
            if (maxSide <= 0)
            {
                continue;
            }

            var cache = new BitmapCache
            {
                RenderAtScale = Math.Min(textureScale, MaxCacheTextureSide / maxSide),
                SnapsToDevicePixels = true
            };

            visual.CacheMode = cache;
            _interactionCaches.Add((visual, cache));
        }
    }

    public void EndInteractionCache()
    {
        _cacheLinger?.Stop();
        foreach ((UIElement visual, BitmapCache cache) in _interactionCaches)
        {
            // Only release caches this layer still owns; another consumer
            // (the page cache itself) may have replaced ours.
            if (visual.CacheMode == cache)
            {
                visual.ClearValue(CacheModeProperty);
            }
        }

        _interactionCaches.Clear();
    }

    public void PulseInteractionCache()
    {
        if (!UseCompositionCache)
        {
            return;
        }

        // During a gesture that already holds caches, the pulse must not arm the linger timer,
        // because that would end the gesture's caches on tick.
        if (_gesture is not null && _interactionCaches.Count > 0)
        {
            return;
        }

        BeginInteractionCache();
        _cacheLinger ??= CreateLingerTimer();
        // Stopping and then starting the timer restarts the linger interval, so continuous pulses
        // keep the caches alive.
        _cacheLinger.Stop();
        _cacheLinger.Start();
    }

    private DispatcherTimer CreateLingerTimer()
    {
        var timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
        {
            Interval = InteractionCacheLinger
        };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            // When a gesture started meanwhile, the caches are left in place for that gesture's
            // own End call.
            if (_gesture is null)
            {
                EndInteractionCache();
            }
        };
        return timer;
    }

    private IEnumerable<UIElement> HeavyVisuals()
    {
        // The page only counts as heavy when it has an effect, which is presumably its shadow.
        // Without one it is left live.
        if (_page.Effect is not null)
        {
            yield return _page;
        }

        foreach ((SlideObject obj, FrameworkElement? element) in _elements)
        {
            if (element is null || element.Visibility != Visibility.Visible)
            {
                continue;
            }

            if (obj is Model3DObject ||
                element.Effect is not null ||
                element is Viewport3D)
            {
                yield return element;
            }
        }
    }

    #region Guides

    public bool ShowGuides
    {
        get => (bool)GetValue(ShowGuidesProperty);
        set => SetValue(ShowGuidesProperty, value);
    }

    public bool LockGuides
    {
        get => (bool)GetValue(LockGuidesProperty);
        set => SetValue(LockGuidesProperty, value);
    }

    private IReadOnlyList<SlideGuide> Guides =>
        ShowGuides ? Project?.Guides ?? Array.Empty<SlideGuide>() : Array.Empty<SlideGuide>();

    public bool IsDraggingGuide => _guideDrag is not null;

    private void InstallGuideRulers()
    {
        _hRuler.MouseLeftButtonDown += (_, e) =>
        {
            if (StartGuideFromRuler(vertical: false))
            {
                e.Handled = true;
            }
        };
        _vRuler.MouseLeftButtonDown += (_, e) =>
        {
            if (StartGuideFromRuler(vertical: true))
            {
                e.Handled = true;
            }
        };
    }

    /// <summary>
    /// Guides follow the current project's set: listen for its Guides change
    /// notifications so any change repaints the overlay.
    /// </summary>
    private void WatchGuides()
    {
        // Subscribing again to the same project would double the handler, so an unchanged project
        // returns early.
        if (ReferenceEquals(_guidesProject, Project))
        {
            return;
        }

        if (_guidesProject is not null)
        {
            _guidesProject.PropertyChanged -= OnProjectGuidesChanged;
        }

        _guidesProject = Project;
        if (_guidesProject is not null)
        {
            _guidesProject.PropertyChanged += OnProjectGuidesChanged;
        }
    }

    private void OnProjectGuidesChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Project.Guides))
        {
            _overlay.InvalidateVisual();
        }
    }

    /// <summary>
    /// A ruler press pulls a new guide out onto the slide.
    /// </summary>
    public bool StartGuideFromRuler(bool vertical)
    {
        if (Project is null || Undo is null || Slide is null || !ShowGuides || _gesture is not null)
        {
            return false;
        }

        // An Index of -1 marks a new guide. Position is left at its default until the first move.
        _guideDrag = new GuideDrag { Vertical = vertical, Index = -1 };
        _surface.CaptureMouse();
        _surface.Cursor = vertical ? System.Windows.Input.Cursors.SizeWE : System.Windows.Input.Cursors.SizeNS;
        return true;
    }

    /// <summary>
    /// Index of the on-slide guide within a 4px screen grab of the surface
    /// point, -1 for none. Last match wins: a newer guide drawn over an
    /// overlapping one is the grabbable one.
    /// </summary>
    public int GuideAt(Point screen)
    {
        if (Slide is null)
        {
            return -1;
        }

        IReadOnlyList<SlideGuide> guides = Guides;
        int result = -1;
        // The 4px screen tolerance is compared with <=, so a later guide at the same distance
        // replaces an earlier one.
        double best = 4;
        for (int i = 0; i < guides.Count; i++)
        {
            if (!GuideInFrame(guides[i]))
            {
                continue;
            }

            Point p = ToSurface(guides[i].Vertical
                ? new Point(guides[i].Position, 0)
                : new Point(0, guides[i].Position));
            double distance = Math.Abs(guides[i].Vertical ? screen.X - p.X : screen.Y - p.Y);
            if (distance <= best)
            {
                best = distance;
                result = i;
            }
        }

        return result;
    }

    private bool TryGuideMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || e.ClickCount != 1 || Project is null ||
            Undo is null || LockGuides)
        {
            return false;
        }

        int index = GuideAt(screen);
        // Resize handles and objects take priority over guides under them.
        if (index < 0 || HitHandle(screen) != HandleKind.None || HitTest(p) is not null)
        {
            return false;
        }

        SlideGuide g = Guides[index];
        // Ctrl-drag copies: an Index of -1 makes the drop add a new guide and leave the original
        // in place.
        bool copy = (Mods & ModifierKeys.Control) != 0;
        _guideDrag = new GuideDrag
        {
            Vertical = g.Vertical,
            Index = copy ? -1 : index,
            Position = g.Position
        };
        _surface.CaptureMouse();
        e.Handled = true;
        _overlay.InvalidateVisual();
        return true;
    }

    private bool GuideDragMove(Point p)
    {
        if (_guideDrag is not { } d)
        {
            return false;
        }

        d.Position = d.Vertical ? p.X : p.Y;
        // Dropping outside the slide in either axis marks the drag as a delete.
        d.Off = p.X < 0 || p.Y < 0 || p.X > _slideSize.Width || p.Y > _slideSize.Height;
        _surface.Cursor = d.Vertical ? System.Windows.Input.Cursors.SizeWE : System.Windows.Input.Cursors.SizeNS;
        _overlay.InvalidateVisual();
        return true;
    }

    private bool GuideDragEnd(Point p)
    {
        if (_guideDrag is null)
        {
            return false;
        }

        // The final position is applied first, so that the drop point decides Off and Position.
        GuideDragMove(p);
        GuideDrag d = _guideDrag;
        _guideDrag = null;
        _surface.ReleaseMouseCapture();
        _surface.Cursor = default;

        if (Project is { } project && Undo is { } undo && !double.IsNaN(d.Position))
        {
            // Off with an existing guide removes it. Off with a new guide does nothing. Otherwise
            // the guide is moved or added.
            IModelCommand? command = d.Off
                ? d.Index >= 0 ? GuideCommands.Remove(project, d.Index) : null
                : d.Index >= 0
                    ? GuideCommands.Move(project, d.Index, d.Position)
                    : GuideCommands.Add(project, d.Vertical, d.Position);
            if (command is not null)
            {
                // Sealing on both sides keeps the guide edit as its own undo step, never merged
                // with neighbouring edits.
                undo.SealMerge();
                undo.Execute(command);
                undo.SealMerge();
            }
        }

        _overlay.InvalidateVisual();
        return true;
    }

    private bool GuideKeyDown(Key key)
    {
        if (_guideDrag is null || key != Key.Escape)
        {
            return false;
        }

        // Escape discards the drag without issuing any command, so the project is untouched.
        _guideDrag = null;
        _surface.ReleaseMouseCapture();
        _surface.Cursor = default;
        _overlay.InvalidateVisual();
        return true;
    }

    /// <summary>Grab-cursor affordance over an on-slide guide (Pointer mode).</summary>
    private bool GuideHoverCursor(Point screen, Point p)
    {
        if (LockGuides)
        {
            return false;
        }

        int index = GuideAt(screen);
        if (index < 0 || HitHandle(screen) != HandleKind.None || HitTest(p) is not null)
        {
            return false;
        }

        _surface.Cursor = Guides[index].Vertical ? System.Windows.Input.Cursors.SizeWE : System.Windows.Input.Cursors.SizeNS;
        return true;
    }

    /// <summary>Guides join the cached snap lines next to the gridlines.</summary>
    private void AddGuideSnapLines()
    {
        foreach (SlideGuide g in Guides.Where(GuideInFrame))
        {
            _snap.AddGuide(g.Vertical, g.Position, 0, g.Vertical ? _slideSize.Height : _slideSize.Width);
        }
    }

    /// <summary>
    /// Off-slide guides are tucked away and off-screen too: they lay nothing
    /// out and must not pull or light up snaps.
    /// </summary>
    private bool GuideInFrame(SlideGuide g) =>
        g.Position >= 0 && g.Position <= (g.Vertical ? _slideSize.Width : _slideSize.Height);

    private static Pen Frozen(Pen p)
    {
        p.Freeze();
        return p;
    }

    private void DrawGuides(DrawingContext dc, Rect slideRect, Brush accent)
    {
        if (Slide is null)
        {
            return;
        }

        IReadOnlyList<SlideGuide> guides = Guides;
        for (int i = 0; i < guides.Count; i++)
        {
            if (!GuideInFrame(guides[i]))
            {
                continue;
            }

            // The single dragged guide is drawn live instead of its old line.
            if (_guideDrag is { Index: >= 0 } drag && drag.Index == i && !double.IsNaN(drag.Position))
            {
                continue;
            }

            DrawGuideLine(dc, slideRect, guides[i].Vertical, guides[i].Position, GuidePen);
        }

        if (_guideDrag is not { } d || double.IsNaN(d.Position))
        {
            return;
        }

        var previewPen = new Pen(d.Off ? Brushes.IndianRed : accent, 1)
        {
            DashStyle = new DashStyle([4, 3], 0)
        };
        DrawGuideLine(dc, slideRect, d.Vertical, d.Position, previewPen);

        Point anchor = ToSurface(d.Vertical ? new Point(d.Position, 0) : new Point(0, d.Position));
        var readout = new FormattedText(
            d.Off ? "Delete" : (Math.Round(d.Position * 2) / 2).ToString("0.#", CultureInfo.CurrentCulture) + " px",
            CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11,
            Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        Point label = d.Vertical
            ? new Point(anchor.X + 6, slideRect.Top + 6)
            : new Point(slideRect.Left + 6, anchor.Y + 6);
        dc.DrawRoundedRectangle(d.Off ? Brushes.IndianRed : accent, null,
            new Rect(label.X - 3, label.Y - 1, readout.Width + 6, readout.Height + 2), 3, 3);
        dc.DrawText(readout, label);
    }

    /// <summary>
    /// A light back pen under a coloured one keeps the line readable on busy
    /// content and distinct from the dashed marquee/snap guides.
    /// </summary>
    private void DrawGuideLine(DrawingContext dc, Rect slideRect, bool vertical, double position, Pen pen)
    {
        Point a = ToSurface(vertical ? new Point(position, 0) : new Point(0, position));
        Point b = vertical
            ? new Point(Math.Round(a.X) + 0.5, slideRect.Top)
            : new Point(slideRect.Left, Math.Round(a.Y) + 0.5);
        Point end = vertical ? new Point(b.X, slideRect.Bottom) : new Point(slideRect.Right, b.Y);
        dc.DrawLine(GuideBackPen, b, end);
        dc.DrawLine(pen, b, end);
    }

    #endregion

    #region Freeform hotspot drawing

    /// <summary>
    /// Hotspot polygon drawing mode (document space): one click per vertex;
    /// a press near the first vertex (or a double-click) closes the shape.
    /// </summary>
    public bool HotspotDrawMode
    {
        get => _hotspotDrawMode;
        set
        {
            if (_hotspotDrawMode == value)
            {
                return;
            }

            // Toggling the mode always discards any draft polygon.
            _hotspotDrawMode = value;
            _hotspotPoints = null;
            _hotspotCursor = null;
            _hotspotTracing = false;
            // Null clears the local cursor rather than setting an arrow, so the inherited cursor
            // applies again.
            _surface.Cursor = value ? System.Windows.Input.Cursors.Cross : null;
            if (value)
            {
                Focus();
            }

            _overlay.InvalidateVisual();
        }
    }

    public event EventHandler<IReadOnlyList<Point>>? FreeformHotspotDrawn;

    public IReadOnlyList<Point> HotspotDraftPoints => _hotspotPoints ?? (IReadOnlyList<Point>)Array.Empty<Point>();

    private bool TryHotspotMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (!_hotspotDrawMode || e.ChangedButton != MouseButton.Left)
        {
            return false;
        }

        e.Handled = true;
        // Closing requires at least 3 points, either by a double-click or by a press within 8
        // surface pixels of the first vertex.
        if (_hotspotPoints is { Count: >= 3 } existing &&
            (e.ClickCount >= 2 || (ToSurface(existing[0]) - screen).Length <= 8))
        {
            FinishHotspot();
            return true;
        }

        _hotspotPoints ??= [];
        // A press within 1 surface pixel of the last vertex adds no duplicate, which covers, for
        // example, the second press of a double-click.
        if (_hotspotPoints.Count == 0 || (ToSurface(_hotspotPoints[^1]) - screen).Length > 1)
        {
            _hotspotPoints.Add(p);
        }

        _hotspotTracing = true;
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotMouseMove(Point p)
    {
        if (!_hotspotDrawMode)
        {
            return false;
        }

        _hotspotCursor = p;
        // Dragging with the button held traces extra vertices every 4 surface pixels.
        if (_hotspotTracing && _hotspotPoints is { Count: > 0 } points &&
            (ToSurface(p) - ToSurface(points[^1])).Length >= 4)
        {
            points.Add(p);
        }

        _surface.Cursor = System.Windows.Input.Cursors.Cross;
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotMouseUp()
    {
        if (!_hotspotDrawMode || !_hotspotTracing)
        {
            return false;
        }

        _hotspotTracing = false;
        _surface.ReleaseMouseCapture();
        return true;
    }

    #endregion
}
