// Stand-in for AvalonEdit: the editing surface of the text editor.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing;

/// <summary>Stand-in: a <see cref="RichTextBox"/> holding plain text, one paragraph per line, which
/// colours its runs from a highlighting definition and marks the caret's line.</summary>
public class TextArea : RichTextBox
{
    private readonly TextEditor _editor;
    private bool _colorizing;
    private bool _colorizeQueued;
    private Paragraph? _currentLine;

    internal TextArea(TextEditor editor)
    {
        _editor = editor;
        AcceptsReturn = true;
        AcceptsTab = true;
        BorderThickness = new Thickness(0);
        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Document.PagePadding = new Thickness(0);
        Resources.Add(typeof(Paragraph), new Style(typeof(Paragraph))
        {
            Setters = { new Setter(Block.MarginProperty, new Thickness(0)) },
        });
        Caret = new Caret(this);
        TextChanged += (_, _) => { if (!_colorizing) _editor.OnTextAreaChanged(); };
        SelectionChanged += (_, _) => MarkCurrentLine();
        PreviewKeyDown += OnPreviewKeyDown;
    }

    /// <summary>The margins shown left of the text (line numbers and their separator).</summary>
    public ObservableCollection<UIElement> LeftMargins { get; } = new();

    public TextView TextView { get; } = new();

    public Caret Caret { get; }

    internal string GetPlainText()
    {
        var lines = Document.Blocks.OfType<Paragraph>()
            .Select(p => new TextRange(p.ContentStart, p.ContentEnd).Text);
        return string.Join("\n", lines);
    }

    internal void SetPlainText(string text)
    {
        Document.Blocks.Clear();
        foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            Document.Blocks.Add(new Paragraph(new Run(line)));
    }

    /// <summary>The position <paramref name="offset"/> characters into the plain text.</summary>
    internal TextPointer PositionAt(int offset)
    {
        foreach (var p in Document.Blocks.OfType<Paragraph>())
        {
            var len = new TextRange(p.ContentStart, p.ContentEnd).Text.Length;
            if (offset <= len) return PositionInLine(p, offset);
            offset -= len + 1;
        }
        return Document.ContentEnd;
    }

    private static TextPointer PositionInLine(Paragraph p, int offset)
    {
        var pos = p.ContentStart;
        while (pos is not null && pos.CompareTo(p.ContentEnd) < 0)
        {
            if (pos.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
            {
                var run = pos.GetTextRunLength(LogicalDirection.Forward);
                if (offset <= run) return pos.GetPositionAtOffset(offset) ?? pos;
                offset -= run;
                pos = pos.GetPositionAtOffset(run);
            }
            else pos = pos.GetNextContextPosition(LogicalDirection.Forward);
        }
        return p.ContentEnd;
    }

    internal void ScheduleColorize(IHighlightingDefinition? definition)
    {
        if (_colorizeQueued) return;
        _colorizeQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            _colorizeQueued = false;
            Colorize(_editor.SyntaxHighlighting);
        });
    }

    /// <summary>Rebuilds each line's runs in the colours the definition gives its spans.</summary>
    internal void Colorize(IHighlightingDefinition? definition)
    {
        _colorizing = true;
        try
        {
            var all = new TextRange(Document.ContentStart, Document.ContentEnd);
            all.ApplyPropertyValue(TextElement.ForegroundProperty, Foreground);
            if (definition is null) return;
            var text = GetPlainText();
            foreach (var (start, length, brush) in definition.GetSpans(text))
            {
                var range = new TextRange(PositionAt(start), PositionAt(start + length));
                range.ApplyPropertyValue(TextElement.ForegroundProperty, brush.GetBrush(null));
            }
        }
        finally { _colorizing = false; }
    }

    private void MarkCurrentLine()
    {
        if (!_editor.Options.HighlightCurrentLine) return;
        var line = CaretPosition.Paragraph;
        if (ReferenceEquals(line, _currentLine)) return;
        _colorizing = true;
        try
        {
            if (_currentLine is not null) _currentLine.Background = null;
            _currentLine = line;
            if (line is not null) line.Background = TextView.CurrentLineBackground;
        }
        finally { _colorizing = false; }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Tab || !_editor.Options.ConvertTabsToSpaces || Keyboard.Modifiers != ModifierKeys.None) return;
        // This always inserts IndentationSize spaces over the selection; AvalonEdit pads only to
        // the next indentation column and indents every line of a multi-line selection.
        Selection.Text = new string(' ', Math.Max(1, _editor.Options.IndentationSize));
        CaretPosition = Selection.End;
        e.Handled = true;
    }
}

/// <summary>Stand-in: the caret of a text area, placed by character offset.</summary>
public sealed class Caret
{
    private readonly TextArea _area;

    internal Caret(TextArea area) => _area = area;

    public int Offset
    {
        // A line break counts as one character here; AvalonEdit counts the document's own line
        // breaks, so a "\r\n" counts two.
        get => new TextRange(_area.Document.ContentStart, _area.CaretPosition).Text.Replace("\r\n", "\n").Length;
        set => _area.CaretPosition = _area.PositionAt(value);
    }
}
