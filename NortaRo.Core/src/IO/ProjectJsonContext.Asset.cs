/*
 * Exposes Asset metadata, fetched from Options on first access and then kept in _Asset.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext
    {
        public JsonTypeInfo<Asset> Asset
        {
            get => _Asset ?? (_Asset = (JsonTypeInfo<Asset>)Options.GetTypeInfo(typeof(Asset)));
        }
    }
}
