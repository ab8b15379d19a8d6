using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.IO;

/// <summary>
/// System.Text.Json source-generated context for Project, Slide, and all
/// nested types.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    UseStringEnumConverter = true,
    AllowTrailingCommas = true,
    ReadCommentHandling = JsonCommentHandling.Skip
)]
[JsonSerializable(typeof(Project))]
[JsonSerializable(typeof(Slide))]
[JsonSerializable(typeof(Layer))]
[JsonSerializable(typeof(Scene))]
[JsonSerializable(typeof(SlideObject))]
[JsonSerializable(typeof(Trigger))]
[JsonSerializable(typeof(List<SlideObject>))]
[JsonSerializable(typeof(List<Trigger>))]
[JsonSerializable(typeof(PropOverrides))]
[JsonSerializable(typeof(CourseTheme))]
[JsonSerializable(typeof(SlideMaster))]
[JsonSerializable(typeof(SlideLayout))]
[JsonSerializable(typeof(Theme))]
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext;
