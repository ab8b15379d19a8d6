using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using NortaRo.Core.Templates;

namespace NortaRo.Core.Model;

/// <summary>
/// A slide = a stack of layers. Layer 0 (<see cref="BaseLayer"/>) is the slide itself. Layers above it
/// appear/disappear on triggers.
/// </summary>
public sealed class Slide : ModelObject
{
    private string _name = "Slide";
    private SlideLayoutMode _mode;
    private SlideTransition _transition = SlideTransition.None;
    private SlideAdvance _advance = SlideAdvance.ByUser;
    private string? _background;
    private string? _backgroundAssetId;
    private string? _notes;
    private string? _menuTitle;
    private string? _transcript;
    private bool _showInMenu = true;
    private SlideHeightMode _heightMode = SlideHeightMode.Content;
    private DrawSettings _draw;
    private SlidePlayerOptions? _playerOptions;
    private ResultSlideScope _resultScope;
    private SimulationTag? _simulation;
    /// <summary>
    /// Created eagerly so BaseLayer is never null, even before deserialization assigns one.
    /// </summary>
    private Layer _baseLayer = CreateBaseLayer();
    private bool _hidden;
    private bool _explicitPlayerTriggers;

    public ObservableCollection<Layer> Layers { get; set; } = [];

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public SlideLayoutMode Mode
    {
        get => _mode;
        set => SetProperty(ref _mode, value);
    }

    /// <summary>Hex color "#RRGGBB", or empty for transparent.</summary>
    public string? Background
    {
        get => _background;
        set => SetProperty(ref _background, value);
    }

    /// <summary>
    /// Id of the master layout used by this slide.
    /// </summary>
    public string? LayoutId { get; set; }

    /// <summary>
    /// Whether master-owned graphics are hidden on this slide; null leaves the layout as-is.
    /// </summary>
    public bool? HideMasterGraphics { get; set; }

    /// <summary>
    /// The course asset id of a picture painted as this slide's background.
    /// </summary>
    public string? BackgroundAssetId
    {
        get => _backgroundAssetId;
        set => SetProperty(ref _backgroundAssetId, value);
    }

    public SlideTransition Transition
    {
        get => _transition;
        // A null transition is stored as SlideTransition.None, so readers never see null here.
        set => SetProperty(ref _transition, value ?? SlideTransition.None);
    }

    public SlideAdvance Advance
    {
        get => _advance;
        set => SetProperty(ref _advance, value);
    }

    public string? Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    /// <summary>
    /// Marks this slide as a result slide and selects which results it shows; the default = a normal slide.
    /// </summary>
    public ResultSlideScope ResultScope
    {
        get => _resultScope;
        set => SetProperty(ref _resultScope, value);
    }

    /// <summary>
    /// Marks this slide as a simulation slide (<see cref="SimulationTag"/>); null for a normal slide.
    /// </summary>
    public SimulationTag? Simulation
    {
        get => _simulation;
        set => SetProperty(ref _simulation, value);
    }

    public string? MenuTitle
    {
        get => _menuTitle;
        set => SetProperty(ref _menuTitle, value);
    }

    /// <summary>
    /// The narration text (transcript) spoken for this slide, distinct from the speaker notes (<see cref="Notes"/>).
    /// Blank values are stored as null.
    /// </summary>
    public string? Transcript
    {
        get => _transcript;
        set => SetProperty(ref _transcript, string.IsNullOrWhiteSpace(value) ? null : value);
    }

    /// <summary>The player's content area for this slide.</summary>
    public SlideHeightMode HeightMode
    {
        get => _heightMode;
        set => SetProperty(ref _heightMode, value);
    }

    public bool ShowInMenu
    {
        get => _showInMenu;
        set => SetProperty(ref _showInMenu, value);
    }

    /// <summary>
    /// Suppresses the slide during normal navigation and excludes it from the generated menu.
    /// </summary>
    public bool Hidden
    {
        get => _hidden;
        set => SetProperty(ref _hidden, value);
    }

