namespace NortaRo.Core.Localization;

using System.Text;
using System.Xml;
using System.Xml.Linq;

/// <summary>What XLIFF 1.2 and 2.0 share: safe loading, UTF-8 writing and the mapping between the
/// project's inline markup and XLIFF inline elements (1.2: &lt;g>, &lt;x/>, &lt;mrk>; 2.0: &lt;pc>,
/// &lt;ph/>, &lt;mrk>).</summary>
internal static class XliffCommon
{
    /// <summary>Loads an untrusted XLIFF file: size-checked, no DTD, no external entities.</summary>
    public static XDocument Load(Stream input)
    {
        TranslationLimits.CheckSize(input);
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = TranslationLimits.MaxFileBytes,
            IgnoreProcessingInstructions = true,
        };
        try
        {
            using var reader = XmlReader.Create(input, settings);
            return XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        }
        catch (XmlException ex)
        {
            throw new TranslationFormatException("The file is not well-formed XML: " + ex.Message, ex);
        }
    }

    /// <summary>Writes the document as UTF-8 (no byte order mark), indented; the stream stays open.</summary>
    public static void WriteUtf8(XDocument document, Stream output)
    {
        var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
        using var writer = XmlWriter.Create(output, settings);
        document.Save(writer);
    }

    /// <summary>Appends the markup's text and spans to <paramref name="parent"/> as XLIFF inline
    /// elements. Do-not-translate terms in text runs are marked protected.</summary>
    public static void WriteInline(XElement parent, string markup, XNamespace ns, bool xliff2, IReadOnlyCollection<string>? doNotTranslate)
    {
        var stack = new Stack<XElement>();
        stack.Push(parent);
        var breaks = 0;
        var marks = 0;
        foreach (var node in InlineMarkup.Parse(markup ?? string.Empty))
        {
            switch (node.Kind)
            {
                case InlineNodeKind.Text:
                    foreach (var (text, isProtected) in DoNotTranslateTerms.Split(XmlSafeText.Clean(node.Text), doNotTranslate))
                    {
                        if (!isProtected) { stack.Peek().Add(new XText(text)); continue; }
                        marks++;
                        stack.Peek().Add(xliff2
                            ? new XElement(ns + "mrk", new XAttribute("id", "dnt" + marks), new XAttribute("translate", "no"), text)
                            : new XElement(ns + "mrk", new XAttribute("mtype", "protected"), text));
                    }
                    break;
                case InlineNodeKind.Open:
                    var span = new XElement(ns + (xliff2 ? "pc" : "g"), new XAttribute("id", node.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    stack.Peek().Add(span);
                    stack.Push(span);
                    break;
                case InlineNodeKind.Close:
                    if (stack.Count > 1) stack.Pop();
                    break;
                case InlineNodeKind.Break:
                    breaks++;
                    stack.Peek().Add(xliff2
                        ? new XElement(ns + "ph", new XAttribute("id", "br" + breaks), new XAttribute("disp", "\n"))
                        : new XElement(ns + "x", new XAttribute("id", "br" + breaks), new XAttribute("ctype", "lb")));
                    break;
            }
        }
    }

    /// <summary>The project markup of an XLIFF source or target element. Unknown inline elements
    /// keep their text and add a warning for unit <paramref name="unitId"/>.</summary>
    public static string ReadInline(XElement element, bool xliff2, List<string> warnings, string unitId)
    {
        var nodes = new List<InlineNode>();
        var unknown = false;
        void Walk(XElement e)
        {
            foreach (var n in e.Nodes())
            {
                if (n is XText t) { nodes.Add(new InlineNode(InlineNodeKind.Text, t.Value)); continue; }
                if (n is not XElement child) continue;
                var name = child.Name.LocalName;
                if (name == (xliff2 ? "pc" : "g") && int.TryParse((string?)child.Attribute("id"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var id))
                {
                    nodes.Add(new InlineNode(InlineNodeKind.Open, Id: id));
                    Walk(child);
                    nodes.Add(new InlineNode(InlineNodeKind.Close, Id: id));
                }
                else if (name is "x" or "ph" or "bx" or "ex" or "sc" or "ec")
                {
                    // Only line breaks have a meaning in the project's markup.
                    var id2 = (string?)child.Attribute("id") ?? "";
                    if (id2.StartsWith("br", StringComparison.Ordinal) || (string?)child.Attribute("ctype") == "lb")
                        nodes.Add(new InlineNode(InlineNodeKind.Break));
                }
                else if (name == "mrk")
                {
                    Walk(child);
                }
                else
                {
                    unknown = true;
                    Walk(child);
                }
            }
        }
        Walk(element);
        if (unknown) warnings.Add($"Unit '{unitId}': unknown inline markup was read as plain text.");
        return InlineMarkup.Serialize(nodes);
    }
}

/// <summary>The translation exchange formats, and the one that reads a given file.</summary>
public static class TranslationFormats
{
    public static ITranslationFormat Xliff12 { get; } = new Xliff12Format();
    public static ITranslationFormat Xliff20 { get; } = new Xliff20Format();
    public static ITranslationFormat Csv { get; } = new CsvTranslationFormat();
    public static ITranslationFormat Word { get; } = new WordTranslationFormat();

    /// <summary>Every format, in the order a save dialog offers them.</summary>
    public static IReadOnlyList<ITranslationFormat> All { get; } = [Xliff12, Xliff20, Csv, Word];

    /// <summary>
    /// The format of a file by its extension; for XLIFF the version attribute decides between 1.2
    /// and 2.0 (the stream is rewound). Null for an unknown extension.
    /// </summary>
    public static ITranslationFormat? ForFile(string path, Stream? content = null)
    {
        switch (Path.GetExtension(path).ToLowerInvariant())
        {
            case ".csv": return Csv;
            case ".docx": return Word;
            case ".xlf":
            case ".xliff":
            case ".xml":
                if (content is { CanSeek: true })
                {
                    var start = content.Position;
                    var buffer = new byte[4096];
                    var read = content.Read(buffer, 0, buffer.Length);
                    content.Position = start;
                    var head = Encoding.UTF8.GetString(buffer, 0, read);
                    if (head.Contains("urn:oasis:names:tc:xliff:document:2.0", StringComparison.Ordinal)) return Xliff20;
                    if (head.Contains("urn:oasis:names:tc:xliff:document:1.2", StringComparison.Ordinal)) return Xliff12;
                }
                return Path.GetExtension(path).Equals(".xliff", StringComparison.OrdinalIgnoreCase) ? Xliff20 : Xliff12;
            default:
                return null;
        }
    }
}
