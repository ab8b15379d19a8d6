// Stand-in for AvalonEdit: syntax highlighting definitions, loaded from XSHD files.
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace ICSharpCode.AvalonEdit.Highlighting;

/// <summary>Stand-in: a named set of coloured patterns.</summary>
public interface IHighlightingDefinition
{
    string Name { get; }

    /// <summary>The coloured spans of <paramref name="text"/> (start, length, foreground).</summary>
    IEnumerable<(int Start, int Length, HighlightingBrush Brush)> GetSpans(string text);
}

/// <summary>Stand-in: finds the definitions that one definition imports.</summary>
public interface IHighlightingDefinitionReferenceResolver
{
    IHighlightingDefinition? GetDefinition(string name);
}

/// <summary>Stand-in: the foreground of a highlighted span.</summary>
public abstract class HighlightingBrush
{
    public abstract Brush GetBrush(object? context);
    public virtual Color? GetColor(object? context) => (GetBrush(context) as SolidColorBrush)?.Color;
}

/// <summary>Stand-in: a solid colour foreground.</summary>
public sealed class SimpleHighlightingBrush : HighlightingBrush
{
    private readonly SolidColorBrush _brush;

    public SimpleHighlightingBrush(Color color)
    {
        _brush = new SolidColorBrush(color);
        _brush.Freeze();
    }

    public override Brush GetBrush(object? context) => _brush;
    public override Color? GetColor(object? context) => _brush.Color;
}

/// <summary>Stand-in: raised when an XSHD file cannot be turned into a definition.</summary>
public class HighlightingDefinitionInvalidException : Exception
{
    public HighlightingDefinitionInvalidException(string message) : base(message) { }
}

/// <summary>Stand-in: the bundled definitions, loaded from the embedded XSHD files by name.</summary>
public sealed class HighlightingManager : IHighlightingDefinitionReferenceResolver
{
    /// <summary>
    /// Only HTML is known to this stub. AvalonEdit bundles many more definitions, such as C# and
    /// XML, so any other name gives null here.
    /// </summary>
    private static readonly Dictionary<string, string> s_files = new(StringComparer.OrdinalIgnoreCase)
    {
        ["HTML"] = "HTML-Mode.xshd",
    };

    private readonly Dictionary<string, IHighlightingDefinition?> _loaded = new(StringComparer.OrdinalIgnoreCase);

    public static HighlightingManager Instance { get; } = new();

    /// <summary>The bundled definition of that name, or null when there is none.</summary>
    public IHighlightingDefinition? GetDefinition(string name)
    {
        lock (_loaded)
        {
            if (_loaded.TryGetValue(name, out var known)) return known;
            IHighlightingDefinition? d = null;
            if (s_files.TryGetValue(name, out var file))
            {
                using var stream = typeof(HighlightingManager).Assembly.GetManifestResourceStream(
                    "ICSharpCode.AvalonEdit.Highlighting.Resources." + file);
                if (stream is not null)
                {
                    using var reader = new XmlTextReader(stream);
                    d = HighlightingLoader.Load(HighlightingLoader.LoadXshd(reader), this);
                }
            }
            return _loaded[name] = d;
        }
    }
}

/// <summary>Stand-in: reads XSHD files and builds definitions from them.</summary>
public static class HighlightingLoader
{
    /// <summary>Reads the XSHD model: its colours, rules, spans, keyword lists and imports.</summary>
    public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
    {
        var doc = System.Xml.Linq.XDocument.Load(reader);
        var root = doc.Root ?? throw new HighlightingDefinitionInvalidException("Empty definition.");
        var def = new XshdSyntaxDefinition { Name = (string?)root.Attribute("name") ?? "" };
        foreach (var e in root.Descendants())
        {
            string? Attr(string n) => (string?)e.Attribute(n);
            switch (e.Name.LocalName)
            {
                case "Color":
                    def.Elements.Add(new XshdColor
                    {
                        Name = Attr("name") ?? "",
                        Foreground = Attr("foreground") is { } fg
                            ? new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(fg)) : null,
                    });
                    break;
                case "Rule":
                    def.Elements.Add(new XshdRule { ColorName = Attr("color"), Regex = e.Value.Trim() });
                    break;
                case "Span":
                    // A span becomes one flat regex that ends at its first end match. AvalonEdit
                    // instead keeps a span open as a state and colours the text inside it with the
                    // span's own rule set.
                    def.Elements.Add(new XshdRule
                    {
                        ColorName = Attr("color"),
                        Regex = (Attr("begin") ?? "") + "[\\s\\S]*?(" + (Attr("end") ?? "$") + "|$(?![\\s\\S]))",
                    });
                    break;
                case "Keywords":
                    def.Elements.Add(new XshdRule
                    {
                        ColorName = Attr("color"),
                        Regex = "\\b(" + string.Join("|", e.Elements().Select(w => Regex.Escape(w.Value.Trim()))) + ")\\b",
                    });
                    break;
                case "Import":
                    def.Elements.Add(new XshdImport { DefinitionName = Attr("definition") ?? "" });
                    break;
            }
        }
        return def;
    }

    /// <summary>Builds the definition; imports are looked up through <paramref name="resolver"/>.</summary>
    public static IHighlightingDefinition Load(XshdSyntaxDefinition xshd, IHighlightingDefinitionReferenceResolver resolver)
    {
        var colors = xshd.Elements.OfType<XshdColor>().ToDictionary(c => c.Name, c => c.Foreground, StringComparer.OrdinalIgnoreCase);
        var rules = new List<(Regex, HighlightingBrush)>();
        var imports = new List<IHighlightingDefinition>();
        foreach (var el in xshd.Elements)
        {
            if (el is XshdRule r && r.ColorName is { } cn)
            {
                if (!colors.TryGetValue(cn, out var brush))
                    throw new HighlightingDefinitionInvalidException($"Unknown color '{cn}'.");
                if (brush is not null) rules.Add((new Regex(r.Regex, RegexOptions.Multiline), brush));
            }
            else if (el is XshdImport i && resolver.GetDefinition(i.DefinitionName) is { } imported)
            {
                imports.Add(imported);
            }
        }
        return new RuleDefinition(xshd.Name, rules, imports);
    }

    private sealed class RuleDefinition(string name, List<(Regex Regex, HighlightingBrush Brush)> rules,
        List<IHighlightingDefinition> imports) : IHighlightingDefinition
    {
        public string Name => name;

        // Earlier rules win: a span already coloured is not coloured again by a later rule.
        public IEnumerable<(int Start, int Length, HighlightingBrush Brush)> GetSpans(string text)
        {
            var taken = new bool[text.Length];
            var spans = new List<(int, int, HighlightingBrush)>();
            foreach (var (regex, brush) in rules)
            {
                foreach (Match m in regex.Matches(text))
                {
                    if (m.Length == 0 || taken[m.Index]) continue;
                    for (var k = m.Index; k < m.Index + m.Length; k++) taken[k] = true;
                    spans.Add((m.Index, m.Length, brush));
                }
            }
            foreach (var imported in imports)
                spans.AddRange(imported.GetSpans(text).Where(s => !taken[s.Start]));
            return spans;
        }
    }
}
