namespace NortaRo.Core.Model;

/// <summary>One end of a connector: the object it is attached to and the site on that object.</summary>
public sealed record ConnectorEnd(string ObjectId, int Site);

/// <summary>A preset geometry drawn from <see cref="Shapes.PresetShapes"/>.</summary>
public sealed class ShapeObject : SlideObject
{
    /// <summary>
    /// The kind tag for this type.
    /// </summary>
    protected override string KindCore => "shape";

    private string? _iconId;
    /// <summary>An id in the open <see cref="Icons.IconLibrary"/> catalog, or null.</summary>
    public string? IconId { get => _iconId; set => SetProperty(ref _iconId, value); }

    private FreeformOutline? _freeform;
    public FreeformOutline? Freeform { get => _freeform; set => SetProperty(ref _freeform, value); }

    /// <summary>
    /// Also decides SupportsTextCore, so changing the shape can take away text support.
    /// </summary>
    private ShapeKind _shape;
    public ShapeKind Shape { get => _shape; set => SetProperty(ref _shape, value); }

    /// <summary>
    /// An index past the end, like an absent one, keeps the preset's default.
    /// </summary>
    private IReadOnlyList<double>? _adjust;
    /// <summary>Sparse adjustment list: an absent index keeps the preset's own default.</summary>
    public IReadOnlyList<double>? Adjust { get => _adjust; set => SetProperty(ref _adjust, value); }

    private ArrowheadKind _arrowStart, _arrowEnd;
    public ArrowheadKind ArrowStart { get => _arrowStart; set => SetProperty(ref _arrowStart, value); }

    /// <inheritdoc cref="ArrowStart"/>
    public ArrowheadKind ArrowEnd { get => _arrowEnd; set => SetProperty(ref _arrowEnd, value); }

    /// <summary>
    /// Null means the end is free and not attached to any object.
    /// </summary>
    private ConnectorEnd? _startConnection, _endConnection;
    public ConnectorEnd? StartConnection { get => _startConnection; set => SetProperty(ref _startConnection, value); }

    /// <inheritdoc cref="StartConnection"/>
    public ConnectorEnd? EndConnection { get => _endConnection; set => SetProperty(ref _endConnection, value); }

    /// <summary>Most shapes carry text; a wedge, chevron or connector is drawn work, not a caption host.</summary>
    protected override bool SupportsTextCore => Shape is not (ShapeKind.Arrow or ShapeKind.Chevron or
        ShapeKind.ElbowConnector or ShapeKind.CurvedConnector or ShapeKind.LeftBrace or ShapeKind.RightBrace);
}
