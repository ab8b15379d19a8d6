using System.Globalization;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Characters;

/// <summary>How a character stands in its frame; it decides the frame's shape and default size.</summary>
public enum CharacterFigure
{
    /// <summary>Head and shoulders.</summary>
    Bust,
    Standing,
    Sitting,
}

/// <summary>Which of the look's colours a path is painted with.</summary>
public enum PeepInk
{
    /// <summary>The line colour (<see cref="CharacterLook.Ink"/>).</summary>
    Ink,
    Skin,
    Clothes,
}

/// <summary>
/// The hand-drawn people library: body, head, face, facial-hair and accessory parts as filled
/// line art, the named looks of the character picker and the face-only expressions. A look
/// (<see cref="CharacterLook"/>) names one part per layer; <see cref="Compose"/> places them in
/// the figure's frame, and <see cref="ToDataUrl"/> draws the whole character as SVG.
/// </summary>
public sealed class OpenPeeps
{
    /// <summary>The library that ships with the program.</summary>
    public static OpenPeeps Default { get; } = new();

    private readonly Dictionary<string, PeepPart> _parts;

    private OpenPeeps()
    {
        Parts = BuildParts();
        _parts = Parts.ToDictionary(p => p.Id, StringComparer.Ordinal);
        Presets =
        [
            new("peep-bust-tee", "Alex", new CharacterLook { Body = "body/Tee-1", Head = "head/Short-3", Face = "face/Smiling" }),
            new("peep-bust-hoodie", "Sam", new CharacterLook { Body = "body/Hoodie-1", Head = "head/Long-1", Face = "face/Calm" }),
            new("peep-standing-casual", "Jordan", new CharacterLook { Body = "body/Standing-Casual", Head = "head/Short-1", Face = "face/Smiling", FacialHair = "facial-hair/Beard-1" }),
            new("peep-standing-dress", "Maya", new CharacterLook { Body = "body/Standing-Dress", Head = "head/Bun-1", Face = "face/Happy" }),
            new("peep-sitting-desk", "Chris", new CharacterLook { Body = "body/Sitting-Desk", Head = "head/Bald", Face = "face/Calm", Accessory = "accessory/Glasses-1" }),
        ];
        Expressions =
        [
            new("Happy", "face/Happy"),
            new("Calm", "face/Calm"),
            new("Concerned", "face/Concerned"),
            new("Angry", "face/Angry"),
            new("Surprised", "face/Surprised"),
        ];
    }

    /// <summary>Every part, by layer.</summary>
    public IReadOnlyList<PeepPart> Parts { get; }

    /// <summary>The named looks of the character picker.</summary>
    public IReadOnlyList<PeepPreset> Presets { get; }

    /// <summary>The face-only states ("Happy" …) a character can get in one step.</summary>
    public IReadOnlyList<PeepExpression> Expressions { get; }

    public PeepPart? Find(string? id) => id is null ? null : _parts.GetValueOrDefault(id);

    public PeepPreset? FindPreset(string? id) => id is null ? null : Presets.FirstOrDefault(p => p.Id == id);

    public IReadOnlyList<PeepPart> PartsOf(CharacterSlot slot) => Parts.Where(p => p.Slot == slot).ToList();

    public IReadOnlyList<PeepPart> BodiesOf(CharacterFigure figure) =>
        Parts.Where(p => p.Slot == CharacterSlot.Body && p.Figure == figure).ToList();

    /// <summary>The look with the first body of another figure; the same look when it already has that figure.</summary>
    public CharacterLook WithFigure(CharacterLook look, CharacterFigure figure) =>
        FigureOf(look) == figure || BodiesOf(figure).FirstOrDefault() is not { } body ? look : look with { Body = body.Id };

    /// <summary>The figure a look's body gives it.</summary>
    public static CharacterFigure FigureOf(CharacterLook look) => FigureOfBody(look.Body);

    /// <summary>The figure of a body id ("body/Standing-…", "body/Sitting-…"; anything else is a bust).</summary>
    public static CharacterFigure FigureOfBody(string? id) =>
        id is null ? CharacterFigure.Bust
        : id.StartsWith("body/Standing", StringComparison.OrdinalIgnoreCase) ? CharacterFigure.Standing
        : id.StartsWith("body/Sitting", StringComparison.OrdinalIgnoreCase) ? CharacterFigure.Sitting
        : CharacterFigure.Bust;

