using System.Globalization;
using System.Text;

namespace NortaRo.Core.Model;

/// <summary>Object logic file: multi-stop gradient background, angle or radial style</summary>
public sealed record GradientPaint(bool Radial, double Angle, IReadOnlyList<GradientColorStop> Stops)
{
    public const int MaxStops = 10;

    public static bool IsGradient(string? value) =>
        value != null
        && (value.StartsWith("linear(", StringComparison.OrdinalIgnoreCase)
            || value.StartsWith("radial(", StringComparison.OrdinalIgnoreCase));

    /// <summary>linear(angle, stop, stop[, …]), each stop "color offset [transparency]" · radial(stop, …) offsets 0–100% → two or more stops</summary>
    public static bool TryParse(string value, out GradientPaint? gradient)
    {
        gradient = null;
        if (!IsGradient(value) || !value.EndsWith(')')) return false;
        var radial = value.StartsWith("radial(", StringComparison.OrdinalIgnoreCase);
        var parts = value[(value.IndexOf('(') + 1)..^1]
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();
        var angle = 180.0;
        if (!radial)
        {
            // The angle is required for linear values and may carry a "deg" suffix; parsed
            // invariant so "45.5" reads the same under any culture.
            if (parts.Count == 0 || !double.TryParse(parts[0].Replace("deg", "", StringComparison.OrdinalIgnoreCase), NumberStyles.Float, CultureInfo.InvariantCulture, out angle)) return false;
            parts.RemoveAt(0);
        }
        var stops = new List<GradientColorStop>();
        for (var i = 0; i < parts.Count; i++)
        {
            var fields = parts[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0) return false;
            var color = fields[0];
            if (!ColorValue.IsThemeRef(color) && !ColorValue.TryParse(color, out _, out _, out _, out _)) return false;
            // Parts without an explicit offset are spaced evenly
            var offset = parts.Count == 1 ? 0 : i * 100.0 / (parts.Count - 1);
            if (fields.Length > 1 && !double.TryParse(fields[1].TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out offset)) return false;
            double transparency = 0;
            // The third field must be "t" plus a number, e.g. "t40" or "t40%"; any other third
            // field fails the whole parse rather than being ignored.
            if (fields.Length > 2 && fields[2].Length >= 2 && char.ToLowerInvariant(fields[2][0]) == 't')
            {
                if (!double.TryParse(fields[2][1..].TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out transparency)) return false;
            }
            else if (fields.Length > 2) return false;
            // Out-of-range offsets and transparencies are clamped to 0–100, not rejected, so "red
            // 150" parses as offset 100.
            stops.Add(new GradientColorStop(color, Math.Clamp(offset, 0, 100), Math.Clamp(transparency, 0, 100)));
        }
        // Fewer than two stops is not a gradient, so "radial(red)" fails even though it is well
        // formed.
        if (stops.Count < 2) return false;
        gradient = new GradientPaint(radial, angle, stops);
        return true;
    }

    public string Format()
    {
        var builder = new StringBuilder(Radial ? "radial(" : "linear(");
        // Radial values carry no angle, so Format and TryParse agree only if the angle is written
        // for linear alone.
        if (!Radial) builder.Append(Angle.ToString("0.##", CultureInfo.InvariantCulture)).Append(", ");
        builder.Append(string.Join(", ", Stops.Select(s =>
            s.Color + " " + s.Offset.ToString("0.##", CultureInfo.InvariantCulture)
            + (s.Transparency > 0 ? " t" + s.Transparency.ToString("0.##", CultureInfo.InvariantCulture) : ""))));
        return builder.Append(')').ToString();
    }

    public bool HasTransparency => Stops.Any(s => s.Transparency > 0);

    /// <summary>Same gradient with one stop replaced (offset/transparency clamped)</summary>
    public GradientPaint WithStop(int index, GradientColorStop stop)
    {
        if (index < 0 || index >= Stops.Count) return this;
        var stops = Stops.ToList();
        stops[index] = stop with
        {
            Offset = Math.Clamp(stop.Offset, 0, 100),
            Transparency = Math.Clamp(stop.Transparency, 0, 100)
        };
        return this with { Stops = stops };
    }

