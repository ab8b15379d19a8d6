/*
 * Supplies System.Text.Json metadata for part of the project model: property accessors and a
 * direct writer for BreakpointOverrides, a string-based enum converter for ButtonIconPlacement,
 * and object metadata for ButtonObject. Each public typed property caches the JsonTypeInfo it
 * first gets from Options.GetTypeInfo. The matching Create_ method builds that info unless the
 * options already register a runtime converter for the type. BreakpointOverridesSerializeHandler
 * writes JSON without going through metadata and hands each present override to
 * PropOverridesSerializeHandler.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS8601 // Possible null reference assignment.

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Reflection;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Builds two descriptors, Tablet at index 0 and Mobile at index 1. Metadata-based reading
        /// and writing uses them to reach the properties.
        /// </summary>
        private static JsonPropertyInfo[] BreakpointOverridesPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] props = new JsonPropertyInfo[2];

            // The getter and setter cast the untyped object to BreakpointOverrides, so they only
            // work on that type. The attribute provider looks the property up by reflection only
            // when its attributes are requested.
            var info0 = new JsonPropertyInfoValues<PropOverrides>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(BreakpointOverrides),
                Converter = null,
                Getter = static obj => ((BreakpointOverrides)obj).Tablet,
                Setter = static (obj, value) => ((BreakpointOverrides)obj).Tablet = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tablet",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(BreakpointOverrides).GetProperty("Tablet", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, typeof(PropOverrides), global::System.Array.Empty<Type>(), modifiers: null)
            };
            var info1 = new JsonPropertyInfoValues<PropOverrides>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(BreakpointOverrides),
                Converter = null,
                Getter = static obj => ((BreakpointOverrides)obj).Mobile,
                Setter = static (obj, value) => ((BreakpointOverrides)obj).Mobile = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Mobile",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(BreakpointOverrides).GetProperty("Mobile", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, typeof(PropOverrides), global::System.Array.Empty<Type>(), modifiers: null)
            };

            // Clearing IsGetNullable and IsSetNullable marks both properties as non-nullable. When
            // the options turn on nullable-annotation checking, a null value is then rejected
            // instead of being written or assigned.
            props[0] = JsonMetadataServices.CreatePropertyInfo<PropOverrides>(options, info0);
            props[0].IsGetNullable = false;
            props[0].IsSetNullable = false;

            props[1] = JsonMetadataServices.CreatePropertyInfo<PropOverrides>(options, info1);
            props[1].IsGetNullable = false;
            props[1].IsSetNullable = false;

            return props;
        }

        /// <summary>
        /// A null instance becomes a JSON null literal rather than an empty object.
        /// </summary>
        private void BreakpointOverridesSerializeHandler(Utf8JsonWriter writer, BreakpointOverrides? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Null overrides are skipped entirely, not written as null. For example, Tablet set
            // and Mobile null gives an object with only the key held in PropName_tablet, and both
            // null gives {}.
            var tabletValue = value.Tablet;
            if (tabletValue != null)
            {
                writer.WritePropertyName(PropName_tablet);
                // The nested value is written by calling its own direct writer, so it stays on the
                // same writer with no metadata lookup.
                PropOverridesSerializeHandler(writer, tabletValue);
            }

            var mobileValue = value.Mobile;
            if (mobileValue != null)
            {
                writer.WritePropertyName(PropName_mobile);
                PropOverridesSerializeHandler(writer, mobileValue);
            }

            writer.WriteEndObject();
        }

        // NortaRo.Core.Model.ButtonIconPlacement
        public JsonTypeInfo<global::NortaRo.Core.Model.ButtonIconPlacement> ButtonIconPlacement => _ButtonIconPlacement ??= (JsonTypeInfo<global::NortaRo.Core.Model.ButtonIconPlacement>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ButtonIconPlacement));
        private JsonTypeInfo<global::NortaRo.Core.Model.ButtonIconPlacement> Create_ButtonIconPlacement(JsonSerializerOptions options)
        {
            // If the options register a converter for this enum, the returned info is used as is.
            // Otherwise the enum is handled by name through a string converter.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ButtonIconPlacement>(options, out JsonTypeInfo<global::NortaRo.Core.Model.ButtonIconPlacement> jsonTypeInfo))
            {
                // Values are written as their member names rather than as numbers, so renaming an
                // enum member changes the saved files.
                JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.ButtonIconPlacement), new JsonStringEnumConverter<global::NortaRo.Core.Model.ButtonIconPlacement>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.ButtonIconPlacement>(options, converter);
            }

            // Links the info to this context as the resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // NortaRo.Core.Model.ButtonObject
        public JsonTypeInfo<global::NortaRo.Core.Model.ButtonObject> ButtonObject => _ButtonObject ??= (JsonTypeInfo<global::NortaRo.Core.Model.ButtonObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ButtonObject));
        private JsonTypeInfo<global::NortaRo.Core.Model.ButtonObject> Create_ButtonObject(JsonSerializerOptions options)
        {
            // A converter registered at runtime takes priority over the metadata built below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ButtonObject>(options, out JsonTypeInfo<global::NortaRo.Core.Model.ButtonObject> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::NortaRo.Core.Model.ButtonObject>
                {
                    // Objects are made with the public parameterless constructor, and the
                    // properties described by ButtonObjectPropInit are assigned afterwards.
                    // Because SerializeHandler is null, writing always goes through this metadata.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.ButtonObject(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ButtonObjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ButtonObject).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, global::System.Array.Empty<Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.ButtonObject>(options, objectInfo);
                // A null NumberHandling sets no type-level rule, so the number handling in the
                // options applies.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

    }
}
