#nullable enable

namespace NortaRo.Core.IO
{
    /// <summary>
    /// Source-generated JSON serialization metadata for the authoring
    /// vocabulary: camel-case property names, string enums, indented output,
    /// null values skipped on write, and comments and trailing commas
    /// tolerated on read.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Project))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideObject))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Slide))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Layer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Scene))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Trigger))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.PropOverrides))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Theming.CourseTheme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideMaster))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideLayout))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Theme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.QuestionBank))]
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
#nullable restore
