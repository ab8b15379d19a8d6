using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// One entry of the Insert → Shapes gallery: a display name, a category, and
/// the native shape + connector endings it inserts. Presets are the UI
/// flavour of the geometry library — several gallery tiles share one
/// <see cref="IShapeGeometry"/> (straight / elbow / curved connectors; arrow
/// connectors are the same connectors with heads). Keys are the
/// <see cref="ShapeKind"/> name, with a suffix for the arrow siblings —
/// e.g. <c>StraightConnector</c>, <c>StraightConnector+Arrow</c>,
/// <c>StraightConnector+Double</c>.
/// </summary>
public sealed record ShapePreset(
    string Key, string Name, ShapeCategory Category, ShapeKind Kind,
    ArrowheadKind ArrowStart = ArrowheadKind.None,
    ArrowheadKind ArrowEnd = ArrowheadKind.None);

/// <summary>
/// The shape gallery: its fixed category order, its catalog, and the pure
/// logic behind it — name search, the recents list, and insertion defaults.
/// </summary>
public static class ShapePresets
{
    public static IReadOnlyList<ShapePreset> All => Presets;

    /// <summary>
    /// The line weight Insert → Shapes stamps on every new open shape. The
    /// value is copied onto each new shape's StrokeWidth, so changing it never
    /// retunes shapes already placed.
    /// </summary>
    public const double LineWidth = 3;

    /// <summary>The recents capacity: the list holds at most this many keys.</summary>
    public const int MaxRecent = 12;

    /// <summary>Every preset in one gallery category, in order.</summary>
    public static IEnumerable<ShapePreset> In(ShapeCategory category) =>
        Presets.Where(p => p.Category == category);

    /// <summary>The category order of the gallery.</summary>
    public static IReadOnlyList<ShapeCategory> Categories { get; } =
    [
        ShapeCategory.Basic, ShapeCategory.Lines, ShapeCategory.BlockArrows,
        ShapeCategory.Equation, ShapeCategory.Flowchart, ShapeCategory.StarsBanners,
        ShapeCategory.Callouts,
    ];

    /// <summary>
    /// Finds a preset by its stable key (e.g. <c>"StraightConnector+Arrow"</c>), or —
    /// as a migration aid — by its native <see cref="ShapeKind"/> name, so recents
    /// saved under the old one-key-per-kind scheme still resolve.
    /// </summary>
    public static ShapePreset? Find(string key)
    {
        // Keys match case-insensitively, so a key stored in any casing resolves to the same
        // preset.
        var preset = Presets.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
        // The fallback takes the first preset of that kind, which is the plain tile, because each
        // plain connector is added before its arrow siblings; "StraightConnector" resolves to the
        // arrowless connector.
        if (preset is null && Enum.TryParse<ShapeKind>(key, ignoreCase: true, out var kind))
            preset = Presets.FirstOrDefault(p => p.Kind == kind);
        return preset;
    }

    /// <summary>
    /// The recents list after inserting <paramref name="key"/>: the key moves
    /// to the front, case-folded duplicates collapse to one entry, stale keys
    /// are dropped, and the list is capped at <see cref="MaxRecent"/>. A key
    /// that no longer resolves still trims and de-duplicates the list.
    /// </summary>
    public static IReadOnlyList<string> PushRecent(IEnumerable<string> recent, string? key)
    {
        // A null recents list counts as empty. Stored keys are re-resolved, so a legacy kind name
        // is rewritten to its current key and an unknown key drops out before duplicates collapse.
        var list = (recent ?? Array.Empty<string>())
            .Select(Find).Where(p => p is not null).Select(p => p!.Key)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // A null or unresolvable key leaves the order alone, and the list is still cleaned and
        // capped.
        if (key is not null && Find(key) is { } preset)
        {
            // Removal compares against the canonical key, so "straightconnector+arrow" and
            // "StraightConnector+Arrow" can never both survive.
            list.RemoveAll(k => string.Equals(k, preset.Key, StringComparison.OrdinalIgnoreCase));
            list.Insert(0, preset.Key);
        }
        // The cap applies after the new key goes to the front, so with twelve entries the oldest
        // falls off. For example, 12 stored plus 1 new gives 13, and the last one is dropped.
        return list.Take(MaxRecent).ToList();
    }

