using System.Globalization;
using System.Text;

namespace NortaRo.Core.Theming;

/// <summary>
/// A reference to a colour ROLE, optionally recoloured by a chain of transforms.
///
/// This lets a theme express colour relationships: the outline is the accent darkened, not a
/// colour picked separately; a chart tint is a lightened accent.
///
/// Examples:
///   @accent1
///   @accent1/lumMod(0.75)/lumOff(0.25)
///   @accent1/lighter40/a80
///   @surface/lum(1.05,0)
///
/// A colour VALUE never starts with `@`, so one field carries either form.
/// </summary>
public sealed record ThemeColorRef(string Role, IReadOnlyList<ColorTransform> Transforms)
{
    /// <summary>Real themes chain two or three deep. Past this is certainly a bug.</summary>
    public const int MaxTransforms = 8;

    public ThemeColorRef(string role) : this(role, Array.Empty<ColorTransform>()) { }

    public bool HasTransforms => Transforms.Count > 0;

    public string NormalizedRole => Role.ToLowerInvariant();

    /// <summary>Canonical text form: `@role` followed by each transform after a '/'.</summary>
    public override string ToString()
    {
        // Transforms are written in list order, so a parsed chain is emitted in the same order and
        // TryParse of the result rebuilds an equal reference.
        var sb = new StringBuilder("@").Append(Role);
        foreach (var t in Transforms) sb.Append('/').Append(t);
        return sb.ToString();
    }

    /// <summary>
    /// Roles compare case-insensitively, but transform order matters: lighter40 then a80 is not
    /// equal to a80 then lighter40.
    /// </summary>
    public bool Equals(ThemeColorRef? other) =>
        other is not null
        && string.Equals(Role, other.Role, StringComparison.OrdinalIgnoreCase)
        && Transforms.SequenceEqual(other.Transforms);

    public override int GetHashCode()
    {
        var h = new HashCode();
        // The role is hashed with the same ordinal case-insensitive comparer Equals uses, so
        // "@Accent1" and "@accent1" land in one bucket.
        h.Add(Role, StringComparer.OrdinalIgnoreCase);
        foreach (var t in Transforms) h.Add(t);
        return h.ToHashCode();
    }

    /// <summary>A colour value stored in a theme slot is EITHER a literal (#RRGGBB) or a
    /// reference (@role[/op]...). Literals start with '#'.</summary>
    public static bool IsRef(string? value) => TryParse(value, out _);

    /// <summary>Parses `@role`, `@role/op`, `@role/op/…`. Bounded in length and transform
    /// count, and strict: an operation it does not know rejects the whole value.</summary>
    public static bool TryParse(string? value, out ThemeColorRef? reference)
    {
        reference = null;
        // A lone "@" is rejected, and the 256-character cap bounds the split and parse work on
        // untrusted text.
        if (value is null || value.Length is <= 1 or > 256 || value[0] != '@') return false;

        var parts = SplitOps(value.AsSpan(1));
        // The split yields null when parentheses do not balance, for example "@a/lum(1,0".
        if (parts is null || parts.Count == 0) return false;

        var role = parts[0].Trim();
        // The role is taken as written and only trimmed; case is kept here and ignored by Equals
        // and NormalizedRole.
        if (!IsIdentifier(role)) return false;

        var transforms = new List<ColorTransform>();
        for (var i = 1; i < parts.Count; i++)
        {
            var op = parts[i].Trim();
            if (!TryParseOp(op, transforms)) return false;
            // The check runs after each op because lum(mod,off) adds two transforms at once, so a
            // chain can overshoot by one before it is caught.
            if (transforms.Count > MaxTransforms) return false;
        }

        reference = new ThemeColorRef(role, transforms);
        return true;
    }

    public static ThemeColorRef Parse(string value) =>
        TryParse(value, out var r) ? r! : throw new FormatException($"'{value}' is not a theme color reference.");

    /// <summary>A copy with one more transform appended.</summary>
    public ThemeColorRef With(ColorTransform t) =>
        new(Role, [.. Transforms, t]);

    /// <summary>One lighter/darker step of a percent, `0` meaning the bare role.</summary>
    public static ThemeColorRef Ramp(string role, int percent) =>
        percent > 0
            ? new ThemeColorRef(role, [new ColorTransform(TransformKind.Lighter, percent)])
            : percent == 0
                ? new ThemeColorRef(role)
                : new ThemeColorRef(role, [new ColorTransform(TransformKind.Darker, -percent)]);

    /// <summary>
    /// A CSS variable name for a reference: `--cf-cx-` followed by the lower-cased text, with
    /// each run of characters outside [a-z0-9] written as a single `_`.
    /// </summary>
    public static string CssVariableFor(string referenceText)
    {
        var sb = new StringBuilder("--cf-cx-");
        var sep = false;
        // Only leading '@' characters are removed. "@accent1/lumMod(0.75)" becomes
        // "--cf-cx-accent1_lummod_0_75_", and the trailing ')' also becomes a '_'.
        var core = referenceText.TrimStart('@').ToLowerInvariant();
        foreach (var c in core)
        {
            var keep = c is >= 'a' and <= 'z' || c is >= '0' and <= '9';
            if (keep) { sb.Append(c); sep = false; continue; }
            // A run such as ")/" in "lumoff(0.25)/a80" collapses to one '_', so distinct texts can
            // map to the same name.
            if (sep) continue;
            sb.Append('_');
            sep = true;
        }
        return sb.ToString();
    }

