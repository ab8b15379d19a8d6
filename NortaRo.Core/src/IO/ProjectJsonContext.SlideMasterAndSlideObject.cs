/*
 * Supplies System.Text.Json metadata for two model types, SlideMaster and SlideObject, as one part
 * of the partial ProjectJsonContext resolver. SlideMasterPropInit builds twelve property
 * descriptors, each pairing a JSON name with static getter and setter delegates and a reflection
 * factory for attributes. The SlideObject property hands out a cached JsonTypeInfo fetched through
 * Options.GetTypeInfo. Create_SlideObject builds that info, deferring the property list to
 * SlideObjectPropInit unless a runtime custom converter takes over.
 */
#nullable enable
#pragma warning disable

namespace NortaRo.Core.IO
{
    using global::System;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::NortaRo.Core.Model;
    using global::System.Collections.ObjectModel;
    using global::System.Reflection;
    using global::NortaRo.Core.Theming;

    public sealed partial class ProjectJsonContext : JsonSerializerContext
        , IJsonTypeInfoResolver
    {
#nullable disable annotations // Marking default property values as nullable warnings.
        /// <summary>
        /// Builds a new descriptor array on each call; nothing here caches it. Ten descriptors come
        /// from SlideMaster itself, and the last two (Id and ExtensionData) are declared on the
        /// base ModelObject.
        /// </summary>
        private static JsonPropertyInfo[] SlideMasterPropInit(JsonSerializerOptions options)
        {
            // The size must equal the number of slots filled below, 0 through 11. Adding a
            // property means growing this array and taking the next index, or a null entry is
            // returned.
            var properties = new JsonPropertyInfo[12];
            // The getter and setter cast obj straight to SlideMaster, so they are only valid for
            // SlideMaster instances. The `value!` in the setter only silences the compiler and
            // does not stop a null from being assigned. If the property is renamed or its type
            // changes, the string and type in AttributeProviderFactory no longer match, and
            // GetProperty returns null.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Name,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };
            // Converter is null, so the converter for string is taken from the options when this
            // descriptor is configured.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marking Name non-nullable for both reading and writing lets the serializer reject a
            // JSON null for it when the options enable nullable-annotation checks.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.MasterKind>
            {
                // Kind, ThemeId, Preserve, Background and BackgroundAssetId set no nullability
                // flags, unlike Name, so the null checks applied to Name are not applied to them.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Kind,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Kind = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Kind", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.MasterKind), global::System.Array.Empty<Type>(), null),
            };
            // The converter for MasterKind is resolved from the options, so a converter registered
            // there controls how Kind is written, for example as a name or a number.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.MasterKind>(options, info1);
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).ThemeId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).ThemeId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ThemeId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("ThemeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };
            // ThemeId is written and read as a plain string.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Preserve,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Preserve = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Preserve",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Preserve", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<Type>(), null),
            };
            // Preserve is written and read as a plain JSON boolean.
            properties[3] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Background,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Background = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Background",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Background", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };
            // Background is written and read as a plain string.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).BackgroundAssetId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).BackgroundAssetId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BackgroundAssetId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("BackgroundAssetId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };
            // BackgroundAssetId is written and read as a plain string.
            properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            var info6 = new JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.Placeholder>>
            {
                // Placeholders has a public setter, so on reading, the deserialized collection is
                // passed through that setter under the options' object-creation handling.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Placeholders,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Placeholders = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Placeholders",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Placeholders", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(ObservableCollection<global::NortaRo.Core.Model.Placeholder>), global::System.Array.Empty<Type>(), null),
            };
            // The element type Placeholder is resolved through the options when the collection is
            // processed, not here.
            properties[6] = JsonMetadataServices.CreatePropertyInfo<ObservableCollection<global::NortaRo.Core.Model.Placeholder>>(options, info6);
            // The collection itself is declared non-null in both directions, so it is subject to
            // the same null checks as Name.
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;
            var info7 = new JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.SlideObject>>
            {
                // Decorations holds SlideObject elements, so each element goes through the
                // SlideObject metadata that Create_SlideObject produces further down.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Decorations,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Decorations = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Decorations",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Decorations", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(ObservableCollection<global::NortaRo.Core.Model.SlideObject>), global::System.Array.Empty<Type>(), null),
            };
            // The collection type is resolved through the options when this descriptor is
            // configured.
            properties[7] = JsonMetadataServices.CreatePropertyInfo<ObservableCollection<global::NortaRo.Core.Model.SlideObject>>(options, info7);
            // Non-null in both directions, as for Placeholders.
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;
            var info8 = new JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.SlideLayout>>
            {
                // Layouts holds SlideLayout elements, so nested layouts are serialized inside each
                // master.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Layouts,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Layouts = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Layouts",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Layouts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(ObservableCollection<global::NortaRo.Core.Model.SlideLayout>), global::System.Array.Empty<Type>(), null),
            };
            // The collection type is resolved through the options when this descriptor is
            // configured.
            properties[8] = JsonMetadataServices.CreatePropertyInfo<ObservableCollection<global::NortaRo.Core.Model.SlideLayout>>(options, info8);
            // Non-null in both directions, as for Placeholders.
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;
            var info9 = new JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.Trigger>>
            {
                // Triggers holds Trigger elements and follows the same pattern as the other three
                // collections.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideMaster),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideMaster)obj).Triggers,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideMaster)obj).Triggers = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Triggers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideMaster).GetProperty("Triggers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(ObservableCollection<global::NortaRo.Core.Model.Trigger>), global::System.Array.Empty<Type>(), null),
            };
            // The collection type is resolved through the options when this descriptor is
            // configured.
            properties[9] = JsonMetadataServices.CreatePropertyInfo<ObservableCollection<global::NortaRo.Core.Model.Trigger>>(options, info9);
            // Non-null in both directions, as for Placeholders.
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;
            // DeclaringType and the cast both name ModelObject because Id is inherited. Listing it
            // here is what puts it into SlideMaster's JSON.
            var info10 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };
            // The descriptor is created from the string metadata here, and its ordering and
            // nullability are adjusted on the lines that follow.
            properties[10] = JsonMetadataServices.CreatePropertyInfo<string>(options, info10);
            // Properties are written in ascending Order, and the others keep the default of 0. So
            // Id is emitted first even though it sits at index 10. For example, the output starts
            // with "Id" and then continues with "Name", "Kind" and so on.
            properties[10].Order = -100;
            // Id is non-null in both directions, like Name.
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;
            // Because IsExtensionData is true, JSON members that match no other descriptor are
            // collected into this dictionary as JsonElement values on read. On write, its entries
            // are emitted as top-level members, so unknown fields survive a load and save.
            var info11 = new JsonPropertyInfoValues<Dictionary<string, JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(Dictionary<string, JsonElement>), global::System.Array.Empty<Type>(), null),
            };
            // This is the last slot, so the array is now completely filled.
            properties[11] = JsonMetadataServices.CreatePropertyInfo<Dictionary<string, JsonElement>>(options, info11);
            return properties;
        }