    /// <summary>Per-slide runtime behavior. A default value is stored as null.</summary>
    public SlidePlayerOptions? PlayerOptions
    {
        get => _playerOptions;
        // Normalizing default options to null keeps "no overrides" in one form, so a slide with
        // default options serializes the same as one with none.
        set => SetProperty(ref _playerOptions, value?.IsDefault == true ? null : value);
    }

    /// <summary>
    /// True only when <see cref="SlidePlayerOptions.Triggers"/> were explicitly authored,
    /// even when they equal the inferred defaults.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool ExplicitPlayerTriggers
    {
        get => _explicitPlayerTriggers;
        set => SetProperty(ref _explicitPlayerTriggers, value);
    }

    public DrawSettings Draw
    {
        get => _draw;
        set => SetProperty(ref _draw, value);
    }

    /// <summary>Layer 0 – the bottom layer that is always visible and holds the fixed slide content.</summary>
    public Layer BaseLayer
    {
        get => _baseLayer;
        set
        {
            // The base layer must exist, because AllLayers always yields it first.
            _baseLayer = value ?? throw new ArgumentNullException(nameof(value));
            // Forced true so any layer assigned here, including a deserialized one, is flagged as
            // the base layer.
            _baseLayer.IsBase = true;
        }
    }

    /// <summary>All layers from bottom (Base) to top.</summary>
    public IEnumerable<Layer> AllLayers()
    {
        // Base first, then Layers in collection order, giving bottom-to-top stacking that
        // FindLayer and AllObjects both follow.
        yield return BaseLayer;
        foreach (var layer in Layers) yield return layer;
    }

    /// <summary>
    /// Includes objects on every layer, not just the base; each layer decides what its own
    /// AllObjects covers.
    /// </summary>
    public IEnumerable<SlideObject> AllObjects() => AllLayers().SelectMany(l => l.AllObjects());

    public IEnumerable<Trigger> AllTriggers() => AllLayers().SelectMany(l => l.Triggers);

    /// <summary>Find a layer by id (null if not found).</summary>
    public Layer? FindLayer(string id) => AllLayers().FirstOrDefault(l => l.Id == id);

    /// <summary>The responsive root container of the Base Layer (responsive slides).</summary>
    [JsonIgnore]
    public ContainerObject? ResponsiveRoot => BaseLayer.ResponsiveRoot;

    /// <summary>
    /// Fixed slides start with an empty base layer, with objects placed by absolute position.
    /// </summary>
    public static Slide CreateFixed(string name) => new() { Name = name, Mode = SlideLayoutMode.Fixed };

    /// <summary>
    /// The object initializer adds the root to the existing base layer's Objects and does not
    /// replace that layer, so IsBase stays set.
    /// </summary>
    public static Slide CreateResponsive(string name) => new()
    {
        Name = name,
        Mode = SlideLayoutMode.Responsive,
        BaseLayer = { Objects = { CreateRootContainer() } }
    };

    /// <summary>
    /// Width 100 with Fill mode and Height 0 with Hug mode: the height follows the content, so 0 is
    /// only a starting value. Padding 24 on every side and a 16 px gap between children.
    /// </summary>
    public static ContainerObject CreateRootContainer() => new()
    {
        Name = "Root",
        Mode = ContainerMode.Flow,
        Direction = LayoutDirection.Column,
        WidthMode = SizeMode.Fill,
        HeightMode = SizeMode.Hug,
        Width = 100,
        Height = 0,
        Padding = Insets.Uniform(24),
        Gap = 16
    };

    /// <summary>A new layer with the base layer's duration; on a responsive slide it starts with its own root container.</summary>
    public Layer CreateLayer(string name)
    {
        // Copying the base duration keeps a new layer's timeline the same length as the slide's.
        var layer = new Layer { Name = name, Duration = BaseLayer.Duration };
        // A responsive layer needs its own root container, because layout flows from that root;
        // fixed layers start empty.
        if (Mode == SlideLayoutMode.Responsive)
            layer.Objects.Add(CreateRootContainer());
        return layer;
    }

    /// <summary>
    /// The default base layer is already flagged IsBase, since the field initializer bypasses the
    /// BaseLayer setter.
    /// </summary>
    private static Layer CreateBaseLayer() => new() { Name = "Base Layer", IsBase = true };
}