    /// <summary>
    /// Applies a preset to a fresh shape: its native kind, its connector
    /// endings, and the insertion default size; an open shape (or a line /
    /// arrow) gets no fill and a <c>@text</c> outline at
    /// <see cref="LineWidth"/>, and a line or arrow is 12 px tall.
    /// </summary>
    public static void Apply(ShapePreset preset, ShapeObject s)
    {
        s.Shape = preset.Kind;
        s.ArrowStart = preset.ArrowStart;
        s.ArrowEnd = preset.ArrowEnd;
        // The library geometry is looked up only for its closedness; the size comes from the
        // kind's own default.
        var geo = ShapeLibrary.Get(preset.Kind);
        (s.Width, s.Height) = DefaultSize(preset.Kind);
        // Line and Arrow get the stroke treatment even when their geometry reports being closed.
        if (!geo.IsClosed || preset.Kind is ShapeKind.Line or ShapeKind.Arrow)
        {
            s.Fill = null;                // open outline: stroked path, no fill
            s.Stroke = "@text";
            s.StrokeWidth = LineWidth;
        }
        // This repeats the 12 px height that DefaultSize already gives these two kinds, so the
        // value stays in both places; changing only one of them has no effect.
        if (preset.Kind is ShapeKind.Line or ShapeKind.Arrow) s.Height = 12;
    }

    /// <summary>The insertion default size of a shape, in pixels.</summary>
    public static (double Width, double Height) DefaultSize(ShapeKind kind) => kind switch
    {
        ShapeKind.Line or ShapeKind.Arrow => (240, 12),
        ShapeKind.StraightConnector or ShapeKind.ElbowConnector or ShapeKind.CurvedConnector => (200, 90),
        ShapeKind.Ellipse or ShapeKind.Pentagon or ShapeKind.Octagon or ShapeKind.Donut
            or ShapeKind.Heart or ShapeKind.Lightning or ShapeKind.Cross or ShapeKind.Frame
            or ShapeKind.FlowConnector => (140, 140),
        ShapeKind.Star4 or ShapeKind.Star5 or ShapeKind.Star6 or ShapeKind.Star8
            or ShapeKind.Burst => (150, 150),
        ShapeKind.UpArrowBlock or ShapeKind.DownArrowBlock or ShapeKind.UpDownArrowBlock => (110, 200),
        ShapeKind.LeftBracket or ShapeKind.RightBracket or ShapeKind.LeftBrace
            or ShapeKind.RightBrace => (50, 160),
        ShapeKind.CalloutRect or ShapeKind.CalloutRounded or ShapeKind.CalloutOval
            or ShapeKind.CalloutCloud => (200, 110),
        ShapeKind.Cube or ShapeKind.SmileyFace or ShapeKind.Sun or ShapeKind.Teardrop
            or ShapeKind.NoSymbol => (140, 140),
        ShapeKind.Moon => (80, 140),          // a tall crescent
        ShapeKind.Can => (110, 150),
        ShapeKind.FoldedCorner => (150, 150),
        ShapeKind.MathPlus or ShapeKind.MathMinus or ShapeKind.MathMultiply
            or ShapeKind.MathDivide or ShapeKind.MathEqual or ShapeKind.MathNotEqual
            => (120, 120),
        _ => (180, 110),
    };

    /// <summary>
    /// The key is the kind name, so every plain preset's key also parses as its ShapeKind. This is
    /// what lets Find's legacy fallback and the key lookup agree.
    /// </summary>
    private static ShapePreset P(ShapeKind k, ShapeCategory c) => new(
        k.ToString(), ShapeLibrary.Get(k).DisplayName, c, k);

