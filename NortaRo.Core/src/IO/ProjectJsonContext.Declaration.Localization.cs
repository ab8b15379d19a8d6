using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO;

/// <summary>
/// Single JSON source-generator context for the serialized NortaRo root
/// types and the types reachable from them, so serialization needs no
/// reflection at runtime.
///
/// <para>
/// Types reached only through dictionaries and nested settings get metadata
/// from the same context:
/// <list type="bullet">
///   <item><description>
///     <c>TranslationEntry</c> is the value of the per-text translation cache:
///     <c>Dict&lt;textKey, Dict&lt;targetLang, TranslationEntry&gt;&gt;</c>.
///   </description></item>
///   <item><description>
///     <c>PropOverrides</c> is the dict value type for
///     <c>Dict&lt;string, PropOverrides&gt;</c> and is listed explicitly below.
///   </description></item>
///   <item><description>
///     <c>TokenScale</c> is reached through <see cref="CourseTheme"/>.
///   </description></item>
/// </list>
/// </para>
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
// Collections of model types — source gen resolves automatically from Project's
// shape but we list them explicitly so the intent is clear.
[JsonSerializable(typeof(List<SlideObject>))]
[JsonSerializable(typeof(List<Trigger>))]
// Defensive hoists — see comment block above.
[JsonSerializable(typeof(PropOverrides))]
[JsonSerializable(typeof(CourseTheme))]
[JsonSerializable(typeof(SlideMaster))]
[JsonSerializable(typeof(SlideLayout))]
[JsonSerializable(typeof(Theme))]
[JsonSerializable(typeof(QuestionBank))]
public sealed partial class ProjectJsonContext : JsonSerializerContext
{
}
