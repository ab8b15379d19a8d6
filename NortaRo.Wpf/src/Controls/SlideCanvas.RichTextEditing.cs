/*
 * Drives the in-place RichTextBox editor that edits a slide object's text. Key presses and editing
 * commands are routed to list, tab, baseline, reorder and commit handlers, and character and
 * paragraph formatting are applied straight to the live flow document. Each Paragraph keeps its
 * look as a TextParagraph in its Tag, which ApplyParagraphFormat rebuilds and RichTextFlow
 * re-applies, converting between model sizes and screen sizes with EditScale. A single remembered
 * paragraph change, such as a list marker dropped by Backspace, lets Ctrl+Z restore it before
 * native undo is used. CommitTextEdit closes the editor through CloseTextEditor and then writes
 * any change back as one undo command, with a flag that turns away re-entrant commits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    // ---- inline text editing ----

    /// <summary>Undoes the newest remembered paragraph-formatting change when it
    /// belongs to <paramref name="ed"/> and its paragraph is still in the document.</summary>
    private bool UndoParagraphChange(RichTextBox ed)
    {
        // With nothing remembered this returns false, so the Ctrl+Z key handler falls through to
        // the editor's native Undo.
        if (_paragraphUndo is not { } undo) return false;
        var (owner, para, look, used, text) = undo;
        // Only the editor that recorded the change may undo it, and only while its paragraph is
        // still attached to the document. When either check fails, the record is kept.
        if (!ReferenceEquals(owner, ed) || para.Parent is null) return false;
        // The record is cleared before acting, so a second Ctrl+Z goes to native undo instead of
        // repeating this step.
        ForgetParagraphChange();
        double scale = EditScale();
        if (used && ed.CanUndo) ed.Undo(); // the suppressed typing-undo batch
        // The saved look is restored without its runs, or a default TextParagraph when the
        // paragraph had no Tag. Alignment is then taken from the live paragraph, not from the
        // saved look.
        var lookBack = (look ?? new TextParagraph()).WithRuns([]);
        lookBack.Align = RichTextFlow.FromWpfAlignment(para.TextAlignment, para.FlowDirection == FlowDirection.RightToLeft);
        para.Tag = lookBack;
        // The look gets a single run sized in model units. For example, a paragraph FontSize of 48
        // at scale 2 passes 24, which ApplyParagraphLook scales back up.
        RichTextFlow.ApplyParagraphLook(para, lookBack.WithRuns([new TextRun { FontSize = para.FontSize / scale }]), scale);
        if (text is not null)
        {
            // Retype the removed text where the caret sits in this paragraph,
            // else at the paragraph's end.
            var start = para.ContentEnd.GetInsertionPosition(LogicalDirection.Backward);
            // The caret position is used only when it lies inside this paragraph; otherwise the
            // text goes at the last insertion position before the paragraph's end.
            var at = ed.Selection.Start.Paragraph == para ? ed.Selection.Start : start;
            ed.Selection.Select(at, at);
            ed.Selection.Text = text;
            // Collapses the selection to its end, so the caret lands after the re-inserted text
            // instead of selecting it.
            ed.Selection.Select(ed.Selection.End, ed.Selection.End);
        }
        // Lets listeners re-read the format at the selection after the change.
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    private void OnTextEditorCommand(object sender, ExecutedRoutedEventArgs e)
    {
        // Ignores commands from any element other than the currently open editor.
        if (!ReferenceEquals(sender, _textEditor) || _textEditor is not { } ed) return;
        if (ReferenceEquals(e.Command, EditingCommands.IncreaseFontSize) || ReferenceEquals(e.Command, EditingCommands.DecreaseFontSize))
        {
            ApplyRunFormat(new() { FontSizeDelta = ReferenceEquals(e.Command, EditingCommands.IncreaseFontSize) ? 1 : -1 });
            e.Handled = true;
        }
        else if (ReferenceEquals(e.Command, EditingCommands.ToggleBullets) || ReferenceEquals(e.Command, EditingCommands.ToggleNumbering))
        {
            bool number = ReferenceEquals(e.Command, EditingCommands.ToggleNumbering);
            var paras = SelectedEditorParagraphs(ed).ToList();
            // All-on toggles off, so a mixed selection settles uniformly.
            bool on = paras.Count > 0 && paras.All(p => p.Tag is TextParagraph tp && tp.List != ListStyle.None && IsNumberedList(tp.List) == number);
            // Examples: all bullets plus ToggleBullets gives None; one bullet and one plain
            // paragraph gives Bullet for both; all numbered plus ToggleBullets gives Bullet,
            // because the numbered check fails.
            ApplyParagraphFormat(p => { p.List = on ? ListStyle.None : number ? ListStyle.Number : ListStyle.Bullet; return p; });
            e.Handled = true;
        }
    }

    /// <summary>Every paragraph the selection touches, document order — a
    /// collapsed caret covers its own paragraph.</summary>
    private static IEnumerable<Paragraph> SelectedEditorParagraphs(RichTextBox ed)
    {
        // Only top-level Paragraph blocks are visited. If the start paragraph is not one of them,
        // nothing is yielded; if the end is not, every paragraph from the start onward is yielded.
        var start = ed.Selection.Start.Paragraph;
        var end = ed.Selection.End.Paragraph;
        bool inRange = false;
        foreach (var p in ed.Document.Blocks.OfType<Paragraph>())
        {
            if (ReferenceEquals(p, start)) inRange = true;
            if (inRange) yield return p;
            if (ReferenceEquals(p, end)) break;
        }
    }

    private void OnTextEditorKeyDown(object sender, KeyEventArgs e)
    {
        // Cell-editor and flow keys get the first pick; each handler returns at once once a key is
        // consumed.
        if (TryCellEditorKey(e)) return;
        if (TryFlowKey(e)) return;
        if (IsHyperlinkKey(e))
        {
            e.Handled = true;
            RequestHyperlink();
            return;
        }
        // Tab on a list item's first position demotes/promotes by a level.
        if (e.Key == Key.Tab && (Mods & ~ModifierKeys.Shift) == ModifierKeys.None && _textEditor is { } lt && ListTab(lt, (Mods & ModifierKeys.Shift) != 0))
        {
            // The level is clamped to 0–8, so Tab at level 8 or Shift+Tab at level 0 leaves the
            // level unchanged.
            ApplyParagraphFormat(p => { p.ListLevel = Math.Clamp(p.ListLevel + ((Mods & ModifierKeys.Shift) != 0 ? -1 : 1), 0, 8); return p; });
            e.Handled = true;
            return;
        }
        // A plain Tab outside a list position inserts a literal tab character, and the caret is
        // collapsed after it.
        if (e.Key == Key.Tab && Mods == ModifierKeys.None && _textEditor is { } tab)
        {
            tab.Selection.Text = "\t";
            tab.Selection.Select(tab.Selection.End, tab.Selection.End);
            e.Handled = true;
            return;
        }
        // Ctrl+= toggles subscript and Ctrl+Shift+= toggles superscript; any Alt combination is
        // excluded.
        if (e.Key == Key.OemPlus && (Mods & (ModifierKeys.Control | ModifierKeys.Alt)) == ModifierKeys.Control && _textEditor is { } bline)
        {
            bool sup = (Mods & ModifierKeys.Shift) != 0;
            // When the selection already wears the requested baseline, the change goes back to
            // Normal. A mixed selection does not yield a single BaselineAlignment, so it gets the
            // requested baseline.
            bool isSup = (bline.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty) is BaselineAlignment ba && ba == (sup ? BaselineAlignment.Superscript : BaselineAlignment.Subscript));
            ApplyRunFormat(new() { Baseline = isSup ? TextBaseline.Normal : sup ? TextBaseline.Superscript : TextBaseline.Subscript });
            e.Handled = true;
            return;
        }
        // Backspace at a list item's start drops its marker; Ctrl+Z brings it back.
        if (e.Key == Key.Back && Mods == ModifierKeys.None && _textEditor is { } toFirst && AtListItemStart(toFirst))
        {
            var para = toFirst.Selection.Start.Paragraph;
            // The old look is captured before ApplyParagraphFormat replaces the Tag, so Ctrl+Z can
            // bring the marker back.
            var look = para.Tag as TextParagraph;
            ApplyParagraphFormat(p => { p.List = ListStyle.None; return p; });
            // Recorded with no native undo batch used and no removed text.
            RememberParagraphChange(toFirst, para, look, false, null);
            e.Handled = true;
            return;
        }
        // Ctrl+Z right after a paragraph change undoes that change; every other
        // step falls through to the native Undo.
        if (e.Key == Key.Z && Mods == ModifierKeys.Control && _textEditor is { } pz && UndoParagraphChange(pz))
        {
            e.Handled = true;
            return;
        }
        // Alt+Shift+Up/Down — PowerPoint's outline reorder of the selected paragraphs.
        if (RealKey(e) is Key.Up or Key.Down && Mods == (ModifierKeys.Alt | ModifierKeys.Shift) && _textEditor is { } po)
        {
            MoveParagraphs(po, RealKey(e) == Key.Up);
            e.Handled = true;
            return;
        }
        // Alt+Shift+Left/Right — promote/demote the list level.
        if (RealKey(e) is Key.Left or Key.Right && Mods == (ModifierKeys.Alt | ModifierKeys.Shift) && _textEditor is not null)
        {
            // Right demotes and Left promotes, with the same 0–8 clamp as Tab.
            int step = RealKey(e) == Key.Right ? 1 : -1;
            ApplyParagraphFormat(p => { p.ListLevel = Math.Clamp(p.ListLevel + step, 0, 8); return p; });
            e.Handled = true;
            return;
        }
        // Space after a typed list marker turns the paragraph into a list item.
        if (e.Key == Key.Space && Mods == ModifierKeys.None && _textEditor is { } al && TryAutoList(al))
        {
            e.Handled = true;
            return;
        }
        // Escape commits the edit rather than discarding it, then returns keyboard focus to the
        // canvas.
        if (e.Key == Key.Escape)
        {
            CommitTextEdit();
            e.Handled = true;
            Focus();
        }
        else if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            CommitTextEdit();
            e.Handled = true;
            Focus();
        }
    }

    /// <summary>Textual model compare through the serialized form.</summary>
    private static bool SameText(RichText a, RichText b) => ProjectSerializer.SerializeFragment(a) == ProjectSerializer.SerializeFragment(b);

    /// <summary>Commits the in-place editor's text back — one undo step, nothing the
    /// user didn't change. Safe to call when no editor is open.</summary>
    public void CommitTextEdit()
    {
        // A call made while a commit is in progress returns here.
        if (_committing || _textEditor is null || _textEditObject is not { } obj || _textEditOriginal is null || Project is null) return;
        // Table cell edits commit through their own path.
        if (_cellEdit is not null) { CommitCellEdit(); return; }
        _committing = true;
        try
        {
            double scale = EditScale();
            var fresh = RichTextFlow.FromFlowDocument(_textEditor.Document, _textEditOriginal, scale, EffectiveTheme);
            // Besides any textual difference, an object with no text that is not editing a state
            // counts as changed whenever the editor holds any text, even if it equals the
            // original.
            bool changed = !SameText(fresh, _textEditOriginal)
                || (obj.Text is null && _textEditState is null && fresh.PlainText.Length > 0);
            var state = _textEditState;
            // The editor is closed even when nothing changed, so an unchanged edit leaves no undo
            // entry.
            CloseTextEditor();
            if (!changed || Undo is null) return;
            // Write to the state's own text (not obj.Text) when editing a state
            // override; a state that can't be found falls back to the object's text.
            if (state is not null && obj.FindState(state) is { } st)
                Undo.Execute(new SetPropertyCommand<RichText>(st, nameof(SlideObject.Text), () => st.Text, v => st.Text = v!, fresh, $"Edit Text ({state} state)"));
            else Undo.Execute(ModelCommands.SetText(obj, fresh));
            Undo.SealMerge();
        }
        finally { _committing = false; }
    }

    private void CloseTextEditor()
    {
        // A pending paragraph undo refers to this editor, so it is dropped with it.
        ForgetParagraphChange();
        // The edited object is kept so it can be marked dirty after the fields below are cleared.
        var obj = _textEditObject;
        if (_textEditor is not null)
        {
            _textEditor.PreviewKeyDown -= OnTextEditorKeyDown;
            // Releases a held mouse capture, so input is not left bound to a removed editor.
            if (_textEditor.IsMouseCaptured) _textEditor.ReleaseMouseCapture();
            if (_editorFrame is not null) CloseFlowFrame();
            else _editorHost.Children.Remove(_textEditor);
        }
        _textEditor = null;
        _textEditObject = null;
        _cellEdit = null;
        HideMiniToolbar();
        _textEditOriginal = null;
        // Both shrink factors reset to 1 for the next editor.
        _textEditShrink = 1;
        _liveShrink = 1;
        _editorDrag = null;
        _overlay.InvalidateVisual();
        // Re-render the object the editor covered.
        if (obj is not null) MarkDirty(obj);
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    // ---- rich-text formatting ----

    /// <summary>The range format commands act on: the live selection, or the word
    /// around the caret (the caret itself between non-letters).</summary>
    private TextRange? EditRange()
    {
        if (_textEditor is null) return null;
        var sel = _textEditor.Selection;
        if (!sel.IsEmpty) return sel;
        // Example: with the caret in "hel|lo", the range is "hello". With the caret between two
        // spaces, it is the empty caret range.
        return WordAt(sel.Start) ?? new TextRange(sel.Start, sel.End);
    }

    /// <summary>The letter-or-digit word under <paramref name="p"/>, with its
    /// trailing spaces when <paramref name="trailingSpace"/> is set. Null if the
    /// caret sits between non-letters.</summary>
    private static TextRange? WordAt(TextPointer p, bool trailingSpace = false)
    {
        string before = p.GetTextInRun(LogicalDirection.Backward), after = p.GetTextInRun(LogicalDirection.Forward);
        // Counts letters and digits on each side of the caret within the current run only, so a
        // word split across differently formatted runs stops at the run boundary. Example:
        // "bar|baz" gives ls 3 and le 3.
        int ls = before.Reverse().TakeWhile(char.IsLetterOrDigit).Count(), le = after.TakeWhile(char.IsLetterOrDigit).Count();
        // Trailing spaces are added only when a word was found.
        if (trailingSpace && (ls + le) > 0) le += after.Skip(le).TakeWhile(ch => ch == ' ').Count();
        // Offsets count symbols, which within one run equal characters. A null position falls back
        // to p.
        return ls + le == 0 ? null : new TextRange(p.GetPositionAtOffset(-ls) ?? p, p.GetPositionAtOffset(le) ?? p);
    }

    /// <summary>Applies a character formatting change to the edit range.</summary>
    public void ApplyRunFormat(RunFormat f)
    {
        if (_textEditor is null || EditRange() is not { } range || Project is null) return;
        double scale = EditScale();
        var theme = EffectiveTheme;
        // Clear resets first, so any other fields set in the same RunFormat apply on top of the
        // reset.
        if (f.Clear)
        {
            range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
            range.ApplyPropertyValue(Inline.TextDecorationsProperty, new TextDecorationCollection());
            range.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline);
            range.ApplyPropertyValue(TextElement.ForegroundProperty, WpfColors.ToBrush("@text", theme) ?? Brushes.Black);
            range.ApplyPropertyValue(TextElement.BackgroundProperty, null);
        }
        if (f.Bold is bool bold) range.ApplyPropertyValue(TextElement.FontWeightProperty, bold ? FontWeights.Bold : FontWeights.Normal);
        if (f.Italic is bool italic) range.ApplyPropertyValue(TextElement.FontStyleProperty, italic ? FontStyles.Italic : FontStyles.Normal);
        if (f.Underline is not null || f.Strikethrough is not null)
        {
            // An unset decoration keeps what the range already wears.
            var current = range.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            // Example: Underline true, Strikethrough unset, and the range already struck gives
            // both decorations.
            bool underline = f.Underline ?? (current?.Any(d => d.Location == TextDecorationLocation.Underline) ?? false);
            bool strike = f.Strikethrough ?? (current?.Any(d => d.Location == TextDecorationLocation.Strikethrough) ?? false);
            var decorations = new TextDecorationCollection();
            if (underline) foreach (var d in TextDecorations.Underline) decorations.Add(d);
            if (strike) foreach (var d in TextDecorations.Strikethrough) decorations.Add(d);
            range.ApplyPropertyValue(Inline.TextDecorationsProperty, decorations);
        }
        if (f.Baseline is { } baseline)
            range.ApplyPropertyValue(Inline.BaselineAlignmentProperty, baseline switch
            {
                TextBaseline.Superscript => BaselineAlignment.Superscript,
                TextBaseline.Subscript => BaselineAlignment.Subscript,
                _ => BaselineAlignment.Baseline,
            });
        if (f.FontFamily is { } family)
            range.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily(family.Length == 0 ? theme.BodyFont : family));
        if (f.FontSize is double size)
            range.ApplyPropertyValue(TextElement.FontSizeProperty, Math.Clamp(size, 4, 400) * scale);
        else if (f.FontSizeDelta is not null || f.FontSizeStep is not null)
        {
            // Each run steps from its own size, so mixed sizes keep their spread.
            var spans = new List<(TextPointer Start, TextPointer End, double Size)>();
            // An empty range is one caret span, sized from the value at the caret.
            if (range.IsEmpty)
            {
                if (range.GetPropertyValue(TextElement.FontSizeProperty) is double at) spans.Add((range.Start, range.End, at));
            }
            else
            {
                for (var run = FirstRunFrom(range.Start); run is not null; run = NextRun(run))
                {
                    // Runs are clipped to the range, and the walk stops at the first run starting
                    // at or after the range end.
                    if (run.ContentStart.CompareTo(range.End) >= 0) break;
                    var runStart = run.ContentStart.CompareTo(range.Start) < 0 ? range.Start : run.ContentStart;
                    var runEnd = run.ContentEnd.CompareTo(range.End) > 0 ? range.End : run.ContentEnd;
                    if (runStart.CompareTo(runEnd) < 0) spans.Add((runStart, runEnd, run.FontSize));
                }
            }
            foreach (var (spanStart, spanEnd, old) in spans)
                new TextRange(spanStart, spanEnd).ApplyPropertyValue(TextElement.FontSizeProperty, f.NewSize(old / scale) * scale);
        }
        if (f.Color is { } color)
            range.ApplyPropertyValue(TextElement.ForegroundProperty, WpfColors.ToBrush(color.Length == 0 ? "@text" : color, theme) ?? Brushes.Black);
        if (f.Highlight is { } highlight)
            range.ApplyPropertyValue(TextElement.BackgroundProperty, highlight.Length == 0 ? null : WpfColors.ToBrush(highlight, theme));
        if (f.Language is { } language)
            range.ApplyPropertyValue(FrameworkElement.LanguageProperty, RichTextFlow.ToXmlLanguage(language) ?? RichTextFlow.CourseLanguage);
        // Case is a text transform applied to the whole range text, and only when the range is
        // non-empty.
        if (f.Case is { } recase && !range.IsEmpty) range.Text = recase(range.Text);
        // Returns focus to the editor, for example after a toolbar click.
        _textEditor.Focus();
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The Run holding <paramref name="p"/>, hyperlinked or not.</summary>
    private static Run? FirstRunFrom(TextPointer p)
    {
        // Walks forward context positions until one lies inside a Run, so a pointer at a Hyperlink
        // or paragraph boundary finds the next inner run.
        for (var pos = p; pos is not null; pos = pos.GetNextContextPosition(LogicalDirection.Forward))
            if (pos.Parent is Run r) return r;
        return null;
    }

    /// <summary>The next Run in reading order, hyperlinked or not.</summary>
    private static Run? NextRun(Run run)
    {
        // Starting at ElementEnd and skipping the same run keeps the walk from returning the run
        // it was given.
        for (var pos = run.ElementEnd; pos is not null; pos = pos.GetNextContextPosition(LogicalDirection.Forward))
            if (pos.Parent is Run r && r != run) return r;
        return null;
    }

    /// <summary>Applies a per-paragraph formatting change — a Word verb. Rebuilds
    /// each in-selection paragraph's Tag <see cref="TextParagraph"/> from its
    /// Tag and live alignment.</summary>
    public void ApplyParagraphFormat(Func<TextParagraph, TextParagraph> change)
    {
        if (_textEditor is null) return;
        double scale = EditScale();
        var sel = _textEditor.Selection;
        var startPara = sel.Start.Paragraph;
        var endPara = sel.End.Paragraph;
        bool inRange = false;
        // Iterates a snapshot of the top-level blocks, using the same start-to-end paragraph range
        // as SelectedEditorParagraphs.
        foreach (var block in _textEditor.Document.Blocks.ToList())
        {
            if (block is not Paragraph para) continue;
            if (ReferenceEquals(para, startPara)) inRange = true;
            if (inRange)
            {
                // The change receives a run-less copy built from the Tag. The paragraph's live
                // alignment overrides whatever alignment the Tag held.
                var baseFormat = (para.Tag as TextParagraph ?? new TextParagraph()).WithRuns([]);
                baseFormat.Align = RichTextFlow.FromWpfAlignment(para.TextAlignment, para.FlowDirection == FlowDirection.RightToLeft);
                var p = change(baseFormat);
                para.Tag = p;
                // The look is applied with a single run at the paragraph's model-unit size, as in
                // UndoParagraphChange.
                RichTextFlow.ApplyParagraphLook(para, p.WithRuns([new TextRun { FontSize = para.FontSize / scale }]), scale);
            }
            if (ReferenceEquals(para, endPara)) break;
        }
        // Line stacking is synced once, after every paragraph in the range has been updated.
        SyncLineStacking();
        _textEditor.Focus();
        TextSelectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
