using System.Globalization;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Layout;

namespace NortaRo.Wpf.Rendering;

/// <summary>Vector drawing of an area-mode drag_drop question object. It draws the prompt, then the image
/// area with its drop targets and drag items, then the correct-answers row below the area. Every mark
/// comes from FormattedText at the element's current DPI.</summary>
public sealed class DragDropVisual : FrameworkElement
{
    private static readonly Typeface s_face = new("Segoe UI");
    private static readonly Typeface s_bold = new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
    private static readonly Brush s_area = Frozen(Color.FromRgb(241, 245, 249));
    private static readonly Brush s_border = Frozen(Color.FromRgb(100, 116, 139));
    private static readonly Brush s_label = Frozen(Color.FromRgb(71, 85, 105));
    private static readonly Brush s_text = Frozen(Color.FromRgb(31, 41, 55));
    private static readonly Brush s_decoy = Frozen(Color.FromRgb(148, 163, 184));
    private static readonly Pen s_selectPen = FrozenPen(Color.FromRgb(148, 163, 184), 1);
    private static readonly Pen s_chevron = FrozenPen(Color.FromRgb(31, 41, 55), 1.5);
    private static readonly Color[] s_pairColors =
    [
        Color.FromRgb(37, 99, 235), Color.FromRgb(234, 88, 12), Color.FromRgb(22, 163, 74), Color.FromRgb(147, 51, 234),
        Color.FromRgb(219, 39, 119), Color.FromRgb(13, 148, 136), Color.FromRgb(202, 138, 4), Color.FromRgb(220, 38, 38),
    ];

    private const double BaseFont = 18; // the correct-answers row; the target labels are 13.5 pt

    private readonly QuizQuestionObject _q;
    private readonly Func<string, ImageSource?>? _images;
    private readonly Theme? _theme;

    public DragDropVisual(QuizQuestionObject q, Func<string, ImageSource?>? images = null, Theme? theme = null)
    {
        _q = q;
        _images = images;
        _theme = theme;
        SnapsToDevicePixels = true;
    }

    /// <summary>One of eight pair colours. Any index wraps around the palette, including a negative one.</summary>
    public static Color PairColor(int index) => s_pairColors[((index % s_pairColors.Length) + s_pairColors.Length) % s_pairColors.Length];

    /// <summary>Height of the prompt band. It is zero when the prompt lives in a separate box or is blank.</summary>
    public static double PromptHeight(QuizQuestionObject q, double objectWidth, Theme? theme = null)
    {
        // A separate prompt box or an empty prompt takes no vertical space, so the area starts at
        // the top of the object.
        if (q.PromptBoxId != null || q.Prompt.Length == 0)
            return 0;
        // This size and the 32 pt side inset must match DrawPrompt, or the measured band and the
        // drawn text disagree.
        const double size = 19.8;
        return new WpfQuizTextMetrics(theme ?? new Theme()).MeasureHeight(
            q.Prompt, size, QuizMetrics.LineHeight(size), bold: true, Math.Max(1, objectWidth - 32));
    }