    /// <summary>The frame the parts are drawn in, in art units.</summary>
    public (double Width, double Height) FrameSize(CharacterLook look) => FigureOf(look) switch
    {
        CharacterFigure.Standing => (450, 1000),
        CharacterFigure.Sitting => (700, 1000),
        _ => (750, 1000),
    };

    /// <summary>Width over height of the look's frame.</summary>
    public double AspectRatio(CharacterLook look)
    {
        var (w, h) = FrameSize(look);
        return w / h;
    }

    /// <summary>Where the head (and the face, hair and accessory drawn on it) sits in the frame.</summary>
    private static (double X, double Y) HeadAt(CharacterFigure figure) => figure switch
    {
        CharacterFigure.Standing => (225, 135),
        CharacterFigure.Sitting => (300, 200),
        _ => (375, 330),
    };

    /// <summary>The look's parts in drawing order (body, head, face, facial hair, accessory),
    /// each moved to its place in the frame. Unknown ids are left out.</summary>
    public IReadOnlyList<PlacedPeepPart> Compose(CharacterLook look)
    {
        var (hx, hy) = HeadAt(FigureOf(look));
        var placed = new List<PlacedPeepPart>();
        if (Find(look.Body) is { } body) placed.Add(new PlacedPeepPart(body, 0, 0));
        foreach (var id in new[] { look.Head, look.Face, look.FacialHair, look.Accessory })
            if (Find(id) is { } part) placed.Add(new PlacedPeepPart(part, hx, hy));
        return placed;
    }

    /// <summary>The colour a path of a part is painted with under a look.</summary>
    public static string ColorOf(PeepPart part, PeepPath path, CharacterLook look) => path.Ink switch
    {
        PeepInk.Skin => SafeColor(look.Skin, "#FFFFFF"),
        PeepInk.Clothes => SafeColor(look.Clothes, "#FFFFFF"),
        _ => SafeColor(look.Ink, "#000000"),
    };

    /// <summary>A colour as "#RRGGBB" (alpha dropped); <paramref name="fallback"/> when it does not parse.</summary>
    public static string SafeColor(string? value, string fallback) =>
        ColorValue.TryParse(value, out var r, out var g, out var b, out _) ? ColorValue.Format(r, g, b) : fallback;

