using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using NortaRo.Core.Localization;
using NortaRo.Core.Theming;
using NortaRo.Core.Review;

namespace NortaRo.Core.Model;

/// <summary>Where player panels are docked.</summary>
public enum PanelPlacement
{
    /// <summary>Tabs in the title bar (the classic position).</summary>
    TitleBar,
    /// <summary>Vertical tabs in the left sidebar, under the course menu.</summary>
    Sidebar,
    /// <summary>Floating window in the slide canvas.</summary>
    Floating,
}

/// <summary>What a resource link does when the learner clicks it.</summary>
public enum PlayerLinkKind
{
    /// <summary>Opens the URL in a new browser tab (default).</summary>
    OpenUrl,
    /// <summary>Opens the slide in the pop-up viewer over the course.</summary>
    LightboxSlide,
    WebPage = OpenUrl,
    Lightbox = LightboxSlide,
    Slide = LightboxSlide,
}

/// <summary>
/// A picture or texture fill, written as text: <c>picture(asset, tile|stretch[, scale, x, y])</c>
/// or <c>texture(name, scale)</c>.
/// </summary>
public sealed record PicturePaint(bool IsTexture, string Source, bool Tile, double Scale, double OffsetX, double OffsetY)
{
    public static bool IsPicture([NotNullWhen(true)] string? value)
        => value is not null && (value.StartsWith("picture(", StringComparison.OrdinalIgnoreCase) || value.StartsWith("texture(", StringComparison.OrdinalIgnoreCase));

    public static bool TryParse(string? value, [NotNullWhen(true)] out PicturePaint? paint)
    {
        paint = null;
        if (!IsPicture(value) || !value.EndsWith(')')) return false;
        var texture = value.StartsWith("texture(", StringComparison.OrdinalIgnoreCase);
        var start = value.IndexOf('(') + 1;
        // Takes the text between the first '(' and the closing ')'. For "picture(a1, tile, 150, 5,
        // -5)" the parts are ["a1","tile","150","5","-5"].
        var parts = value.Substring(start, value.Length - 1 - start).Split(',', StringSplitOptions.TrimEntries);

        // Reads part i as an invariant-culture number, ignoring a trailing '%'. A missing or
        // unreadable part gives the fallback, so "picture(a1, tile, big)" gets scale 100.
        double Number(int i, double fallback)
            => parts.Length > i && double.TryParse(parts[i].TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : fallback;

        // An empty first argument, as in "picture()" or "picture(, tile)", is not a fill.
        if (parts.Length == 0 || parts[0].Length == 0) return false;
        if (texture)
        {
            // Texture names must be in the built-in library; the name is then stored in lower
            // case, so Format always writes the canonical spelling.
            if (!TextureLibrary.Names.Contains(parts[0], StringComparer.OrdinalIgnoreCase)) return false;
            // Textures always tile and ignore offsets; the scale is clamped to 10–1000, so
            // "texture(wood, 5)" gives scale 10.
            paint = new PicturePaint(true, parts[0].ToLowerInvariant(), true, Math.Clamp(Number(1, 100), 10, 1000), 0, 0);
            return true;
        }
        // Only the word "tile" turns tiling on; "stretch", anything else or a missing mode
        // stretches.
        var tile = parts.Length > 1 && parts[1].Equals("tile", StringComparison.OrdinalIgnoreCase);
        // Scale is the third argument, clamped to 10–1000; offsets are the fourth and fifth and
        // are not clamped.
        paint = new PicturePaint(false, parts[0], tile, Math.Clamp(Number(2, 100), 10, 1000), Number(3, 0), Number(4, 0));
        return true;
    }

    public string Format()
    {
        // "0.##" with the invariant culture keeps at most two decimals and always uses '.', so
        // 12.345 is written as "12.35" and the text parses back the same on any machine.
        static string F(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);
        if (IsTexture) return $"texture({Source}, {F(Scale)})";
        var sb = new StringBuilder("picture(").Append(Source).Append(", ").Append(Tile ? "tile" : "stretch");
        // A stretched picture is written without scale or offsets, so those values are lost on a
        // round trip through the text: "picture(a1, stretch, 150)" comes back at scale 100.
        if (Tile)
            sb.Append(", ").Append(F(Scale)).Append(", ").Append(F(OffsetX)).Append(", ").Append(F(OffsetY));
        return sb.Append(')').ToString();
    }

    /// <summary>
    /// The scale is not clamped here; a value below 10 is clamped only when the text is parsed
    /// again.
    /// </summary>
    public static string Picture(string assetId, bool tile = false, double scale = 100)
        => new PicturePaint(false, assetId, tile, scale, 0, 0).Format();

    public static string Texture(string name, double scale = 100)
        => new PicturePaint(true, name, true, scale, 0, 0).Format();

    /// <summary>
    /// Textures always tile, so a texture fill is returned unchanged; text that does not parse is
    /// also returned unchanged.
    /// </summary>
    public static string WithTile(string fill, bool tile)
        => TryParse(fill, out var paint) && !paint.IsTexture ? (paint with { Tile = tile }).Format() : fill;

    /// <summary>
    /// The clamp keeps the stored scale in the same 10–1000 range that TryParse enforces.
    /// </summary>
    public static string WithScale(string fill, double scale)
        => TryParse(fill, out var paint) ? (paint with { Scale = Math.Clamp(scale, 10, 1000) }).Format() : fill;

    /// <summary>The asset id of a picture fill, or <c>null</c> for textures and other fills.</summary>
    public static string? AssetIdOf(string fill)
        => TryParse(fill, out var paint) && !paint.IsTexture ? paint.Source : null;
}

/// <summary>
/// A clickable link shown in the player's Resources panel — a web page or a slide opened
/// in a lightbox — labelled by a title text the author chooses.
/// </summary>
public sealed class PlayerLink : ModelObject
{
    private string _title = string.Empty;
    private PlayerLinkKind _kind;
    private string _url;
    private string _slideId;

