/*
 * Builds the SCORM 1.2 imsmanifest.xml for a published course and serialises it to text. Create
 * assembles one organization whose single item points at a single SCO resource launched from
 * index.html, lists every packaged file under that resource, and embeds the course LOM from
 * ScormLom with the same title used for the organization and item. CourseIdentifier supplies the
 * manifest identifier, and ToXml turns the finished document into UTF-8 text.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
namespace NortaRo.Publish;

public static class ScormManifest
{
    public static readonly XNamespace Imscp = "http://www.imsproject.org/xsd/imscp_rootv1p1p2";
    public static readonly XNamespace Adlcp = "http://www.adlnet.org/xsd/adlcp_rootv1p2";
    public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>
    /// imsmanifest's identifier is a NCName: it may not start with a digit and may only
    /// hold letters, digits, hyphen, underscore and dot. Other characters become
    /// underscores, and a value that does not start with a letter or underscore gets
    /// the CF- prefix.
    /// </summary>
    public static string CourseIdentifier(NortaRo.Core.Model.Project project, PublishOptions options)
    {
        var raw = string.IsNullOrWhiteSpace(options.CourseIdentifier)
            ? "CF-" + project.Id
            : options.CourseIdentifier.Trim();
        // Each character outside ASCII letters, digits, hyphen, dot and underscore becomes an
        // underscore, so the length never changes. Raw is never empty here because a blank option
        // falls back to the prefixed project id.
        var cleaned = new string(raw.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_' ? c : '_').ToArray());
        // Example: "7 days" cleans to "7_days", which starts with a digit and so becomes
        // "CF-7_days".
        return char.IsAsciiLetter(cleaned[0]) || cleaned[0] == '_' ? cleaned : "CF-" + cleaned;
    }

    public static XDocument Create(NortaRo.Core.Model.Project project, PublishOptions options, string title, IEnumerable<string> files, bool hasQuiz)
    {
        var identifier = CourseIdentifier(project, options);
        // Only a course whose quiz result is tracked needs the mastery score.
        var reportsQuiz = hasQuiz && NortaRo.Core.Runtime.LmsRules.EffectiveTracking(project).HasFlag(NortaRo.Core.Model.LmsTracking.QuizResult);
        var item = new XElement(Imscp + "item",
            new XAttribute("identifier", "ITEM-1"),
            new XAttribute("identifierref", "RES-1"),
            new XAttribute("isvisible", "true"),
            new XElement(Imscp + "title", title));
        if (reportsQuiz)
        {
            // The mastery score is written as a whole number; Math.Round uses banker's rounding,
            // so 72.6 gives 73 and 72.5 gives 72.
            item.Add(new XElement(Adlcp + "masteryscore", ((int)Math.Round(project.Quiz.PassingPercent)).ToString(CultureInfo.InvariantCulture)));
        }

        var resource = new XElement(Imscp + "resource",
            new XAttribute("identifier", "RES-1"),
            new XAttribute("type", "webcontent"),
            new XAttribute(Adlcp + "scormtype", "sco"),
            new XAttribute("href", "index.html"));
        // Ordinal sorting keeps the file list identical between publishes whatever order the
        // caller enumerates files in.
        foreach (var file in files.OrderBy(f => f, StringComparer.Ordinal))
        {
            resource.Add(new XElement(Imscp + "file", new XAttribute("href", file)));
        }

        var manifest = new XElement(Imscp + "manifest",
            new XAttribute("identifier", identifier),
            new XAttribute("version", "1.0"),
            new XAttribute(XNamespace.Xmlns + "adlcp", Adlcp.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName),
            new XAttribute(Xsi + "schemaLocation", "http://www.imsproject.org/xsd/imscp_rootv1p1p2 imscp_rootv1p1p2.xsd http://www.imsglobal.org/xsd/imsmd_rootv1p2p1 imsmd_rootv1p2p1.xsd http://www.adlnet.org/xsd/adlcp_rootv1p2 adlcp_rootv1p2.xsd"),
            new XElement(Imscp + "metadata", new XElement(Imscp + "schema", "ADL SCORM"), new XElement(Imscp + "schemaversion", "1.2"), ScormLom.ForScorm12(project, title)),
            new XElement(Imscp + "organizations", new XAttribute("default", "ORG-1"), new XElement(Imscp + "organization", new XAttribute("identifier", "ORG-1"), new XElement(Imscp + "title", title), item)),
            new XElement(Imscp + "resources", resource));
        return new XDocument(new XDeclaration("1.0", "UTF-8", null), manifest);
    }

    public static string ToXml(XDocument doc)
    {
        using var text = new Utf8StringWriter();
        // Disposing the XmlWriter before ToString flushes the buffered output into the string
        // writer.
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) })) { doc.Save(writer); }
        return text.ToString();
    }
    /// <summary>
    /// A plain StringWriter reports UTF-16, which would put encoding="utf-16" in the declaration;
    /// this override makes the declaration say UTF-8.
    /// </summary>
    private sealed class Utf8StringWriter : System.IO.StringWriter { public override Encoding Encoding => new UTF8Encoding(false); }
}
