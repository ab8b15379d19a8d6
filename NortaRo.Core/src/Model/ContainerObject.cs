using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>Absolute children on the canvas, or auto-laid-out children that NortaRo arranges and resizes.</summary>
public sealed class ContainerObject : SlideObject
{
    private ContainerMode _mode;
    /// <summary>Whether the container lays out its children itself or they keep their own x/y.</summary>
    public ContainerMode Mode
    {
        get => _mode;
        set => SetProperty(ref _mode, value);
    }

    private LayoutDirection _direction;
    public LayoutDirection Direction
    {
        get => _direction;
        set => SetProperty(ref _direction, value);
    }

    private WrapMode _wrapMode;
    /// <summary>Line wrapping for flow layouts: <see cref="WrapMode.NoWrap"/> keeps one line,
    /// <see cref="WrapMode.Wrap"/> flows onto new lines.</summary>
    public WrapMode WrapMode
    {
        get => _wrapMode;
        set
        {
            // Wrap is derived from WrapMode, so listeners of Wrap are notified only when WrapMode
            // really changes.
            if (SetProperty(ref _wrapMode, value))
                OnPropertyChanged(nameof(Wrap));
        }
    }

    /// <summary>Whether a flow lays out on several lines — the boolean face of <see cref="WrapMode"/>.</summary>
    [JsonIgnore]
    public bool Wrap
    {
        get => WrapMode != WrapMode.NoWrap;
        // Setting Wrap to true keeps a wrapping mode that is already set and only moves NoWrap to
        // Wrap; false always moves to NoWrap.
        set => WrapMode = value
            ? WrapMode == WrapMode.NoWrap ? WrapMode.Wrap : WrapMode
            : WrapMode.NoWrap;
    }

    private bool _adaptive;
    /// <summary>Whether the flow adapts its layout to the available width.</summary>
    public bool Adaptive
    {
        get => _adaptive;
        set => SetProperty(ref _adaptive, value);
    }

    private double _gap;
    public double Gap
    {
        get => _gap;
        // A negative gap is stored as 0.
        set => SetProperty(ref _gap, Math.Max(0, value));
    }

    private Insets _padding;
    public Insets Padding
    {
        get => _padding;
        set => SetProperty(ref _padding, value);
    }

    private JustifyContent _justify;
    public JustifyContent Justify
    {
        get => _justify;
        set => SetProperty(ref _justify, value);
    }

    private AlignItems _alignItems = AlignItems.Stretch;
    public AlignItems AlignItems
    {
        get => _alignItems;
        set => SetProperty(ref _alignItems, value);
    }

    private ContainerRole _role;
    public ContainerRole Role
    {
        get => _role;
        set => SetProperty(ref _role, value);
    }

    private ScrollOptions? _scroll;
    /// <summary>
    /// The scroll behaviour when this container is a scroll panel; null marks an ordinary container
    /// and is left out of the file.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ScrollOptions? Scroll
    {
        get => _scroll;
        set
        {
            // IsScrollPanel follows Scroll, so it is notified only when Scroll actually changes.
            if (SetProperty(ref _scroll, value))
                OnPropertyChanged(nameof(IsScrollPanel));
        }
    }

    /// <summary>Whether this container is a scroll panel — it carries <see cref="Scroll"/> options.</summary>
    [JsonIgnore]
    public bool IsScrollPanel => _scroll is not null;

    private string? _preset;
    /// <summary>The gallery preset this container was created from, when there was one.</summary>
    public string? Preset
    {
        get => _preset;
        set => SetProperty(ref _preset, value);
    }

    /// <summary>The preset identifier of a plain group.</summary>
    public const string GroupPreset = "group";

    /// <summary>Properties of older files that are discarded on load and never written.</summary>
    protected override IReadOnlyCollection<string> RetiredJsonProperties { get; } =
        ["behavior", "tabPlacement", "activeTab", "panelTitle"];

    public ObservableCollection<SlideObject> Children { get; set; } = new();

    /// <summary>Whether this is a plain <see cref="ContainerMode.Static"/> group — a selection scope with no stacking, tabs, or drop target.</summary>
    [JsonIgnore]
    public bool IsGroup => Mode == ContainerMode.Static && string.Equals(Preset, GroupPreset, StringComparison.Ordinal);

    protected override string KindCore => "container";

    public override IEnumerable<SlideObject> GetChildren() => Children;
}
