/*
 * Declares a System.Text.Json serializer context that holds one shared set of options and the root
 * model types a NortaRo project is read and written with, from the project down to slides, layers,
 * triggers, themes and question banks. Calling code gets the ChartObject metadata through its
 * public property, which caches the result of Options.GetTypeInfo in a private field.
 * Create_ChartObject builds that metadata. It first defers to any custom converter registered in
 * the options, and otherwise describes how to construct the object and where its property metadata
 * comes from.
 */
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8603 // Possible null reference return
#pragma warning disable CS8604 // Possible null reference argument
#pragma warning disable CS8613 // Nullability of reference types in type doesn't match implicitly implemented member
#pragma warning disable CS8614 // Nullability of reference types in type of parameter doesn't match implicitly implemented member
#pragma warning disable CS8615 // Nullability of reference types in type doesn't match implemented member
#pragma warning disable CS8616 // Nullability of reference types in type of parameter doesn't match implemented member
#pragma warning disable CS8618 // Non-nullable property is uninitialized
#pragma warning disable CS9264 // Non-nullable property is uninitialized. Consider declaring the property as nullable.

namespace NortaRo.Core.IO
{
    // Keys are written in camelCase and enums as strings. Null properties are left out when
    // writing, and output is indented. Reading tolerates trailing commas and skips comments. NaN
    // and Infinity are accepted as named floating-point literals.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.Serialization.JsonSerializerDefaults.General, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Project))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideObject))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Slide))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Layer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Scene))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Trigger))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.PropOverrides))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Theming.CourseTheme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideMaster))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideLayout))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Theme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.QuestionBank))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "9.0.12.47515")]
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Stays null until the ChartObject property is first read. After that it holds the
        /// resolved metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ChartObject> _ChartObject;

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ChartObject> ChartObject
        {
            // The ??= does the lookup only while the field is null. The cast holds because the
            // type requested is ChartObject.
            get => _ChartObject ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ChartObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ChartObject));
        }

        /// <summary>
        /// Returns metadata bound to the given options, with this context recorded as its resolver
        /// in both branches.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ChartObject> Create_ChartObject(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a custom converter for ChartObject, this returns true with
            // metadata for that converter. The object description below is then skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ChartObject>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ChartObject> jsonTypeInfo))
            {
                // Properties are filled in lazily by ChartObjectPropInit. There is no
                // parameterized constructor, and a null SerializeHandler means writing walks the
                // property metadata.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.ChartObject>
                {
                    // Deserialization always starts from a parameterless construction and then
                    // sets the properties.
                    ObjectCreator = () => new global::NortaRo.Core.Model.ChartObject(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ChartObjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ChartObject).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.ChartObject>(options, objectInfo);
                // With no type-level override, the number handling set in the context's options
                // applies to ChartObject.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the source of the metadata, whether it came from the converter
            // path or from the object description.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
