using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

// MainViewModel's rich-text surface: the active-editor switch, the
// hyperlink wiring, the ribbon paint of selected text, and the selection
// formatting plumbing — ApplyRun / ApplyParagraph with whole-object edits, or
// inline edits when an editor owns the keyboard focus.
public sealed partial class MainViewModel
{
    /// <summary>The canvas's text editor while one owns the keyboard focus; the
    /// view flips it. Formatting then routes inline rather than whole-object.</summary>
    public ITextEditTarget? TextTarget
    {
        get => _textTarget;
        set
        {
            // Unsubscribing before the swap keeps the old editor from still raising the handler
            // after it is replaced.
            if (_textTarget != null) _textTarget.TextSelectionChanged -= OnTextSelectionChanged;
            // This runs before the assignment so it receives both the old and the new target.
            HookHyperlinks(_textTarget, value);
            _textTarget = value;
            if (_textTarget != null) _textTarget.TextSelectionChanged += OnTextSelectionChanged;
        }
    }

    private void OnTextSelectionChanged(object? sender, EventArgs e)
    {
        RaiseTextFormat();
        PaintTextSelection();
        CopyCommand.NotifyCanExecuteChanged();
        CutCommand.NotifyCanExecuteChanged();
    }

    private bool Editing => TextTarget is { IsEditingText: true };

    private IEnumerable<SlideObject> TextObjects =>
        Document?.Selection.Items.Where(o => o.SupportsText) ?? [];

    private TextRun? FirstRun => TextObjects.Select(o => RichTextEditing.FirstRun(RichTextEditing.TextOf(o, Document!.StateFor(o)))).FirstOrDefault(r => r != null);
    private TextParagraph? FirstParagraph => TextObjects.Select(o => RichTextEditing.FirstParagraph(RichTextEditing.TextOf(o, Document!.StateFor(o)))).FirstOrDefault(p => p != null);
    private RichText? FirstText => TextObjects.Select(o => RichTextEditing.TextOf(o, Document!.StateFor(o))).FirstOrDefault(t => t != null);

    /// <summary>The first run of the selected text.</summary>
    public TextRun? FirstRunPublic => FirstRun;

    /// <summary>
    /// Empty runs are skipped, so they never decide a shared value or a check over all runs.
    /// </summary>
    private IEnumerable<TextRun> SelectedRuns() =>
        TextObjects.SelectMany(o => RichTextEditing.Runs(RichTextEditing.TextOf(o, Document!.StateFor(o)))).Where(r => r.Text.Length > 0);

    private bool AllRuns(Func<TextRun, bool> predicate)
    {
        var any = false;
        foreach (var run in SelectedRuns())
        {
            if (!predicate(run)) return false;
            any = true;
        }
        // With no non-empty runs this is false, never true.
        return any;
    }

    /// <summary>The single run value across the selection, or the first
    /// run's when no run has text — default when they are mixed.</summary>
    private T? SharedRunValue<T>(Func<TextRun, T?> value)
    {
        var first = true;
        T? shared = default;
        foreach (var run in SelectedRuns())
        {
            var current = value(run);
            if (first) { shared = current; first = false; }
            else if (!EqualityComparer<T?>.Default.Equals(shared, current)) return default;
        }
        // e.g. runs of 12 and 14 points give default; if no run has text, the first run's value is
        // used, as with an empty box.
        return first ? (FirstRun is { } active ? value(active) : default) : shared;
    }

    public TextParagraph? FirstParagraphPublic => FirstParagraph;

    /// <summary>Apply a run format, inline while editing, else to the whole
    /// selection as a property-style edit.</summary>
    public void ApplyRunPublic(RunFormat f, string description) => ApplyRun(f, description);

    /// <summary>Apply a paragraph change the same way.</summary>
    public void ApplyParagraphPublic(Func<TextParagraph, TextParagraph> f, string description)
        => ApplyParagraph(f, description);

    private void ApplyRun(RunFormat f, string description)
    {
        // Remember the colour for the button's quick-apply.
        if (f.Color is { Length: > 0 }) LastFontColor = f.Color;
        if (f.Highlight is { Length: > 0 }) LastHighlight = f.Highlight;
        // Both colours are remembered before this branch, so inline and whole-object edits update
        // the quick-apply.
        if (Editing)
        {
            TextTarget!.ApplyRunFormat(f);
            return;
        }
        if (Document == null || Document.Selection.IsEmpty)
        {
            StatusText = "Select a text object first";
            return;
        }
        // A null result means nothing in the selection takes text.
        if (RichTextEditing.Format(
            Document.Selection.Items, Document.StateFor,
            t => RichTextEditing.MapRuns(t, r => RichTextEditing.WithRunFormat(r, f)), description)
            is not { } cmd)
        {
            StatusText = "Select a text object first";
            return;
        }
        Document.Execute(cmd);
        // Sealing stops the next edit from merging into this undo step.
        Document.Undo.SealMerge();
    }

    private void ApplyParagraph(Func<TextParagraph, TextParagraph> change, string description)
    {
        if (Editing)
        {
            TextTarget!.ApplyParagraphFormat(change);
            return;
        }
        if (Document == null || Document.Selection.IsEmpty) return;
        if (RichTextEditing.Format(
            Document.Selection.Items, Document.StateFor,
            t => RichTextEditing.MapParagraphs(t, change), description) is not { } cmd) return;
        // Each paragraph change becomes its own undo step, as with run formats.
        Document.Execute(cmd);
        Document.Undo.SealMerge();
    }
}