#nullable restore annotations // Marking default property values as nullable warnings.
        /// <summary>
        /// Lazily fetches SlideObject metadata from the options that belong to this context and
        /// stores it in _SlideObject. Later calls return the stored instance.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.SlideObject> SlideObject
        {
            get
            {
                // The ?? assignment runs GetTypeInfo only while the field is still null. The cast
                // assumes the options return typed info for SlideObject; anything else throws
                // InvalidCastException.
                return _SlideObject ?? (_SlideObject = (JsonTypeInfo<global::NortaRo.Core.Model.SlideObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideObject)));
            }
        }

        /// <summary>
        /// Produces SlideObject metadata for the given options. When a runtime custom converter
        /// applies, that converter path is used instead of the property metadata.
        /// </summary>
        private JsonTypeInfo<global::NortaRo.Core.Model.SlideObject> Create_SlideObject(JsonSerializerOptions options)
        {
            // When this call returns true, the info it supplies is used as-is and the whole object
            // description below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideObject>(options, out JsonTypeInfo<global::NortaRo.Core.Model.SlideObject> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::NortaRo.Core.Model.SlideObject>
                {
                    // No creator delegate is supplied, so this metadata cannot construct a
                    // SlideObject instance on read.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SlideObjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = null,
                    SerializeHandler = null
                };

                // CreateObjectInfo combines the options with the values above into the typed
                // metadata.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.SlideObject>(options, objectInfo);
                // A null NumberHandling means SlideObject uses whatever number handling the
                // options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both the converter path and the object path, so every returned info records
            // this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
