using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.IO;

/// <summary>
/// Source-generated serializer context for project documents. It references every
/// closed type at compile time so the AOT publish step can prune to just what we use.
/// </summary>
[JsonSourceGenerationOptions(
	PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
	DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
	UseStringEnumConverter = true,
	WriteIndented = true,
	AllowTrailingCommas = true,
	ReadCommentHandling = JsonCommentHandling.Skip,
	NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(Model.Project))]
[JsonSerializable(typeof(Model.SlideObject))]
[JsonSerializable(typeof(Model.Slide))]
[JsonSerializable(typeof(Model.Layer))]
[JsonSerializable(typeof(Model.Scene))]
[JsonSerializable(typeof(Model.Trigger))]
[JsonSerializable(typeof(List<Model.SlideObject>))]
[JsonSerializable(typeof(List<Model.Trigger>))]
[JsonSerializable(typeof(Model.PropOverrides))]
[JsonSerializable(typeof(Theming.CourseTheme))]
[JsonSerializable(typeof(Model.SlideMaster))]
[JsonSerializable(typeof(Model.SlideLayout))]
[JsonSerializable(typeof(Model.Theme))]
[JsonSerializable(typeof(Model.QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext
{
}