    /// <summary>Draws the prompt at (16,16) inside the object: semibold 19.8 pt dark text in the theme's
    /// font, wrapped. Nothing is drawn when the prompt band has no height.</summary>
    internal static void DrawPrompt(DrawingContext dc, QuizQuestionObject q, double objectWidth,
                                    Theme? theme, double dpi)
    {
        // Drawing is skipped under the same condition that gives the band zero height, so nothing
        // is drawn into space the layout did not reserve.
        if (PromptHeight(q, objectWidth, theme) <= 0)
            return;
        const double size = 19.8;
        var typeface = new Typeface(new FontFamily((theme ?? new Theme()).ResolveFont(null)),
            FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
        var formatted = new FormattedText(q.Prompt, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            typeface, size, s_text, dpi)
        {
            MaxTextWidth = Math.Max(1, objectWidth - 32),
            LineHeight = QuizMetrics.LineHeight(size),
        };
        dc.DrawText(formatted, new Point(16, 16));
    }

    /// <summary>The image area frame in view coordinates, placed below the prompt's band. The editor
    /// shares it, so its hit testing matches what is drawn.</summary>
    public static DragDropAreaEdit.Box Area(QuizQuestionObject q, double objectWidth, Theme? theme = null) =>
        DragDropAreaEdit.Area(q.EnsureSpec(), objectWidth, PromptHeight(q, objectWidth, theme));

    /// <summary>A part's rectangle in view (page-top-down) coordinates; null only when the index is bad.</summary>
    public static Rect? PartRect(QuizQuestionObject q, double objectWidth, DragDropAreaEdit.Part part,
                                 Theme? theme = null)
    {
        // BoxOf yields null for an out-of-range part index, which is the only null case here.
        var s = q.EnsureSpec();
        if (DragDropAreaEdit.BoxOf(s, part) is not { } local)
            return null;
        var area = Area(q, objectWidth, theme);
        double k = DragDropAreaEdit.Scale(s, objectWidth);
        // Part boxes are stored in spec units and mapped through the same scale k and area origin
        // the editor uses. With k = 0.5 and area at (16, 60), a local (100, 40) lands at (66, 80).
        return new Rect(area.X + local.X * k, area.Y + local.Y * k, local.Width * k, local.Height * k);
    }

    public static Point BadgeCenter(Rect itemRect) => new(itemRect.Right - 2, itemRect.Y + 2);

    /// <summary>Radius of the answer and target badges.</summary>
    public const double BadgeRadius = 9;

    /// <summary>The correct-answers row, wrapped by <see cref="QuizMetrics.FreeformAltRow"/>. The row
    /// starts 12 pt below the image area.</summary>
    public static (double Top, IReadOnlyList<QuizMetrics.AltEntry> Entries, double ItemHeight) AltRow(
        QuizQuestionObject q, double objectWidth, Theme? theme = null)
    {
        var s = q.EnsureSpec();
        var (entries, itemH) = QuizMetrics.FreeformAltRow(
            s, Math.Max(1, objectWidth - 32), new WpfQuizTextMetrics(theme ?? new Theme()), 1);
        // Width 1 is passed as the last argument. The row's top follows the area, so a taller
        // prompt pushes it down.
        return (Area(q, objectWidth, theme).Bottom + 12, entries, itemH);
    }

    /// <summary>The object's full height. The layout uses the same number, so the object doesn't overlap
    /// the next question.</summary>
    public static double NeededHeight(QuizQuestionObject q, double objectWidth, Theme? theme = null)
    {
        var alt = AltRow(q, objectWidth, theme);
        // With no alternatives the height ends at the area instead of reserving an empty row.
        double bottom = alt.Entries.Count > 0
            ? alt.Top + alt.ItemHeight
            : Area(q, objectWidth, theme).Bottom;
        // A 12 pt gap, a 25.2 pt band and a 16 pt bottom margin sit below the last content. Any
        // change here must stay in step with the layout's copy of this number.
        return bottom + 12 + 25.2 + 16;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An unbounded width, as inside a horizontal scroll host, falls back to 600 so a finite
        // height can still be computed.
        double width = double.IsInfinity(availableSize.Width) ? 600 : availableSize.Width;
        return new Size(width, NeededHeight(_q, width, _theme));
    }

    /// <summary>Each alternative is drawn as its label followed by a white select box. The box shows
    /// "Not placed" and a chevron.</summary>
    private void DrawAltRow(DrawingContext dc, double w, double dpi)
    {
        var (top, entries, itemH) = AltRow(_q, w, _theme);
        if (entries.Count == 0)
            return;
        var s = _q.EnsureSpec();
        var face = new Typeface(new FontFamily((_theme ?? new Theme()).ResolveFont(null)),
            FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        // The loop stops at the shorter of the two lists, so entry i always has a matching drag
        // item.
        for (int i = 0; i < entries.Count && i < s.DragItems.Count; i++)
        {
            var e = entries[i];
            double bx = 16 + e.X, by = top + e.Y;
            var label = new FormattedText(s.DragItems[i].Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                face, BaseFont, s_text, dpi)
            {
                MaxTextWidth = Math.Max(1, e.LabelWidth + 1),
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis,
            };
            dc.DrawText(label, new Point(bx, by + (e.Height - label.Height) / 2));
            // The half-unit offsets put the 1 pt outline on pixel centres so it draws crisp.
            var sel = new Rect(bx + e.LabelWidth + 6 + 0.5, by + 0.5,
                               Math.Max(1, e.SelectWidth - 1), e.Height - 1);
            dc.DrawRoundedRectangle(Brushes.White, s_selectPen, sel, 6, 6);
            var token = new FormattedText("Not placed", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                face, BaseFont, s_text, dpi)
            {
                MaxTextWidth = Math.Max(1, sel.Width - 16 - 20),
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis,
            };
            dc.DrawText(token, new Point(sel.X + 8, sel.Y + (sel.Height - token.Height) / 2));
            var center = new Point(sel.Right - 10 - 2, sel.Y + sel.Height / 2);
            dc.DrawLine(s_chevron, new Point(center.X - 4, center.Y - 2), center + new Vector(0, 2));
            dc.DrawLine(s_chevron, center + new Vector(0, 2), new Point(center.X + 4, center.Y - 2));
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        var s = _q.EnsureSpec();
        double w = ActualWidth;
        // Widths of 32 or less leave no room after the 16 pt insets, and the text widths would
        // collapse to their 1 pt floor.
        if (w <= 32)
            return;
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        DrawPrompt(dc, _q, w, _theme, dpi);

        var area = Area(_q, w, _theme);
        var areaRect = new Rect(area.X, area.Y, area.Width, area.Height);
        dc.DrawRoundedRectangle(s_area, null, areaRect, 8, 8);
        // Everything up to the matching Pop is clipped to the rounded area, so images and parts
        // past its edge are cut off.
        dc.PushClip(new RectangleGeometry(areaRect, 8, 8));

        // The image is scaled to fit the area and anchored at its top-left corner.
        var image = _images?.Invoke(s.ImageAssetId);
        if (image is { Width: > 0, Height: > 0 })
        {
            // The smaller ratio fits the image inside the area while keeping its aspect ratio.
            double k = Math.Min(areaRect.Width / image.Width, areaRect.Height / image.Height);
            dc.DrawImage(image, new Rect(areaRect.X, areaRect.Y, image.Width * k, image.Height * k));
        }

        // Targets are drawn first so items overlapping a zone read above it.
        for (int i = 0; i < s.DropTargets.Count; i++)
            DrawTarget(dc, s.DropTargets[i], i, dpi);
        for (int i = 0; i < s.DragItems.Count; i++)
            DrawItem(dc, s, s.DragItems[i], i, dpi);
        dc.Pop();

        DrawAltRow(dc, w, dpi);
    }

    private Rect RectOf(DragDropAreaEdit.PartKind kind, int index)
    {
        var r = PartRect(_q, ActualWidth, new DragDropAreaEdit.Part(kind, index), _theme);
        // An invalid index gives an empty rectangle, so the draw calls have nothing visible to
        // draw.
        return r ?? Rect.Empty;
    }

    private void DrawTarget(DrawingContext dc, DropTarget t, int index, double dpi)
    {
        var stroke = RectOf(DragDropAreaEdit.PartKind.Target, index);
        var color = PairColor(index);
        // Alpha 20 of 255 gives a faint tint so the background image stays readable under the
        // zone.
        var fill = new SolidColorBrush(Color.FromArgb(20, color.R, color.G, color.B));
        fill.Freeze();
        var pen = new Pen(new SolidColorBrush(color), 2) { DashStyle = new DashStyle([3, 2], 0) };
        pen.Freeze();
        stroke.Inflate(-1, -1); // keep the 2 pt stroke inside the part's rectangle
        dc.DrawRoundedRectangle(fill, pen, stroke, 8, 8);

        // 36 pt of the width is held back so the centred label clears the corner badge.
        var label = Text(t.Label, 13.5, s_label, dpi, Math.Max(1, stroke.Width - 36));
        dc.DrawText(label, new Point(stroke.X + (stroke.Width - label.Width) / 2, stroke.Y + 2));
        // The target badge carries the same 1-based number and colour as the items paired with it.
        Badge(dc, new Point(stroke.X + 11, stroke.Y + 11), (index + 1).ToString(CultureInfo.InvariantCulture),
              new SolidColorBrush(color), dpi);
    }

    /// <summary>A white rounded block with a keyline in its pair's colour, or gray for a decoy. An optional
    /// image comes first, then centred text. The badge at the top-right carries the 1-based pair number, or
    /// a dash when the item has no pair.</summary>
    private void DrawItem(DrawingContext dc, QuestionSpec s, DragItem item, int index, double dpi)
    {
        var r = RectOf(DragDropAreaEdit.PartKind.Item, index);
        dc.DrawRoundedRectangle(Brushes.White, new Pen(s_border, 1), r, 8, 8);
        int? pair = DragDropAreaEdit.PairOf(s, item);
        // Items with no pair fall back to the shared gray brush.
        var answerColor = pair is { } p ? (Brush)new SolidColorBrush(PairColor(p)) : s_decoy;
        dc.PushClip(new RectangleGeometry(r, 8, 8)); // the keyline follows the block's rounded corners
        dc.DrawRectangle(answerColor, null, new Rect(r.X, r.Y, 5, r.Height)); // 5 pt keyline down the left edge
        dc.Pop();

        double x = r.X + 8;
        var image = _images?.Invoke(item.ImageAssetId);
        if (image is { Width: > 0, Height: > 0 })
        {
            // The image takes at most 40% of the block's width and keeps 2 pt above and below. The
            // height floor of 1 keeps the divisor positive for very short blocks.
            double k = Math.Min(r.Width * 0.4 / image.Width, Math.Max(1, r.Height - 4) / image.Height);
            dc.DrawImage(image, new Rect(x, r.Y + (r.Height - image.Height * k) / 2,
                                         image.Width * k, image.Height * k));
            x += image.Width * k + 6;
        }

        var label = Text(item.Text, 16.2, s_text, dpi, Math.Max(1, r.Right - x - 6));
        label.TextAlignment = TextAlignment.Center; // centred in the remaining band
        // Two lines of wrapped text can exceed a short block, so the label is clipped to the
        // block.
        dc.PushClip(new RectangleGeometry(r));
        dc.DrawText(label, new Point(x, r.Y + (r.Height - label.Height) / 2));
        dc.Pop();

        Badge(dc, BadgeCenter(r), pair is { } p2 ? (p2 + 1).ToString(CultureInfo.InvariantCulture) : "–",
              answerColor, dpi);
    }

    /// <summary>A 9 pt-radius disc with a 1.5 pt white ring and an 11 pt semibold white label.</summary>
    private static void Badge(DrawingContext dc, Point center, string text, Brush fill, double dpi)
    {
        dc.DrawEllipse(fill, new Pen(Brushes.White, 1.5), center, BadgeRadius, BadgeRadius);
        // Invariant culture keeps the badge digits the same whatever the UI culture.
        var t = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                  s_bold, 11, Brushes.White, dpi);
        dc.DrawText(t, new Point(center.X - t.Width / 2, center.Y - t.Height / 2));
    }

    private static FormattedText Text(string text, double size, Brush brush, double dpi, double maxWidth) =>
        new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_face, size, brush, dpi)
        {
            MaxTextWidth = maxWidth,
            MaxLineCount = 2,
            Trimming = TextTrimming.CharacterEllipsis,
        };

    private static Pen FrozenPen(Color c, double thickness)
    {
        var pen = new Pen(Frozen(c), thickness);
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Frozen brushes cannot change and can be shared by the static fields across every instance.
    /// </summary>
    private static Brush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
