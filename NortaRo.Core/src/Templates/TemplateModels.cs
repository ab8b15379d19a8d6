using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>
/// A template is a package: objects (themes, slide masters with layouts,
/// sample slides, variants), files (assets, thumbnails, license text) and a
/// manifest with compatibility information.
/// </summary>
public sealed class TemplateManifest
{
    /// <summary>Format tag of a template package.</summary>
    public const string FormatTag = "cftemplate";
    /// <summary>
    /// Describes the package layout only; raise it when the zip structure changes.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>Format version of the package itself (not the project schema).</summary>
    public int Version { get; set; } = CurrentVersion;
    /// <summary>Project schema version the template targets.</summary>
    public int ModelSchema { get; set; } = 15;
    /// <summary>Oldest NortaRo version the template expects.</summary>
    public string MinAppVersion { get; set; } = "1.0";
    /// <summary>
    /// Each new manifest gets a fresh id; Install matches templates by this id when replacing.
    /// </summary>
    public string Id { get; set; } = Core.Model.Ids.New();
    public string Name { get; set; } = "Template";
    public string Description { get; set; } = "";
    public string Author { get; set; } = "";
    public string License { get; set; } = "";
    /// <summary>Deterministic default timestamp (UTC).</summary>
    public DateTime CreatedUtc { get; set; } = new(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public List<string> Categories { get; set; } = new();
    public List<string> Tags { get; set; } = new();
    /// <summary>
    /// Base slide size in design units, 16:9 by default (1280 x 720).
    /// </summary>
    public double BaseWidth { get; set; } = 1280;
    public double BaseHeight { get; set; } = 720;
    public string Source { get; set; } = "authored";
    /// <summary>Optional variant id the preview initially shows.</summary>
    public string? DefaultVariantId { get; set; }
    public string? ContentHash { get; set; }
    /// <summary>
    /// Nullable so that a manifest can leave it out; the library treats null as not featured.
    /// </summary>
    public bool? Featured { get; set; }
}

/// <summary>One selectable combination of a theme and a mode.</summary>
public sealed class TemplateVariant
{
    public string Id { get; set; } = Core.Model.Ids.New();
    public string Name { get; set; } = "Default";
    /// <summary>
    /// Should match the id of one of the package's Themes.
    /// </summary>
    public string ThemeId { get; set; } = "";          // references a CourseTheme in the package
    public string Mode { get; set; } = "light";
    public string? ThemeVariantId { get; set; }
}

public sealed class TemplateSample
{
    public Slide Slide { get; set; } = new();
    public string Kind { get; set; } = "content";
    public string? Group { get; set; }
}

/// <summary>A template package in memory.</summary>
public sealed class TemplatePackage
{
    public TemplateManifest Manifest { get; set; } = new();
    public List<CourseTheme> Themes { get; set; } = new();
    public List<SlideMaster> Masters { get; set; } = new();
    public List<TemplateSample> Samples { get; set; } = new();
    public List<TemplateVariant> Variants { get; set; } = new();
    public List<Asset> Assets { get; set; } = new();
    /// <summary>Asset id to file bytes.</summary>
    public Dictionary<string, byte[]> AssetData { get; set; } = new();
    /// <summary>Thumbnail name to bytes.</summary>
    public Dictionary<string, byte[]> Thumbs { get; set; } = new();
    /// <summary>License text, when present.</summary>
    public string? LicenseText { get; set; }

    /// <summary>
    /// Flattens the layouts of every master in master order; a master with no layouts adds nothing.
    /// </summary>
    public IEnumerable<SlideLayout> AllLayouts() => Masters.SelectMany(m => m.Layouts);
}

/// <summary>A template's designs loaded with fresh ids and ready to add to a project: the
/// content (and feedback) master, their themes with the variant baked in, the old → new layout
/// and asset ids, and the media imported for them.</summary>
public sealed class ImportedDesign
{
    public SlideMaster Content { get; set; } = null!;
    public SlideMaster? Feedback { get; set; }
    public TemplatePackage Package { get; set; } = null!;
    public TemplateVariant? Variant { get; set; }
    public List<CourseTheme> Themes { get; } = new();
    /// <summary>Package layout id → imported layout id.</summary>
    public Dictionary<string, string> LayoutMap { get; } = new();
    /// <summary>Package asset id → project asset id.</summary>
    public Dictionary<string, string> AssetMap { get; } = new();
    /// <summary>Assets imported into the store that the project must list.</summary>
    public List<Asset> NewAssets { get; } = new();
    public List<string> Warnings { get; } = new();
}

/// <summary>How <see cref="TemplateService.CreateProject"/> starts a project from a template.</summary>
public sealed class CreateProjectOptions
{
    public string? Title { get; init; }
    /// <summary>The look to use; null takes the template's default variant.</summary>
    public TemplateVariant? Variant { get; init; }
    public bool IncludeFeedbackMaster { get; init; } = true;
    /// <summary>Copy the template's sample slides into the new project.</summary>
    public bool IncludeSamples { get; init; }
}
