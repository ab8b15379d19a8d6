/*
 * Plain web and SCORM 1.2 publish targets; the SCORM 1.2 one pairs with a writer serialising
 * imsmanifest.xml and adds course id and mastery percent to the LMS description.
 */
using System.IO;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish.Targets;

/// <summary>Plain website: no standard, no LMS and no manifest — just the player opened directly in a browser.</summary>
internal sealed class WebTarget : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Web;
    public string LmsType => "none";
    /// <summary>
    /// Null instead of a writer since this target has no manifest; DescribeLms likewise leaves the
    /// lms object untouched.
    /// </summary>
    public IManifestWriter? Manifest => null;
    public void DescribeLms(JsonObject lms, Project project, PublishOptions options) { }
}

/// <summary>imsmanifest.xml for <see cref="Scorm12Target"/>.</summary>
internal sealed class Scorm12Manifest : IManifestWriter
{
    public string FileName => "imsmanifest.xml";
    /// <summary>
    /// Builds the manifest from project, options, title, file list and quiz flag, then serialises
    /// it with ScormManifest.ToXml.
    /// </summary>
    public string Write(PackageContext c) =>
        ScormManifest.ToXml(ScormManifest.Create(c.Project, c.Options, c.Title, c.Files, c.HasQuiz));
}

/// <summary>SCORM 1.2 package.</summary>
internal sealed class Scorm12Target : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Scorm12;
    public string LmsType => "scorm12";
    public IManifestWriter? Manifest { get; } = new Scorm12Manifest();

    public void DescribeLms(JsonObject lms, Project project, PublishOptions options)
    {
        lms["courseId"] = ScormManifest.CourseIdentifier(project, options);
        lms["masteryPercent"] = Math.Round(project.Quiz.PassingPercent, 4);
    }
}
