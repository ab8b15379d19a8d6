using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using Scene    = NortaRo.Core.Model.Scene;
using LmsRules = NortaRo.Core.Runtime.LmsRules;

namespace NortaRo.Publish.Targets;

/// <summary>SCORM 2004 (2nd, 3rd or 4th edition, or dual) — the Simple Sequencing package.</summary>
internal sealed class Scorm2004Target : IPackageTarget
{
    public PublishTarget Target => PublishTarget.Scorm2004;
    public string LmsType => "scorm2004";
    public IManifestWriter? Manifest { get; } = new Scorm2004Writer();

    public void DescribeLms(JsonObject lms, Project project, PublishOptions options)
    {
        lms["courseId"] = ScormManifest.CourseIdentifier(project, options);
        lms["masteryPercent"] = Math.Round(project.Quiz.PassingPercent, 4);
        // The flag is written only when true, so single-item packages leave it unset.
        if (Scorm2004Manifest.IsMultiSco(project, options)) lms["multiSco"] = true;
        // A dual package also runs where the LMS offers only the SCORM 1.2 runtime.
        if (options.Scorm2004Edition == Scorm2004Edition.FourthEditionDualScorm) lms["dualScorm"] = true;
    }
}
