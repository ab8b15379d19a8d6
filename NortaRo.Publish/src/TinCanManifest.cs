/*
 * Builds the TinCan launch XML for a course. Create assembles one activity whose ID comes from the
 * SCORM course identifier and whose launch page is index.html. ToXml then serializes it indented,
 * with a fixed UTF-8 declaration in front.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>The minimal TinCan launch document, naming the activity ID and launch page.</summary>
public static class TinCanManifest
{
    public static readonly XNamespace Ns = "http://projecttincan.com/tincan.xsd";

    /// <summary>
    /// The urn:nortaro: prefix turns the course identifier into a URN-form activity ID.
    /// </summary>
    public static string ActivityId(Project project, PublishOptions options) =>
        "urn:nortaro:" + ScormManifest.CourseIdentifier(project, options);

    public static XDocument Create(Project project, PublishOptions options, string title)
    {
        var activity = new XElement(Ns + "activity",
            new XAttribute("id", ActivityId(project, options)),
            new XAttribute("type", "http://adlnet.gov/expapi/activities/course"),
            new XElement(Ns + "name", title),
            new XElement(Ns + "description", new XAttribute("lang", "en-US"), project.Description ?? title),
            new XElement(Ns + "launch", new XAttribute("lang", "en-US"), "index.html"));
        return new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(Ns + "tincan", new XElement(Ns + "activities", activity)));
    }

    public static string ToXml(XDocument doc)
    {
        var sb = new StringBuilder();
        // The writer's own declaration is left out because a StringBuilder target would label it
        // UTF-16, so a utf-8 declaration is prepended afterwards.
        using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            doc.Save(w);
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + sb.ToString();
    }
}