    /// <summary>The link text shown in the panel.</summary>
    public string Title { get => _title; set => SetProperty(ref _title, value ?? string.Empty); }
    public PlayerLinkKind Kind { get => _kind; set => SetProperty(ref _kind, value); }
    /// <summary>The address for <see cref="PlayerLinkKind.OpenUrl"/> (http, https, mailto…).</summary>
    public string Url { get => _url; set => SetProperty(ref _url, value); }
    /// <summary>The target slide for <see cref="PlayerLinkKind.LightboxSlide"/>.</summary>
    public string SlideId { get => _slideId; set => SetProperty(ref _slideId, value); }
}

/// <summary>
/// Whether a <see cref="PlayerLink"/> is valid and where its web address is allowed to
/// point.
/// </summary>
public static class PlayerLinkRules
{
    /// <summary>What is wrong with the link — a few words for the panel to show, or
    /// <c>null</c> when it is fine.</summary>
    public static string? Problem(PlayerLink link, Project project)
    {
        ArgumentNullException.ThrowIfNull(link);
        ArgumentNullException.ThrowIfNull(project);
        if (string.IsNullOrWhiteSpace(link.Title))
            return "The link has no title.";
        if (link.Kind == PlayerLinkKind.LightboxSlide)
        {
            if (string.IsNullOrEmpty(link.SlideId))
                return "Choose the slide the link opens.";
            // Only scene slides count, so a link to a question-bank slide is reported as deleted.
            if (!project.AllSlides().Any(s => s.Id == link.SlideId))
                return "The slide the link opens was deleted.";
            return null;
        }
        var url = link.Url?.Trim();
        if (string.IsNullOrEmpty(url) || url is "https://" or "http://")
            return "Type the web address the link opens.";
        return IsSafeUrl(url) ? null : "Only web (http, https), mail (mailto), phone (tel) and relative addresses can be opened.";
    }

