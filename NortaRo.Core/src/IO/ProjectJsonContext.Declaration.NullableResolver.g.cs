#nullable enable

namespace NortaRo.Core.IO
{
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Project))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideObject))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Slide))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Layer))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Scene))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Trigger))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.PropOverrides))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Theming.CourseTheme))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideMaster))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideLayout))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Theme))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.QuestionBank))]
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
