using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.IO;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    AllowTrailingCommas = true,
    ReadCommentHandling = JsonCommentHandling.Skip,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
)]
[JsonSerializable(typeof(Project))]
[JsonSerializable(typeof(SlideObject))]
[JsonSerializable(typeof(Slide))]
[JsonSerializable(typeof(Layer))]
[JsonSerializable(typeof(Scene))]
[JsonSerializable(typeof(Trigger))]
[JsonSerializable(typeof(List<SlideObject>))]
[JsonSerializable(typeof(List<Trigger>))]
[JsonSerializable(typeof(PropOverrides))]
[JsonSerializable(typeof(CourseTheme))]
[JsonSerializable(typeof(SlideMaster))]
[JsonSerializable(typeof(SlideLayout))]
[JsonSerializable(typeof(Theme))]
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext
{
}
