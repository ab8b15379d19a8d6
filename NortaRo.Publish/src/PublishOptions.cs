using NortaRo.Layout;
using NortaRo.Publish.Targets;

namespace NortaRo.Publish;

/// <summary>Baseline choices for live editor publishing, identity, and media preparation.</summary>
public sealed record PublishOptions
{
    /// <summary>CSS preference for live launch; full standalone bundles use levels relevant to reachable content.</summary>
    public ThemeCssOptions ThemeCss { get; init; } = new();

    /// <summary>Export profile selected by the gesture that starts the publish.</summary>
    public PublishTarget Target { get; init; } = PublishTarget.LocalWebsite;

    /// <summary>Destination for Web or Package output; local preview may ignore this value when configured.</summary>
    public required string OutputDirectory { get; init; }

    /// <summary>Whether package/SCORM output should also create a ZIP archive.</summary>
    public bool CreateZip { get; init; }

    /// <summary>Browser title or SCORM resource title; null uses the current file name or project title.</summary>
    public string? Title { get; init; }

    /// <summary>Requested publish or preview reference policy for learning material that leaves the project.</summary>
    public PublishScope Scope { get; init; } = PublishScope.WholeProject;

    /// <summary>Chapter ID for chapter scope or scene ID for scene scope.</summary>
    public string? ScopeId { get; init; }

    /// <summary>Marks a non-production output.</summary>
    public bool IsPreview { get; init; }

    /// <summary>Use project LMS settings to derive an OrgID and SSP configuration during package publishing.</summary>
    public bool UseProjectLms { get; init; } = true;

    /// <summary>Package completion convention when project LMS settings do not specify one.</summary>
    public ScormCompletion Completion { get; init; } = ScormCompletion.PassedIncomplete;

    /// <summary>Explicit OrgID or SCORM identifier. Full builds derive one when absent.</summary>
    public string? CourseIdentifier { get; init; }

    /// <summary>SCORM 2004 schema edition for packages that choose SCORM 2004 instead of SCORM 1.2.</summary>
    public Scorm2004Edition Scorm2004Edition { get; init; } = Scorm2004Edition.Fourth;

    /// <summary>Marks each scene resource with its own SCO; off keeps the published learner experience in one session.</summary>
    public bool OneScoPerScene { get; init; } = true;

    /// <summary>Primary WCAG/ISO 639-1 language tag for the standalone document or package organization.</summary>
    public string Language { get; init; } = "en";

    /// <summary>Extra project language codes emitted as translated package variants; EN is the canonical variant.</summary>
    public IReadOnlyList<string> AdditionalLanguages { get; init; } = Array.Empty<string>();

    /// <summary>Local media font embedding, overscale limit, and import-time compression policy.</summary>
    public PublishMediaOptions Media { get; init; } = new();

    /// <summary>Browser display PNG reduction policy; source PNGs and project state are never changed.</summary>
    public PublishImageOptions Images { get; init; } = new();

    /// <summary>Controls preview handoff between the editor's live preview and a copied-asset preview/publish.</summary>
    public PreviewAssetReuse AssetReuse { get; init; } = PreviewAssetReuse.Auto;

    /// <summary>Whitespace/comment minification of player JS, CSS, and per-scene data blocks.</summary>
    public bool Minify { get; init; }

    /// <summary>Write player.js beside index.html instead of inlining it. Package fallback output inlines instead.</summary>
    public bool SplitPlayer { get; init; } = true;

    /// <summary>Pages-offline preference: prefer a data URL over the companion file when media is within budget.</summary>
    public bool SingleFile { get; init; }

    /// <summary>Hosting support files and responsive media policy.</summary>
    public PublishWebOptions Web { get; init; } = new();

    /// <summary>Whether full HTML publishes also write a rebuildable output/publish-size.json measurement report.</summary>
    public bool WriteSizeReport { get; init; }

    /// <summary>Whether full publishes write a self-contained project.json escape hatch (never a ZIP entry).</summary>
    public bool WriteStoryJson { get; init; } = true;

    /// <summary>
    /// Opens each produced ZIP through <see cref="PackageVerifier"/> immediately before the call returns, failing the publish
    /// if the archive does not meet its stated SCORM/distribution requirements. Routine local preview rebuilds disable this
    /// for speed; verification remains the default for every other target.
    /// </summary>
    public bool VerifyPackage { get; init; } = true;

    /// <summary>A review copy (<see cref="Review.ReviewExchange"/>): the player's review feature ships with it.</summary>
    internal bool Review { get; init; }

    /// <summary>The languages the produced package will actually carry, resolved before basic publishing begins.</summary>
    internal IReadOnlyList<string> PackageLanguages { get; init; } = Array.Empty<string>();
}
