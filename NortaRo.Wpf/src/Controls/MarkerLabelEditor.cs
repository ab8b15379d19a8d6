/*
 * Hosts an editable callout for a marker. It draws a rounded frame holding a title TextBox and a
 * rich-text body, plus a pointer triangle, eight resize handles and a formatting toolbar, all on
 * one Canvas. The label rectangle is kept in unscaled model units and multiplied by the zoom on
 * every layout pass. Refresh pulls geometry, colours and text back from the marker, but it skips
 * whatever is being dragged or typed in. Changes leave only through the write callback: geometry
 * when a drag ends, the title when it loses focus, and the body when focus leaves the editor or a
 * colour is applied.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using Path = System.Windows.Shapes.Path;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The Marker's designable callout editor.
/// </summary>
public sealed class MarkerLabelEditor : Canvas
{
    public IMarkerContent Marker { get; }
    /// <summary>
    /// Passed to MarkerGeometry.Pointer on each Relayout; setting it does not trigger a relayout by
    /// itself.
    /// </summary>
    public double ButtonRadius { get; set; }

    private readonly Theme _theme;
    private readonly Action<IReadOnlyList<(string, object?)>> _write;
    private readonly Border _frame;
    private readonly Polygon _pointerFill;
    private readonly Polyline _pointerEdge;
    private readonly TextBox _title;
    private readonly TextBlock _titleHint;
    private readonly RichTextBox _body;
    private readonly TextBlock _bodyHint;
    private readonly StackPanel _toolbar;
    /// <summary>
    /// Hx and Hy are each -1, 0 or 1 and say which edges a handle drags; the centre pair is never
    /// created, so there are eight entries.
    /// </summary>
    private readonly List<(Thumb Thumb, int Hx, int Hy)> _thumbs = [];
    /// <summary>
    /// The bold, italic and underline buttons, which are disabled while the plain-text title is the
    /// toolbar's target.
    /// </summary>
    private readonly List<Button> _bodyOnly = [];
    private readonly Rectangle _textColorBar;
    private readonly Rectangle _fillColorBar;
    private readonly ColorPalette _textPalette;
    private readonly ColorPalette _fillPalette;
    /// <summary>
    /// Both popups are assigned by BuildToolbar from the constructor, before any handler can read
    /// them.
    /// </summary>
    private Popup _textPopup = null!;
    private Popup _fillPopup = null!;
    /// <summary>
    /// Whole-body colour picked with an empty selection; null means follow the automatic text
    /// colour. It is cleared whenever the body document is reloaded.
    /// </summary>
    private Brush? _bodyColor;
    private bool _titleIsTarget;
    /// <summary>
    /// Last loaded or committed body, passed to RichTextFlow.FromFlowDocument as the base for
    /// conversion back.
    /// </summary>
    private RichText _bodySource;
    /// <summary>
    /// Label rectangle in model units; screen positions are these times _scale.
    /// </summary>
    private double _x, _y, _w, _h;
    private double _scale;
    /// <summary>
    /// Last pointer position during a frame drag, in this Canvas's coordinates. It is null when no
    /// drag is running, and while set it stops Refresh from overwriting the geometry.
    /// </summary>
    private Point? _moveFrom;
    private bool _moved;
    /// <summary>
    /// _loadingBody marks programmatic document changes so BodyTextChanged does not count them as
    /// user edits.
    /// </summary>
    private bool _bodyDirty, _loadingBody;

    /// <summary>Builds the callout over <paramref name="marker"/>; every edit goes out through
    /// <paramref name="write"/> as (property, value) pairs.</summary>
    public MarkerLabelEditor(IMarkerContent marker, Theme theme, Action<IReadOnlyList<(string, object?)>> write)
    {
        Marker = marker;
        _theme = theme;
        _write = write;
        _scale = 1;
        // Falls back to an empty body so _bodySource is never null.
        _bodySource = marker.Body ?? MarkerDefaults.EmptyBody();

        _pointerFill = new Polygon { IsHitTestVisible = false };
        _pointerEdge = new Polyline { IsHitTestVisible = false, StrokeLineJoin = PenLineJoin.Round };
        _title = new TextBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetName(_title, "Marker title");
        _titleHint = new TextBlock { Text = "Title", Opacity = 0.5, IsHitTestVisible = false };
        _body = new RichTextBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            AcceptsReturn = true,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        AutomationProperties.SetName(_body, "Marker text");
        _bodyHint = new TextBlock { Text = "Type the marker's text", Opacity = 0.5, IsHitTestVisible = false, TextWrapping = TextWrapping.Wrap };

        var titleCell = new Grid();
        titleCell.Children.Add(_title);
        titleCell.Children.Add(_titleHint);
        var bodyCell = new Grid { Margin = new Thickness(0, 4, 0, 0) };
        bodyCell.Children.Add(_body);
        bodyCell.Children.Add(_bodyHint);
        var content = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(titleCell, Dock.Top);
        content.Children.Add(titleCell);
        content.Children.Add(bodyCell);
        // The SizeAll cursor shows that dragging the frame's padding or border moves the label;
        // presses inside the text boxes are let through by FrameDown.
        _frame = new Border { Child = content, Cursor = Cursors.SizeAll };
        _frame.PreviewMouseLeftButtonDown += FrameDown;
        _frame.MouseMove += FrameMove;
        _frame.MouseLeftButtonUp += FrameUp;

        // Canvas draws later children on top. The pointer fill sits under the frame, and its
        // outline is drawn over the frame border.
        Children.Add(_pointerFill);
        Children.Add(_frame);
        Children.Add(_pointerEdge);

        var template = HandleTemplate();
        // Iterates hx and hy over -1..1 and skips (0,0), giving corner and edge-middle handles.
        for (int hy = -1; hy <= 1; hy++)
            for (int hx = -1; hx <= 1; hx++)
            {
                if (hx == 0 && hy == 0) continue;
                var thumb = new Thumb { Width = 8, Height = 8, Template = template, Cursor = CursorFor(hx, hy) };
                // A C# for-loop variable is shared by all iterations, so copies are captured;
                // without them every handle would see the final values.
                int cx = hx, cy = hy;
                // Drag deltas arrive in screen pixels and are divided by the zoom to get model
                // units.
                thumb.DragDelta += (_, e) => ResizeBy(cx, cy, e.HorizontalChange / _scale, e.VerticalChange / _scale);
                thumb.DragCompleted += ThumbDragCompleted;
                _thumbs.Add((thumb, hx, hy));
                Children.Add(thumb);
            }

        _textColorBar = new Rectangle { Height = 3, VerticalAlignment = VerticalAlignment.Bottom, IsHitTestVisible = false };
        _fillColorBar = new Rectangle { Height = 3, VerticalAlignment = VerticalAlignment.Bottom, IsHitTestVisible = false };
        _textPalette = new ColorPalette();
        _fillPalette = new ColorPalette();
        _toolbar = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
        BuildToolbar();
        Children.Add(_toolbar);

        _title.TextChanged += TitleTextChanged;
        _title.GotKeyboardFocus += TitleGotFocus;
        _title.LostKeyboardFocus += TitleLostFocus;
        _title.PreviewKeyDown += TitleKeyDown;
        _body.TextChanged += BodyTextChanged;
        _body.GotKeyboardFocus += BodyGotFocus;
        _body.LostKeyboardFocus += BodyLostFocus;
        // A second title focus handler, so the title hint hides as soon as the title takes focus.
        _title.GotKeyboardFocus += HintFocusChanged;

        Refresh(force: true);
    }

    public double Scale
    {
        get => _scale;
        set
        {
            // Ignores changes smaller than 1e-6 and any zero or negative zoom.
            if (Math.Abs(value - _scale) < 1e-6 || value <= 0) return;
            _scale = value;
            // While a box is being edited, its text is not reloaded; unfocused boxes are still
            // rebuilt at the new zoom.
            Refresh(force: !IsEditing);
        }
    }

    /// <summary>True while the title or the body holds keyboard focus.</summary>
    public bool IsEditing => _title.IsKeyboardFocusWithin || _body.IsKeyboardFocusWithin;

    public void FocusTitle()
    {
        _title.Focus();
        _title.SelectAll();
    }

    public void FocusBody()
    {
        _body.Focus();
    }

    public void CommitPending()
    {
        // Each commit writes only if its value actually changed.
        CommitTitle();
        CommitBody();
    }

    public void Refresh(bool force = false)
    {
        // Geometry is re-read only when no move or resize is in progress, so a refresh in mid-drag
        // does not snap the label back.
        if (_moveFrom is null &&
            !_thumbs.Any(t => t.Thumb.IsDragging))
            (_x, _y, _w, _h) = MarkerGeometry.Label(Marker);

        var fill = WpfColors.ToBrush(Marker.LabelFill ?? "#FFFFFF", _theme) ?? Brushes.White;
        var outline = WpfColors.ToBrush(Marker.LabelOutline ?? "#5B6472", _theme) ?? Brushes.Gray;
        double thickness = Marker.LabelOutlineWidth;

        _frame.Background = fill;
        _frame.BorderBrush = outline;
        // Border, corner radius and padding scale with the zoom; at scale 2 the 10-unit corner
        // radius becomes 20 pixels.
        _frame.BorderThickness = new Thickness(thickness * _scale);
        _frame.CornerRadius = new CornerRadius(10 * _scale);
        _frame.Padding = new Thickness(12 * _scale, 10 * _scale, 12 * _scale, 8 * _scale);
        _pointerFill.Fill = fill;
        // An outline width of zero leaves the pointer edge unstroked.
        _pointerEdge.Stroke = thickness > 0 ? outline : null;
        _pointerEdge.StrokeThickness = thickness * _scale;

        // The automatic text colour comes from the resolved fill and theme text colour, falls back
        // to the "@text" token when none is returned, and finally to black.
        var autoText = WpfColors.ToBrush(MarkerDefaults.AutoTextColor(_theme.ResolveColor(Marker.LabelFill ?? "#FFFFFF"),
                                            _theme.ResolveColor("@text")) ?? "@text", _theme) ?? Brushes.Black;
        // The marker's TitleColor overrides the automatic colour only when it converts to a brush.
        var textBrush = Marker.TitleColor is { } tc
            ? WpfColors.ToBrush(tc, _theme) ?? autoText
            : autoText;
        var font = new FontFamily(_theme.ResolveFont(Marker.TitleFont ?? _theme.HeadingFont));
        foreach (var box in new Control[] { _title })
        {
            box.FontFamily = font;
            // Font sizes are clamped to at least 1 so a tiny zoom never yields a zero size.
            box.FontSize = Math.Max(1, Marker.TitleSize * _scale);
            box.Foreground = textBrush;
        }
        _titleHint.FontFamily = font;
        _titleHint.FontSize = Math.Max(1, Marker.TitleSize * _scale);
        _titleHint.Foreground = textBrush;
        _title.CaretBrush = textBrush;
        _bodyHint.FontSize = Math.Max(1, 14 * _scale);
        _bodyHint.FontFamily = new FontFamily(_theme.BodyFont);
        _bodyHint.Foreground = autoText;
        _body.Foreground = autoText;
        _body.CaretBrush = autoText;
        _textColorBar.Fill = textBrush;
        _fillColorBar.Fill = fill;

        // The title is reloaded unless it holds focus, so text being typed is not overwritten;
        // force reloads it anyway.
        if (force || !_title.IsKeyboardFocusWithin)
        {
            if (_title.Text != Marker.Title)
                _title.Text = Marker.Title;
        }

        if (force || !_body.IsKeyboardFocusWithin)
        {
            // Rebuilding the body clears the custom colour and the dirty flag, because the
            // marker's body is now what is shown.
            _bodySource = Marker.Body ?? MarkerDefaults.EmptyBody();
            _loadingBody = true;
            _body.Document = RichTextFlow.ToFlowDocument(_bodySource, _scale, _theme, null, false);
            _body.Document.PagePadding = new Thickness(0);
            _bodyColor = null;
            _loadingBody = false;
            _bodyDirty = false;
        }
        // The foreground is reapplied on every refresh, guarded like a load so this restyle is not
        // treated as a user edit.
        _loadingBody = true;
        _body.Document.Foreground = _bodyColor ?? autoText;
        _loadingBody = false;

        SyncHints();
        Relayout();
    }

    private void SyncHints()
    {
        _titleHint.Visibility = _title.Text.Length == 0 && !_title.IsKeyboardFocusWithin
            ? Visibility.Visible : Visibility.Collapsed;
        // The body counts as empty when its trimmed plain text is empty, so whitespace-only text
        // still shows the hint.
        bool bodyEmpty = new TextRange(_body.Document.ContentStart, _body.Document.ContentEnd)
                             .Text.Trim().Length == 0;
        _bodyHint.Visibility = bodyEmpty && !_body.IsKeyboardFocusWithin
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Relayout()
    {
        double z = _scale;
        double left = _x * z, top = _y * z, width = _w * z, height = _h * z;
        SetLeft(_frame, left);
        SetTop(_frame, top);
        _frame.Width = width;
        _frame.Height = height;

        var pts = MarkerGeometry.Pointer(_x, _y, _w, _h, ButtonRadius);
        // Indexes pts with the null-forgiving operator because it is called only in the non-null
        // branch below.
        Point P(int i) => new(pts![i].X * z, pts[i].Y * z);
        if (pts is null)
        {
            _pointerFill.Points = new PointCollection();
            _pointerEdge.Points = new PointCollection();
        }
        else
        {
            _pointerFill.Points = [P(0), P(1), P(2)];
            // The edge is an open polyline P0→P2→P1, so it strokes two sides of the triangle and
            // leaves the P0–P1 side unstroked.
            _pointerEdge.Points = [P(0), P(2), P(1)];
        }

        foreach (var (thumb, hx, hy) in _thumbs)
        {
            // (hx + 1) / 2 maps -1, 0, 1 to 0, 0.5, 1 of the width. For example, left 100, width
            // 200 and hx 1 give 100 + 200 − 4 = 296, centring the 8-pixel handle on the right
            // edge.
            SetLeft(thumb, left + (hx + 1) / 2.0 * width - thumb.Width / 2);
            SetTop(thumb, top + (hy + 1) / 2.0 * height - thumb.Height / 2);
        }
        // The toolbar offsets are in screen pixels and do not scale: it sits 130 px left of the
        // frame's right edge and 28 px above its top.
        SetLeft(_toolbar, left + width - 130);
        SetTop(_toolbar, top - 28);
    }

    private void ResizeBy(int hx, int hy, double dx, double dy)
    {
        // Left and top handles shift the origin by however much the side shrank, keeping the
        // opposite edge fixed. With _x 10, _w 100 and dx 20, if ClampSide leaves 80 unchanged,
        // then _x becomes 30 and the right edge stays at 110.
        if (hx < 0) { double w = MarkerDefaults.ClampSide(_w - dx); _x += _w - w; _w = w; }
        else if (hx > 0) _w = MarkerDefaults.ClampSide(_w + dx);
        if (hy < 0) { double h = MarkerDefaults.ClampSide(_h - dy); _y += _h - h; _h = h; }
        else if (hy > 0) _h = MarkerDefaults.ClampSide(_h + dy);
        // Only the view updates during the drag; the marker is written in ThumbDragCompleted.
        Relayout();
    }

    private void CommitGeometry()
    {
        // Compares against the marker's current rectangle and writes only sides that moved more
        // than 0.01, rounded to one decimal, together in one batch; no change means no write.
        var (x0, y0, w0, h0) = MarkerGeometry.Label(Marker);
        var edits = new List<(string, object?)>();
        if (Math.Abs(_x - x0) > 0.01) edits.Add(("LabelX", Math.Round(_x, 1)));
        if (Math.Abs(_y - y0) > 0.01) edits.Add(("LabelY", Math.Round(_y, 1)));
        if (Math.Abs(_w - w0) > 0.01) edits.Add(("LabelWidth", Math.Round(_w, 1)));
        if (Math.Abs(_h - h0) > 0.01) edits.Add(("LabelHeight", Math.Round(_h, 1)));
        if (edits.Count > 0) _write(edits);
    }

    private void CommitTitle()
    {
        // Trims before comparing, so adding only surrounding spaces causes no write.
        string text = _title.Text.Trim();
        if (text != Marker.Title)
            _write([("Title", text)]);
    }

    private void CommitBody()
    {
        if (!_bodyDirty) return;
        // The flag is cleared first, so a repeat call with no new edits returns at once.
        _bodyDirty = false;
        var body = RichTextFlow.FromFlowDocument(_body.Document, _bodySource, _scale, _theme);
        // A body with blank plain text is written as null, which removes it.
        object? value = string.IsNullOrWhiteSpace(body.PlainText) ? null : body;
        // Both sides are compared as serialized fragments, with a blank previous body treated as
        // null. An edit that ends where it started, such as typing and then deleting, therefore
        // writes nothing.
        string? before = Marker.Body is { } prev && !string.IsNullOrWhiteSpace(prev.PlainText)
            ? NortaRo.Core.IO.ProjectSerializer.SerializeFragment(prev)
            : null;
        string? after = value is null ? null : NortaRo.Core.IO.ProjectSerializer.SerializeFragment(body);
        if (before == after)
            return;
        _bodySource = body;
        _write([("Body", value)]);
    }

    private void FrameDown(object sender, MouseButtonEventArgs e)
    {
        var origin = e.OriginalSource as DependencyObject;
        // Presses inside the title or body are left for text editing.
        if (origin is not null && (IsInside(origin, _title) || IsInside(origin, _body)))
            return;
        _moveFrom = e.GetPosition(this);
        _moved = false;
        // Capturing the mouse keeps move events arriving when the pointer leaves the frame;
        // marking the event handled keeps the press from reaching the child controls.
        _frame.CaptureMouse();
        e.Handled = true;
    }

    private void FrameMove(object sender, MouseEventArgs e)
    {
        if (_moveFrom is not { } from || e.LeftButton != MouseButtonState.Pressed)
            return;
        var at = e.GetPosition(this);
        var delta = at - from;
        // A drag starts only once the summed distance reaches 2 pixels: a delta of (1,0) is
        // ignored, (1,1) starts it. After that each event applies its delta and rebases _moveFrom,
        // so movement accumulates step by step.
        if (!_moved && Math.Abs(delta.X) + Math.Abs(delta.Y) < 2)
            return;
        _moved = true;
        _x += delta.X / _scale;
        _y += delta.Y / _scale;
        _moveFrom = at;
        Relayout();
    }

    private void FrameUp(object sender, MouseButtonEventArgs e)
    {
        if (_moveFrom is null)
            return;
        _moveFrom = null;
        _frame.ReleaseMouseCapture();
        // A press and release without movement counts as a click and puts the caret in the body.
        if (_moved)
            CommitGeometry();
        else
            _body.Focus();
        e.Handled = true;
    }

    /// <summary>
    /// Middle handles on the top and bottom resize vertically, and those on the left and right
    /// horizontally. Corners where hx equals hy, top-left and bottom-right, get the NW–SE cursor,
    /// and the other two corners get NE–SW.
    /// </summary>
    private static Cursor CursorFor(int hx, int hy) => (hx, hy) switch
    {
        (0, _) => Cursors.SizeNS,
        (_, 0) => Cursors.SizeWE,
        _ when hx == hy => Cursors.SizeNWSE,
        _ => Cursors.SizeNESW
    };

    /// <summary>
    /// One template is shared by every handle: a white box with a thin coloured border.
    /// </summary>
    private static System.Windows.Controls.ControlTemplate HandleTemplate()
    {
        var template = new System.Windows.Controls.ControlTemplate(typeof(Thumb));
        var lens = new FrameworkElementFactory(typeof(Border));
        lens.SetValue(Border.BackgroundProperty, Brushes.White);
        lens.SetValue(Border.BorderBrushProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x25, 0x63, 0xEB)));
        lens.SetValue(Border.BorderThicknessProperty, new Thickness(1.2));
        template.VisualTree = lens;
        return template;
    }

    private void BuildToolbar()
    {
        _toolbar.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF8, 0xFA, 0xFC));
        _bodyOnly.Add(ToolbarButton("B", "Bold (Ctrl+B)", EditingCommands.ToggleBold, FontWeights.Bold, FontStyles.Normal, null));
        _bodyOnly.Add(ToolbarButton("I", "Italic (Ctrl+I)", EditingCommands.ToggleItalic, FontWeights.Normal, FontStyles.Italic, null));
        _bodyOnly.Add(ToolbarButton("U", "Underline (Ctrl+U)", EditingCommands.ToggleUnderline, FontWeights.Normal, FontStyles.Normal, TextDecorations.Underline));
        // The returned popups are kept so KeepsToolbar can tell when a palette is open.
        _textPopup = AddColor("Icon.FontColor", "Text color",
            "MarkerTextColor", _textColorBar, _textPalette, value => ApplyTextColor(value));
        _fillPopup = AddColor("Icon.ShapeFill", "Label background",
            "MarkerLabelFill", _fillColorBar, _fillPalette, value => ApplyLabelFill(value));
    }

    private Popup AddColor(string icon, string name, string id, Rectangle bar, ColorPalette palette,
                            Action<string?> apply)
    {
        var swatch = new System.Windows.Controls.Image { Width = 16, Height = 16, IsHitTestVisible = false };
        swatch.SetResourceReference(System.Windows.Controls.Image.SourceProperty, icon);
        var face = new Grid();
        face.Children.Add(swatch);
        face.Children.Add(bar);
        // The button cannot take focus, so clicking it leaves keyboard focus and the selection in
        // the text box.
        var button = new Button
        {
            Content = face,
            Width = 24,
            Height = 22,
            Margin = new Thickness(1),
            Focusable = false,
            ToolTip = name,
            Padding = new Thickness(0),
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCB, 0xD5, 0xE1))
        };
        AutomationProperties.SetName(button, name);
        AutomationProperties.SetAutomationId(button, id);

        var pane = new Border { Child = palette, BorderThickness = new Thickness(1), Padding = new Thickness(4) };
        pane.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
        pane.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        var popup = new Popup
        {
            PlacementTarget = button,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = pane
        };
        palette.Theme = _theme;
        // Choosing a swatch closes the popup. A null or empty value is passed on as null, meaning
        // reset to the default.
        palette.Command = new PaletteCommand(o =>
        {
            popup.IsOpen = false;
            string? value = o as string;
            apply(string.IsNullOrEmpty(value) ? null : value);
        });
        // StaysOpen false closes the popup on an outside click. If focus ended up outside both
        // boxes, it returns to whichever box the toolbar was serving.
        popup.Closed += (_, _) =>
        {
            if (IsEditing) return;
            if (_titleIsTarget) _title.Focus(); else _body.Focus();
        };
        button.Click += (_, _) => popup.IsOpen = !popup.IsOpen;
        _toolbar.Children.Add(button);
        _toolbar.Children.Add(popup);
        return popup;
    }

    private void ShowToolbar(bool titleIsTarget)
    {
        _titleIsTarget = titleIsTarget;
        _toolbar.Visibility = Visibility.Visible;
        // A TextBox title has no character formatting, so those buttons are disabled while it is
        // the target.
        foreach (var b in _bodyOnly)
            b.IsEnabled = !titleIsTarget;
    }

    private void HideToolbar() => _toolbar.Visibility = Visibility.Collapsed;

    private bool KeepsToolbar(object? newFocus)
    {
        // An open palette, or focus moving into the toolbar, title or body, keeps the toolbar up
        // and defers the body commit.
        if (_textPopup.IsOpen || _fillPopup.IsOpen)
            return true;
        return newFocus is DependencyObject depObj && (
            IsInside(depObj, _toolbar) || IsInside(depObj, _title) || IsInside(depObj, _body));
    }

    public bool IsToolbarVisible => _toolbar.Visibility == Visibility.Visible;
    /// <summary>
    /// The whole-body colour is set on the document, so the body's foreground is read from there.
    /// </summary>
    public Brush? BodyTextBrush => _body.Document.Foreground;
    public Brush TitleTextBrush => _title.Foreground;

    public void ApplyTextColor(string? color)
    {
        // For the title, pending text is committed first, then TitleColor is written if it
        // differs; null clears it.
        if (_titleIsTarget)
        {
            CommitTitle();
            if (color != Marker.TitleColor)
                _write([("TitleColor", color)]);
            return;
        }
        string autoText = MarkerDefaults.AutoTextColor(_theme.ResolveColor(Marker.LabelFill ?? "#FFFFFF"),
                                            _theme.ResolveColor("@text")) ?? "@text";
        var brush = WpfColors.ToBrush(color ?? autoText, _theme) ?? Brushes.Black;
        // With no selection the whole body takes the colour, and _bodyColor remembers it so
        // Refresh reapplies it. Choosing null stores null, so later refreshes follow the automatic
        // colour again.
        if (_body.Selection.IsEmpty)
        {
            _bodyColor = color is null ? null : brush;
            _body.Document.Foreground = brush;
            new TextRange(_body.Document.ContentStart, _body.Document.ContentEnd)
                .ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }
        else
        {
            _body.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }
        // Colour changes are committed immediately rather than waiting for focus to leave.
        _bodyDirty = true;
        CommitBody();
    }

    public void ApplyLabelFill(string? color)
    {
        if (color != Marker.LabelFill)
            _write([("LabelFill", color)]);
    }

    private static bool IsInside(DependencyObject d, DependencyObject ancestor)
    {
        // Walks visual parents for visuals and logical parents otherwise, such as text elements
        // inside the RichTextBox that are not visuals. The start object itself counts as inside.
        for (DependencyObject? walker = d; walker is not null;
             walker = walker is Visual or System.Windows.Media.Media3D.Visual3D
                 ? System.Windows.Media.VisualTreeHelper.GetParent(walker)
                 : LogicalTreeHelper.GetParent(walker))
        {
            if (ReferenceEquals(walker, ancestor)) return true;
        }
        return false;
    }

    /// <summary>
    /// Always executable; CanExecuteChanged has empty accessors because that state never changes.
    /// </summary>
    private sealed class PaletteCommand(Action<object?> run) : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => run(parameter);
    }

    /// <summary>
    /// Resize handles commit geometry only once, when the drag ends.
    /// </summary>
    private void ThumbDragCompleted(object sender, DragCompletedEventArgs e) => CommitGeometry();

    private void TitleTextChanged(object sender, TextChangedEventArgs e) => SyncHints();

    private void TitleGotFocus(object sender, KeyboardFocusChangedEventArgs e) => ShowToolbar(true);

    /// <summary>
    /// The title commits on any focus loss. The body is committed here too when focus leaves the
    /// editor, because a move from the body to the title deferred its commit.
    /// </summary>
    private void TitleLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        CommitTitle();
        if (!KeepsToolbar(e.NewFocus))
        {
            HideToolbar();
            CommitBody();
        }
    }

    private void TitleKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Moving focus to the body raises TitleLostFocus, which commits the title.
            _body.Focus();
            e.Handled = true;
        }
    }

    private void BodyTextChanged(object sender, TextChangedEventArgs e)
    {
        // Only user edits mark the body dirty; loads and restyles run with _loadingBody set.
        if (!_loadingBody) _bodyDirty = true;
        SyncHints();
    }

    private void BodyGotFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ShowToolbar(false);
        SyncHints();
    }

    private void BodyLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Switching between the title, body and toolbar leaves the body uncommitted.
        if (KeepsToolbar(e.NewFocus)) return;
        HideToolbar();
        CommitBody();
        SyncHints();
    }

    private void HintFocusChanged(object sender, KeyboardFocusChangedEventArgs e) => SyncHints();

    private Button ToolbarButton(string text, string name, RoutedCommand cmd,
                                  FontWeight weight, FontStyle style, TextDecorationCollection? deco)
    {
        var face = new TextBlock
        {
            Text = text,
            FontWeight = weight,
            FontStyle = style,
            TextDecorations = deco,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        var button = new Button
        {
            Content = face,
            Width = 24,
            Height = 22,
            Margin = new Thickness(1),
            Focusable = false,
            ToolTip = name,
            Padding = new Thickness(0),
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCB, 0xD5, 0xE1))
        };
        AutomationProperties.SetName(button, name);
        // The command targets the body directly, so it applies to the body's selection while the
        // unfocusable button is clicked.
        button.Click += (_, _) => cmd.Execute(null, _body);
        _toolbar.Children.Add(button);
        return button;
    }
}