    /// <summary>The character as an SVG document.</summary>
    public string ToSvg(CharacterLook look)
    {
        var (w, h) = FrameSize(look);
        string N(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        var sb = new StringBuilder();
        sb.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 ").Append(N(w)).Append(' ').Append(N(h))
          .Append("\" width=\"").Append(N(w)).Append("\" height=\"").Append(N(h)).Append("\">");
        foreach (var placed in Compose(look))
        {
            sb.Append("<g transform=\"translate(").Append(N(placed.X)).Append(' ').Append(N(placed.Y)).Append(")\">");
            foreach (var path in placed.Part.Paths)
                sb.Append("<path fill-rule=\"evenodd\" d=\"").Append(path.Data).Append("\" fill=\"").Append(ColorOf(placed.Part, path, look)).Append("\"/>");
            sb.Append("</g>");
        }
        return sb.Append("</svg>").ToString();
    }

    /// <summary>The character as a <c>data:image/svg+xml</c> URL, for the web player.</summary>
    public string ToDataUrl(CharacterLook look) =>
        "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(ToSvg(look)));

    // ---------------------------------------------------------------- the art

    private static string Circle(double cx, double cy, double r) =>
        string.Create(CultureInfo.InvariantCulture,
            $"M {cx - r} {cy} A {r} {r} 0 1 0 {cx + r} {cy} A {r} {r} 0 1 0 {cx - r} {cy} Z");

    private static PeepPath Ink(string d) => new(d, PeepInk.Ink);
    private static PeepPath Skin(string d) => new(d, PeepInk.Skin);
    private static PeepPath Clothes(string d) => new(d, PeepInk.Clothes);

    private static List<PeepPart> BuildParts()
    {
        const string eyes = "M -52 -5 A 10 10 0 1 0 -32 -5 A 10 10 0 1 0 -52 -5 Z M 32 -5 A 10 10 0 1 0 52 -5 A 10 10 0 1 0 32 -5 Z";
        var headOutline = Ink(Circle(0, 0, 116));
        var headSkin = Skin(Circle(0, 0, 110));
        return
        [
            // Bodies (frame coordinates).
            new("body/Tee-1", CharacterSlot.Body, "T-shirt",
            [
                Ink("M 322 420 L 428 420 L 428 600 L 322 600 Z"), Skin("M 330 420 L 420 420 L 420 592 L 330 592 Z"),
                Ink("M 132 1000 C 132 690 240 540 375 540 C 510 540 618 690 618 1000 Z"),
                Clothes("M 140 1000 C 140 700 245 548 375 548 C 505 548 610 700 610 1000 Z"),
                Ink("M 320 556 Q 375 626 430 556 Q 375 604 320 556 Z"),
            ]),
            new("body/Hoodie-1", CharacterSlot.Body, "Hoodie",
            [
                Ink("M 322 420 L 428 420 L 428 600 L 322 600 Z"), Skin("M 330 420 L 420 420 L 420 592 L 330 592 Z"),
                Ink("M 120 1000 C 120 680 230 520 375 520 C 520 520 630 680 630 1000 Z"),
                Clothes("M 128 1000 C 128 690 236 528 375 528 C 514 528 622 690 622 1000 Z"),
                Ink("M 290 540 Q 375 660 460 540 Q 375 630 290 540 Z M 340 640 L 348 640 L 348 760 L 340 760 Z M 402 640 L 410 640 L 410 760 L 402 760 Z"),
            ]),
            new("body/Standing-Casual", CharacterSlot.Body, "Standing, casual",
            [
                Ink("M 150 640 L 215 640 L 205 990 L 150 990 Z M 235 640 L 300 640 L 300 990 L 245 990 Z"),
                Ink("M 128 968 L 212 968 L 212 1000 L 128 1000 Z M 238 968 L 322 968 L 322 1000 L 238 1000 Z"),
                Ink("M 195 225 L 255 225 L 255 300 L 195 300 Z"), Skin("M 201 225 L 249 225 L 249 294 L 201 294 Z"),
                Ink("M 96 296 L 144 296 L 124 604 L 76 604 Z M 306 296 L 354 296 L 374 604 L 326 604 Z"),
                Ink(Circle(100, 618, 26) + " " + Circle(350, 618, 26)), Skin(Circle(100, 618, 20) + " " + Circle(350, 618, 20)),
                Ink("M 118 276 C 150 260 300 260 332 276 L 322 664 L 128 664 Z"),
                Clothes("M 126 284 C 156 268 294 268 324 284 L 314 656 L 136 656 Z"),
            ]),
            new("body/Standing-Dress", CharacterSlot.Body, "Standing, dress",
            [
                Ink("M 170 760 L 205 760 L 200 990 L 170 990 Z M 245 760 L 280 760 L 280 990 L 250 990 Z"),
                Ink("M 150 968 L 208 968 L 208 1000 L 150 1000 Z M 242 968 L 300 968 L 300 1000 L 242 1000 Z"),
                Ink("M 195 225 L 255 225 L 255 300 L 195 300 Z"), Skin("M 201 225 L 249 225 L 249 294 L 201 294 Z"),
                Ink("M 100 296 L 146 296 L 128 580 L 82 580 Z M 304 296 L 350 296 L 368 580 L 322 580 Z"),
                Ink(Circle(104, 594, 26) + " " + Circle(346, 594, 26)), Skin(Circle(104, 594, 20) + " " + Circle(346, 594, 20)),
                Ink("M 122 276 C 154 260 296 260 328 276 L 310 520 L 380 790 L 70 790 L 140 520 Z"),
                Clothes("M 130 284 C 160 268 290 268 320 284 L 302 522 L 370 782 L 80 782 L 148 522 Z"),
            ]),
            new("body/Sitting-Desk", CharacterSlot.Body, "Sitting",
            [
                Ink("M 150 700 L 450 700 L 450 730 L 150 730 Z M 160 730 L 185 730 L 185 1000 L 160 1000 Z M 415 730 L 440 730 L 440 1000 L 415 1000 Z M 150 420 L 175 420 L 175 700 L 150 700 Z"),
                Ink("M 230 620 L 566 620 L 566 700 L 230 700 Z M 500 700 L 566 700 L 566 958 L 500 958 Z M 496 958 L 650 958 L 650 1000 L 496 1000 Z"),
                Ink("M 270 285 L 330 285 L 330 360 L 270 360 Z"), Skin("M 276 285 L 324 285 L 324 354 L 276 354 Z"),
                Ink("M 196 336 C 230 316 370 316 404 336 L 404 680 L 196 680 Z"),
                Clothes("M 204 344 C 236 324 364 324 396 344 L 396 672 L 204 672 Z"),
                Ink("M 326 352 L 384 352 L 566 560 L 522 598 Z"),
                Ink(Circle(560, 590, 28)), Skin(Circle(560, 590, 22)),
            ]),

            // Heads (head coordinates: centred on the head).
            new("head/Short-1", CharacterSlot.Head, "Short hair",
                [headOutline, headSkin, Ink("M -116 -5 C -125 -135 125 -135 116 -5 C 95 -60 -60 -75 -116 -5 Z")]),
            new("head/Short-3", CharacterSlot.Head, "Short hair, fringe",
                [headOutline, headSkin, Ink("M -118 10 C -130 -140 130 -140 118 10 L 100 -30 C 40 -62 -40 -62 -100 -30 Z")]),
            new("head/Long-1", CharacterSlot.Head, "Long hair",
                [Ink("M -132 -10 C -142 -152 142 -152 132 -10 L 142 200 L -142 200 Z"), headOutline, headSkin,
                 Ink("M -118 -10 C -128 -140 128 -140 118 -10 C 70 -70 -70 -70 -118 -10 Z")]),
            new("head/Bun-1", CharacterSlot.Head, "Bun",
                [Ink(Circle(0, -132, 46)), headOutline, headSkin,
                 Ink("M -116 -8 C -122 -132 122 -132 116 -8 C 80 -64 -80 -64 -116 -8 Z")]),
            new("head/Bald", CharacterSlot.Head, "Bald", [headOutline, headSkin]),

            // Faces (head coordinates).
            new("face/Smiling", CharacterSlot.Face, "Smiling", [Ink(eyes), Ink("M -40 40 Q 0 80 40 40 Q 0 62 -40 40 Z")]),
            new("face/Happy", CharacterSlot.Face, "Happy", [Ink(eyes), Ink("M -48 32 Q 0 102 48 32 Z")]),
            new("face/Calm", CharacterSlot.Face, "Calm", [Ink(eyes), Ink("M -30 50 L 30 50 L 30 58 L -30 58 Z")]),
            new("face/Concerned", CharacterSlot.Face, "Concerned",
                [Ink(eyes), Ink("M -62 -24 L -26 -40 L -24 -33 L -60 -17 Z M 26 -40 L 62 -24 L 60 -17 L 24 -33 Z"),
                 Ink("M -35 70 Q 0 42 35 70 Q 0 56 -35 70 Z")]),
            new("face/Angry", CharacterSlot.Face, "Angry",
                [Ink(eyes), Ink("M -62 -42 L -22 -28 L -24 -21 L -62 -35 Z M 22 -28 L 62 -42 L 62 -35 L 24 -21 Z"),
                 Ink("M -32 62 Q 0 48 32 62 L 32 70 Q 0 56 -32 70 Z")]),
            new("face/Surprised", CharacterSlot.Face, "Surprised",
                [Ink(eyes), Ink("M -18 58 A 18 22 0 1 0 18 58 A 18 22 0 1 0 -18 58 Z")]),

            // Facial hair and accessories (head coordinates).
            new("facial-hair/Beard-1", CharacterSlot.FacialHair, "Beard",
                [Ink("M -108 20 C -104 168 104 168 108 20 C 92 80 60 92 46 92 Q 0 60 -46 92 C -60 92 -92 80 -108 20 Z")]),
            new("facial-hair/Moustache-1", CharacterSlot.FacialHair, "Moustache",
                [Ink("M -50 36 Q 0 10 50 36 Q 0 26 -50 36 Z")]),
            new("accessory/Glasses-1", CharacterSlot.Accessory, "Glasses",
                [Ink(Circle(-42, -5, 30) + " " + Circle(-42, -5, 23) + " " + Circle(42, -5, 30) + " " + Circle(42, -5, 23)
                     + " M -13 -9 L 13 -9 L 13 -2 L -13 -2 Z")]),
        ];
    }
}
