using System;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Editing;
using System.Text.RegularExpressions;

namespace NortaRo.Wpf.Controls;

/// <summary>The editor host's text-editing surface, used by the ribbon's
/// text commands.</summary>
public interface ITextEditTarget
{
    /// <summary>True while a text box is being edited; text commands only apply then.</summary>
    bool IsEditingText { get; }

    /// <summary>Applies <paramref name="format"/> to the selected characters.</summary>
    void ApplyRunFormat(RunFormat format);

    /// <summary>Applies <paramref name="change"/> to every paragraph the selection
    /// passes through.</summary>
    void ApplyParagraphFormat(Func<TextParagraph, TextParagraph> change);

    /// <summary>The selection's own formatting.</summary>
    TextSelectionFormat SelectionFormat { get; }

    /// <summary>Raised whenever the selection's own formatting changes.</summary>
    event EventHandler TextSelectionChanged;

    /// <summary>The selection's run, or null when there is none.</summary>
    TextRun SelectionRun => null;

    /// <summary>The selection's own character text.</summary>
    string SelectedText => string.Empty;

    /// <summary>The selection's hyperlink state and text.</summary>
    HyperlinkSelection HyperlinkSelection { get; }

    /// <summary>Applies <paramref name="spec"/> with <paramref name="displayText"/>
    /// to the current selection.</summary>
    void ApplyHyperlink(HyperlinkSpec spec, string displayText);

    /// <summary>Raised when a hyperlink is requested for the current text.</summary>
    event EventHandler HyperlinkRequested;

    /// <summary>Keeps text-edit mode open until the returned handle is disposed.</summary>
    IDisposable HoldTextEdit();

    /// <summary>True when the selection is a non-empty range, not a bare caret.</summary>
    bool HasSelectedText { get; }

    /// <summary>Commits any pending typed text right now.</summary>
    void CommitTextEdit();

    /// <summary>Selects the given occurrence of <paramref name="pattern"/> in
    /// <paramref name="obj"/>'s text; returns whether it was found.</summary>
    bool SelectTextMatch(SlideObject obj, Regex pattern, int occurrence) => false;

    /// <summary>Inserts <paramref name="text"/> at the caret. Returns false when
    /// nothing could be inserted.</summary>
    bool InsertText(string text) => false;

    /// <summary>Removes the selected text; returns false when nothing was removed.</summary>
    bool DeleteSelectedText() => false;
}
