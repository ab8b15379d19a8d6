using System.Collections.Generic;
using System.Text.Json.Serialization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO
{
  [JsonSourceGenerationOptions(
      WriteIndented = true,
      PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      UseStringEnumConverter = true,
      AllowTrailingCommas = true,
      ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip,
      NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
  )]
  [JsonSerializable(typeof(Project))]
  [JsonSerializable(typeof(NortaRo.Core.Model.SlideObject))]
  [JsonSerializable(typeof(NortaRo.Core.Model.Slide))]
  [JsonSerializable(typeof(NortaRo.Core.Model.Layer))]
  [JsonSerializable(typeof(NortaRo.Core.Model.Scene))]
  [JsonSerializable(typeof(NortaRo.Core.Model.Trigger))]
  [JsonSerializable(typeof(List<SlideObject>))]
  [JsonSerializable(typeof(List<Trigger>))]
  [JsonSerializable(typeof(PropOverrides))]
  [JsonSerializable(typeof(NortaRo.Core.Theming.CourseTheme))]
  [JsonSerializable(typeof(NortaRo.Core.Model.SlideMaster))]
  [JsonSerializable(typeof(NortaRo.Core.Model.SlideLayout))]
  [JsonSerializable(typeof(NortaRo.Core.Model.Theme))]
  [JsonSerializable(typeof(NortaRo.Core.Model.QuestionBank))]
  public sealed partial class ProjectJsonContext : JsonSerializerContext
  {
  }
}
