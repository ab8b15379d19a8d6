#nullable enable
#pragma warning disable CS0618 // Suppress warnings about [Obsolete] member usage in generated code.
#pragma warning disable CS0164 // This label has not been referenced.
#pragma warning disable IDE0079 // Remove unnecessary suppression of IDE0060.
#pragma warning disable IDE0060 // Remove unused parameter - parameters exist in case they are used by other code.

namespace NortaRo.Core.IO
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::NortaRo.Core.Model.TextEntryTiming>? _TextEntryTiming;
        private JsonTypeInfo<global::NortaRo.Core.Model.TextParagraph>? _TextParagraph;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.TextEntryTiming> TextEntryTiming
        {
            get => _TextEntryTiming ?? (_TextEntryTiming = (JsonTypeInfo<global::NortaRo.Core.Model.TextEntryTiming>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.TextEntryTiming)));
        }

        private JsonTypeInfo<global::NortaRo.Core.Model.TextEntryTiming> Create_TextEntryTiming(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.TextEntryTiming>(options, out JsonTypeInfo<global::NortaRo.Core.Model.TextEntryTiming> jsonTypeInfo))
            {
                JsonConverter converter;

                converter = ExpandConverter(typeof(global::NortaRo.Core.Model.TextEntryTiming),
                    new JsonStringEnumConverter<global::NortaRo.Core.Model.TextEntryTiming>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.TextEntryTiming>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }


        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.TextParagraph> TextParagraph
        {
            get => _TextParagraph ?? (_TextParagraph = (JsonTypeInfo<global::NortaRo.Core.Model.TextParagraph>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.TextParagraph)));
        }

        private JsonTypeInfo<global::NortaRo.Core.Model.TextParagraph> Create_TextParagraph(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.TextParagraph>(options, out JsonTypeInfo<global::NortaRo.Core.Model.TextParagraph> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::NortaRo.Core.Model.TextParagraph> objectInfo = new JsonObjectInfoValues<global::NortaRo.Core.Model.TextParagraph>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.TextParagraph(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => TextParagraphPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TextParagraph).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = TextParagraphSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.TextParagraph>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS0164
#pragma warning restore IDE0079
#pragma warning restore IDE0060
#nullable restore
