using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.IO;

/// <summary>
/// Source-generated JSON serializer context for Project persistence.
/// Enables Native AOT friendly serialization without reflection.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true,
    AllowTrailingCommas = true,
    ReadCommentHandling = JsonCommentHandling.Skip,
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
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
// Theme & Brand Mgmt / i18n (unified Theme + QuestionBank)
[JsonSerializable(typeof(NortaRo.Core.Model.Theme))]
[JsonSerializable(typeof(NortaRo.Core.Model.QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext;
