// Stand-in for AvalonEdit: the model of an XSHD highlighting file.
namespace ICSharpCode.AvalonEdit.Highlighting.Xshd;

/// <summary>Stand-in: an XSHD file's definition and its elements in file order.</summary>
public sealed class XshdSyntaxDefinition
{
    public string Name { get; set; } = "";
    public List<XshdElement> Elements { get; } = new();
}

/// <summary>Stand-in: one element of an XSHD file.</summary>
public abstract class XshdElement
{
}

/// <summary>Stand-in: a named colour.</summary>
public sealed class XshdColor : XshdElement
{
    public string Name { get; set; } = "";
    public HighlightingBrush? Foreground { get; set; }
}

/// <summary>Stand-in: a pattern coloured with a named colour (rules, spans and keyword lists).</summary>
public sealed class XshdRule : XshdElement
{
    public string? ColorName { get; set; }
    public string Regex { get; set; } = "";
}

/// <summary>Stand-in: another definition whose rules this one uses too.</summary>
public sealed class XshdImport : XshdElement
{
    public string DefinitionName { get; set; } = "";
}
