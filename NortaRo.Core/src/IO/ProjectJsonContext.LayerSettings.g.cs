#pragma warning disable CS8765 // Nullability differences with overridden members
#pragma warning disable CS1591 // Disable warning for missing XML comments
#pragma warning disable CS8766
#pragma warning disable CS8767
#pragma warning disable CS8768 // Nullability of reference types in return type doesn't match implicitly implemented member (possibly because of nullability attributes)

namespace NortaRo.Core.IO
{
    using global::NortaRo.Core.Model;
    using global::NortaRo.Core.Theming;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerDefaults> Create_LayerDefaults(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.LayerDefaults>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerDefaults> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.LayerDefaults>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.LayerDefaults(){},
                    PropertyMetadataInitializer = _ => LayerDefaultsPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    NumberHandling = default
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.LayerDefaults>(options,  objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LayerDefaultsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideOtherLayers,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideOtherLayers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HideOtherLayers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("HideOtherLayers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideBaseObjects,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideBaseObjects = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HideBaseObjects",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("HideBaseObjects", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).PauseBaseTimeline,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).PauseBaseTimeline = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PauseBaseTimeline",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("PauseBaseTimeline", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).PreventBaseClicks,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).PreventBaseClicks = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PreventBaseClicks",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("PreventBaseClicks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.LayerRevisit>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).Revisit,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).Revisit = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Revisit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("Revisit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.LayerRevisit), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideAtEnd,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).HideAtEnd = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HideAtEnd",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("HideAtEnd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.LayerPresentation>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).Presentation,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).Presentation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Presentation",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("Presentation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.LayerPresentation), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).DimBackground,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).DimBackground = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DimBackground",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("DimBackground", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).Background,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).Background = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Background",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("Background", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.LayerSeeking>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.LayerDefaults),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.LayerDefaults)obj).AllowSeeking,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.LayerDefaults)obj).AllowSeeking = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AllowSeeking",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.LayerDefaults).GetProperty("AllowSeeking", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.LayerSeeking), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].Order = -100;
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);
            return properties;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerPresentation> Create_LayerPresentation(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.LayerPresentation>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerPresentation> jsonTypeInfo))
            {
                var converter = ExpandConverter(typeof(global::NortaRo.Core.Model.LayerPresentation), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.LayerPresentation>( namingPolicy: null,  allowIntegerValues: true), options, isNonNullableValueType: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.LayerPresentation>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerRevisit> Create_LayerRevisit(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.LayerRevisit>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerRevisit> jsonTypeInfo))
            {
                var converter = ExpandConverter(typeof(global::NortaRo.Core.Model.LayerRevisit), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.LayerRevisit>( namingPolicy: null,  allowIntegerValues: true), options, isNonNullableValueType: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.LayerRevisit>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerSeeking> Create_LayerSeeking(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.LayerSeeking>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerSeeking> jsonTypeInfo))
            {
                var converter = ExpandConverter(typeof(global::NortaRo.Core.Model.LayerSeeking), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.LayerSeeking>( namingPolicy: null,  allowIntegerValues: true), options, isNonNullableValueType: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.LayerSeeking>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerDefaults> LayerDefaults
        {
            get => _LayerDefaults ?? (_LayerDefaults = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerDefaults>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.LayerDefaults)));
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerPresentation> LayerPresentation
        {
            get => _LayerPresentation ?? (_LayerPresentation = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerPresentation>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.LayerPresentation)));
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerRevisit> LayerRevisit
        {
            get => _LayerRevisit ?? (_LayerRevisit = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerRevisit>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.LayerRevisit)));
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerSeeking> LayerSeeking
        {
            get => _LayerSeeking ?? (_LayerSeeking = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerSeeking>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.LayerSeeking)));
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerVisibilityEvent> LayerVisibilityEvent
        {
            get => _LayerVisibilityEvent ?? (_LayerVisibilityEvent = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.LayerVisibilityEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.LayerVisibilityEvent)));
        }
    }
}
#pragma warning restore CS8765 // Nullability differences with overridden members
#pragma warning restore CS1591 // Restore warning
#pragma warning restore CS8766
#pragma warning restore CS8767
#pragma warning restore CS8768 // Nullability of reference types in return type doesn't match implicitly implemented member (possibly because of nullability attributes)
