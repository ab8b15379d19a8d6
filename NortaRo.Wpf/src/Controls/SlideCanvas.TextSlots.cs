using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Where an object's rendered text lies, for the in-place editor: the slot found in the drawn
/// element, the editor's font scale, and the flow frame's hit-testing, caret and keys.
/// </summary>
public partial class SlideCanvas
{
    /// <summary>True while a table cell's text is being edited.</summary>
    public bool IsEditingTableCell => _cellEdit is not null && _textEditor is not null;

    /// <summary>The font scale the edited object's text is drawn at (its breakpoint's font scale).</summary>
    private double EditScale() =>
        _textEditObject is { } o && _nodeMap.TryGetValue(o, out var n) && n.Props.FontScale > 0 ? n.Props.FontScale : 1;

    /// <summary>The drawn object text inside <paramref name="root"/>; null when it shows none.</summary>
    private static FrameworkElement? ObjectTextIn(DependencyObject root)
    {
        if (root is FrameworkElement self && SlideRenderer.GetIsObjectText(self)) return self;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            if (ObjectTextIn(VisualTreeHelper.GetChild(root, i)) is { } found) return found;
        return null;
    }

    /// <summary>The slot <paramref name="obj"/>'s text is drawn in, in slide space; null when its
    /// element shows no object text.</summary>
    private TextSlot? FindTextSlot(SlideObject obj, SceneNode node)
    {
        if (!_elements.TryGetValue(obj, out var root) || root is null || ObjectTextIn(root) is not { } text
            || !(ReferenceEquals(text, root) || root.IsAncestorOf(text)))
            return null;
        var flow = FindFlow(text);
        var shrink = text is ShrinkToFitText fit ? fit.Scale : 1;
        // The slot is the text's frame with its own margin; the margin (and a shrunk text's inner
        // padding, as drawn) is the inset the glyphs keep from the slot's edges.
        var own = text.Margin;
        var margin = own;
        if (text is ShrinkToFitText { Content: var content })
            margin = new Thickness(own.Left + content.Margin.Left * shrink, own.Top + content.Margin.Top * shrink,
                own.Right + content.Margin.Right * shrink, own.Bottom + content.Margin.Bottom * shrink);
        var size = new Size(text.ActualWidth + own.Left + own.Right, text.ActualHeight + own.Top + own.Bottom);
        var toRoot = ReferenceEquals(text, root) ? Matrix.Identity
            : (text.TransformToAncestor(root) as Transform)?.Value ?? Matrix.Identity;
        toRoot.TranslatePrepend(-own.Left, -own.Top);
        var valign = obj.Text?.VerticalAlign switch
        {
            VerticalTextAlign.Middle => VerticalAlignment.Center,
            VerticalTextAlign.Bottom => VerticalAlignment.Bottom,
            _ => VerticalAlignment.Top,
        };
        // A frame that only moves the text keeps a plain slot; a turned or scaled one carries its matrix.
        bool plain = toRoot.M12 == 0 && toRoot.M21 == 0 && Math.Abs(toRoot.M11 - 1) < 1e-9 && Math.Abs(toRoot.M22 - 1) < 1e-9;
        var rect = plain
            ? new Rect(node.Rect.X + toRoot.OffsetX, node.Rect.Y + toRoot.OffsetY, size.Width, size.Height)
            : new Rect(node.Rect.TopLeft, size);
        return new TextSlot(rect, margin, valign, shrink, text, plain ? null : toRoot, flow);

        static TextFlow FindFlow(DependencyObject d)
        {
            if (d is TextColumnsPanel) return TextFlow.Columns;
            if (d is StackedTextPanel) return TextFlow.Stacked;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                if (FindFlow(VisualTreeHelper.GetChild(d, i)) is var f and not TextFlow.None) return f;
            return TextFlow.None;
        }
    }

    /// <summary>Hides the drawn text of an element being edited, so the editor's text is the only one shown.</summary>
    private static void HideEditedText(FrameworkElement element)
    {
        if (ObjectTextIn(element) is { } text) text.Visibility = Visibility.Hidden;
    }

    /// <summary>The surface rectangle of the object with <paramref name="id"/>; null when it is not drawn.</summary>
    private Rect? ObjectScreenRect(string? id) =>
        id is not null && _nodes.FirstOrDefault(n => n.Object.Id == id) is { } node ? ToSurface(node.Rect) : null;

    /// <summary>A character's box in surface coordinates; null when the editor cannot tell.</summary>
    private Rect? TextEditCharacterBounds(TextPointer position, LogicalDirection direction)
    {
        if (_textEditor is not { } ed || !ed.IsLoaded) return null;
        var box = position.GetCharacterRect(direction);
        if (box.IsEmpty || double.IsInfinity(box.X)) return null;
        return ed.TransformToVisual(_surface).TransformBounds(box);
    }

