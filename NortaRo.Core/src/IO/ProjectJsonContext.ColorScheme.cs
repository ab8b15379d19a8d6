/*
 * Describes to System.Text.Json how to read and write NortaRo.Core.Theming.ColorScheme, and
 * creates the metadata for ColorSchemeVariant. ColorSchemePropInit returns ColorScheme's thirteen
 * members in a fixed order: twelve strings followed by one string-to-string dictionary. Each
 * member gets accessor lambdas and nullability flags. ColorSchemeSerializeHandler writes a
 * ColorScheme straight to a Utf8JsonWriter in that same member order and leaves out null members.
 * The ColorSchemeVariant property resolves its metadata once through Options and caches it in
 * _ColorSchemeVariant. Create_ColorSchemeVariant builds that metadata unless the options carry a
 * custom converter for the type.
 */
#pragma warning disable CS1591

namespace NortaRo.Core.IO;

public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds one JsonPropertyInfo per ColorScheme member and binds each to the given options.
    /// Every entry has static getter and setter lambdas that cast the boxed object to ColorScheme,
    /// so no reflection is used for reading or writing values. The array position of each entry
    /// fixes the member's place in the serializer's metadata.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ColorSchemePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The length of 13 must equal the number of entries filled below. A new member needs a
        // larger array and a new index, or the assignment to properties[13] throws
        // IndexOutOfRangeException.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];

        // A null Converter means the string converter is resolved from the options. A null
        // IgnoreCondition means the options' default ignore rule applies. A null JsonPropertyName
        // means the JSON name comes from PropertyName, after any naming policy set on the options.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Dark1,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Dark1 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Dark1",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Dark1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        // CreatePropertyInfo combines the values above with the options into the live property
        // description that the serializer uses.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // Marking both directions as non-nullable means that, when the options have
        // RespectNullableAnnotations enabled, the serializer rejects null when it reads or writes
        // Dark1. The same pair of flags follows each string entry except FollowedHyperlink.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Light1,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Light1 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Light1",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Light1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        // Index 1 holds Light1. Each index has to stay unique, because a repeated index would
        // overwrite an earlier member and leave a slot null.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Dark2,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Dark2 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Dark2",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Dark2", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Light2,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Light2 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Light2",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Light2", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent1,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent1 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent1",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        // Accent1 through Accent6 occupy indexes 4 to 9 in ascending order, matching the write
        // order in ColorSchemeSerializeHandler.
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;

        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent2,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent2 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent2",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent2", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;

        var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent3,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent3 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent3",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent3", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
        properties[6].IsGetNullable = false;
        properties[6].IsSetNullable = false;

        var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent4,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent4 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent4",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent4", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
        properties[7].IsGetNullable = false;
        properties[7].IsSetNullable = false;

        var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent5,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent5 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent5",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent5", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);
        properties[8].IsGetNullable = false;
        properties[8].IsSetNullable = false;

        var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent6,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Accent6 = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Accent6",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Accent6", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);
        properties[9].IsGetNullable = false;
        properties[9].IsSetNullable = false;

        var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).Hyperlink,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).Hyperlink = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Hyperlink",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("Hyperlink", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info10);
        properties[10].IsGetNullable = false;
        properties[10].IsSetNullable = false;

        var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).FollowedHyperlink,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).FollowedHyperlink = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FollowedHyperlink",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("FollowedHyperlink", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        // Unlike the other string members, FollowedHyperlink gets no IsGetNullable/IsSetNullable
        // assignment, so its flags keep the library defaults and it is not marked non-nullable
        // here.
        properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info11);

        // SemanticOverrides is the only non-string member. Its declared type is Dictionary<string,
        // string>, and the reflection lookup in AttributeProviderFactory must use exactly that
        // type to find it.
        var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, string>>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Theming.ColorScheme),
            Converter = null,
            Getter = static obj => ((global::NortaRo.Core.Theming.ColorScheme)obj).SemanticOverrides,
            Setter = static (obj, value) => ((global::NortaRo.Core.Theming.ColorScheme)obj).SemanticOverrides = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "SemanticOverrides",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorScheme).GetProperty("SemanticOverrides", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, string>), global::System.Array.Empty<global::System.Type>(), null)!,
        };
        // The dictionary entry also has a null Converter, so its dictionary converter comes from
        // the options rather than being set here.
        properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, string>>(options, info12);
        // Like the string members, the dictionary is marked non-nullable in both directions. This
        // matters only when nullable annotations are enforced by the options.
        properties[12].IsGetNullable = false;
        properties[12].IsSetNullable = false;

        // The caller receives all thirteen entries, indexes 0 to 12, none left null.
        return properties;
    }

    /// <summary>
    /// Writes a ColorScheme as one JSON object without consulting the property metadata, emitting
    /// members in the same order as ColorSchemePropInit. For example, a scheme where only Dark1 and
    /// Accent1 are non-null produces an object with exactly those two properties, Dark1 first.
    /// </summary>
    private void ColorSchemeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Theming.ColorScheme? value)
    {
        // A null scheme becomes a JSON null literal rather than an empty object, and no members
        // are read.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Every path past the null check reaches WriteEndObject at the end, so the object is
        // always closed.
        writer.WriteStartObject();

        // Each member is read once into a local, so the getter runs a single time for both the
        // null test and the write.
        var __value_Dark1 = value.Dark1;
        // Null members are skipped, not written as JSON null, so absent and null values look the
        // same in the output.
        if (__value_Dark1 != null)
        {
            writer.WriteString(PropName_dark1, __value_Dark1);
        }

        var __value_Light1 = value.Light1;
        if (__value_Light1 != null)
        {
            writer.WriteString(PropName_light1, __value_Light1);
        }

        var __value_Dark2 = value.Dark2;
        if (__value_Dark2 != null)
        {
            writer.WriteString(PropName_dark2, __value_Dark2);
        }

        var __value_Light2 = value.Light2;
        if (__value_Light2 != null)
        {
            writer.WriteString(PropName_light2, __value_Light2);
        }

        var __value_Accent1 = value.Accent1;
        if (__value_Accent1 != null)
        {
            writer.WriteString(PropName_accent1, __value_Accent1);
        }

        var __value_Accent2 = value.Accent2;
        if (__value_Accent2 != null)
        {
            writer.WriteString(PropName_accent2, __value_Accent2);
        }

        var __value_Accent3 = value.Accent3;
        if (__value_Accent3 != null)
        {
            writer.WriteString(PropName_accent3, __value_Accent3);
        }

        var __value_Accent4 = value.Accent4;
        if (__value_Accent4 != null)
        {
            writer.WriteString(PropName_accent4, __value_Accent4);
        }

        var __value_Accent5 = value.Accent5;
        if (__value_Accent5 != null)
        {
            writer.WriteString(PropName_accent5, __value_Accent5);
        }

        var __value_Accent6 = value.Accent6;
        if (__value_Accent6 != null)
        {
            writer.WriteString(PropName_accent6, __value_Accent6);
        }

        var __value_Hyperlink = value.Hyperlink;
        if (__value_Hyperlink != null)
        {
            writer.WriteString(PropName_hyperlink, __value_Hyperlink);
        }

        // FollowedHyperlink is also omitted when null, even though its metadata leaves it
        // nullable.
        var __value_FollowedHyperlink = value.FollowedHyperlink;
        if (__value_FollowedHyperlink != null)
        {
            writer.WriteString(PropName_followedHyperlink, __value_FollowedHyperlink);
        }

        // The dictionary is omitted entirely when null. An empty dictionary is still passed on to
        // DictionaryStringStringSerializeHandler.
        var __value_SemanticOverrides = value.SemanticOverrides;
        if (__value_SemanticOverrides != null)
        {
            // Inside an object, Utf8JsonWriter needs a property name before a value, so the name
            // is written here before the dictionary handler is called.
            writer.WritePropertyName(PropName_semanticOverrides);
            DictionaryStringStringSerializeHandler(writer, __value_SemanticOverrides);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Theming.ColorSchemeVariant> ColorSchemeVariant
    {
        // The first access resolves the metadata through Options.GetTypeInfo and stores it in
        // _ColorSchemeVariant; later accesses return the stored instance. The ??= is not
        // synchronized, so two threads reading it for the first time may both resolve, and the
        // last one to store wins. The cast assumes the options return metadata typed for
        // ColorSchemeVariant.
        get => _ColorSchemeVariant ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Theming.ColorSchemeVariant>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Theming.ColorSchemeVariant));
    }

    /// <summary>
    /// Produces ColorSchemeVariant metadata for the given options. If the options already supply a
    /// custom converter for the type, the metadata from TryGetTypeInfoForRuntimeCustomConverter is
    /// used and none of the object description below is built.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Theming.ColorSchemeVariant> Create_ColorSchemeVariant(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Theming.ColorSchemeVariant>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Theming.ColorSchemeVariant> jsonTypeInfo))
        {
            // This branch describes ColorSchemeVariant as a plain object that the serializer
            // builds member by member.
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Theming.ColorSchemeVariant>
            {
                // Deserialization always creates the instance through the parameterless
                // constructor and then sets members, because
                // ObjectWithParameterizedConstructorCreator is null.
                ObjectCreator = static () => new global::NortaRo.Core.Theming.ColorSchemeVariant(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ColorSchemeVariantPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Theming.ColorSchemeVariant).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = ColorSchemeVariantSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Theming.ColorSchemeVariant>(options, objectInfo);
            // A null NumberHandling leaves number reading and writing to the options' own setting.
            jsonTypeInfo.NumberHandling = null;
        }

        // Both branches record this context as the resolver that produced the metadata, including
        // when a custom converter supplied it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