    /// <summary>Add a stop at the midpoint of the biggest gap, in the color of the stop before it</summary>
    public GradientPaint AddStop()
    {
        if (Stops.Count >= MaxStops) return this;
        var stops = Stops.OrderBy(s => s.Offset).ToList();
        var gap = 0;
        // Scans gaps between sorted neighbours, starting with gap 0; a later gap wins only when
        // strictly wider, so ties keep the earliest. Example: offsets 0, 30, 100 pick gap 30–100
        // and insert at 65.
        for (var i = 1; i < stops.Count - 1; i++)
            if (stops[i + 1].Offset - stops[i].Offset > stops[gap + 1].Offset - stops[gap].Offset) gap = i;
        var left = stops[gap];
        var right = stops[gap + 1];
        stops.Insert(gap + 1, new GradientColorStop(
            left.Color, Math.Round((left.Offset + right.Offset) / 2, 2), Math.Round((left.Transparency + right.Transparency) / 2, 2)));
        return this with { Stops = stops };
    }

    /// <summary>Remove a stop (gradients keep at least two)</summary>
    public GradientPaint RemoveStop(int index)
    {
        // Refuses to drop below two stops, keeping the TryParse minimum; bad indexes also return
        // the same instance.
        if (Stops.Count <= 2 || index < 0 || index >= Stops.Count) return this;
        var stops = Stops.ToList();
        stops.RemoveAt(index);
        return this with { Stops = stops };
    }

    /// <summary>Simple two-color linear value from the flat presets</summary>
    public static string Linear(double angle, string from, string to) =>
        new GradientPaint(false, angle, new[] { new GradientColorStop(from, 0, 0), new GradientColorStop(to, 100, 0) }).Format();

    /// <summary>Simple two-color radial value from the center/edge presets</summary>
    public static string RadialOf(string center, string edge) =>
        new GradientPaint(true, 0, new[] { new GradientColorStop(center, 0, 0), new GradientColorStop(edge, 100, 0) }).Format();

    /// <summary>CSS background for this gradient (each stop color passed through <paramref name="color"/>, e.g. for theme refs)</summary>
    public string ToCss(Func<string, string> color)
    {
        var stops = string.Join(", ", Stops.Select(s =>
            StopColorCss(color(s.Color), s.Transparency) + " " + s.Offset.ToString("0.##", CultureInfo.InvariantCulture) + "%"));
        // closest-side makes the 100% stop reach the nearest box edge rather than the corner.
        return Radial
            ? "radial-gradient(closest-side, " + stops + ")"
            : $"linear-gradient({Angle.ToString("0.##", CultureInfo.InvariantCulture)}deg, {stops})";
    }

    /// <summary>CSS color with a stop's transparency applied: 0 → the color itself, else a percentage of transparent</summary>
    public static string StopColorCss(string css, double transparency) =>
        transparency <= 0 ? css
            : $"color-mix(in srgb, {css} {(100 - Math.Clamp(transparency, 0, 100)).ToString("0.##", CultureInfo.InvariantCulture)}%, transparent)";

    /// <summary>Lighten (amount > 0) or darken (amount &lt; 0) a color by that fraction; non-parseable values pass through</summary>
    public static string Shade(string color, double amount)
    {
        // Positive amount moves each channel toward 255, negative toward 0; with amount 0.5 a
        // channel of 100 becomes 177. Alpha is left unchanged.
        byte F(byte f) => (byte)Math.Clamp(amount >= 0 ? f + (255 - f) * amount : f * (1 + amount), 0, 255);
        return ColorValue.TryParse(color, out var r, out var g, out var b, out var a)
            ? ColorValue.Format(F(r), F(g), F(b), a)
            : color;
    }
}
