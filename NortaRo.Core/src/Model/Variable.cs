namespace NortaRo.Core.Model;

/// <summary>
/// A project variable declaration: name, type, optional default value and
/// lifecycle flags.
/// </summary>
public sealed class Variable : ModelObject
{
    private string _name = "Variable1";
    private VariableType _type;
    private VarValue _defaultValue = VarValue.Empty;
    private string? _description;
    private string? _folder;
    private VariableAccess _access;
    private bool _persist = true;
    private bool _randomInit;
    private bool _emptyIfZero;
    private double _randomMin;
    private double _randomMax = 10;
    private bool _shared;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// Changes convert the default value to fit the new type, so a
    /// Number default never survives as a Text value.
    /// </summary>
    public VariableType Type
    {
        get => _type;
        set
        {
            if (SetProperty(ref _type, value))
            {
                // Runs after _type is updated, so the DefaultValue setter converts to the new
                // type.
                DefaultValue = DefaultValue.ConvertTo(value);
            }
        }
    }

    public VarValue DefaultValue
    {
        get => _defaultValue;
        // Every assigned value is converted to the current type, so the stored default always
        // matches Type.
        set => SetProperty(ref _defaultValue, value.ConvertTo(_type));
    }

    public string? Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// Grouping folder. Slash-delimited path for nested folders; null or
    /// empty = top-level.
    /// </summary>
    public string? Folder
    {
        get => _folder;
        set => SetProperty(ref _folder, NormalizeFolder(value));
    }

    /// <summary>
    /// Canonical form for the Variable.Folder property: segments trimmed
    /// and joined with "/", or null when blank.
    /// </summary>
    public static string? NormalizeFolder(string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
        {
            return null;
        }

        // Both '/' and '\' split segments, and blank segments are dropped: " a\\ /b " becomes
        // "a/b".
        var parts = folder
            .Split('/', '\\')
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToArray();

        // Input made only of separators and spaces, such as "/ /", becomes null.
        return parts.Length == 0 ? null : string.Join("/", parts);
    }

    public VariableAccess Access
    {
        get => _access;
        set => SetProperty(ref _access, value);
    }

    public bool Persist
    {
        get => _persist;
        set => SetProperty(ref _persist, value);
    }

    public bool Shared
    {
        get => _shared;
        set => SetProperty(ref _shared, value);
    }

    public bool RandomInit
    {
        get => _randomInit;
        set => SetProperty(ref _randomInit, value);
    }

    public double RandomMin
    {
        get => _randomMin;
        set => SetProperty(ref _randomMin, value);
    }

    public double RandomMax
    {
        get => _randomMax;
        set => SetProperty(ref _randomMax, value);
    }

    public bool EmptyIfZero
    {
        get => _emptyIfZero;
        set => SetProperty(ref _emptyIfZero, value);
    }

    /// <summary>
    /// The value a fresh (non-persisted) instance starts with: a random
    /// whole number in [RandomMin..RandomMax] when RandomInit is set and the
    /// variable is numeric, otherwise the literal DefaultValue. nextInt
    /// returns a random integer in [minValue, maxValue).
    /// </summary>
    public VarValue GetInitialValue(Func<int, int, int>? nextInt = null)
    {
        // Random start applies only to Number variables; every other type uses DefaultValue even
        // when RandomInit is set.
        if (!RandomInit || Type != VariableType.Number)
        {
            return DefaultValue;
        }

        // Rounds inward and orders the bounds first, so RandomMin 7.2 and RandomMax 2.5 give the
        // whole-number range 3..7.
        var min = (int)Math.Ceiling(Math.Min(RandomMin, RandomMax));
        var max = (int)Math.Floor(Math.Max(RandomMin, RandomMax));
        // A range holding no whole number, such as 2.3..2.7, gives min 3 and max 2; the rounded-up
        // lower bound is returned.
        if (max < min)
        {
            return VarValue.FromNumber(min);
        }

        // The upper bound of nextInt is exclusive, so max + 1 makes max itself reachable.
        return VarValue.FromNumber((nextInt ?? Random.Shared.Next)(min, max + 1));
    }

    /// <summary>
    /// Display text for a value: empty for a zero Number when EmptyIfZero
    /// is set, otherwise the value's own text.
    /// </summary>
    public string FormatForDisplay(VarValue value) => EmptyIfZero && value.Type == VariableType.Number
        && value.NumberValue == 0
        ? string.Empty
        : value.ToString();

    public static Variable Create(string name, VariableType type, VarValue? defaultValue = null) => new()
    {
        Name = name,
        Type = type,
        DefaultValue = defaultValue ?? VarValue.DefaultFor(type),
    };

    /// <summary>
    /// Normalizes user-typed text into a valid variable name: keeps
    /// letters, digits and underscores; a leading digit is prefixed with
    /// an underscore; empty input falls back to a generic name.
    /// </summary>
    public static string NormalizeName(string name)
    {
        var filtered = new string((name ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        if (filtered.Length == 0)
        {
            return "Variable";
        }

        // Prefixing keeps a valid start: "1abc" becomes "_1abc".
        return char.IsDigit(filtered[0]) ? "_" + filtered : filtered;
    }

    /// <summary>
    /// Returns the normalized name, or, when it is taken or built-in, its
    /// stem without trailing digits plus the first numeric suffix not
    /// among the existing names.
    /// </summary>
    public static string MakeUniqueName(string name, IEnumerable<string> existing)
    {
        var normalized = NormalizeName(name);
        var taken = existing.ToHashSet(StringComparer.Ordinal);
        if (!taken.Contains(normalized) && !BuiltInVariables.IsBuiltIn(normalized))
        {
            return normalized;
        }

        // Trailing digits are stripped so "Score12" retries as Score1, Score2 and so on.
        var stem = normalized.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        // A name with no stem, such as "_12", keeps its digits and becomes "_121" and so on.
        if (stem.Length == 0 || stem == "_")
        {
            stem = normalized;
        }

        // Ends, since the taken set is finite.
        for (var i = 1; ; i++)
        {
            var candidate = stem + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!taken.Contains(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// Unlike NormalizeName, this also accepts '.' after the first character.
    /// </summary>
    public static bool IsValidName(string name) => !string.IsNullOrEmpty(name)
        && (char.IsLetter(name[0]) || name[0] == '_')
        && name.All(c => char.IsLetterOrDigit(c) || c is '.' or '_');
}
