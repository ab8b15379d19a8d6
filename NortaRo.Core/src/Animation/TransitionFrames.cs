using NortaRo.Core.Model;

namespace NortaRo.Core.Animation;

/// <summary>
/// The geometry of a timed slide transition, as a pure function of where the transition is.
/// </summary>
/// <remarks>
/// Being pure, it can be computed and tested where there is no display. Offsets come out as the fraction of
/// the slide, so no host has to know the width of the slide the player happened to be shown on.
/// </remarks>
public static class TransitionFrames
{
    /// <summary>The 16 x 9 grid the dissolve draws on.</summary>
    public const int DissolveColumns = 16, DissolveRows = 9;

    /// <summary>How many random bars the random-bar wipe is spread across.</summary>
    public const int RandomBarCount = 64;

    /// <summary>How many blinds the blinds wipe has.</summary>
    public const int BlindsCount = 6;

    /// <summary>The size of the checkerboard.</summary>
    public const int CheckerColumns = 8, CheckerRows = 6;

    /// <summary>A cubic deceleration, which is what makes a transition settle.</summary>
    public static double Ease(double t)
    {
        // Clamped so a progress past either end holds the first or last frame rather than
        // overshooting.
        t = Math.Clamp(t, 0, 1);
        var inverse = 1 - t;
        return 1 - inverse * inverse * inverse;
    }

    /// <summary>A number that looks random but is the same every time, so a cell can be intact now and not later.</summary>
    public static double Hash(int k)
    {
        // The two multiplies and shifts spread neighbouring keys apart; unchecked lets the
        // products wrap instead of throwing. The result is always in [0, 1) because the modulus is
        // taken on the unsigned value.
        var mix = unchecked((k * -1640531535 ^ k * -1640531535 >>> 15) * -2048144777);
        return (uint)(mix ^ mix >>> 13) % 10007 / 10007.0;
    }

    /// <summary>The unit vector a transition travels along for a given direction.</summary>
    public static (int X, int Y) Side(AnimationDirection direction, bool forward)
    {
        var (x, y) = direction switch
        {
            AnimationDirection.FromLeft => (-1, 0),
            AnimationDirection.FromTop => (0, -1),
            AnimationDirection.FromBottom => (0, 1),
            _ => (1, 0),
        };
        // Going backwards reverses the travel, so the new slide enters from the opposite side.
        return forward ? (x, y) : (-x, -y);
    }

    /// <summary>The kinds that reveal through a window shape rather than moving whole.</summary>
    public static bool IsMasked(TransitionKind kind) => kind is TransitionKind.Dissolve or TransitionKind.RandomBars
        or TransitionKind.Blinds or TransitionKind.Checkerboard or TransitionKind.Clock or TransitionKind.Diamond;

    /// <summary>Whole-slide composition at transition progress u, where 0 is the old slide and 1 the new.</summary>
    /// <param name="aspect">Of the slide. Only the ellipse that Circle reveals through reads it.</param>
    public static TransitionFrame At(TransitionKind kind, AnimationDirection direction, bool forward,
        double u, double aspect = 16.0 / 9.0)
    {
        // Out-of-range progress is held to the ends so offsets never exceed one slide.
        u = Math.Clamp(u, 0, 1);
        var (vx, vy) = Side(direction, forward);
        var unit = new TransitionFrame(0, 0, 1, 1, 0, 0, false, null);
        return kind switch
        {
            // The incoming slide's opacity is plainly the progress.
            TransitionKind.Fade => unit with { NewOpacity = u },
            TransitionKind.Push => unit with { NewX = vx * (1 - u), NewY = vy * (1 - u), OldX = -vx * u, OldY = -vy * u },
            TransitionKind.Cover => unit with { NewX = vx * (1 - u), NewY = vy * (1 - u) },
            TransitionKind.Uncover => unit with { OldX = -vx * u, OldY = -vy * u, OldOnTop = true },

            // Grows from 0.8 to full size while it fades in.
            TransitionKind.Zoom => unit with { NewScale = 0.8 + 0.2 * u, NewOpacity = u },
            TransitionKind.Wipe => unit with { Clip = [Wipe(vx, vy, u)] },
            TransitionKind.Split => unit with
            {
                // A split opens from the middle: as a horizontal band for a vertical direction, as a
                // vertical band otherwise.
                Clip = [vy != 0
                    ? Rect(0, 0.5 - u / 2, 1, 0.5 + u / 2)
                    : Rect(0.5 - u / 2, 0, 0.5 + u / 2, 1)],
            },
            TransitionKind.Circle => unit with { Clip = [Circle(u, aspect)] },
            _ => IsMasked(kind) ? unit with { Clip = Clip(kind, vx, vy, u) } : unit,
        };
    }

