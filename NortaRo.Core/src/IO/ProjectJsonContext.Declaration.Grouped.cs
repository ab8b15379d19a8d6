#pragma warning disable CS0105 // suppress duplicate-using warnings
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.IO;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> that covers the
/// persistence DTOs reachable from a project, so they are serialized without
/// reflection.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy          = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition        = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter        = true,
    WriteIndented                 = true,
    AllowTrailingCommas           = true,
    ReadCommentHandling           = JsonCommentHandling.Skip,
    NumberHandling                = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
// ---------------------------------------------------------------------------
// Root project types
// ---------------------------------------------------------------------------
[JsonSerializable(typeof(NortaRo.Core.Model.Project))]
[JsonSerializable(typeof(NortaRo.Core.Model.SlideObject))]
[JsonSerializable(typeof(NortaRo.Core.Model.Slide))]
[JsonSerializable(typeof(NortaRo.Core.Model.Layer))]
[JsonSerializable(typeof(NortaRo.Core.Model.Scene))]
[JsonSerializable(typeof(NortaRo.Core.Model.Trigger))]
[JsonSerializable(typeof(List<NortaRo.Core.Model.SlideObject>))]
[JsonSerializable(typeof(List<NortaRo.Core.Model.Trigger>))]
// ---------------------------------------------------------------------------
// Piece / Component / Layout DTOs
// ---------------------------------------------------------------------------
[JsonSerializable(typeof(NortaRo.Core.Model.PropOverrides))]
[JsonSerializable(typeof(NortaRo.Core.Theming.CourseTheme))]
[JsonSerializable(typeof(NortaRo.Core.Model.SlideMaster))]
[JsonSerializable(typeof(NortaRo.Core.Model.SlideLayout))]
// ---------------------------------------------------------------------------
// Theme DTOs
// ---------------------------------------------------------------------------
[JsonSerializable(typeof(NortaRo.Core.Model.Theme))]
// ---------------------------------------------------------------------------
// Question Bank DTOs
// ---------------------------------------------------------------------------
[JsonSerializable(typeof(NortaRo.Core.Model.QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext;
