/*
 * Converts a TranslationDocument to and from XLIFF 1.2 XML. Write builds one trans-unit per unit
 * inside a single file element, writes inline content through XliffCommon.WriteInline, and saves
 * the XDocument through XliffCommon.WriteUtf8. Read loads through XliffCommon.Load and takes the
 * languages from the first file element. It gathers trans-units from every file element and
 * records bad or excess units as warnings instead of throwing. StateName and ParseState map
 * TranslationState to and from the target's state attribute.
 */
namespace NortaRo.Core.Localization;

using System.Xml.Linq;

/// <summary>XLIFF 1.2, the de-facto standard still used by most translation tools and translators.
/// Reads and writes one trans-unit per project unit, with the project's markup inside &lt;g> and
/// &lt;x/> elements.</summary>
public sealed class Xliff12Format : ITranslationFormat
{
    /// <summary>The XLIFF 1.2 namespace.</summary>
    public static readonly XNamespace Ns = "urn:oasis:names:tc:xliff:document:1.2";
    /// <summary>
    /// Written to the file's datatype attribute; Read never checks it, so files from other tools
    /// are accepted.
    /// </summary>
    private const string DataType = "x-nortaro";

    /// <inheritdoc/>
    public string Id => "xliff12";

    /// <inheritdoc/>
    public string DisplayName => "XLIFF 1.2 (.xlf)";

    /// <inheritdoc/>
    public string FileExtension => ".xlf";

    /// <inheritdoc/>
    public bool CanRead => true;

    /// <inheritdoc/>
    public void Write(TranslationDocument document, Stream output)
    {
        ArgumentNullException.ThrowIfNull(document);

        XElement body = new(Ns + "body");
        foreach (TranslationUnit unit in document.Units)
        {
            XElement trans = new(Ns + "trans-unit", new XAttribute("id", unit.Id));
            // NotApplicable units get translate="no" and no target; Read checks translate="no"
            // before anything else, so this state survives a round trip.
            if (unit.State == TranslationState.NotApplicable)
            {
                trans.Add(new XAttribute("translate", "no"));
            }

            XElement source = new(Ns + "source", new XAttribute(XNamespace.Xml + "lang", document.SourceLanguage));
            XliffCommon.WriteInline(source, unit.Source, Ns, xliff2: false, document.DoNotTranslate);
            trans.Add(source);

            if (unit.State != TranslationState.NotApplicable)
            {
                XElement target = new(
                    Ns + "target",
                    new XAttribute(XNamespace.Xml + "lang", document.TargetLanguage),
                    new XAttribute("state", StateName(unit.State)));
                XliffCommon.WriteInline(target, unit.Target, Ns, xliff2: false, document.DoNotTranslate);
                trans.Add(target);
            }

            // Whitespace-only notes are dropped. The rest go through XmlSafeText.Clean, which
            // strips XML-illegal characters and turns vertical tab and form feed into spaces.
            if (!string.IsNullOrWhiteSpace(unit.Note))
            {
                trans.Add(new XElement(Ns + "note", XmlSafeText.Clean(unit.Note)));
            }

            body.Add(trans);
        }

        // Everything goes into one file element, and the languages are written only on that
        // element.
        XElement xliff = new(
            Ns + "xliff",
            new XAttribute("version", "1.2"),
            new XElement(
                Ns + "file",
                new XAttribute("original", "nortaro-project"),
                new XAttribute("source-language", document.SourceLanguage),
                new XAttribute("target-language", document.TargetLanguage),
                new XAttribute("datatype", DataType),
                body));

        XliffCommon.WriteUtf8(new XDocument(new XDeclaration("1.0", "utf-8", null), xliff), output);
    }

