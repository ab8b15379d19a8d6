/*
 * Provides cached System.Text.Json metadata for ArrowheadKind, built around
 * JsonStringEnumConverter so that values are written as their names rather than as numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext
    {
        public JsonTypeInfo<ArrowheadKind> ArrowheadKind
        {
            // The first access resolves the metadata through Options and stores it in
            // _ArrowheadKind for reuse.
            get => _ArrowheadKind ?? (_ArrowheadKind = (JsonTypeInfo<ArrowheadKind>)Options.GetTypeInfo(typeof(ArrowheadKind)));
        }
        private JsonTypeInfo<ArrowheadKind> Create_ArrowheadKind(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ArrowheadKind>(options, out JsonTypeInfo<ArrowheadKind> jsonTypeInfo))
            {
                // The string enum converter passes through ExpandConverter before the value
                // metadata is built around it.
                JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.ArrowheadKind), new JsonStringEnumConverter<global::NortaRo.Core.Model.ArrowheadKind>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ArrowheadKind>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
