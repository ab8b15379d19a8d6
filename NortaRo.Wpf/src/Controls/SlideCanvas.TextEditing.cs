using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using Wpf = System.Windows.Documents;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    private static bool IsRibbonElement(DependencyObject d)
    {
        // the fluent ribbon, its galleries/popups and the mini toolbar — moving to them
        // must not end the edit it came from
        for (var o = d; o is not null; o = o is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o))
        {
            var ns = o.GetType().Namespace ?? string.Empty;
            // Any type in a namespace starting with "Fluent" counts as part of the ribbon.
            if (ns.StartsWith("Fluent", StringComparison.Ordinal) || o is Popup || o is MiniToolbar)
            {
                return true;
            }
        }
        return false;
    }

    private void PositionTextEditor()
    {
        if (_textEditor is null || _textEditObject is null || !_nodeMap.TryGetValue(_textEditObject, out var node))
        {
            return;
        }
        // A flow frame positions itself, so this only refreshes the ruler.
        if (_editorFrame is not null)
        {
            PositionFlow(node);
            UpdateTextRuler();
            return;
        }
        var rect = node.Rect;
        Matrix? localTf = null;
        var slot = FindTextSlot(_textEditObject, node);
        if (slot is { } s)
        {
            rect = s.Rect;
            localTf = s.Local;
            // the editor's height is in unscaled coordinates; glyphs render at _liveShrink — shift centred or bottom-aligned text up by the overflow
            var overflow = localTf is null && _textEditor.ActualHeight > 0 ? _textEditor.ActualHeight * _liveShrink - rect.Height : 0;
            if (overflow > 0.01 && s.VerticalAlign is VerticalAlignment.Center or VerticalAlignment.Bottom)
            {
                rect = new Rect(rect.X, rect.Y - (s.VerticalAlign == VerticalAlignment.Center ? overflow / 2 : overflow), rect.Width, rect.Height);
            }
            // Padding is divided by the shrink so that after scaling it matches the slot's inset,
            // e.g. an inset of 8 at 0.5 becomes 16.
            if (localTf is null && _liveShrink != 1)
            {
                var si = _liveShrink;
                var padding = new Thickness(s.Inset.Left / si, s.Inset.Top / si, s.Inset.Right / si, s.Inset.Bottom / si);
                if (_textEditor.Padding != padding)
                {
                    _textEditor.Padding = padding;
                }
            }
            else if (_textEditor.Padding != s.Inset)
            {
                _textEditor.Padding = s.Inset;
            }
        }
        else if (_textEditObject is RadioButtonObject or CheckboxObject)
        {
            // its text sits beside the box, so the caret meets what was drawn
            var label = SlideRenderer.ChoiceLabelRect(_textEditObject, rect.Width, rect.Height, node.Props.FontScale);
            rect = new Rect(rect.X + label.X, rect.Y, label.Width, rect.Height);
        }
        // A local transform already carries the frame's scale, so the shrink is applied only when
        // there is none.
        var scale = localTf is null ? _liveShrink : 1d;
        _textEditor.Width = Math.Max(1, rect.Width / scale);
        _textEditor.MinHeight = Math.Max(1, rect.Height / scale);
        // editor → slide layout coords, mirroring the renderer: shrink, local transform, zoom
        // and the rotation about the object's center
        var center = TransformMath.Center(node.Rect);
        var zoom = Zoom;
        var group = new TransformGroup();
        // The order mirrors the renderer: shrink, local transform, zoom, then rotation about the
        // object's centre in zoomed editor coordinates.
        if (scale != 1)
        {
            group.Children.Add(new ScaleTransform(scale, scale));
        }
        if (localTf is { } matrix)
        {
            group.Children.Add(new MatrixTransform(matrix));
            // With a local transform the origin is the object's top-left, since the matrix does
            // the offsetting.
            rect = new Rect(node.Rect.TopLeft, rect.Size);
        }
        group.Children.Add(new ScaleTransform(zoom, zoom));
        if (node.Rotation != 0)
        {
            group.Children.Add(new RotateTransform(node.Rotation, (center.X - rect.X) * zoom, (center.Y - rect.Y) * zoom));
        }
        _textEditor.LayoutTransform = Transform.Identity;
        _textEditor.RenderTransform = group;
        var p = ToSurface(rect.TopLeft);
        Canvas.SetLeft(_textEditor, p.X);
        Canvas.SetTop(_textEditor, p.Y);
        UpdateTextRuler();
    }

    /// <summary>Tab/Shift+Tab shift the selected list items' level; plain Tab at the start of an item also
    /// indents. Mid-line tabs (and plain Tab off-list) keep the editor's own behaviour.</summary>
    [ExcludeFromCodeCoverage(Justification = "WPF caret API; exercised interactively")]
    private static bool ListTab(RichTextBox ed, bool shift)
    {
        // Tab is taken over only on a list item and only with Shift, a selection over several
        // paragraphs, or the caret at the item's start.
        var sel = ed.Selection;
        var paragraph = sel.Start.Paragraph;
        if (paragraph is not { Tag: TextParagraph { List: not ListStyle.None } })
        {
            return false;
        }
        return shift
            || !ReferenceEquals(sel.Start.Paragraph, sel.End.Paragraph)
            || new TextRange(paragraph.ContentStart, sel.Start).Text.Length == 0;
    }

    /// <summary>
    /// With Alt held, WPF reports Key.System and the real key in SystemKey.
    /// </summary>
    private static Key RealKey(KeyEventArgs e) => e.Key == Key.System ? e.SystemKey : e.Key;

    [ExcludeFromCodeCoverage(Justification = "WPF caret API; exercised interactively")]
    private static bool AtListItemStart(RichTextBox ed)
    {
        var sel = ed.Selection;
        return sel.IsEmpty && sel.Start.Paragraph is { Tag: TextParagraph { List: not ListStyle.None } } p
            && new TextRange(p.ContentStart, sel.Start).IsEmpty;
    }

    /// <summary>Swaps the selected paragraphs with their neighbour (Alt+↑/↓). False (editor shortcut
    /// keeps its default) when there is no neighbour.</summary>
    [ExcludeFromCodeCoverage(Justification = "WPF document mutation; exercised interactively")]
    private static bool MoveParagraphs(RichTextBox ed, bool up)
    {
        // Moving the neighbouring block to the far side of the selection swaps them while leaving
        // the selected paragraphs and selection in place.
        var blocks = ed.Document.Blocks;
        if (ed.Selection.Start.Paragraph is not { } first || ed.Selection.End.Paragraph is not { } last)
        {
            return false;
        }
        if (up)
        {
            if (first.PreviousBlock is not { } prev)
            {
                return false;
            }
            blocks.Remove(prev);
            blocks.InsertAfter(last, prev);
        }
        else
        {
            if (last.NextBlock is not { } next)
            {
                return false;
            }
            blocks.Remove(next);
            blocks.InsertBefore(first, next);
        }
        return true;
    }

    /// <summary>Word's automatic list shortcut: "1." + space / "a." + space at the start of a plain
    /// paragraph becomes a numbered or lettered item. The typed marker is removed and the item gets
    /// the same properties a ribbon list does.</summary>
    [ExcludeFromCodeCoverage(Justification = "WPF document editing; exercised interactively")]
    private bool TryAutoList(RichTextBox ed)
    {
        // Needs a collapsed caret outside a table cell edit; the typed marker is the text from the
        // paragraph start up to the caret.
        if (!ed.Selection.IsEmpty || _cellEdit is not null || ed.Selection.Start.Paragraph is not { } paragraph)
        {
            return false;
        }
        if (paragraph.Tag is TextParagraph { List: not ListStyle.None })
        {
            return false; // already a list item
        }
        var typed = new TextRange(paragraph.ContentStart, ed.Selection.Start);
        if (AutoList.Detect(typed.Text) is not { } match)
        {
            return false;
        }
        var old = paragraph.Tag as TextParagraph;
        // Marker removal and list formatting are grouped into one change so a single text undo
        // covers both.
        ed.BeginChange();
        try
        {
            typed.Text = string.Empty;
            ApplyParagraphFormat(tp => AutoList.Apply(tp, match));
        }
        finally
        {
            ed.EndChange();
        }
        // remembered with the old paragraph and the space to retype; any further text change forgets it
        RememberParagraphChange(ed, paragraph, old, textUndo: true, retype: " ");
        return true;
    }

    /// <summary>
    /// Only one paragraph change is remembered; an earlier one is forgotten and its handler removed
    /// first.
    /// </summary>
    private void RememberParagraphChange(RichTextBox ed, Paragraph p, TextParagraph? old, bool textUndo, string retype)
    {
        ForgetParagraphChange();
        _paragraphUndo = (ed, p, old, textUndo, retype);
        ed.TextChanged += OnEditorTextChangedAfterParagraphChange;
    }

    private void OnEditorTextChangedAfterParagraphChange(object sender, TextChangedEventArgs e) => ForgetParagraphChange();
    /// <summary>
    /// Unhooks from the remembered editor, so a handler never outlives its record.
    /// </summary>
    private void ForgetParagraphChange()
    {
        if (_paragraphUndo is { } u)
        {
            u.Editor.TextChanged -= OnEditorTextChangedAfterParagraphChange;
        }
        _paragraphUndo = null;
    }
}