    /// <inheritdoc/>
    public TranslationDocument Read(Stream input)
    {
        ArgumentNullException.ThrowIfNull(input);
        XDocument doc = XliffCommon.Load(input);
        XElement? root = doc.Root;
        // The name check includes the namespace, so an XLIFF 2.0 document or an un-namespaced
        // xliff root is rejected here.
        if (root == null || root.Name != Ns + "xliff")
        {
            throw new TranslationFormatException("The file is not an XLIFF 1.2 document (expected an <xliff> element in the 1.2 namespace).");
        }

        List<XElement> files = root.Elements(Ns + "file").ToList();
        if (files.Count == 0)
        {
            throw new TranslationFormatException("The XLIFF file has no <file> element.");
        }

        // Only the first file element supplies the languages. A missing source-language becomes
        // "en" and a missing target-language becomes empty.
        TranslationDocument result = new()
        {
            SourceLanguage = (string?)files[0].Attribute("source-language") ?? "en",
            TargetLanguage = (string?)files[0].Attribute("target-language") ?? string.Empty,
        };

        HashSet<string> ids = new(StringComparer.Ordinal);
        // Descendants also finds trans-units nested inside group elements.
        foreach (XElement trans in files.SelectMany(f => f.Descendants(Ns + "trans-unit")))
        {
            // The cap is checked before adding, so at most 200000 units are kept and the warning
            // is added once.
            if (result.Units.Count >= 200000)
            {
                result.Warnings.Add("Only the first 200000 units were read.");
                break;
            }

            string? id = (string?)trans.Attribute("id");
            if (string.IsNullOrWhiteSpace(id))
            {
                result.Warnings.Add("A trans-unit without an id was skipped.");
                continue;
            }

            // Ids compare ordinally, so "Title" and "title" are different units. The id is
            // recorded before the length check below, so a duplicate of an overlong unit is
            // dropped as well.
            if (!ids.Add(id))
            {
                result.Warnings.Add($"Duplicate unit id '{id}': the first one is used.");
                continue;
            }

            XElement? source = trans.Element(Ns + "source");
            XElement? target = trans.Element(Ns + "target");
            // A missing source or target reads as an empty string. Each ReadInline call gets the
            // unit id and the shared warning list.
            string src = source == null ? string.Empty : XliffCommon.ReadInline(source, false, result.Warnings, id);
            string tgt = target == null ? string.Empty : XliffCommon.ReadInline(target, false, result.Warnings, id);
            if (src.Length > 1000000 || tgt.Length > 1000000)
            {
                result.Warnings.Add($"Unit '{id}' is too long and was skipped.");
                continue;
            }

            // translate="no" wins over any target state.
            TranslationState state = (string?)trans.Attribute("translate") == "no"
                ? TranslationState.NotApplicable
                : ParseState((string?)target?.Attribute("state"), (string?)trans.Attribute("approved"), tgt);
            // Casting the note element yields its concatenated text, or null when there is no
            // note.
            result.Units.Add(new TranslationUnit(id, src, tgt, state, (string?)trans.Element(Ns + "note")));
        }

        return result;
    }

    /// <summary>
    /// Initial, and any state not listed, are written as "new".
    /// </summary>
    private static string StateName(TranslationState s) => s switch
    {
        TranslationState.Translated => "translated",
        TranslationState.Reviewed => "signed-off",
        TranslationState.Final => "final",
        _ => "new",
    };

    private static TranslationState ParseState(string? state, string? approved, string target)
    {
        // An empty target always gives Initial. For example, state="final" with no target text
        // reads as Initial.
        if (string.IsNullOrEmpty(target))
        {
            return TranslationState.Initial;
        }

        // A missing or unknown value, such as null or "needs-review-translation", falls through to
        // Translated.
        TranslationState parsed = state?.Trim().ToLowerInvariant() switch
        {
            "final" => TranslationState.Final,
            "signed-off" => TranslationState.Reviewed,
            "new" or "needs-translation" => TranslationState.Initial,
            _ => TranslationState.Translated,
        };
        // approved="yes" upgrades only Translated. No state plus approved="YES" gives Reviewed,
        // while state="final" plus approved="yes" stays Final.
        if (parsed == TranslationState.Translated && string.Equals(approved, "yes", StringComparison.OrdinalIgnoreCase))
        {
            parsed = TranslationState.Reviewed;
        }

        return parsed;
    }
}
