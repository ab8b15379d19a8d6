/*
 * Declares a System.Text.Json serialization context for the project model, covering projects,
 * slides, layers, scenes, triggers, masters, layouts, themes and question banks. Serialization
 * metadata for each listed type is built at compile time, so calls that pass this context need no
 * runtime reflection.
 */
#nullable disable
namespace NortaRo.Core.IO;

// Written JSON uses camelCase names, drops properties whose value is null, writes enums by name
// and is indented. Reading accepts trailing commas and skips comments, so hand-edited files still
// load. NaN and Infinity are read and written as the named literals "NaN" and "Infinity" rather
// than failing as plain numbers would.
[global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Project))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideObject))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Slide))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Layer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Scene))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Trigger))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.PropOverrides))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Theming.CourseTheme))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideMaster))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.SlideLayout))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.Theme))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NortaRo.Core.Model.QuestionBank))]
public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
