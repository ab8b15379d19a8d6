// Stand-in for AvalonEdit: only the members NortaRo.App's HTML code window uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit;

/// <summary>Stand-in: a code editor over a <see cref="TextArea"/> (a rich text box) with a line-number
/// margin; it colours the text with its <see cref="SyntaxHighlighting"/>.</summary>
public class TextEditor : ContentControl
{
    public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register(
        nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor),
        new PropertyMetadata(false, (d, _) => ((TextEditor)d).UpdateMargins()));

    private readonly DockPanel _panel = new();
    private readonly ScrollViewer _scroll;
    private readonly LineNumberMargin _lineNumbers = new();
    private readonly Border _separator = new() { Width = 1, Background = Brushes.Gray, Margin = new Thickness(2, 0, 2, 0) };
    private IHighlightingDefinition? _highlighting;
    private bool _wordWrap;
    private string _text = "";

    public TextEditor()
    {
        TextArea = new TextArea(this);
        _panel.Children.Add(TextArea);
        _scroll = new ScrollViewer
        {
            Content = _panel,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        Content = _scroll;
        TextArea.LeftMargins.CollectionChanged += (_, _) => LayoutMargins();
        WordWrap = false;
        Document = new TextDocument(this);
    }

    /// <summary>The editing surface.</summary>
    public TextArea TextArea { get; }

    /// <summary>The document whose text the editor shows.</summary>
    public TextDocument Document { get; }

    public TextEditorOptions Options { get; } = new();

    /// <summary>Raised when the text changes (not on colouring).</summary>
    public event EventHandler? TextChanged;

    public bool ShowLineNumbers
    {
        get => (bool)GetValue(ShowLineNumbersProperty);
        set => SetValue(ShowLineNumbersProperty, value);
    }

    /// <summary>The plain text, lines separated by new lines.</summary>
    public string Text
    {
        get => _text;
        set
        {
            value ??= "";
            if (value == _text) return;
            TextArea.SetPlainText(value);
            OnTextAreaChanged();
        }
    }

    /// <summary>Wraps long lines at the view's width when true.</summary>
    public bool WordWrap
    {
        get => _wordWrap;
        set
        {
            _wordWrap = value;
            _scroll.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            TextArea.Document.PageWidth = value ? double.NaN : 100000;
        }
    }

    /// <summary>The colouring applied to the text; null shows it uncoloured.</summary>
    public IHighlightingDefinition? SyntaxHighlighting
    {
        get => _highlighting;
        set { _highlighting = value; TextArea.Colorize(value); }
    }

    internal void OnTextAreaChanged()
    {
        var text = TextArea.GetPlainText();
        if (text == _text) return;
        _text = text;
        _lineNumbers.Update(text);
        TextArea.ScheduleColorize(_highlighting);
        TextChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateMargins()
    {
        TextArea.LeftMargins.Remove(_lineNumbers);
        TextArea.LeftMargins.Remove(_separator);
        if (!ShowLineNumbers) return;
        TextArea.LeftMargins.Insert(0, _lineNumbers);
        TextArea.LeftMargins.Insert(1, _separator);
        _lineNumbers.Update(_text);
    }

    private void LayoutMargins()
    {
        _panel.Children.Clear();
        foreach (var m in TextArea.LeftMargins)
        {
            DockPanel.SetDock(m, Dock.Left);
            _panel.Children.Add(m);
        }
        _panel.Children.Add(TextArea);
    }
}

/// <summary>Stand-in: the editing options the App sets.</summary>
public class TextEditorOptions
{
    public bool ConvertTabsToSpaces { get; set; }
    public int IndentationSize { get; set; } = 4;
    public bool EnableHyperlinks { get; set; } = true;
    public bool HighlightCurrentLine { get; set; }
}
