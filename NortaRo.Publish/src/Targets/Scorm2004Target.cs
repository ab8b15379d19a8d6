using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using Scene    = NortaRo.Core.Model.Scene;
using LmsRules = NortaRo.Core.Runtime.LmsRules;

namespace NortaRo.Publish.Targets;

/// <summary>
/// SCORM 2004 manifest: the IMS Simple Sequencing model with objectives and completion
/// criteria expressed in sequencing XML.
/// </summary>
public static class Scorm2004Manifest
{
    public static readonly XNamespace Imscp = "http://www.imsglobal.org/xsd/imscp_v1p1";
    public static readonly XNamespace Adlcp = "http://www.adlnet.org/xsd/adlcp_v1p3";
    public static readonly XNamespace Adlseq = "http://www.adlnet.org/xsd/adlseq_v1p3";
    public static readonly XNamespace Adlnav = "http://www.adlnet.org/xsd/adlnav_v1p3";
    public static readonly XNamespace Imsss = "http://www.imsglobal.org/xsd/imsss";
    public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>The metadata &lt;schemaversion&gt;; distinguishes 2nd, 3rd and 4th edition (dual packages are 4th).</summary>
    public static string SchemaVersion(Scorm2004Edition edition) => edition switch
    {
        Scorm2004Edition.Fourth or Scorm2004Edition.FourthEditionDualScorm => "2004 4th Edition",
        Scorm2004Edition.SecondEdition => "CAM 1.3",
        _ => "2004 3rd Edition"
    };

    /// <summary>
    /// The query string a SCO item carries so the player knows which scene to load.
    /// </summary>
    public static string ScoParameters(Scene scene) => "?sco=" + Uri.EscapeDataString(scene.Id);

    /// <summary>One item per scene rather than one item for the whole course.</summary>
    public static bool IsMultiSco(Project project, PublishOptions options)
        => options.OneScoPerScene && project.Scenes.Count(s => s.Slides.Count > 0) > 1;

    /// <summary>
    /// The fraction of countable content that must be viewed before the SCO reports complete.
    ///
    /// Applies only to a single-SCO 4th edition package that tracks completion and has countable
    /// slides. Returns <c>null</c> where no threshold applies.
    /// </summary>
    public static double? CompletionThreshold(Project project, PublishOptions options)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(options);

        // A completion threshold is written only for 4th edition; 3rd edition packages never get
        // one.
        if (options.Scorm2004Edition is not (Scorm2004Edition.Fourth or Scorm2004Edition.FourthEditionDualScorm)) return null;
        // With one item per scene, each item reports its own completion, so a course-wide slide
        // fraction cannot apply.
        if (IsMultiSco(project, options)) return null;
        if (!LmsRules.EffectiveTracking(project).HasFlag(LmsTracking.SlidesViewed)) return null;

        int total = LmsRules.CountableSlides(project);
        // With no countable slides the fraction would divide by zero, so no threshold is written.
        if (total <= 0) return null;

