/*
 * Supplies System.Text.Json metadata and a direct writer for ColorSchemeVariant, plus cached type
 * info for CourseTheme. ColorSchemeVariantPropInit describes six properties through typed getter
 * and setter delegates. ColorSchemeVariantSerializeHandler writes the same six members straight to
 * a Utf8JsonWriter, passing nested Colors and Map values to their own handlers and Kind to the
 * serializer. The CourseTheme property caches the type info resolved through Options.
 * Create_CourseTheme builds that info when no runtime converter supplies it, and defers property
 * metadata to CourseThemePropInit.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;
namespace NortaRo.Core.IO {
  public sealed partial class ProjectJsonContext : JsonSerializerContext {
    /// <summary>
    /// The array index fixes each property's position, so entry i comes from info i. Every getter
    /// and setter casts obj to ColorSchemeVariant, so handing them another object throws
    /// InvalidCastException.
    /// </summary>
    private static JsonPropertyInfo[] ColorSchemeVariantPropInit(JsonSerializerOptions options) {
      var properties = new JsonPropertyInfo[6];

      // Converter is null, so the string converter is taken from the options. JsonPropertyName is
      // null, so the JSON name comes from PropertyName after any naming policy in the options.
      var info0 = new JsonPropertyInfoValues<string>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Id,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Id = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Id",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
      };
      properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
      // Marks Id as non-nullable in both directions. When the options respect nullable
      // annotations, a null Id is then rejected rather than stored through the value! setter.
      properties[0].IsGetNullable = false;
      properties[0].IsSetNullable = false;

      var info1 = new JsonPropertyInfoValues<string>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Name,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Name = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Name",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
      };
      properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
      properties[1].IsGetNullable = false;
      properties[1].IsSetNullable = false;

      var info2 = new JsonPropertyInfoValues<NortaRo.Core.Theming.VariantKind>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Kind,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Kind = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Kind",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("Kind", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(NortaRo.Core.Theming.VariantKind), global::System.Array.Empty<global::System.Type>(), null)
      };
      // Kind gets no nullability flags, unlike every other entry except the int BackgroundStyle.
      properties[2] = JsonMetadataServices.CreatePropertyInfo<NortaRo.Core.Theming.VariantKind>(options, info2);

      var info3 = new JsonPropertyInfoValues<NortaRo.Core.Theming.ColorScheme>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Colors,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Colors = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Colors",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("Colors", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(NortaRo.Core.Theming.ColorScheme), global::System.Array.Empty<global::System.Type>(), null)
      };
      properties[3] = JsonMetadataServices.CreatePropertyInfo<NortaRo.Core.Theming.ColorScheme>(options, info3);
      properties[3].IsGetNullable = false;
      properties[3].IsSetNullable = false;

      var info4 = new JsonPropertyInfoValues<NortaRo.Core.Theming.ColorMap>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Map,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).Map = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Map",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("Map", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(NortaRo.Core.Theming.ColorMap), global::System.Array.Empty<global::System.Type>(), null)
      };
      properties[4] = JsonMetadataServices.CreatePropertyInfo<NortaRo.Core.Theming.ColorMap>(options, info4);
      properties[4].IsGetNullable = false;
      properties[4].IsSetNullable = false;

      var info5 = new JsonPropertyInfoValues<int>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(NortaRo.Core.Theming.ColorSchemeVariant),
        Converter = null,
        Getter = static obj => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).BackgroundStyle,
        Setter = static (obj, value) => ((NortaRo.Core.Theming.ColorSchemeVariant)obj).BackgroundStyle = value!,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "BackgroundStyle",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.ColorSchemeVariant).GetProperty("BackgroundStyle", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
      };
      // As with Kind, no nullability flags are set for this int property.
      properties[5] = JsonMetadataServices.CreatePropertyInfo<int>(options, info5);

      return properties;
    }
    /// <summary>
    /// Writes the members in the same order as the property array, without going through the
    /// metadata built above.
    /// </summary>
    private void ColorSchemeVariantSerializeHandler(Utf8JsonWriter writer, NortaRo.Core.Theming.ColorSchemeVariant? value) {
      // A null variant becomes a JSON null literal, not an empty object.
      if (value == null)
      {
        writer.WriteNullValue();
        return;
      }

      writer.WriteStartObject();

      string? valueId = value.Id;
      // A null Id is left out entirely rather than written as null, so the output has no key for
      // it. The same applies to Name, Colors and Map below.
      if (valueId != null)
      {
        writer.WriteString(PropName_id, valueId);
      }

      string? valueName = value.Name;
      if (valueName != null)
      {
        writer.WriteString(PropName_name, valueName);
      }

      // Kind has no null check and is always written. It goes through the VariantKind type info,
      // so whatever converter that info carries decides its JSON form.
      writer.WritePropertyName(PropName_kind);
      JsonSerializer.Serialize(writer, value.Kind, VariantKind);

      NortaRo.Core.Theming.ColorScheme? valueColors = value.Colors;
      if (valueColors != null)
      {
        writer.WritePropertyName(PropName_colors);
        // Writes the nested colour scheme in place by calling its handler directly. The property
        // name must be written first, or the writer would receive a value with no key inside the
        // object.
        ColorSchemeSerializeHandler(writer, valueColors);
      }

      NortaRo.Core.Theming.ColorMap? valueMap = value.Map;
      if (valueMap != null)
      {
        writer.WritePropertyName(PropName_map);
        ColorMapSerializeHandler(writer, valueMap);
      }

      // BackgroundStyle is written on every call as a plain JSON number, so a value of 0 appears
      // as 0 rather than being skipped.
      writer.WriteNumber(PropName_backgroundStyle, value.BackgroundStyle);

      writer.WriteEndObject();
    }
    /// <summary>
    /// Resolves the type info on first access and caches it in _CourseTheme. The cast throws
    /// InvalidCastException if Options returns info for a different type.
    /// </summary>
    public JsonTypeInfo<NortaRo.Core.Theming.CourseTheme> CourseTheme => _CourseTheme ??= (JsonTypeInfo<NortaRo.Core.Theming.CourseTheme>)Options.GetTypeInfo(typeof(NortaRo.Core.Theming.CourseTheme));
    private JsonTypeInfo<NortaRo.Core.Theming.CourseTheme> Create_CourseTheme(JsonSerializerOptions options) {
      // When a runtime custom converter applies to CourseTheme, the info it yields is used
      // unchanged and no object metadata is built.
      if (!TryGetTypeInfoForRuntimeCustomConverter<NortaRo.Core.Theming.CourseTheme>(options, out JsonTypeInfo<NortaRo.Core.Theming.CourseTheme> jsonTypeInfo))
      {
        // CourseTheme is created through its parameterless constructor. Its properties are
        // described lazily by CourseThemePropInit, which uses the enclosing options rather than
        // the lambda argument. SerializeHandler is null, so writing relies on the property
        // metadata.
        var objectInfo = new JsonObjectInfoValues<NortaRo.Core.Theming.CourseTheme>
        {
          ObjectCreator = static () => new NortaRo.Core.Theming.CourseTheme(),
          ObjectWithParameterizedConstructorCreator = null,
          PropertyMetadataInitializer = _ => CourseThemePropInit(options),
          ConstructorParameterMetadataInitializer = null,
          ConstructorAttributeProviderFactory = static () => typeof(NortaRo.Core.Theming.CourseTheme).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
          SerializeHandler = null
        };
        jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<NortaRo.Core.Theming.CourseTheme>(options, objectInfo);
        // Null leaves number handling at whatever the options specify.
        jsonTypeInfo.NumberHandling = null;
      }

      // Set on both paths, so the returned info is tied to this context, whether it came from a
      // converter or was built here.
      jsonTypeInfo.OriginatingResolver = this;
      return jsonTypeInfo;
    }
  }
}
