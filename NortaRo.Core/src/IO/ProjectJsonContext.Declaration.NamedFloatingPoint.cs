using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true,
    AllowTrailingCommas = true,
    ReadCommentHandling = JsonCommentHandling.Skip,
    // Human-authored project files often spell out NaN / Infinity (handler expressions,
    // hand-typed numbers); accept them on read, and round-trip them
    // out as quoted strings on write — plain NaN is invalid strict JSON.
    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(Project))]
[JsonSerializable(typeof(SlideObject))]
[JsonSerializable(typeof(Slide))]
[JsonSerializable(typeof(Layer))]
[JsonSerializable(typeof(Scene))]
[JsonSerializable(typeof(Trigger))]
[JsonSerializable(typeof(List<SlideObject>))]
[JsonSerializable(typeof(List<Trigger>))]
// Named-type roots so the save paths can take the source-gen overloads.
[JsonSerializable(typeof(PropOverrides))]
[JsonSerializable(typeof(CourseTheme))]
// Master/layout files.
[JsonSerializable(typeof(SlideMaster))]
[JsonSerializable(typeof(SlideLayout))]
// The embedded master+layout chain (Project.Theme).
[JsonSerializable(typeof(Theme))]
// The slide question bank, embedded in the project JSON (Project.QuestionBanks).
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext
{
}
