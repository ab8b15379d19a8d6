/*
 * Builds the published story JSON and the list of assets it uses, for a scope of scenes or slides
 * chosen by the options. Build first prunes hidden objects and flattens layouts, then makes a
 * single-use builder whose fields collect used assets, packages and warnings while BuildStory
 * runs; those collections become the result. Other fields hold the slide currently being written.
 * SelectScope turns the options into scene and slide lists, and the private helpers write
 * background audio, chart blocks and choice glyphs onto JSON objects.
 */
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Charts;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Layout;

namespace NortaRo.Publish;

public sealed partial class StoryBuilder
{
  public const int FormatVersion = 1;
  private readonly Project _project;
  private readonly PublishOptions _options;
  /// <summary>
  /// Assets referenced by the output, keyed by ordinal id; their values become the asset list of
  /// the build result.
  /// </summary>
  private readonly Dictionary<string, Asset> _used = new(StringComparer.Ordinal);
  /// <summary>
  /// Warnings gathered while building, returned as they are with the result.
  /// </summary>
  private readonly List<string> _warnings = [];
  private double _layerDuration;
  private Slide _slide = null!;
  private List<SlideObject> _slideObjects = [];
  private LayoutResult _fixedLayout = null!;
  /// <summary>
  /// Package assets, returned as the last item of the build result.
  /// </summary>
  private readonly Dictionary<string, Asset> _packages = new(StringComparer.Ordinal);
  private IReadOnlyDictionary<string, string> _searchText = null!;

  private static readonly Dictionary<Type, KindWriter> s_kindWriters =
    CreateKindWriters();

  internal const double PanoramaHotspotSize = 32d;
  private static readonly Scene BankScene = new() { Id = "banks", Name = "Question banks" };
  private bool? _tagsNeeded;
  /// <summary>
  /// Pairs each JSON key with the player feature flag it reads.
  /// </summary>
  private static readonly (string, Func<EffectivePlayerFeatures, bool>)[] SlideFeatures =
  [
    ("prev", f => f.Prev), ("next", f => f.Next), ("submit", f => f.Submit), ("swipe", f => f.Swipe), ("menu", f => f.Menu),
    ("seekbar", f => f.Seekbar), ("title", f => f.Title), ("resources", f => f.Resources), ("allowSeeking", f => f.AllowSeeking),
  ];

  /// <summary>
  /// Only Build creates a builder, so each instance serves one build.
  /// </summary>
  private StoryBuilder(Project project, PublishOptions options)
  {
    _project = project;
    _options = options;
  }

  /// <summary>
  /// Build <c>story.json</c> and the asset list for the selected scope.
  /// </summary>
  public static StoryBuildResult Build(Project project, PublishOptions options)
  {
    ArgumentNullException.ThrowIfNull(project);
    ArgumentNullException.ThrowIfNull(options);
    // Hidden objects are pruned before flattening, and everything after this uses the pruned and
    // flattened project instead of the one passed in.
    project = LayoutFlattener.Flatten(HiddenObjects.Prune(project));
    var builder = new StoryBuilder(project, options);
    JsonObject story = builder.BuildStory();
    // Font warnings come after any warnings added while the story was built.
    builder._warnings.AddRange(ThemeCssGenerator.FontWarnings(project));
    return new StoryBuildResult(
      story,
      builder._used.Values.ToList(),
      builder._warnings,
      builder._packages.Values.ToList());
  }

  /// <summary>The scenes/slides selected by the options.</summary>
  public static IReadOnlyList<(Scene Scene, IReadOnlyList<Slide> Slides)> SelectScope(Project project, PublishOptions options)
  {
    switch (options.Scope)
    {
      case PublishScope.Scene:
      {
        // A null ScopeId is treated like an unknown id and gives the same ArgumentException.
        Scene? scene = options.ScopeId is null ? null : project.FindScene(options.ScopeId);
        if (scene is null)
          throw new ArgumentException($"Scene '{options.ScopeId}' was not found.", nameof(options));
        return [(scene, scene.Slides.ToList())];
      }
      case PublishScope.Slide:
      {
        Slide? slide = options.ScopeId is null ? null : project.FindSlide(options.ScopeId);
        if (slide is null)
          throw new ArgumentException($"Slide '{options.ScopeId}' was not found.", nameof(options));
        // A slide with no owning scene is paired with the first scene of the project.
        return [(project.FindSceneOf(slide) ?? project.Scenes[0], [slide])];
      }
      default:
        // The whole course keeps only scenes that have at least one slide.
        return project.Scenes
          .Select(s => (s, (IReadOnlyList<Slide>)s.Slides.ToList()))
          .Where(t => t.Item2.Count > 0)
          .ToList();
    }
  }

