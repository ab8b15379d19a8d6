/*
 * Converts a TranslationDocument to and from XLIFF 2.0 core XML. Write puts every unit into a
 * single file element, with one segment per unit. It makes each id safe for XLIFF 2.0 and keeps
 * the project id in a name attribute when the two differ. Read reverses that mapping, merges the
 * text of all segments in a unit, and takes the state from the first segment. Inline content goes
 * through XliffCommon.WriteInline and ReadInline, and bad units become warnings in the result.
 */
namespace NortaRo.Core.Localization;

using System.Xml.Linq;

/// <summary>XLIFF 2.0 core: each unit has one segment with a source (and target) whose content is
/// the project's markup wrapped in &lt;pc> (paired) and &lt;ph/> (placeholder) elements.</summary>
public sealed class Xliff20Format : ITranslationFormat
{
    /// <summary>The XLIFF 2.0 namespace.</summary>
    public static readonly XNamespace Ns = "urn:oasis:names:tc:xliff:document:2.0";

    /// <inheritdoc/>
    public string Id => "xliff20";

    /// <inheritdoc/>
    public string DisplayName => "XLIFF 2.0 (.xlf)";

    /// <inheritdoc/>
    public string FileExtension => ".xlf";

    /// <inheritdoc/>
    public bool CanRead => true;

    /// <inheritdoc/>
    public void Write(TranslationDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);

        // A single file element with the fixed id "f1" holds every unit.
        XElement file = new(Ns + "file", new XAttribute("id", "f1"), new XAttribute("original", "nortaro-project"));
        foreach (TranslationUnit unit in document.Units)
        {
            // The written id is made safe; when that changes it, the original id is kept in the
            // name attribute so Read can restore it, even when two ids collapse to one safe id.
            XElement u = new(Ns + "unit", new XAttribute("id", SafeId(unit.Id)));
            // For example, "menu/open file" becomes "menu_open_file", and name="menu/open file" is
            // added. An id that is already safe gets no name attribute.
            if (SafeId(unit.Id) != unit.Id)
            {
                u.Add(new XAttribute("name", unit.Id));
            }
            // NotApplicable units get translate="no", no segment state and no target, and Read
            // maps translate="no" back to NotApplicable.
            if (unit.State == TranslationState.NotApplicable)
            {
                u.Add(new XAttribute("translate", "no"));
            }

            // Only non-blank notes are written, cleaned by XmlSafeText.Clean inside a notes
            // wrapper.
            if (!string.IsNullOrWhiteSpace(unit.Note))
            {
                u.Add(new XElement(Ns + "notes", new XElement(Ns + "note", XmlSafeText.Clean(unit.Note))));
            }

            XElement segment = new(Ns + "segment");
            if (unit.State != TranslationState.NotApplicable)
            {
                segment.Add(new XAttribute("state", StateName(unit.State)));
            }

            XElement source = new(Ns + "source");
            XliffCommon.WriteInline(source, unit.Source, Ns, xliff2: true, document.DoNotTranslate);
            segment.Add(source);
            if (unit.State != TranslationState.NotApplicable)
            {
                XElement target = new(Ns + "target");
                XliffCommon.WriteInline(target, unit.Target, Ns, xliff2: true, document.DoNotTranslate);
                segment.Add(target);
            }

            u.Add(segment);
            file.Add(u);
        }

        // Unlike XLIFF 1.2, the languages go on the root element.
        XElement xliff = new(
            Ns + "xliff",
            new XAttribute("version", "2.0"),
            new XAttribute("srcLang", document.SourceLanguage),
            new XAttribute("trgLang", document.TargetLanguage),
            file);

