using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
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
using System.Linq;
using Wpf = System.Windows.Documents;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    /// <summary>
    /// The match is counted across all text runs in document order; occurrence is zero-based, and a
    /// match that spans two runs is not found.
    /// </summary>
    public bool SelectTextMatch(SlideObject obj, Regex pattern, int occurrence)
    {
        // Stored before opening because the selection can only be made once the editor has loaded;
        // returning false falls back to the default caret placement.
        _selectOnOpen = ed =>
        {
            // keep the found word selected with the focus moved elsewhere, so it can be noted
            ed.IsInactiveSelectionHighlightEnabled = true;
            var seen = 0;
            for (var p = ed.Document.ContentStart; p is not null; p = p.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (p.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.Text)
                {
                    continue;
                }
                foreach (System.Text.RegularExpressions.Match m in pattern.Matches(p.GetTextInRun(LogicalDirection.Forward)))
                {
                    // Counts each match before comparing, so the match numbered occurrence is
                    // selected and earlier ones are skipped.
                    if (seen++ != occurrence)
                    {
                        continue;
                    }
                    ed.Selection.Select(p.GetPositionAtOffset(m.Index), p.GetPositionAtOffset(m.Index + m.Length));
                    return true;
                }
            }
            return false;
        };
        BeginTextEdit(obj);
        // BeginTextEdit can return without opening anything, so the pending selector is cleared or
        // it would run on the next editor opened.
        if (_textEditObject is null)
        {
            _selectOnOpen = null;
            return false;
        }
        return true;
    }

    /// <summary>The in-canvas text editor (floating or a flow frame) is open — the spell-check and
    /// thesaurus panels in the inspector only ever fix words there, so they move aside until then.</summary>
    public bool IsEditingText => _textEditObject is not null;

    /// <summary>
    /// Raised on opening and on each selection change inside the editor.
    /// </summary>
    public event EventHandler? TextSelectionChanged;

    // ---------- text edit ----------

    /// <summary>Opens the in-canvas editor on the object's text frame. A surfacePoint places the caret
    /// where the object was double-clicked and, with selectWord, selects that word — otherwise the
    /// text is selected whole so typing replaces it.</summary>
    public void BeginTextEdit(SlideObject obj, Point? surfacePoint = null, bool selectWord = false)
    {
        if (TextView is not null)
        {
            return; // a grid cell's editor is open — its own frame, not this object's
        }
        // Pending work is flushed before the open editor is committed and the text is read, so
        // edits already queued are not lost.
        FlushIfPending();
        if (!obj.SupportsText || Project is null || !_nodeMap.TryGetValue(obj, out var node))
        {
            return;
        }
        // Commits any editor that is already open before this one takes its place; only one text
        // edit exists at a time.
        CommitTextEdit();
        // Edits go to the state being worked on, so the base text stays the layout fallback.
        var writeState = WriteStateFor(obj);
        var plain = writeState is null ? null : obj.FindState(writeState)?.Text;
        // With no state text and no base text, an empty 18-point centred, middle-aligned frame is
        // edited.
        var text = plain ?? obj.Text ?? RichText.FromPlain(string.Empty, 18, false, align: TextAlign.Center, verticalAlign: VerticalTextAlign.Middle);
        _textEditObject = obj;
        // Kept so the commit can compare against the text the editor opened with.
        _textEditOriginal = text;
        _textEditState = writeState;
        var slot = FindTextSlot(obj, node);
        // The frame's rendered shrink is remembered while the live shrink starts at 1, so the
        // editor first lays out unscaled.
        _textEditShrink = slot?.Shrink ?? 1;
        _liveShrink = 1;
        _textEditNaturalLines = SlideRenderer.IsSingleTextBlock(text);
        var scale = EditScale();
        var theme = EffectiveTheme;
        var rtl = TextBidi.IsRightToLeft(text.ReadingDirection, CourseDirection.IsRightToLeft(Project));
        var doc = RichTextFlow.ToFlowDocument(text, scale, theme, rtl, naturalLineHeight: _textEditNaturalLines);
        var fg = WpfColors.ToBrush("@text", theme) ?? Brushes.Black;
        var editor = new RichTextBox
        {
            Document = doc,
            AcceptsReturn = true,
            AcceptsTab = false,
            Template = InlineEditorTemplate,
            FocusVisualStyle = null,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            // where the frame's text sits
            Padding = slot?.Inset ?? new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom),
            Foreground = fg,
            CaretBrush = CaretBrushFor(text, theme) ?? fg,
            VerticalContentAlignment = slot?.VerticalAlign ?? (text.VerticalAlign switch
            {
                VerticalTextAlign.Middle => VerticalAlignment.Center,
                VerticalTextAlign.Bottom => VerticalAlignment.Bottom,
                _ => VerticalAlignment.Top,
            }),
        };
        _textEditor = editor;
        // the zoom's selection flashed a page-breadth sliver before the frame sized itself
        doc.PagePadding = new Thickness(0);
        // Reset again on Loaded, since the padding set before the editor is in the tree does not
        // hold on its own.
        _textEditor.Loaded += (_, _) => doc.PagePadding = new Thickness(0);
        _textEditor.PreviewKeyDown += OnTextEditorKeyDown;
        CommandManager.AddPreviewExecutedHandler(_textEditor, OnTextEditorCommand);
        _textEditor.ContextMenu = EditorMenu();
        // Losing focus commits unless the focus moved to the ribbon, an open dialog, or a window
        // marked to keep the edit.
        _textEditor.LostKeyboardFocus += (_, e) =>
        {
            if (!KeepEditingFor(e.NewFocus))
            {
                CommitTextEdit();
            }
        };
        _textEditor.SelectionChanged += (_, _) =>
        {
            TextSelectionChanged?.Invoke(this, EventArgs.Empty);
            UpdateMiniToolbar();
        };
        // a list-start-number edit shifts every item after it while it's typed.
        _textEditor.TextChanged += (_, _) => QueueLineStackingSync();
        _textEditor.SizeChanged += (_, e) =>
        {
            if (e.HeightChanged)
            {
                PositionTextEditor();
            }
        };
        _textEditor.PreviewMouseDown += OnEditorMouseDown;
        _textEditor.PreviewMouseMove += OnEditorMouseMove;
        _textEditor.PreviewMouseUp += OnEditorMouseUp;
        // Area-flow text gets its own frame; all other text is placed on the canvas editor host.
        if (slot is { Flow: not TextFlow.None })
        {
            OpenFlowFrame(_textEditor, slot.Value, rtl);
        }
        else
        {
            _editorHost.Children.Add(_textEditor);
        }
        PositionTextEditor();
        // Spell check and list markers attach on Loaded, once the editor has a visual tree to hook
        // into.
        _textEditor.Loaded += (_, _) => SpellCheckSession.Attach(_textEditor);
        _textEditor.Loaded += (s, _) => ListMarkerAdorner.Attach((RichTextBox)s, theme);
        RichPaste.Attach(_textEditor, rt => RichTextFlow.ToFlowDocument(rt, scale, theme, rtl), scale);
        // The editor owns the frame until it closes, or some text is shown twice.
        if (_elements.TryGetValue(obj, out var hidden) && hidden is not null)
        {
            HideEditedText(hidden);
        }
        _overlay.InvalidateVisual();
        // Registered after the other Loaded handlers, so focus and selection come last; the check
        // covers an editor closed before it loaded.
        _textEditor.Loaded += (_, _) =>
        {
            if (_textEditor is not { } actual)
            {
                return;
            }
            actual.Focus();
            // A pending find selection takes precedence over the click point and select-all; it is
            // cleared before running so it fires only once.
            if (_selectOnOpen is { } select)
            {
                _selectOnOpen = null;
                if (select(actual))
                {
                    return;
                }
            }
            if (surfacePoint is { } at)
            {
                // settle the text layout first or the hit-test reads lines that aren't there
                actual.UpdateLayout();
                // A click that does not hit the text puts the caret at the end of the document.
                var caret = EditorPositionAt(at) ?? actual.Document.ContentEnd;
                var word = selectWord ? WordAt(caret, true) : null;
                if (word is not null)
                {
                    actual.Selection.Select(word.Start, word.End);
                }
                else
                {
                    actual.CaretPosition = caret;
                }
            }
            else
            {
                actual.SelectAll();
                // Text typed on a selected frame replaces the selected content, and the caret then
                // goes to the end of the inserted text.
                if (_typedOnOpen is { } typed)
                {
                    _typedOnOpen = null;
                    actual.Selection.Text = typed;
                    actual.Selection.Select(actual.Selection.End, actual.Selection.End);
                }
            }
        };
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only a plain click on an object already selected alone, unlocked, text-capable, not a table
    /// and with no sub-item selected, opens the editor.
    /// </summary>
    private bool TryBeginTextEditFromClick(Gesture g, Point surfacePoint)
    {
        if (g.Kind != GestureKind.Pending || !g.ClickWasSelected || g.ClickTarget is not { SupportsText: true, Locked: false } target ||
            Selection is not { Count: 1 } selection || !ReferenceEquals(selection.Primary, target) || selection.SubItem is not null || target is TableObject)
        {
            return false;
        }
        // Ctrl or Shift clicks stay selection gestures and do not start editing.
        if (TextView is not null || (Mods & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
        {
            return false;
        }
        BeginTextEdit(target, surfacePoint);
        // True only if the editor actually opened.
        return _textEditObject is not null;
    }

    // typing on a selected text frame starts editing it, as in any office editor
    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        base.OnTextInput(e);
        if (e.Handled || _textEditor is not null || TextView is not null ||
            string.IsNullOrEmpty(e.Text) || e.Text.Any(char.IsControl)) // keys like Enter and Backspace arrive here too — they mustn't open the editor
        {
            return;
        }
        // Blocked during a gesture or crop mode, and for Ctrl/Alt chords, which are shortcuts
        // rather than typing.
        if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) != 0 || _gesture is not null || _cropMode || string.IsNullOrWhiteSpace(e.Text))
        {
            return; // note: spaces and blanks alone don't start editing
        }
        if (Selection is not { Count: 1 } selection || selection.Primary is not { SupportsText: true, Locked: false } target ||
            selection.SubItem is not null || target is TableObject)
        {
            return;
        }
        // Set before BeginTextEdit so the Loaded handler can insert it; cleared if the editor did
        // not open so it is not typed into a later one.
        _typedOnOpen = e.Text;
        BeginTextEdit(target);
        if (_textEditor is null)
        {
            _typedOnOpen = null;
            return;
        }
        e.Handled = true;
    }

    /// <summary>Keeps this window's text editor open while focus moves to one of its other windows
    /// (a table-cell editor, a <see cref="Dialogs.ChartDataWindow"/> workbook) — that work applies to
    /// the object being edited, so closing the editor would commit half the job and lose the rest.</summary>
    public static void SetKeepsTextEdit(DependencyObject d, bool value) => d.SetValue(KeepsTextEditProperty, value);
    [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
    [AttachedPropertyBrowsableForType(typeof(Window))]
    public static bool GetKeepsTextEdit(DependencyObject d) => (bool)d.GetValue(KeepsTextEditProperty);

    /// <summary>
    /// Decides whether a focus move away from the editor leaves it open; any other move commits the
    /// edit.
    /// </summary>
    private bool KeepEditingFor(IInputElement? newFocus)
    {
        if (_textEditHolds > 0)
        {
            return true; // a dialog is open — its focus does not commit
        }
        if (newFocus is not DependencyObject d)
        {
            return false;
        }
        if (IsRibbonElement(d))
        {
            return true; // ribbon, its galleries and menus
        }
        var window = Window.GetWindow(d);
        // The flag only counts on a different window; focus elsewhere in this canvas's own window
        // still commits.
        return window is not null && GetKeepsTextEdit(window) && !ReferenceEquals(window, Window.GetWindow(this));
    }
}
