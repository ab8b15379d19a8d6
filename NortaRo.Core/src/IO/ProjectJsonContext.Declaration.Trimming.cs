using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO;

// Source-generated context — AOT/trimming friendly.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy        = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition      = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter      = true,
    WriteIndented               = true,
    AllowTrailingCommas         = true,
    ReadCommentHandling         = JsonCommentHandling.Skip,
    NumberHandling              = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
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
[JsonSerializable(typeof(NortaRo.Core.Model.Theme))]
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext;