    /// <summary>
    /// The list order is the gallery order within each category, and In() and Find() both depend on
    /// it. Each connector's plain tile must come before its arrow sibling.
    /// </summary>
    private static List<ShapePreset> Build()
    {
        var list = new List<ShapePreset>();

        // Basic: closed polygons first, then the rounded/curved shapes,
        // brackets and braces, and the remaining basic shapes.
        ShapeKind[] basic =
        {
            ShapeKind.Rectangle, ShapeKind.RoundedRectangle, ShapeKind.Ellipse,
            ShapeKind.Triangle, ShapeKind.RightTriangle, ShapeKind.Diamond,
            ShapeKind.Parallelogram, ShapeKind.Trapezoid, ShapeKind.Pentagon,
            ShapeKind.Hexagon, ShapeKind.Octagon, ShapeKind.Donut, ShapeKind.Heart,
            ShapeKind.Lightning, ShapeKind.Cross, ShapeKind.Frame, ShapeKind.Cloud,
            ShapeKind.LeftBracket, ShapeKind.RightBracket, ShapeKind.LeftBrace,
            ShapeKind.RightBrace, ShapeKind.Teardrop, ShapeKind.FoldedCorner,
            ShapeKind.Can, ShapeKind.Cube, ShapeKind.SmileyFace, ShapeKind.Sun,
            ShapeKind.Moon, ShapeKind.NoSymbol,
        };
        // Each preset's name comes from the library's display name, so every kind listed here must
        // be registered in ShapeLibrary or Build fails.
        list.AddRange(basic.Select(k => P(k, ShapeCategory.Basic)));

        // Lines: line and arrow, then each connector with its single-arrow sibling.
        list.Add(P(ShapeKind.Line, ShapeCategory.Lines));
        list.Add(P(ShapeKind.Arrow, ShapeCategory.Lines));
        foreach (var (kind, name) in new[] {
            (ShapeKind.StraightConnector, "Straight"),
            (ShapeKind.ElbowConnector, "Elbow"),
            (ShapeKind.CurvedConnector, "Curved") })
        {
            // Connector tiles use their own names rather than the library display name, because
            // three tiles share one geometry.
            list.Add(new(kind.ToString(), name + " Connector",
                ShapeCategory.Lines, kind));
            // The single-arrow sibling puts its head only at the end point.
            list.Add(new(kind.ToString() + "+Arrow", name + " Arrow Connector",
                ShapeCategory.Lines, kind, ArrowheadKind.None, ArrowheadKind.Triangle));
        }
        // The double arrow: a straight connector with heads at both ends.
        list.Add(new("StraightConnector+Double", "Double Arrow",
            ShapeCategory.Lines, ShapeKind.StraightConnector,
            ArrowheadKind.Triangle, ArrowheadKind.Triangle));

        // Block arrows — Right, Left, Up, Down, Left-right, Up-down, Chevron, Pentagon.
        ShapeKind[] blocks =
        {
            ShapeKind.RightArrowBlock, ShapeKind.LeftArrowBlock,
            ShapeKind.UpArrowBlock, ShapeKind.DownArrowBlock,
            ShapeKind.LeftRightArrowBlock, ShapeKind.UpDownArrowBlock,
            ShapeKind.Chevron, ShapeKind.HomePlate,
        };
        // HomePlate is the Pentagon tile of the block-arrow row.
        list.AddRange(blocks.Select(k => P(k, ShapeCategory.BlockArrows)));

        // Equation operators, in library order.
        list.AddRange(ShapeLibrary.InCategory(ShapeCategory.Equation)
            .Select(g => P(g.Kind, ShapeCategory.Equation)));

        // Flowchart — mirrors the library's flowchart range exactly.
        list.AddRange(ShapeLibrary.InCategory(ShapeCategory.Flowchart)
            .Select(g => P(g.Kind, ShapeCategory.Flowchart)));

        // Stars & banners.
        ShapeKind[] stars =
        {
            ShapeKind.Star4, ShapeKind.Star5, ShapeKind.Star6, ShapeKind.Star8,
            ShapeKind.Burst, ShapeKind.Wave, ShapeKind.Banner,
        };
        list.AddRange(stars.Select(k => P(k, ShapeCategory.StarsBanners)));

        // Callouts.
        ShapeKind[] callouts =
        {
            ShapeKind.CalloutRect, ShapeKind.CalloutRounded,
            ShapeKind.CalloutOval, ShapeKind.CalloutCloud,
        };
        list.AddRange(callouts.Select(k => P(k, ShapeCategory.Callouts)));
        return list;
    }

    /// <summary>
    /// Declared last so that Categories and the other statics are set before Build runs; All, In
    /// and Find all read this one list, which is built once.
    /// </summary>
    private static readonly IReadOnlyList<ShapePreset> Presets = Build();
}