    // ----------------------------------------------------------------- parsing

    private static bool IsIdentifier(string s) =>
        s.Length is > 0 and <= 40
        && char.IsAsciiLetter(s[0])
        && s.All(static c => char.IsAsciiLetterOrDigit(c));

    /// <summary>Splits on '/' that is not inside parentheses. Null when the parentheses do
    /// not balance.</summary>
    private static List<string>? SplitOps(ReadOnlySpan<char> s)
    {
        var outParts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            // Depth counts nested parentheses, so a '/' inside an argument list never splits an
            // op.
            if (c == '(') { depth++; continue; }
            // A ')' with no matching '(' fails at once, so depth never goes negative before the
            // end check.
            if (c == ')') { depth--; if (depth < 0) return null; continue; }
            if (c != '/' || depth != 0) continue;
            outParts.Add(s[start..i].ToString());
            start = i + 1;
        }
        if (depth != 0) return null;
        outParts.Add(s[start..].ToString());
        return outParts;
    }

    /// <summary>
    /// Bounding to ±1000 and finite rules out NaN, infinity and huge exponents before any range
    /// check on a specific op.
    /// </summary>
    private static bool TryNum(string s, out double v) =>
        double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v)
        && double.IsFinite(v)
        && Math.Abs(v) <= 1000;

    private static bool TryParseOp(string op, List<ColorTransform> into)
    {
        if (op.Length == 0) return false;

        // Bare modifiers.
        var paren = op.IndexOf('(');
        if (paren < 0)
        {
            var lower = op.ToLowerInvariant();
            // "lighter40" gives 40. The prefix check runs before "darker", and the exclusive 0–100
            // range rejects lighter0 and lighter100.
            if (lower.StartsWith("lighter") && TryNum(lower[7..], out var l) && l is > 0 and < 100)
            { into.Add(new ColorTransform(TransformKind.Lighter, l)); return true; }
            if (lower.StartsWith("darker") && TryNum(lower[6..], out var d) && d is > 0 and < 100)
            { into.Add(new ColorTransform(TransformKind.Darker, d)); return true; }
            // "a80" means alpha 80. This check comes after lighter and darker, so "a" only matches
            // ops that neither prefix claimed. Bounds are inclusive here, unlike lighter and
            // darker.
            if (lower.Length > 1 && lower[0] == 'a' && TryNum(lower[1..], out var a) && a is >= 0 and <= 100)
            {
                into.Add(new ColorTransform(TransformKind.Alpha, a));
                return true;
            }
            return false;
        }
        // Anything after the closing parenthesis, such as "lumMod(1)x", fails here.
        if (!op.EndsWith(')')) return false;

        var name = op[..paren].Trim().ToLowerInvariant();
        // "lum()" yields one empty argument, which TryNum rejects, so an empty call never
        // succeeds.
        var args = op[(paren + 1)..^1].Split(',');
        var nums = new double[args.Length];
        for (var i = 0; i < args.Length; i++)
            if (!TryNum(args[i], out nums[i])) return false;

        switch (name)
        {
            case "lummod":
                // lumMod and satMod have no upper bound beyond TryNum's 1000.
                if (nums.Length != 1 || nums[0] < 0) return false;
                into.Add(new ColorTransform(TransformKind.LumMod, nums[0]));
                return true;
            case "lumoff":
                // Both lumOff and the offset of lum take values in -1..1, while the tint, shade
                // and alpha ops use 0..100.
                if (nums.Length != 1 || nums[0] is < -1 or > 1) return false;
                into.Add(new ColorTransform(TransformKind.LumOff, nums[0]));
                return true;
            case "satmod":
                if (nums.Length != 1 || nums[0] < 0) return false;
                into.Add(new ColorTransform(TransformKind.SatMod, nums[0]));
                return true;
            case "tint":
                if (nums.Length != 1 || nums[0] is < 0 or > 100) return false;
                into.Add(new ColorTransform(TransformKind.Tint, nums[0]));
                return true;
            case "shade":
                if (nums.Length != 1 || nums[0] is < 0 or > 100) return false;
                into.Add(new ColorTransform(TransformKind.Shade, nums[0]));
                return true;
            case "alpha":
                if (nums.Length != 1 || nums[0] is < 0 or > 100) return false;
                into.Add(new ColorTransform(TransformKind.Alpha, nums[0]));
                return true;
            case "lum":
                // lum(mod,off) is lumMod followed by lumOff.
                if (nums.Length != 2 || nums[0] < 0 || nums[1] is < -1 or > 1) return false;
                into.Add(new ColorTransform(TransformKind.LumMod, nums[0]));
                into.Add(new ColorTransform(TransformKind.LumOff, nums[1]));
                return true;
            default:
                return false;
        }
    }
}
