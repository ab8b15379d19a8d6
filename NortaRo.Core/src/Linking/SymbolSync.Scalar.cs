using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.IO;

namespace NortaRo.Core.Linking;

public static partial class SymbolSync
{
    // Scalar delta between two master states: every changed key must be a
    // writable property of a plain value type (number, bool, string, enum, or a
    // nullable of one), read back as that type. Null when any other key changed,
    // or when nothing changed.
    internal static List<(string Key, PropertyInfo Property, object? Value)>? ScalarDelta(Type type, JsonObject before, JsonObject after)
    {
        var writable = PropertiesOf(type);
        List<(string Key, PropertyInfo Property, object? Value)>? changed = null;
        foreach (var key in before.Select(kv => kv.Key).Concat(after.Select(kv => kv.Key)).Distinct().ToList())
        {
            if (InstanceOnlyKeys.Contains(key) || JsonNode.DeepEquals(before[key], after[key])) continue;
            if (key == BreakpointsKey
                || !writable.TryGetValue(key, out var p)
                || !IsScalar(p.PropertyType)
                || !PlainJsonProperty(p))
                return null;
            var node = after[key];
            var value = node is null ? null : node.Deserialize(p.PropertyType, ProjectSerializer.Options);
            // A removed key reads as null, which only a nullable or reference property can take.
            if (value is null && p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) is null) return null;
            (changed ??= new()).Add((key, p, value));
        }
        return changed;
    }

    private static bool IsScalar(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
    }
}