    /// <summary>
    /// Whether <paramref name="url"/> may be opened in a new browser tab. Absolute web,
    /// mail and phone addresses and relative ones qualify; any other scheme —
    /// <c>javascript:</c> included — does not.
    /// </summary>
    public static bool IsSafeUrl(string? url)
    {
        // Tabs and line breaks anywhere, and control characters or spaces at either end, are
        // dropped first, as browsers do before reading the scheme.
        var u = Regex.Replace(Regex.Replace(url ?? string.Empty, @"[\t\n\r]", string.Empty), @"^[\x00-\x20]+|[\x00-\x20]+$", string.Empty).Trim();
        if (u.Length == 0) return false;
        // Web, mail and phone schemes are let through first, so the general scheme test below does
        // not reject them.
        if (Regex.IsMatch(u, @"^(https?:|mailto:|tel:)", RegexOptions.IgnoreCase)) return true;
        // Any other scheme, such as javascript: or data:, is refused. A colon that comes after a
        // slash or a dot, as in "docs/a:b" or "./x", is not a scheme and passes as relative.
        return !Regex.IsMatch(u, @"^[a-z][a-z0-9+.-]*:", RegexOptions.IgnoreCase);
    }
}

/// <summary>
/// Which side panels exist in the player, how they are ordered in the title-bar tab row,
/// and where each one is docked — see <see cref="PanelPlacement"/>.
/// </summary>
public static class PlayerPanelLayout
{
    /// <summary>The side panels (the course Menu is not one of them).</summary>
    public static IReadOnlyList<string> Ids { get; } =
        ["glossary", "resources", "notes"];

    /// <summary>
    /// Must list exactly the ids in Ids; Parse uses Ids to fill gaps, and AllOrders lists the six
    /// permutations of these three ids.
    /// </summary>
    public const string DefaultOrder = "glossary,resources,notes";

    /// <summary>Every possible order of the side panels.</summary>
    public static IReadOnlyList<string> AllOrders { get; } =
        [DefaultOrder, "glossary,notes,resources", "resources,glossary,notes",
            "resources,notes,glossary", "notes,glossary,resources", "notes,resources,glossary"];

    /// <summary>The side panels, in display order. Unknown ids are dropped, missing ones
    /// are appended in the default order — stored layouts can never lose a panel.</summary>
    public static IReadOnlyList<string> Parse(string? order)
    {
        var result = new List<string>(Ids.Count);
        // Tokens are trimmed and lower-cased, and a repeated id is kept only at its first
        // position. "Notes, notes ,x" gives notes, glossary, resources.
        foreach (var raw in (order ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var id = raw.ToLowerInvariant();
            if (Ids.Contains(id) && !result.Contains(id)) result.Add(id);
        }
        // Any panel missing from the stored text is appended in the default order, so the result
        // always holds all three ids exactly once.
        foreach (var id in Ids)
            if (!result.Contains(id)) result.Add(id);
        return result;
    }

    /// <summary>Normalised comma-separated form (every id once, in the given valid order —
    /// missing panels get the default appended).</summary>
    public static string Normalize(string? order) => string.Join(",", Parse(order));

    public static string DisplayName(string id) => id switch
    {
        "glossary" => "Glossary",
        "resources" => "Resources",
        "notes" => "Notes",
        _ => id,
    };

    public static string DisplayOrder(string order) =>
        string.Join(", ", Parse(order).Select(DisplayName));

    /// <summary>Where the panel with this id is docked (unknown ids report
    /// <see cref="PanelPlacement.TitleBar"/>).</summary>
    public static PanelPlacement PlacementOf(PlayerSettings s, string id) => id switch
    {
        "glossary" => s.GlossaryPlacement,
        "resources" => s.ResourcesPlacement,
        "notes" => s.NotesPlacement,
        _ => PanelPlacement.TitleBar,
    };

    /// <summary>Name of the <see cref="PlayerSettings"/> property holding the panel's
    /// placement (for the UI).</summary>
    public static string PlacementProperty(string id) => id switch
    {
        "glossary" => nameof(PlayerSettings.GlossaryPlacement),
        "resources" => nameof(PlayerSettings.ResourcesPlacement),
        "notes" => nameof(PlayerSettings.NotesPlacement),
        _ => throw new ArgumentOutOfRangeException(nameof(id), id, "Unknown panel id."),
    };

    /// <summary>Whether the panel has anything to show and its switch is on (a panel that
    /// is off, or empty, gets no sidebar tab).</summary>
    public static bool IsShown(Project p, string id) => id switch
    {
        "glossary" => p.Player.ShowGlossary && p.Glossary.Any(t => !string.IsNullOrWhiteSpace(t.Term)),
        "resources" => p.Player.ShowResources && p.Resources.Count > 0,
        "notes" => p.Player.ShowNotes,
        _ => false,
    };

    /// <summary>Panels shown in the sidebar — in the user's panel order, filtered by
    /// placement.</summary>
    public static IReadOnlyList<string> SidebarPanels(Project p) =>
        Parse(p.Player.PanelOrder).Where(id => PlacementOf(p.Player, id) == PanelPlacement.Sidebar && IsShown(p, id)).ToList();

    /// <summary>Short text for the settings UI: what will be in the sidebar.</summary>
    public static string SidebarSummary(Project p)
    {
        var parts = new List<string>();
        if (p.Player.ShowSidebarMenu) parts.Add("Menu");
        parts.AddRange(SidebarPanels(p).Select(DisplayName));
        // The course menu is not one of the panels, so it is added ahead of them here.
        if (parts.Count == 0) return "No sidebar (the menu is off and no panel is placed in the sidebar).";
        // A lone menu is described as "no tabs", since with nothing else to switch to no tab row
        // is needed.
        if (parts.Count == 1 && p.Player.ShowSidebarMenu) return "Sidebar: the course menu only (no tabs).";
        return "Sidebar tabs: " + string.Join(", ", parts);
    }
}

public sealed class Project : ModelObject
{
    /// <summary>
    /// The schema version new projects are stamped with; a loaded project keeps the value it was
    /// saved with.
    /// </summary>
    public const int CurrentSchemaVersion = 15;

