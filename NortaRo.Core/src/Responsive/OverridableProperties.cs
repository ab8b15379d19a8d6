using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// The single source of truth for the properties a responsive override may carry (the
/// spec's "mergeable property set"): for each, how to read and write it on the
/// underlying <see cref="SlideObject"/> (the desktop default) and on the patch
/// (<see cref="PropOverrides"/>). <see cref="ResponsiveSpec.ApplyTo"/>,
/// <see cref="ResponsiveSpec.SetOrClear(SlideObject, string, object?)"/>,
/// <see cref="ResponsiveSpec.Clear"/> and <see cref="ResponsiveSpec.IsOverridden"/> all
/// dispatch through this table, so a property is added in exactly one place. Layout
/// knobs the spec lists (grow/order/priority/alignSelf) are numeric/enum
/// properties of the <c>Layout</c> group; arrange-time values that are computed, not
/// mergeable (measured height, resolved width/height/x/y, bound image aspect, cached
/// HTML height) are not here — they can't be overridden.
/// </summary>
public static class OverridableProperties
{
    /// <summary>Every overridable property, in declaration order.</summary>
    public static IReadOnlyList<OverridableProperty> All => s_all;

    /// <summary>The property named <paramref name="name"/>.</summary>
    /// <exception cref="ArgumentException">No such overridable property.</exception>
    public static OverridableProperty Get(string name)
    {
        // An unknown name or a name that differs only in case throws here; TryGet is the
        // non-throwing form and returns null for the same input. A null name makes the dictionary
        // throw ArgumentNullException, not ArgumentException.
        if (!s_byName.TryGetValue(name, out var p))
        {
            // The message quotes the name as given, and nameof(name) sets ParamName, so a caller
            // can tell which argument was rejected.
            throw new ArgumentException($"'{name}' is not an overridable property.", nameof(name));
        }
        // Every entry returned is one of the shared instances in s_all, so reference equality
        // between two lookups of the same name holds.
        return p;
    }

    /// <summary>The property named <paramref name="name"/>, or <see langword="null"/>.</summary>
    public static OverridableProperty? TryGet(string name) => s_byName.GetValueOrDefault(name);

    // -----------------------------------------------------------------
    // Builders. Each captures typed get/set closures; the table below is just a
    // declarative list of (name, group, kind, plus optional kind-extras).
    // -----------------------------------------------------------------

    /// <summary>A straightforward value property: numeric or enum, stored on both the
    /// node (desktop default) and the patch as the same type via the node<c>?.Get()</c>
    /// / <c>node.Set(value)</c> and <c>PropOverrides</c> nullable pair.</summary>
    private static OverridableProperty V<T>(string name, PropertyGroup g,
        Func<SlideObject, T> gb, Action<SlideObject, T> sb,
        Func<PropOverrides, T?> go, Action<PropOverrides, T?> so) where T : struct =>
        new(
            Name: name, Type: typeof(T), Group: g, OnlyForContainer: false,
            Get: o => gb((SlideObject)o),
            Set: (o, v) => sb((SlideObject)o, (T)v!),
            GetOverride: p => go((PropOverrides)p),
            SetOverride: (p, v) => so((PropOverrides)p, (T?)v));

    /// <summary>V with a node-side applicability gate (a kind-gated property whose patch
    /// is always-stored — see <see cref="ViewText.HasAnswerColumns"/>, etc.).</summary>
    private static OverridableProperty K<T>(string name, PropertyGroup g,
        Func<SlideObject, bool> appliesTo,
        Func<SlideObject, T> gb, Action<SlideObject, T> sb,
        Func<PropOverrides, T?> go, Action<PropOverrides, T?> so) where T : struct =>
        new(
            Name: name, Type: typeof(T), Group: g, OnlyForContainer: false,
            Get: o => gb((SlideObject)o),
            Set: (o, v) => sb((SlideObject)o, As<T>(v)!.Value),
            GetOverride: p => go((PropOverrides)p),
            SetOverride: (p, v) => so((PropOverrides)p, As<T>(v)),
            AppliesTo: appliesTo);

