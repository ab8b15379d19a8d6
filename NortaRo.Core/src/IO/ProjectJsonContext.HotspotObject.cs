/*
 * Supplies System.Text.Json metadata for two model types: property descriptors for
 * HighlightObjectAction, a direct writer that emits a HighlightObjectAction as a JSON object, and
 * object metadata for HotspotObject. Each property descriptor pairs a static getter and setter
 * with the property's name and type, and the library reads them while building contract metadata.
 * HotspotObject metadata is resolved through the context's options on first access and kept in a
 * field for later calls.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns descriptors in the order ObjectId, Color, DurationMs. Each attribute factory
        /// finds the property by name and exact type, so renaming or retyping a property without
        /// updating its string breaks the lookup.
        /// </summary>
        private static JsonPropertyInfo[] HighlightObjectActionPropInit(JsonSerializerOptions options)
        {
            // The array length must match the number of descriptors filled below; adding a
            // property means changing both.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(HighlightObjectAction),
                Converter = null,
                Getter = static obj => ((HighlightObjectAction)obj).ObjectId,
                Setter = static (obj, value) => ((HighlightObjectAction)obj).ObjectId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(HighlightObjectAction).GetProperty("ObjectId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Marks the ObjectId getter and setter as not allowing null, which the serializer
            // consults when nullable annotations are enforced in the options.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(HighlightObjectAction),
                Converter = null,
                Getter = static obj => ((HighlightObjectAction)obj).Color,
                Setter = static (obj, value) => ((HighlightObjectAction)obj).Color = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Color",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(HighlightObjectAction).GetProperty("Color", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(HighlightObjectAction),
                Converter = null,
                Getter = static obj => ((HighlightObjectAction)obj).DurationMs,
                Setter = static (obj, value) => ((HighlightObjectAction)obj).DurationMs = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DurationMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(HighlightObjectAction).GetProperty("DurationMs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(int), Type.EmptyTypes, null),
            };
            // DurationMs is an int, so no nullability flags are set for it.
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes the object straight to the writer instead of going through the descriptors. A
        /// null action becomes JSON null. A null ObjectId or Color leaves out that key, but
        /// DurationMs is always written. For example, ObjectId "a", Color null and DurationMs 250
        /// produce an object holding only the ObjectId and DurationMs entries.
        /// </summary>
        private void HighlightObjectActionSerializeHandler(Utf8JsonWriter writer, HighlightObjectAction? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            string? objectIdValue = value.ObjectId;
            if (objectIdValue != null)
            {
                writer.WriteString(PropName_objectId, objectIdValue);
            }
            string? colorValue = value.Color;
            if (colorValue != null)
            {
                writer.WriteString(PropName_color, colorValue);
            }
            writer.WriteNumber(PropName_durationMs, value.DurationMs);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Fetches the HotspotObject metadata once and stores it in _HotspotObject, so later reads
        /// skip the lookup.
        /// </summary>
        public JsonTypeInfo<HotspotObject> HotspotObject => _HotspotObject ??= (JsonTypeInfo<HotspotObject>)Options.GetTypeInfo(typeof(HotspotObject));

        /// <summary>
        /// Uses a runtime custom converter's metadata if one is registered for HotspotObject.
        /// Otherwise it builds object metadata that creates instances through the parameterless
        /// constructor.
        /// </summary>
        private JsonTypeInfo<HotspotObject> Create_HotspotObject(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<HotspotObject>(options, out JsonTypeInfo<HotspotObject> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<HotspotObject>
                {
                    ObjectCreator = static () => new HotspotObject(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => HotspotObjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(HotspotObject).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Type.EmptyTypes, modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Default number handling means numbers must appear as JSON numbers, not quoted
                // strings.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both paths, so the returned metadata always records this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
