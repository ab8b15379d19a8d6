using System.Text.Json.Serialization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO;

/// <summary>
/// Source-generated (AOT-safe) JSON contract for the project file,
/// theme, and the question bank.
/// </summary>

// Human-readable, stable JSON: camelCase keys, indented, string enums,
// tolerant of comments/trailing commas, omit nulls entirely.
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(Project))]
[JsonSerializable(typeof(SlideObject))]
[JsonSerializable(typeof(Slide))]
[JsonSerializable(typeof(Layer))]
[JsonSerializable(typeof(Scene))]
[JsonSerializable(typeof(Trigger))]
[JsonSerializable(typeof(System.Collections.Generic.List<SlideObject>))]
[JsonSerializable(typeof(System.Collections.Generic.List<Trigger>))]
[JsonSerializable(typeof(PropOverrides))]
[JsonSerializable(typeof(CourseTheme))]
[JsonSerializable(typeof(SlideMaster))]
[JsonSerializable(typeof(SlideLayout))]
[JsonSerializable(typeof(Theme))]
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext { }
