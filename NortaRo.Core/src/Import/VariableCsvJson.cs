using System.Text.Json.Serialization;

namespace NortaRo.Core.Import;

[JsonSerializable(typeof(string[]))]
internal sealed partial class VariableCsvJson : JsonSerializerContext;
