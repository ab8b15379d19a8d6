/*
 * Holds one variable value as an immutable tagged struct, converts it between the four variable
 * types, and lets VarValueJsonConverter write it as a bare JSON value. Only the field that matches
 * Type carries meaning: the factories set text to null for non-text values and leave the other
 * fields at zero or false. They also replace null text, null items and non-finite numbers.
 * ConvertTo, AsNumber, AsBool and ToString define the cross-type rules. Together, ListSeparator
 * and SplitItems turn a list into text and back into the same items, as long as no item contains a
 * comma, is empty or has padding at its ends.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// An iSpring-style value carried by a variable: text, a number, True/False or a List.
/// </summary>
[JsonConverter(typeof(VarValueJsonConverter))]
public readonly struct VarValue : IEquatable<VarValue>
{
    /// <summary>
    /// Null for non-list values and for default(VarValue); ListValue hides this by returning an
    /// empty array.
    /// </summary>
    private readonly string[]? _items;

    /// <summary>
    /// The constructor is private, so every value is created through a factory that normalizes its
    /// input.
    /// </summary>
    private VarValue(VariableType type, string text, double number, bool boolean, string[]? items = null)
    {
        Type = type;
        TextValue = text;
        NumberValue = number;
        BoolValue = boolean;
        _items = items;
    }

    public VariableType Type { get; }
    public string TextValue { get; }
    public double NumberValue { get; }
    public bool BoolValue { get; }
    /// <summary>
    /// Never null, so callers can enumerate the ListValue of any value; it is empty unless Type is
    /// List.
    /// </summary>
    public IReadOnlyList<string> ListValue => _items ?? (IReadOnlyList<string>)Array.Empty<string>();

    public static VarValue Empty => FromText(string.Empty);

    public static VarValue FromText(string text) =>
        new(VariableType.Text, text ?? string.Empty, 0, false);

    /// <summary>
    /// NaN and the infinities become 0, so FromNumber(double.NaN).NumberValue is 0.
    /// </summary>
    public static VarValue FromNumber(double n) =>
        new(VariableType.Number, text: null!, double.IsFinite(n) ? n : 0, false);

    public static VarValue FromBool(bool b) =>
        new(VariableType.TrueFalse, text: null!, 0, b);

    /// <summary>
    /// The items are copied into a new array, with null items replaced by empty strings, so later
    /// changes to the source sequence do not reach the value.
    /// </summary>
    public static VarValue FromList(IEnumerable<string> items) =>
        new(VariableType.List, text: null!, 0, false, (items ?? Array.Empty<string>()).Select(i => i ?? string.Empty).ToArray());

    /// <summary>
    /// Any type not listed, Text included, gets empty text.
    /// </summary>
    public static VarValue DefaultFor(VariableType t) => t switch
    {
        VariableType.Number => FromNumber(0),
        VariableType.TrueFalse => FromBool(false),
        VariableType.List => FromList(Array.Empty<string>()),
        _ => Empty,
    };

    /// <summary>Splits comma-separated text the way a list variable is filled: items are
    /// separated by commas, each trimmed like JavaScript String.trim() (so a non-breaking space
    /// is cut off too), and empty leftovers are dropped.</summary>
    public static string[] SplitItems(string text) =>
        (text ?? string.Empty).Split(',').Select(TrimJs).Where(i => i.Length > 0).ToArray();

    /// <summary>The characters JavaScript's String.trim() removes: white space and the line
    /// terminators U+2028 and U+2029.</summary>
    private static readonly char[] JsSpace = ['\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u0020', '\u00A0', '\uFEFF',
        '\u1680', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005', '\u2006', '\u2007', '\u2008', '\u2009', '\u200A',
        '\u2028', '\u2029', '\u202F', '\u205F', '\u3000'];

    /// <summary>
    /// Trims both ends only, so inner spaces survive: " a b " with a trailing non-breaking space
    /// becomes "a b".
    /// </summary>
    private static string TrimJs(string s) => s.Trim(JsSpace);

    public VarValue ConvertTo(VariableType target)
    {
        // A same-type conversion returns this unchanged, apart from the two default-struct cases
        // below.
        if (target == Type)
        {
            // A default(VarValue) carries no text; read it as empty text.
            if (Type == VariableType.Text && TextValue == null) return Empty;
            // A list without items reads as an empty list.
            if (Type == VariableType.List && _items == null) return FromList(Array.Empty<string>());
            return this;
        }
        // Text targets use ToString, so Number 2.5 becomes "2.5". Text turns into a List through
        // SplitItems, so " a, ,b " gives [a, b]; any other source becomes a one-item list of its
        // ToString, so Number 3 gives ["3"].
        return target switch
        {
            VariableType.Text => FromText(ToString()),
            VariableType.Number => FromNumber(AsNumber()),
            VariableType.List => Type == VariableType.Text ? new VarValue(VariableType.List, null!, 0, false, SplitItems(TextValue)) : FromList(new[] { ToString() }),
            _ => FromBool(AsBool()),
        };
    }

    /// <summary>
    /// Text is parsed with NumberStyles.Float and the invariant culture. "1.5" and "1e3" read as
    /// 1.5 and 1000, but "1,000", "abc" and a parsed "NaN" read as 0. A list reads as its item
    /// count.
    /// </summary>
    public double AsNumber() => Type switch
    {
        VariableType.Number => NumberValue,
        VariableType.TrueFalse => BoolValue ? 1 : 0,
        VariableType.List => ListValue.Count,
        _ => double.TryParse(TextValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d) ? d : 0,
    };

    /// <summary>
    /// Text is true only for "true" in any letter case or for exactly "1", so "yes", " true" and
    /// "2" are false. Numbers are true when non-zero, and lists when they hold any items.
    /// </summary>
    public bool AsBool() => Type switch
    {
        VariableType.TrueFalse => BoolValue,
        VariableType.Number => NumberValue != 0,
        VariableType.List => ListValue.Count > 0,
        _ => string.Equals(TextValue, "true", StringComparison.OrdinalIgnoreCase) || TextValue == "1",
    };

    /// <summary>
    /// Goes through ConvertTo, so text is split into items and any other value becomes a single
    /// item.
    /// </summary>
    public IReadOnlyList<string> AsList() => ConvertTo(VariableType.List).ListValue;

    public bool Equals(VarValue other)
    {
        // Values of different types never compare equal, so Number 1 and Text "1" differ; after
        // the type check, every scalar field is compared.
        if (Type != other.Type || TextValue != other.TextValue || !NumberValue.Equals(other.NumberValue) || BoolValue != other.BoolValue)
            return false;
        // List items are compared in order and ordinally.
        if (Type != VariableType.List) return true;
        var a = ListValue;
        var b = other.ListValue;
        if (a.Count != b.Count) return false;
        for (var i = 0; i < a.Count; i++)
            if (!string.Equals(a[i], b[i], StringComparison.Ordinal)) return false;
        return true;
    }

    public override bool Equals(object? obj) => obj is VarValue other && Equals(other);

    public override int GetHashCode()
    {
        // Hashes the same fields Equals compares and then each list item in order, so values that
        // compare equal also hash alike.
        var hash = HashCode.Combine(Type, TextValue, NumberValue, BoolValue);
        foreach (var item in ListValue)
            hash = HashCode.Combine(hash, item);
        return hash;
    }

    /// <summary>The separator between items when a list value is shown as text.</summary>
    public const string ListSeparator = ", ";

    /// <summary>
    /// Numbers print in invariant culture with up to twelve decimals and no exponent: 3 gives "3"
    /// and 0.1 + 0.2 gives "0.3". A list [a, b] shows as "a, b", which SplitItems turns back into
    /// the same two items.
    /// </summary>
    public override string ToString() => Type switch
    {
        VariableType.Number => NumberValue.ToString("0.############", CultureInfo.InvariantCulture),
        VariableType.TrueFalse => BoolValue ? "true" : "false",
        VariableType.List => string.Join(ListSeparator, ListValue),
        _ => TextValue ?? string.Empty,
    };

    public static bool operator !=(VarValue left, VarValue right) => !left.Equals(right);
    public static bool operator ==(VarValue left, VarValue right) => left.Equals(right);
}

/// <summary>Writes a <see cref="VarValue"/> as its plain JSON value (a string, number, bool, or array of strings) rather than an object.</summary>
public sealed class VarValueJsonConverter : JsonConverter<VarValue>
{
    /// <summary>
    /// Maps each JSON token type to the matching factory. A JSON null becomes empty text, and any
    /// other token, such as an object, throws JsonException.
    /// </summary>
    public override VarValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                return VarValue.FromText(reader.GetString()!);
            case JsonTokenType.Number:
                return VarValue.FromNumber(reader.GetDouble());
            case JsonTokenType.True:
                return VarValue.FromBool(true);
            case JsonTokenType.False:
                return VarValue.FromBool(false);
            case JsonTokenType.Null:
                return VarValue.Empty;
            case JsonTokenType.StartArray:
                var items = new List<string>();
                // The loop stops on the array's closing token, which leaves the reader positioned
                // on EndArray, where a System.Text.Json converter is required to finish.
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    // Read each element according to its token type so strings, numbers and bools are
                    // all accepted in the same array, and a null element becomes an empty string.
                    items.Add(reader.TokenType switch
                    {
                        JsonTokenType.String => reader.GetString() ?? string.Empty,
                        JsonTokenType.Number => VarValue.FromNumber(reader.GetDouble()).ToString(),
                        JsonTokenType.True => "true",
                        JsonTokenType.False => "false",
                        JsonTokenType.Null => string.Empty,
                        _ => throw new JsonException($"Unexpected token {reader.TokenType} in a list value."),
                    });
                }
                // Numbers inside the array are stored as their ToString text, so [1.50, true]
                // gives the items "1.5" and "true"; a nested array or object has already thrown.
                return VarValue.FromList(items);
            default:
                throw new JsonException($"Unexpected token {reader.TokenType} for a variable value.");
        }
    }

    /// <summary>
    /// Writes the JSON shape that Read maps back to the same type. Text stays a JSON string even
    /// when it looks numeric, so "5" comes back as Text and not as a Number.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, VarValue value, JsonSerializerOptions options)
    {
        switch (value.Type)
        {
            // NaN and infinity are not valid JSON numbers; write them as zero.
            case VariableType.Number:
                writer.WriteNumberValue(double.IsFinite(value.NumberValue) ? value.NumberValue : 0);
                break;
            case VariableType.TrueFalse:
                writer.WriteBooleanValue(value.BoolValue);
                break;
            case VariableType.List:
                writer.WriteStartArray();
                foreach (var item in value.ListValue)
                    writer.WriteStringValue(item);
                writer.WriteEndArray();
                break;
            default:
                // Null text is written as an empty string, so the output is never a JSON null.
                writer.WriteStringValue(value.TextValue ?? string.Empty);
                break;
        }
    }
}