    /// <summary>The window shape a masked kind reveals the incoming slide through, normalised, or null.</summary>
    /// <remarks>Null once the incoming slide is fully shown, or for a kind that is not masked.</remarks>
    public static IReadOnlyList<(double X, double Y)[]>? Clip(TransitionKind kind, int vx, int vy, double u)
    {
        u = Math.Clamp(u, 0, 1);
        // At full progress no window is needed, and a null clip draws the slide whole.
        if (u >= 1) return null;
        var rings = new List<(double X, double Y)[]>();
        // Horizontal travel (vy of 0) gives vertical bars and blinds; vertical travel gives
        // horizontal ones.
        var vertical = vy == 0;
        switch (kind)
        {
            case TransitionKind.Dissolve:
                for (var row = 0; row < DissolveRows; row++)
                {
                    for (var col = 0; col < DissolveColumns; col++)
                    {
                        // A cell shows once its fixed hash falls below u, so the set of shown
                        // cells only grows as u rises and the whole grid is shown as u nears 1.
                        if (Hash((row * DissolveColumns) + col) < u)
                        {
                            rings.Add(Rect((double)col / DissolveColumns, (double)row / DissolveRows,
                                (double)(col + 1) / DissolveColumns, (double)(row + 1) / DissolveRows));
                        }
                    }
                }
                break;
            case TransitionKind.RandomBars:
                for (var bar = 0; bar < RandomBarCount; bar++)
                {
                    // The offset of 1000 keeps the bars' hashes apart from the dissolve cells'
                    // hashes, so the two kinds do not reveal in the same pattern.
                    if (Hash(bar + 1000) >= u) continue;
                    var start = (double)bar / RandomBarCount;
                    var end = (double)(bar + 1) / RandomBarCount;
                    rings.Add(vertical
                        ? Rect(start, 0, end, 1)
                        : Rect(0, start, 1, end));
                }
                break;
            case TransitionKind.Blinds:
            {
                // Each blind grows to its full sixth of the slide; at u = 0.5 each is one twelfth
                // thick.
                var thickness = u / BlindsCount;
                for (var blind = 0; blind < BlindsCount; blind++)
                {
                    var start = (double)blind / BlindsCount;
                    var end = (double)(blind + 1) / BlindsCount;
                    // Each blind opens from the side the slide enters from, so they all roll the same way.
                    var entersTowardEnd = (vertical ? vx : vy) > 0;
                    var lo = entersTowardEnd ? end - thickness : start;
                    var hi = entersTowardEnd ? end : start + thickness;
                    rings.Add(vertical
                        ? Rect(lo, 0, hi, 1)
                        : Rect(0, lo, 1, hi));
                }
                break;
            }
            case TransitionKind.Checkerboard:
                for (var cell = 0; cell < CheckerRows; cell++)
                {
                    for (var col = 0; col < CheckerColumns; col++)
                    {
                        // Even cells open over u from 0 to 0.5 and odd cells over 0.5 to 1; at u =
                        // 0.75 an even cell is full and an odd cell is half open.
                        var reveal = Math.Clamp(2 * u - ((cell + col) % 2), 0, 1);
                        if (reveal <= 0)
                        {
                            continue;
                        }
                        var x0 = (double)col / CheckerColumns;
                        var x1 = (double)(col + 1) / CheckerColumns;
                        var y0 = (double)cell / CheckerRows;
                        var y1 = (double)(cell + 1) / CheckerRows;
                        if (vertical)
                        {
                            rings.Add(vx > 0
                                ? Rect(x1 - reveal * (x1 - x0), y0, x1, y1)
                                : Rect(x0, y0, x0 + reveal * (x1 - x0), y1));
                        }
                        else
                        {
                            rings.Add(vy > 0
                                ? Rect(x0, y1 - reveal * (y1 - y0), x1, y1)
                                : Rect(x0, y0, x1, y0 + reveal * (y1 - y0)));
                        }
                    }
                }
                break;
            case TransitionKind.Clock:
                // A wedge swept clockwise from twelve o'clock, with a radius long enough to cover the whole
                // slide even from a corner.
                if (u > 0)
                {
                    var sweep = 360 * u;
                    // One edge per 7.5 degrees at most, and at least one, so a full sweep has 48
                    // edges and a tiny sweep still makes a triangle.
                    var steps = Math.Max(1, (int)Math.Ceiling(sweep / 7.5));
                    var ring = new (double X, double Y)[steps + 2];
                    ring[0] = (0.5, 0.5);
                    for (var i = 0; i <= steps; i++)
                    {
                        var angle = (-90 + (sweep * i / steps)) * Math.PI / 180;
                        // A radius of 1.5 from the centre reaches past every corner, whose
                        // distance is about 0.71, so the wedge always covers the slide to its
                        // edges.
                        ring[i + 1] = (Round(0.5 + 1.5 * Math.Cos(angle)), Round(0.5 + 1.5 * Math.Sin(angle)));
                    }
                    rings.Add(ring);
                }
                break;
            case TransitionKind.Diamond:
                // At u = 0 there is nothing to reveal, so no ring is added rather than a
                // zero-sized one.
                if (u > 0)
                {
                    rings.Add(
                    [
                        (0.5, 0.5 - u), (0.5 + u, 0.5), (0.5, 0.5 + u), (0.5 - u, 0.5),
                    ]);
                }
                break;
            default:
                return null;
        }
        return rings;
    }