        XliffCommon.WriteUtf8(new XDocument(new XDeclaration("1.0", "utf-8", null), xliff), output);
    }

    /// <inheritdoc/>
    public TranslationDocument Read(Stream input)
    {
        ArgumentNullException.ThrowIfNull(input);
        XDocument doc = XliffCommon.Load(input);
        XElement? root = doc.Root;
        if (root == null || root.Name != Ns + "xliff")
        {
            throw new TranslationFormatException("The file is not an XLIFF 2.0 document (expected an <xliff> element in the 2.0 namespace).");
        }

        // A missing srcLang becomes "en" and a missing trgLang becomes empty.
        TranslationDocument result = new()
        {
            SourceLanguage = (string?)root.Attribute("srcLang") ?? "en",
            TargetLanguage = (string?)root.Attribute("trgLang") ?? string.Empty,
        };

        HashSet<string> ids = new(StringComparer.Ordinal);
        // Descendants also picks up units nested inside group elements.
        foreach (XElement xu in root.Descendants(Ns + "unit"))
        {
            if (result.Units.Count >= 200000)
            {
                result.Warnings.Add("Only the first 200000 units were read.");
                break;
            }

            string? id = (string?)xu.Attribute("id");
            string? name = (string?)xu.Attribute("name");
            // The name is used only when it maps back to the id. With id "a_b" and name "a/b", the
            // id becomes "a/b". With id "u1" and name "Title", it stays "u1", so a name set by
            // another tool never replaces the id.
            if (id != null && name != null && SafeId(name) == id)
            {
                id = name;
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                result.Warnings.Add("A unit without an id was skipped.");
                continue;
            }

            // Duplicates are detected on the restored id, using ordinal comparison.
            if (!ids.Add(id))
            {
                result.Warnings.Add($"Duplicate unit id '{id}': the first one is used.");
                continue;
            }

            // Only the core namespace carries source/target; module namespaces are ignored.
            List<XElement> segments = xu.Elements(Ns + "segment").ToList();
            // The sources of all segments, and separately their targets, are joined with no
            // separator. A unit split into segments by another tool therefore reads as one string,
            // and a segment with no source or target adds nothing.
            string src = string.Concat(
                segments.Select(s => s.Element(Ns + "source")).Where(e => e is not null)
                    .Select(e => XliffCommon.ReadInline(e!, true, result.Warnings, id)));
            string tgt = string.Concat(
                segments.Select(s => s.Element(Ns + "target")).Where(e => e is not null)
                    .Select(e => XliffCommon.ReadInline(e!, true, result.Warnings, id)));
            if (src.Length > 1000000 || tgt.Length > 1000000)
            {
                result.Warnings.Add($"Unit '{id}' is too long and was skipped.");
                continue;
            }

            // Only the first segment's state attribute is used, even when the unit has several
            // segments.
            TranslationState state = (string?)xu.Attribute("translate") == "no"
                ? TranslationState.NotApplicable
                : ParseState((string?)segments.FirstOrDefault()?.Attribute("state"), tgt);
            // Only the first note inside the first notes element is read.
            result.Units.Add(new TranslationUnit(id, src, tgt, state, (string?)xu.Element(Ns + "notes")?.Element(Ns + "note")));
        }

        return result;
    }

    // XLIFF 2.0 ids must match [\w.:-]+.
    private static string SafeId(string id) => new(id.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or ':' or '_' ? c : '_').ToArray());

    /// <summary>
    /// Initial, and any state not listed, are written as "initial".
    /// </summary>
    private static string StateName(TranslationState s) => s switch
    {
        TranslationState.Translated => "translated",
        TranslationState.Reviewed => "reviewed",
        TranslationState.Final => "final",
        _ => "initial",
    };

    private static TranslationState ParseState(string? state, string target)
    {
        // An empty target gives Initial whatever the segment state says.
        if (string.IsNullOrEmpty(target))
        {
            return TranslationState.Initial;
        }

        // A missing or unknown state gives Translated. There is no counterpart to the approved
        // attribute used for XLIFF 1.2.
        return state?.Trim().ToLowerInvariant() switch
        {
            "reviewed" => TranslationState.Reviewed,
            "final" => TranslationState.Final,
            "initial" => TranslationState.Initial,
            _ => TranslationState.Translated,
        };
    }
}
