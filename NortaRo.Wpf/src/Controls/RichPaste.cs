using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Keeps a <see cref="RichTextBox"/>'s paste formatted instead of flat.
///
/// A paste that carries HTML is converted through Core's import and inserted
/// as formatted text. Ctrl+Shift+V reads the clipboard directly: text that
/// looks like Markdown is imported as Markdown; otherwise HTML is used when
/// present, and plain text is imported as Markdown.
/// </summary>
public static class RichPaste
{
    /// <param name="toFlow">The editor's own conversion from the model to a
    /// flow document, so pasted text is built the same way as the editor's
    /// own.</param>
    public static void Attach(RichTextBox box, Func<RichText, FlowDocument> toFlow, double fontScale)
    {
        // Covers the box's ordinary paste. Without HTML it returns without cancelling, so the
        // default paste runs.
        DataObject.AddPastingHandler(box, (_, e) =>
        {
            if (!e.DataObject.GetDataPresent(DataFormats.Html)) return;
            if (e.DataObject.GetData(DataFormats.Html) is not string html || html.Length == 0) return;
            // Cancelling stops the box's own paste, so the text isn't inserted twice.
            e.CancelCommand();
            // Imported sizes are rebased against the caret's size so the paste
            // matches the text around it.
            Insert(box, RichTextImport.FromHtml(html, BaseSize(box, fontScale)), toFlow);
        });

        box.PreviewKeyDown += (_, e) =>
        {
            // The mask only requires Ctrl and Shift, so Ctrl+Shift+Alt+V also matches.
            if (e.Key != Key.V
                || (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != (ModifierKeys.Control | ModifierKeys.Shift)) return;
            // Handled before the clipboard is read, so the key does nothing else even when the
            // clipboard is empty or locked.
            e.Handled = true;
            string? text = null;
            // Another process may hold the clipboard; then nothing is pasted.
            try
            {
                if (Clipboard.ContainsText()) text = Clipboard.GetText();

                // HTML is preferred unless the plain text looks like Markdown.
                if (Clipboard.ContainsData(DataFormats.Html)
                    && Clipboard.GetData(DataFormats.Html) is string html_
                    && (text is null || !RichTextImport.LooksLikeMarkdown(text)))
                {
                    Insert(box, RichTextImport.FromHtml(html_, BaseSize(box, fontScale)), toFlow);
                    return;
                }
            }
            catch (System.Runtime.InteropServices.ExternalException) { return; }

            if (text is { Length: > 0 } t)
                Insert(box, RichTextImport.FromMarkdown(t, BaseSize(box, fontScale)), toFlow);
        };
    }

    /// <summary>
    /// The size the paste's spans are rebased against, in the model's points:
    /// the caret's current size divided by the editor's font scale, clamped to
    /// 8–200. Falls back to 18 when the selection has no single size.
    /// </summary>
    private static double BaseSize(RichTextBox box, double fontScale)
    {
        var caret = box.Selection.GetPropertyValue(TextElement.FontSizeProperty);
        // A selection of mixed sizes doesn't return a double, so it falls back to 18.
        var size = caret is double d && d > 0 ? d : 18.0;
        // A caret at 24 with scale 1.5 gives 16. A scale of 0 or less counts as 1.
        return Math.Clamp(size / (fontScale <= 0 ? 1 : fontScale), 8, 200);
    }

    private static void Insert(RichTextBox box, RichText text, Func<RichText, FlowDocument> toFlow)
    {
        // The converted document is moved into the box through its XAML.
        var flow = toFlow(text);
        using var stream = new MemoryStream();
        new TextRange(flow.ContentStart, flow.ContentEnd).Save(stream, DataFormats.Xaml);
        // Rewound so Load reads the XAML from the start.
        stream.Position = 0;

        // One compound edit, so a single Ctrl+Z reverses the whole paste
        // and not each run of it.
        box.BeginChange();
        try
        {
            // The selection is cleared first, so the paste replaces it.
            if (!box.Selection.IsEmpty) box.Selection.Text = string.Empty;
            // A collapsed range accepts an insert at its position.
            new TextRange(box.Selection.Start, box.Selection.Start).Load(stream, DataFormats.Xaml);
        }
        finally
        {
            box.EndChange();
        }
    }
}