    /// <summary>
    /// A wipe with no horizontal travel wipes vertically, from the bottom when vy is positive and
    /// otherwise from the top.
    /// </summary>
    private static (double X, double Y)[] Wipe(int vx, int vy, double u) => vx switch
    {
        > 0 => Rect(1 - u, 0, 1, 1),
        < 0 => Rect(0, 0, u, 1),
        _ => vy > 0 ? Rect(0, 1 - u, 1, 1) : Rect(0, 0, 1, u),
    };

    private static (double X, double Y)[] Circle(double u, double aspect)
    {
        // A zero or negative aspect would divide by zero or flip the ellipse, so it falls back to
        // 16:9.
        aspect = aspect > 0 ? aspect : 16.0 / 9.0;
        // The radius is u times 0.75 of the diagonal. Dividing the x by the aspect makes a circle appear
        // in slide pixels rather than in normalised coordinates, which are wider than they are tall and
        // would stretch it.
        var radius = 0.75 * u * Math.Sqrt(aspect * aspect + 1) / Math.Sqrt(2);
        var ring = new (double X, double Y)[48];
        for (var i = 0; i < ring.Length; i++)
        {
            var angle = 2 * Math.PI * i / ring.Length;
            ring[i] = (0.5 + (radius / aspect) * Math.Cos(angle), 0.5 + radius * Math.Sin(angle));
        }
        return ring;
    }

    private static (double X, double Y)[] Rect(double x0, double y0, double x1, double y1) =>
        [(x0, y0), (x1, y0), (x1, y1), (x0, y1)];

    /// <summary>Trig produces values a ten-millionth off the one they should be, and those read as wrong.</summary>
    private static double Round(double v) => Math.Round(v, 6);
}
