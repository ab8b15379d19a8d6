#pragma warning disable
namespace NortaRo.Core.IO
{
    using global::NortaRo.Core.Model;
    using global::NortaRo.Core.Theming;
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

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
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(UseStringEnumConverter = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals, WriteIndented = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase)]
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