    private int _schemaVersion = CurrentSchemaVersion;
    public int SchemaVersion { get => _schemaVersion; set => SetProperty(ref _schemaVersion, value); }

    private string _title = "Untitled Course";
    public string Title { get => _title; set => SetProperty(ref _title, value); }
    private string? _description;
    public string? Description { get => _description; set => SetProperty(ref _description, value); }
    private string? _author;
    public string? Author { get => _author; set => SetProperty(ref _author, value); }
    private string? _keywords;
    public string? Keywords { get => _keywords; set => SetProperty(ref _keywords, value); }
    private int _estimatedMinutes;
    /// <summary>
    /// The estimate is clamped to 0–100000 minutes, so negative input is stored as 0.
    /// </summary>
    public int EstimatedMinutes { get => _estimatedMinutes; set => SetProperty(ref _estimatedMinutes, Math.Clamp(value, 0, 100000)); }
    private string _language = "en";
    public string Language { get => _language; set => SetProperty(ref _language, value); }

    private double _slideWidth = 1280;
    /// <summary>
    /// Width and height are kept at least 1, so size ratios never divide by zero.
    /// </summary>
    public double SlideWidth { get => _slideWidth; set => SetProperty(ref _slideWidth, Math.Max(1, value)); }
    private double _slideHeight = 720;
    public double SlideHeight { get => _slideHeight; set => SetProperty(ref _slideHeight, Math.Max(1, value)); }

    public Theme Theme { get; set; } = new();
    public ThemeLibrary ThemeLibrary { get; set; } = new();
    public ObservableCollection<SlideMaster> Masters { get; set; } = new();
    /// <summary>
    /// Slides held only in memory are never saved, but FindObject and Locate still search them.
    /// </summary>
    [JsonIgnore]
    public List<Slide> TransientSlides { get; } = new();
    public PlayerSettings Player { get; set; } = new();
    public ResponsiveSettings Responsive { get; set; } = new();
    public QuizSettings Quiz { get; set; } = new();
    public LmsSettings Lms { get; set; } = new();
    public ObservableCollection<Variable> Variables { get; set; } = new();
    public ObservableCollection<Scene> Scenes { get; set; } = new();
    public ObservableCollection<Asset> Assets { get; set; } = new();
    public ObservableCollection<QuestionBank> Banks { get; set; } = new();
    public LocalizationData Localization { get; set; } = new();
    public ObservableCollection<GlossaryTerm> Glossary { get; set; } = new();
    public ObservableCollection<ResourceItem> Resources { get; set; } = new();

    private string? _startSlideId;
    /// <summary>Id of the slide the course opens at, if any.</summary>
    public string? StartSlideId { get => _startSlideId; set => SetProperty(ref _startSlideId, value); }
    public BackgroundAudioSettings BackgroundAudio { get; set; } = new();
    public ObservableCollection<ReviewComment> Comments { get; set; } = new();
    public ObservableCollection<SymbolDefinition> Symbols { get; set; } = new();

    /// <summary>Provenance of the project's slide size.</summary>
    public ProjectTemplateInfo? Template { get; set; }

    /// <summary>Layout new slides adopt automatically.</summary>
    public string? DefaultLayoutId { get; set; }

