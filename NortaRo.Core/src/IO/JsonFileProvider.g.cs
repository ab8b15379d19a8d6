#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable IL2026 // Suppress warning about reflection when using JsonSerializerOptions.DefaultIgnoreCondition
#pragma warning disable IL2110 // Suppress warning RS0042: Do not use 'JsonConverterAttribute' type as it is not supported in native AOT.
#pragma warning disable SA1010 // Suppress warning to prevent SourceGeneration tool from generating C# 11 'raw' string literals that are not parsed by StyleCop.

namespace NortaRo.Core.IO
{
    using global::NortaRo.Core.Model;
    using global::NortaRo.Core.Theming;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Reflection;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideAdvance> SlideAdvance
        {
            get => _SlideAdvance ?? (_SlideAdvance = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideAdvance>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideAdvance)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideAdvance> Create_SlideAdvance(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideAdvance>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideAdvance> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.SlideAdvance), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.SlideAdvance>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.SlideAdvance>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideCountSource> SlideCountSource
        {
            get => _SlideCountSource ?? (_SlideCountSource = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideCountSource>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideCountSource)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideCountSource> Create_SlideCountSource(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideCountSource>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideCountSource> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.SlideCountSource), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.SlideCountSource>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.SlideCountSource>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideGuide> SlideGuide
        {
            get => _SlideGuide ?? (_SlideGuide = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideGuide>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideGuide)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideGuide> Create_SlideGuide(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideGuide>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideGuide> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.SlideGuide> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.SlideGuide>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new NortaRo.Core.Model.SlideGuide((bool)args[0], (double)args[1]),
                    PropertyMetadataInitializer = _ => SlideGuidePropInit(options),
                    ConstructorParameterMetadataInitializer = SlideGuideCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideGuide).GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, new Type[] { typeof(bool), typeof(double) }, modifiers: null),
                    SerializeHandler = SlideGuideSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.SlideGuide>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SlideGuidePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideGuide),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideGuide)obj).Vertical,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Vertical",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideGuide).GetProperty("Vertical", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideGuide),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlideGuide)obj).Position,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Position",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideGuide).GetProperty("Position", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, returnType: typeof(double), types: global::System.Array.Empty<Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Metadata initialization for the type is validated by the source generator.")]
        [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("AotAnalysis", "IL3050:RequiresDynamicCode", Justification = "Metadata initialization for the type is validated by the source generator.")]
        private void SlideGuideSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.SlideGuide? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBoolean(PropName_vertical, value.Vertical);
            writer.WriteNumber(PropName_position, value.Position);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SlideGuideCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Vertical",
                ParameterType = typeof(bool),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Position",
                ParameterType = typeof(double),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideHeightMode> SlideHeightMode
        {
            get => _SlideHeightMode ?? (_SlideHeightMode = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideHeightMode>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideHeightMode)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideHeightMode> Create_SlideHeightMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideHeightMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideHeightMode> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.SlideHeightMode), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.SlideHeightMode>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.SlideHeightMode>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideLayout> SlideLayout
        {
            get => _SlideLayout ?? (_SlideLayout = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideLayout>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlideLayout)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideLayout> Create_SlideLayout(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlideLayout>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlideLayout> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.SlideLayout> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.SlideLayout>()
                {
                    ObjectCreator = static () => new NortaRo.Core.Model.SlideLayout(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SlideLayoutPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideLayout).GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, binder: null, global::System.Array.Empty<Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.SlideLayout>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