  /// <summary>The course's background audio, for the <c>story</c> object. A track that is not an audio file is skipped with a warning.</summary>
  private void AddBackgroundAudio(JsonObject story)
  {
    BackgroundAudioSettings background = _project.BackgroundAudio;
    if (!background.IsEnabled)
      return;

    JsonArray tracks = [];
    // The index is 1-based and also counts skipped tracks, so a warning names the track's place in
    // the settings; a non-audio third track is reported as track 3.
    int index = 0;
    foreach (string assetId in background.Tracks)
    {
      index++;
      Asset? asset = _project.FindAsset(assetId);
      // An id with no matching asset is not skipped here; it goes on to AssetUrl, and the track is
      // added only if a URL comes back.
      if (asset is not null && asset.Kind != AssetKind.Audio)
      {
        _warnings.Add($"Background audio track {index} ({asset.OriginalName}) is not an audio file and was left out.");
        continue;
      }
      string? url = AssetUrl(assetId, $"background audio track {index}");
      if (url is not null)
        tracks.Add(url);
    }
    // When no track gives a URL, the story gets no backgroundAudio key at all.
    if (tracks.Count == 0)
      return;

    story["backgroundAudio"] = new JsonObject
    {
      ["tracks"] = tracks,
      ["volume"] = R(background.Volume),
      ["loop"] = background.Loop,
      ["fade"] = R(background.FadeSeconds),
      ["duck"] = background.DuckUnderMedia,
      ["duckLevel"] = R(background.DuckLevel),
      ["toggle"] = background.ShowToggle,
    };
  }

  /// <summary>The per-slide background-audio choice.</summary>
  private void AddSlideBackgroundAudio(JsonObject slideJson, Slide slide)
  {
    if (!_project.BackgroundAudio.IsEnabled)
      return;
    // Only an explicit opt-out is written, so slides that play the background audio carry no
    // bgAudio key.
    if (slide.PlayerOptions is { PlaysBackgroundAudio: false })
      slideJson["bgAudio"] = false;
  }

  /// <summary>The chart block the runtime draws.</summary>
  private static void WriteChart(JsonObject j, ChartObject c)
  {
    JsonObject chart = new()
    {
      ["type"] = E(c.Type),
      ["categories"] = new JsonArray(c.Data.Categories.Select(x => (JsonNode)JsonValue.Create(x)!).ToArray()),
      ["series"] = new JsonArray(
        c.Data.Series.Select((s, i) => (JsonNode)new JsonObject
        {
          ["name"] = s.Name,
          ["values"] = new JsonArray(c.Data.Categories.Select((_, k) =>
            (JsonNode)JsonValue.Create(s.ValueAt(k))!).ToArray()),
          ["color"] = c.Data.SeriesColor(i),
        }).ToArray()),
      ["fontSize"] = R(c.FontSize),
      ["legend"] = c.ShowLegend,
      ["showValues"] = c.ShowValues,
      ["gridlines"] = c.ShowGridlines,
      ["format"] = c.ValueFormat is { } f
        ? new JsonObject
        {
          ["decimals"] = f.Decimals,
          ["thousands"] = f.Thousands,
          ["prefix"] = f.Prefix,
          ["suffix"] = f.Suffix,
        }
        : null,
      ["description"] = c.Describe(),
    };
    // Auto writes no legendPosition key.
    if (c.LegendPosition != ChartLegendPosition.Auto)
      chart["legendPosition"] = E(c.LegendPosition);
    if (c.AxisMin is { } min)
      chart["axisMin"] = min;
    if (c.AxisMax is { } max)
      chart["axisMax"] = max;
    // Blank or whitespace-only titles are left out, and the others are trimmed.
    if (!string.IsNullOrWhiteSpace(c.Title))
      chart["title"] = c.Title.Trim();
    if (!string.IsNullOrWhiteSpace(c.CategoryAxisTitle))
      chart["categoryAxisTitle"] = c.CategoryAxisTitle.Trim();
    if (!string.IsNullOrWhiteSpace(c.ValueAxisTitle))
      chart["valueAxisTitle"] = c.ValueAxisTitle.Trim();
    // The course variable and the series/category it reads from.
    if (c.VariableName is { Length: > 0 } variable)
    {
      chart["variableName"] = variable;
      chart["boundSeries"] = c.BoundSeries;
      chart["boundCategory"] = c.BoundCategory;
    }
    j["chart"] = chart;
  }

  /// <summary>
  /// A choice's glyph font size, its glyph box on a non-responsive course,
  /// and a radio button's value.
  /// </summary>
  private static void AddChoiceGlyph(JsonObject j, SlideObject o, bool responsive)
  {
    double? font = ChoiceGlyph.LabelFontSize(o.Text);
    // Glyph sizes are rounded to three decimals.
    j["glyphFont"] = Math.Round(font!.Value, 3);
    // On a responsive course the glyph tracks the object size; a pinned box
    // would stop that.
    if (!responsive)
      j["glyphBox"] = Math.Round(Math.Max(0, Math.Min(o.Width, o.Height)), 3);

    // Only radio buttons with a non-empty value get a value key.
    if (o is RadioButtonObject { Value: { Length: > 0 } value })
      j["value"] = value;
  }
}