        // For example, 15 required of 20 countable slides gives 0.75; rounding to four places
        // matches the "0.####" format used when writing it.
        return Math.Round((double)LmsRules.RequiredSlides(project.Lms, total) / total, 4);
    }

    public static XDocument Create(PackageContext c)
    {
        var project = c.Project;
        string courseId = ScormManifest.CourseIdentifier(project, c.Options);
        var reporting = StoryBuilder.ReportingFor(project, c.Options);

        // A mastery objective is only written where the quiz result is what gets reported.
        bool usesMastery = c.HasQuiz && LmsRules.EffectiveTracking(project).HasFlag(LmsTracking.QuizResult);

        // Scenes without slides never become items, so item numbering skips them.
        var scenes = project.Scenes.Where(s => s.Slides.Count > 0).ToList();
        bool multi = IsMultiSco(project, c.Options);

        // The objective is satisfied by measure, and measure comes from the quiz score.
        XElement? Sequencing()
        {
            var block = new XElement(Imsss + "sequencing");

            if (usesMastery)
            {
                block.Add(new XElement(Imsss + "objectives",
                    new XElement(Imsss + "primaryObjective",
                        new XAttribute("objectiveID", "PRIMARYOBJ"),
                        new XAttribute("satisfiedByMeasure", "true"),
                        new XElement(Imsss + "minNormalizedMeasure",
                            (project.Quiz.PassingPercent / 100.0)
                                .ToString("0.####", CultureInfo.InvariantCulture)))));
            }

            // Completion and satisfaction come from the content's runtime calls, not from the
            // LMS's own rollup.
            block.Add(new XElement(Imsss + "deliveryControls",
                new XAttribute("tracked", "true"),
                new XAttribute("completionSetByContent", "true"),
                new XAttribute("objectiveSetByContent", "true")));
            return block;
        }

        var organization = new XElement(Imscp + "organization",
            new XAttribute("identifier", "ORG-1"),
            new XAttribute("structure", "hierarchical"),
            new XElement(Imscp + "title", c.Title));

        if (multi)
        {
            // Every item points at the one shared resource; only its parameters choose which scene
            // loads.
            for (int i = 0; i < scenes.Count; i++)
            {
                organization.Add(new XElement(Imscp + "item",
                    new XAttribute("identifier", $"ITEM-{i + 1}"),
                    new XAttribute("identifierref", "RES-1"),
                    new XAttribute("isvisible", "true"),
                    // Without this every item typically opens the same first slide.
                    new XAttribute("parameters", ScoParameters(scenes[i])),
                    new XElement(Imscp + "title",
                        string.IsNullOrWhiteSpace(scenes[i].Name) ? $"Scene {i + 1}" : scenes[i].Name),
                    Sequencing()));
            }
        }
        else
        {
            organization.Add(new XElement(Imscp + "item",
                new XAttribute("identifier", "ITEM-1"),
                new XAttribute("identifierref", "RES-1"),
                new XAttribute("isvisible", "true"),
                new XElement(Imscp + "title", c.Title),
                // Only where a threshold is set; otherwise the completion decision stays
                // with the content.
                CompletionThreshold(project, c.Options) is { } completionThreshold
                    ? new XElement(Adlcp + "completionThreshold",
                        new XAttribute("completedByMeasure", "false"),
                        new XAttribute("minProgressMeasure",
                            completionThreshold.ToString("0.####", CultureInfo.InvariantCulture)))
                    : null,
                Sequencing()));
        }

        // Choice and flow are set on the organization so learners can move freely between scene
        // items.
        organization.Add(new XElement(Imsss + "sequencing",
                new XElement(Imsss + "controlMode",
                    new XAttribute("choice", "true"),
                    new XAttribute("flow", "true"))));

        var resource = new XElement(Imscp + "resource",
            new XAttribute("identifier", "RES-1"),
            new XAttribute("type", "webcontent"),
            new XAttribute(Adlcp + "scormType", "sco"),
            new XAttribute("href", "index.html"));

        // Ordinal sorting keeps the file list in the same order on every publish, whatever the
        // culture.
        foreach (string file in c.Files.OrderBy(f => f, StringComparer.Ordinal))
            resource.Add(new XElement(Imscp + "file", new XAttribute("href", file)));

        // The namespace prefixes are declared on the root so child elements use them instead of
        // repeating namespace declarations.
        var manifest = new XElement(Imscp + "manifest",
            new XAttribute("identifier", courseId),
            new XAttribute("version", "1"),
            new XAttribute(XNamespace.Xmlns + "adlcp", Adlcp.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "adlseq", Adlseq.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "adlnav", Adlnav.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "imsss", Imsss.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName),
            new XAttribute(Xsi + "schemaLocation",
                "http://www.imsglobal.org/xsd/imscp_v1p1 imscp_v1p1.xsd " +
                "http://www.adlnet.org/xsd/adlcp_v1p3 adlcp_v1p3.xsd " +
                "http://www.adlnet.org/xsd/adlseq_v1p3 adlseq_v1p3.xsd " +
                "http://www.adlnet.org/xsd/adlnav_v1p3 adlnav_v1p3.xsd " +
                "http://www.imsglobal.org/xsd/imsss imsss_v1p0.xsd"),
            new XElement(Imscp + "metadata",
                new XElement(Imscp + "schema", "ADL SCORM"),
                new XElement(Imscp + "schemaversion", SchemaVersion(c.Options.Scorm2004Edition)),
                ScormLom.ForScorm2004(project, c.Title)),
            new XElement(Imscp + "organizations", new XAttribute("default", "ORG-1"), organization),
            new XElement(Imscp + "resources", resource));

        // The declaration names UTF-8, which the writer's encoding has to match.
        return new XDocument(new XDeclaration("1.0", "UTF-8", null), manifest);
    }
}

/// <summary>imsmanifest.xml for <see cref="Scorm2004Target"/>, written as UTF-8 without a byte-order mark.</summary>
internal sealed class Scorm2004Writer : IManifestWriter
{
    public string FileName => "imsmanifest.xml";

    public string Write(PackageContext c) => XmlText.ToUtf8Xml(Scorm2004Manifest.Create(c));
}