    /// <summary>Widens a spec value to its nullable form (null → null); a convertible
    /// non-enum value is converted to <typeparamref name="T"/>.</summary>
    private static T? As<T>(object? v) where T : struct
    {
        // Null stays null so that SetOverride can clear the patch entry; on the node side, K's Set
        // calls .Value on this result, so a null there throws InvalidOperationException.
        if (v is null) return null;
        // The exact type is taken as is, so the common case never goes through conversion.
        if (v is T t) return t;
        // A numeric of another width, such as a boxed int for a double property, is converted
        // rather than unboxed, since unboxing needs the exact boxed type. The invariant culture
        // keeps a string such as "1.5" from parsing by the machine locale; an out-of-range value
        // throws OverflowException and an unparsable string throws FormatException.
        if (!typeof(T).IsEnum && v is IConvertible c) return (T)Convert.ChangeType(c, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        // A boxed enum, or a value already of type T, arrives here; any other type makes the
        // unboxing cast throw InvalidCastException. Enums skip the Convert path above because
        // Convert.ChangeType cannot produce an enum type.
        return (T?)v;
    }

    /// <summary>A string property.</summary>
    private static OverridableProperty S(string name, PropertyGroup g,
        Func<SlideObject, string?> gb, Action<SlideObject, string?> sb,
        Func<PropOverrides, string?> go, Action<PropOverrides, string?> so) =>
        new(
            Name: name, Type: typeof(string), Group: g, OnlyForContainer: false,
            Get: o => gb((SlideObject)o),
            Set: (o, v) => sb((SlideObject)o, (string?)v),
            GetOverride: p => go((PropOverrides)p),
            SetOverride: (p, v) => so((PropOverrides)p, (string?)v));

    /// <summary>A cast on both sides for a ContainerObject-only value property (kind
    /// "container"): the spec validator gates these to nested container children.</summary>
    private static OverridableProperty C<T>(string name,
        Func<ContainerObject, T> gb, Action<ContainerObject, T> sb,
        Func<PropOverrides, T?> go, Action<PropOverrides, T?> so) where T : struct =>
        new(
            Name: name, Type: typeof(T), Group: PropertyGroup.Container, OnlyForContainer: true,
            Get: o => { var c = o as ContainerObject; return c is null ? default(T?) : gb(c); },
            Set: (o, v) => { if (o is ContainerObject c) sb(c, (T)v!); },
            GetOverride: p => go((PropOverrides)p),
            SetOverride: (p, v) => so((PropOverrides)p, (T?)v));

    // -----------------------------------------------------------------
    // The table.
    // -----------------------------------------------------------------

    private static readonly OverridableProperty[] s_all =
    {
        // Geometry (resolved after media-fit; these override the desktop default).
        V("X", PropertyGroup.Geometry, o => o.X, (o, v) => o.X = v, p => p.X, (p, v) => p.X = v),
        V("Y", PropertyGroup.Geometry, o => o.Y, (o, v) => o.Y = v, p => p.Y, (p, v) => p.Y = v),
        V("Width", PropertyGroup.Geometry, o => o.Width, (o, v) => o.Width = v, p => p.Width, (p, v) => p.Width = v),
        V("Height", PropertyGroup.Geometry, o => o.Height, (o, v) => o.Height = v, p => p.Height, (p, v) => p.Height = v),
        V("Rotation", PropertyGroup.Geometry, o => o.Rotation, (o, v) => o.Rotation = v, p => p.Rotation, (p, v) => p.Rotation = v),

        // Visual.
        V("Opacity", PropertyGroup.Visual, o => o.Opacity, (o, v) => o.Opacity = v, p => p.Opacity, (p, v) => p.Opacity = v),
        S("Fill", PropertyGroup.Visual, o => o.Fill, (o, v) => o.Fill = v, p => p.Fill, (p, v) => p.Fill = v),
        S("Stroke", PropertyGroup.Visual, o => o.Stroke, (o, v) => o.Stroke = v, p => p.Stroke, (p, v) => p.Stroke = v),
        V("StrokeWidth", PropertyGroup.Visual, o => o.StrokeWidth, (o, v) => o.StrokeWidth = v, p => p.StrokeWidth, (p, v) => p.StrokeWidth = v),
        V("CornerRadius", PropertyGroup.Visual, o => o.CornerRadius, (o, v) => o.CornerRadius = v, p => p.CornerRadius, (p, v) => p.CornerRadius = v),
        V("FontScale", PropertyGroup.Visual, o => o.FontScale, (o, v) => o.FontScale = v, p => p.FontScale, (p, v) => p.FontScale = v),
        V("FontMin", PropertyGroup.Visual, o => o.FontMin, (o, v) => o.FontMin = v, p => p.FontMin, (p, v) => p.FontMin = v),
        V("FontMax", PropertyGroup.Visual, o => o.FontMax, (o, v) => o.FontMax = v, p => p.FontMax, (p, v) => p.FontMax = v),
        V("Fit", PropertyGroup.Visual, o => o.Fit, (o, v) => o.Fit = v, p => p.Fit, (p, v) => p.Fit = v),   // media fit objectFit equivalent
        V("FocusX", PropertyGroup.Visual, o => o.FocusX, (o, v) => o.FocusX = v, p => p.FocusX, (p, v) => p.FocusX = v),
        V("FocusY", PropertyGroup.Visual, o => o.FocusY, (o, v) => o.FocusY = v, p => p.FocusY, (p, v) => p.FocusY = v),
        // Kind-gated (applies only where the node's kind supports it).
        K("AnswerColumns", PropertyGroup.Visual, ViewText.HasAnswerColumns,
          o => o.AnswerColumns, (o, v) => o.AnswerColumns = v, p => p.AnswerColumns, (p, v) => p.AnswerColumns = v),
        K("ParagraphAlign", PropertyGroup.Visual, ViewText.CanAlignText,
          o => o.ParagraphAlign, (o, v) => o.ParagraphAlign = v, p => p.ParagraphAlign, (p, v) => p.ParagraphAlign = v),
        V("Hidden", PropertyGroup.Visual, o => o.Hidden, (o, v) => o.Hidden = v, p => p.Hidden, (p, v) => p.Hidden = v),

        // Layout knobs (media in a stack/wrap container; see MediaLayout.GetSize).
        V("WidthMode", PropertyGroup.Layout, o => o.WidthMode, (o, v) => o.WidthMode = v, p => p.WidthMode, (p, v) => p.WidthMode = v),
        V("HeightMode", PropertyGroup.Layout, o => o.HeightMode, (o, v) => o.HeightMode = v, p => p.HeightMode, (p, v) => p.HeightMode = v),
        V("MinWidth", PropertyGroup.Layout, o => o.MinWidth, (o, v) => o.MinWidth = v, p => p.MinWidth, (p, v) => p.MinWidth = v),
        V("MaxWidth", PropertyGroup.Layout, o => o.MaxWidth, (o, v) => o.MaxWidth = v, p => p.MaxWidth, (p, v) => p.MaxWidth = v),
        V("MinHeight", PropertyGroup.Layout, o => o.MinHeight, (o, v) => o.MinHeight = v, p => p.MinHeight, (p, v) => p.MinHeight = v),
        V("MaxHeight", PropertyGroup.Layout, o => o.MaxHeight, (o, v) => o.MaxHeight = v, p => p.MaxHeight, (p, v) => p.MaxHeight = v),
        V("Grow", PropertyGroup.Layout, o => o.Grow, (o, v) => o.Grow = v, p => p.Grow, (p, v) => p.Grow = v),
        V("AspectRatio", PropertyGroup.Layout, o => o.AspectRatio, (o, v) => o.AspectRatio = v, p => p.AspectRatio, (p, v) => p.AspectRatio = v),
        V("Margin", PropertyGroup.Layout, o => o.Margin, (o, v) => o.Margin = v, p => p.Margin, (p, v) => p.Margin = v),
        V("Order", PropertyGroup.Layout, o => o.Order, (o, v) => o.Order = v, p => p.Order, (p, v) => p.Order = v),
        V("Priority", PropertyGroup.Layout, o => o.Priority, (o, v) => o.Priority = v, p => p.Priority, (p, v) => p.Priority = v),
        V("AlignSelf", PropertyGroup.Layout, o => o.AlignSelf, (o, v) => o.AlignSelf = v, p => p.AlignSelf, (p, v) => p.AlignSelf = v),

        // Container layout knobs (containers only — gated via OnlyForContainer + the
        // receiver cast; SetOrClear's "not a container" branch catches an override on a
        // non-container target).
        C("Mode", o => o.Mode, (c, v) => c.Mode = v, p => p.Mode, (p, v) => p.Mode = v),
        C("Direction", o => o.Direction, (c, v) => c.Direction = v, p => p.Direction, (p, v) => p.Direction = v),
        C("WrapMode", o => o.WrapMode, (c, v) => c.WrapMode = v, p => p.WrapMode, (p, v) => p.WrapMode = v),
        C("Gap", o => o.Gap, (c, v) => c.Gap = v, p => p.Gap, (p, v) => p.Gap = v),
        C("Padding", o => o.Padding, (c, v) => c.Padding = v, p => p.Padding, (p, v) => p.Padding = v),
        C("Justify", o => o.Justify, (c, v) => c.Justify = v, p => p.Justify, (p, v) => p.Justify = v),
        C("AlignItems", o => o.AlignItems, (c, v) => c.AlignItems = v, p => p.AlignItems, (p, v) => p.AlignItems = v),
    };

    /// <summary>
    /// Built from s_all during static initialisation, so every name lookup sees exactly the table
    /// above. The field must stay declared after s_all: static initialisers run in textual order,
    /// and reading s_all earlier would see null. Two entries with the same name make ToDictionary
    /// throw, which fails the type initialiser; names are matched case-sensitively, so "width"
    /// finds nothing.
    /// </summary>
    private static readonly Dictionary<string, OverridableProperty> s_byName =
        s_all.ToDictionary(p => p.Name, StringComparer.Ordinal);
}