    private ShapeObject? _defaultShape;
    /// <summary>Defaults for new shapes / text boxes.</summary>
    public ShapeObject? DefaultShape { get => _defaultShape; set => SetProperty(ref _defaultShape, value); }
    private TextBoxObject? _defaultTextBox;
    public TextBoxObject? DefaultTextBox { get => _defaultTextBox; set => SetProperty(ref _defaultTextBox, value); }
    private IReadOnlyList<SlideGuide>? _guides;
    /// <summary>Authoring-only layout guides; an empty list is stored as <c>null</c>.</summary>
    public IReadOnlyList<SlideGuide>? Guides { get => _guides; set => SetProperty(ref _guides, value is { Count: > 0 } ? value : null); }

    /// <summary>Shallow structural copy.</summary>
    internal Project ShallowCopy() => (Project)MemberwiseClone();

    public const string StarterBankName = "Question Bank 1";

    public static Project CreateNew(string title = "Untitled Course")
    {
        var p = new Project { Title = title };
        var scene = new Scene { Name = "Scene 1" };
        scene.Slides.Add(Slide.CreateFixed("Slide 1"));
        p.Scenes.Add(scene);
        // Theme setup runs after the first scene is added, so it works on a project that already
        // has a slide.
        NortaRo.Core.Theming.ProjectThemes.EnsureSetup(p);
        return p;
    }

    /// <summary>
    /// A new project that also carries the starter question bank.
    /// <see cref="CreateNew"/> stays bank-free.
    /// </summary>
    public static Project CreateNewWithStarterBank(string title = "Untitled Course")
        => WithStarterBank(CreateNew(title));

    public static Project WithStarterBank(Project p)
    {
        // Adds the starter bank only to a project with no banks, so calling this twice never
        // creates a second one.
        if (p.Banks.Count == 0) p.Banks.Add(new QuestionBank { Name = StarterBankName });
        return p;
    }

    public IEnumerable<Slide> AllSlides() => Scenes.SelectMany(s => s.Slides);
    public IEnumerable<Slide> BankSlides() => Banks.SelectMany(b => b.Slides);
    public IEnumerable<Slide> AllSlidesAndBankSlides() => AllSlides().Concat(BankSlides());

    /// <summary>
    /// Falls back to the first slide when the start id is unset or names a slide that no longer
    /// exists; the result is null only when there are no slides.
    /// </summary>
    public Slide? GetStartSlide()
        => AllSlides().FirstOrDefault(s => s.Id == StartSlideId) ?? AllSlides().FirstOrDefault();

    /// <summary>
    /// Looks only at scene slides, not bank or transient slides.
    /// </summary>
    public Slide? FindSlide(string id) => AllSlides().FirstOrDefault(s => s.Id == id);
    public Scene? FindScene(string id) => Scenes.FirstOrDefault(s => s.Id == id);
    public Scene? FindSceneOf(Slide slide) => Scenes.FirstOrDefault(s => s.Slides.Contains(slide));
    public Layer? FindLayer(string id) => AllSlides().SelectMany(s => s.AllLayers()).FirstOrDefault(l => l.Id == id);
    public SlideMaster? FindMaster(string? id) => id is null ? null : Masters.FirstOrDefault(m => m.Id == id);
    public SlideLayout? FindLayout(string? id) => id is null ? null : Masters.SelectMany(m => m.Layouts).FirstOrDefault(l => l.Id == id);
    public SlideMaster? FindMasterOf(SlideLayout layout) => Masters.FirstOrDefault(m => m.Layouts.Contains(layout));
    public Variable? FindVariable(string name) => Variables.FirstOrDefault(v => v.Name == name);
    public Asset? FindAsset(string id) => Assets.FirstOrDefault(a => a.Id == id);

    public SlideObject? FindObject(string id)
        => AllSlides().Concat(BankSlides()).Concat(TransientSlides).SelectMany(s => s.AllObjects()).FirstOrDefault(o => o.Id == id);

    public ObjectLocation? Locate(SlideObject obj)
    {
        foreach (var slide in AllSlides().Concat(BankSlides()).Concat(TransientSlides))
        {
            var loc = ObjectLocation.Find(slide, obj);
            if (loc is not null) return loc;
        }
        return null;
    }
}
