/*
 * Provides cached System.Text.Json metadata for ArtisticEffect, using JsonStringEnumConverter so
 * that each value is read and written as its name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext
    {
        public JsonTypeInfo<ArtisticEffect> ArtisticEffect
        {
            // Looked up through Options once, then returned from _ArtisticEffect on later reads.
            get => _ArtisticEffect ?? (_ArtisticEffect = (JsonTypeInfo<ArtisticEffect>)Options.GetTypeInfo(typeof(ArtisticEffect)));
        }
        private JsonTypeInfo<ArtisticEffect> Create_ArtisticEffect(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ArtisticEffect>(options, out JsonTypeInfo<ArtisticEffect> jsonTypeInfo))
            {
                // ExpandConverter receives the string enum converter, and its result becomes the
                // converter of the value metadata built on the next line.
                JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.ArtisticEffect), new JsonStringEnumConverter<global::NortaRo.Core.Model.ArtisticEffect>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ArtisticEffect>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