    /// <summary>The editor position under a surface point while a flow frame shows the text:
    /// a later column's copy maps back into the editor's own band; stacked text hits its letters.</summary>
    private TextPointer? FlowPositionAt(RichTextBox editor, Point surfacePoint)
    {
        if (_flow == TextFlow.Stacked && _stackView is { } stack)
        {
            var at = _surface.TranslatePoint(surfacePoint, stack);
            var paragraphs = editor.Document.Blocks.OfType<Paragraph>().ToList();
            StackedTextPanel.LetterCell? best = null;
            double bestDistance = double.PositiveInfinity;
            foreach (var cell in stack.Cells)
            {
                if (cell.Box.IsEmpty) continue;
                var centre = new Point(cell.Box.X + cell.Box.Width / 2, cell.Box.Y + cell.Box.Height / 2);
                var d = (centre - at).LengthSquared;
                if (d < bestDistance) { bestDistance = d; best = cell; }
            }
            if (best is not { } hit || hit.Paragraph >= paragraphs.Count) return editor.Document.ContentEnd;
            // The lower half of a letter puts the caret after it.
            var after = at.Y > hit.Box.Y + hit.Box.Height / 2;
            return PositionAtChar(paragraphs[hit.Paragraph], hit.Offset + (after ? hit.Length : 0));
        }
        if (_editorFrame is { } frame && _flowDecorator is { } decorator)
        {
            var local = _surface.TranslatePoint(surfacePoint, frame);
            foreach (var copy in _flowCopies)
            {
                double left = Canvas.GetLeft(copy), top = Canvas.GetTop(copy);
                if (copy.Fill is not VisualBrush brush || local.X < left || local.X > left + copy.Width
                    || local.Y < top || local.Y > top + copy.Height) continue;
                var inBand = new Point(brush.Viewbox.X + (local.X - left), brush.Viewbox.Y + (local.Y - top));
                return editor.GetPositionFromPoint(decorator.TranslatePoint(inBand, editor), snapToText: true);
            }
        }
        return editor.GetPositionFromPoint(_surface.TranslatePoint(surfacePoint, editor), snapToText: true);
    }

    /// <summary>Draws the caret and the selection over stacked text, whose editor is hidden.</summary>
    private void UpdateStackCaret()
    {
        if (_textEditor is not { } ed || _stackView is not { } stack || _stackCaret is not { } caret
            || _stackSelection is not { } selection)
            return;
        var paragraphs = ed.Document.Blocks.OfType<Paragraph>().ToList();
        (int Paragraph, int Offset) Locate(TextPointer p) => p.Paragraph is { } para
            ? (Math.Max(0, paragraphs.IndexOf(para)), CharOffset(para, p))
            : (0, 0);
        var start = Locate(ed.Selection.Start);
        var end = Locate(ed.Selection.End);
        var origin = stack.TranslatePoint(default, (UIElement)selection.Parent ?? stack);
        var cells = stack.Cells.Where(c => !c.Box.IsEmpty).ToList();
        selection.Children.Clear();
        var highlight = new SolidColorBrush(Color.FromArgb(70, 0x33, 0x99, 0xFF));
        highlight.Freeze();
        foreach (var c in cells)
        {
            var key = (c.Paragraph, c.Offset);
            if (key.CompareTo(start) < 0 || key.CompareTo(end) >= 0) continue;
            var mark = new System.Windows.Shapes.Rectangle { Width = c.Box.Width, Height = c.Box.Height, Fill = highlight };
            Canvas.SetLeft(mark, origin.X + c.Box.X);
            Canvas.SetTop(mark, origin.Y + c.Box.Y);
            selection.Children.Add(mark);
        }
        // The caret lies across the column, above the letter it sits before (or below the last one).
        var next = cells.FirstOrDefault(c => (c.Paragraph, c.Offset).CompareTo(start) >= 0);
        var before = next.Box.IsEmpty ? cells.LastOrDefault(c => c.Paragraph <= start.Paragraph) : next;
        if (before.Box.IsEmpty)
        {
            caret.Visibility = Visibility.Collapsed;
            return;
        }
        caret.Visibility = Visibility.Visible;
        caret.Width = Math.Max(4, before.Box.Width);
        caret.Height = 1.5;
        Canvas.SetLeft(caret, origin.X + before.Box.X);
        Canvas.SetTop(caret, origin.Y + (next.Box.IsEmpty ? before.Box.Bottom : before.Box.Y));
    }

    /// <summary>Keys a flow frame handles itself: in stacked text, Up and Down step through the
    /// letters (with Shift, the selection grows), as the text runs down the column.</summary>
    private bool TryFlowKey(KeyEventArgs e)
    {
        if (_flow != TextFlow.Stacked || _textEditor is not { } ed || e.Key is not (Key.Up or Key.Down)) return false;
        bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        var command = (e.Key, shift) switch
        {
            (Key.Up, false) => EditingCommands.MoveLeftByCharacter,
            (Key.Up, true) => EditingCommands.SelectLeftByCharacter,
            (Key.Down, false) => EditingCommands.MoveRightByCharacter,
            _ => EditingCommands.SelectRightByCharacter,
        };
        command.Execute(null, ed);
        e.Handled = true;
        return true;
    }
}
