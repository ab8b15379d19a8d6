/*
 * xAPI publish target: a writer turns the project, options and title into a TinCanManifest
 * document serialised as tincan.xml, and DescribeLms fills the lms object with course id, activity
 * id and mastery percent.
 */
using System.IO;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Layout;
using LmsRules = NortaRo.Core.Runtime.LmsRules;

namespace NortaRo.Publish.Targets;

/// <summary>tincan.xml for <see cref="XapiTarget"/> — the launch metadata an LRS reads.</summary>
internal sealed class TinCanWriter : IManifestWriter
{
    public string FileName => "tincan.xml";
    public string Write(PackageContext c) => TinCanManifest.ToXml(TinCanManifest.Create(c.Project, c.Options, c.Title));
}

/// <summary>xAPI package with its launch manifest.</summary>
internal sealed class XapiTarget : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Xapi;
    public string LmsType => "xapi";
    /// <summary>
    /// Initialised once, so each read returns the same writer.
    /// </summary>
    public IManifestWriter? Manifest { get; } = new TinCanWriter();

    public void DescribeLms(JsonObject lms, Project project, PublishOptions options)
    {
        lms["courseId"] = ScormManifest.CourseIdentifier(project, options);
        lms["activityId"] = TinCanManifest.ActivityId(project, options);
        // Rounded to four decimals, so 66.666666 becomes 66.6667.
        lms["masteryPercent"] = Math.Round(project.Quiz.PassingPercent, 4);
    }
}
