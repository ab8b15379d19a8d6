using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using NortaRo.Core.Model;

namespace NortaRo.Publish.Targets;

/// <summary>
/// cmi5.xml: the course structure of a cmi5 package, one assignable unit that launches <c>index.html</c>.
/// </summary>
public static class Cmi5Manifest
{
    public static readonly XNamespace Ns = "https://w3id.org/xapi/profiles/cmi5/v1/CourseStructure.xsd";

    /// <summary>The course IRI; the assignable unit's is the same with <c>/au</c> after it.</summary>
    public static string CourseId(Project project, PublishOptions options) => TinCanManifest.ActivityId(project, options);

    public static XDocument Create(PackageContext c)
    {
        var project = c.Project;
        var lang = string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language.Trim();
        XElement Text(string name, string text) =>
            new(Ns + name, new XElement(Ns + "langstring", new XAttribute("lang", lang), text));
        var description = string.IsNullOrWhiteSpace(project.Description) ? c.Title : project.Description.Trim();
        var courseId = CourseId(project, c.Options);

        // With quiz questions the unit is satisfied by passing or by completing; without, by completing.
        var au = new XElement(Ns + "au",
            new XAttribute("id", courseId + "/au"),
            new XAttribute("moveOn", c.HasQuiz ? "CompletedOrPassed" : "Completed"),
            new XAttribute("launchMethod", "AnyWindow"));
        if (c.HasQuiz)
        {
            au.Add(new XAttribute("masteryScore",
                Math.Clamp(project.Quiz.PassingPercent / 100.0, 0, 1).ToString("0.####", CultureInfo.InvariantCulture)));
        }

        au.Add(Text("title", c.Title), Text("description", description), new XElement(Ns + "url", "index.html"));
        return new XDocument(new XDeclaration("1.0", "UTF-8", null),
            new XElement(Ns + "courseStructure",
                new XElement(Ns + "course", new XAttribute("id", courseId), Text("title", c.Title), Text("description", description)),
                au));
    }
}

/// <summary>cmi5.xml for <see cref="Cmi5Target"/>.</summary>
internal sealed class Cmi5Writer : IManifestWriter
{
    public string FileName => "cmi5.xml";

    public string Write(PackageContext c) => XmlText.ToUtf8Xml(Cmi5Manifest.Create(c));
}

/// <summary>cmi5 package: the player is launched by the LMS with the xAPI endpoint on its address.</summary>
internal sealed class Cmi5Target : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Cmi5;
    public string LmsType => "cmi5";
    public IManifestWriter? Manifest { get; } = new Cmi5Writer();

    public void DescribeLms(JsonObject lms, Project project, PublishOptions options)
    {
        lms["courseId"] = ScormManifest.CourseIdentifier(project, options);
        // The unit's id in cmi5.xml, which the launch names as the activity statements go to.
        lms["activityId"] = Cmi5Manifest.CourseId(project, options) + "/au";
        lms["masteryPercent"] = Math.Round(project.Quiz.PassingPercent, 4);
    }
}
