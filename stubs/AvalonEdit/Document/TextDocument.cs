// Stand-in for AvalonEdit: the document of a text editor.
namespace ICSharpCode.AvalonEdit.Document;

/// <summary>Stand-in: the text an editor shows.</summary>
public sealed class TextDocument
{
    private readonly TextEditor _editor;

    internal TextDocument(TextEditor editor) => _editor = editor;

    public string Text
    {
        get => _editor.Text;
        set => _editor.Text = value;
    }
}
