#nullable enable

namespace NortaRo.Core.IO
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.ComponentModel;

    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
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
    public sealed partial class ProjectJsonContext : JsonSerializerContext
    {
    }
}
#nullable restore
