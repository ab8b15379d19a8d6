/*
 * Builds the System.Text.Json metadata that reads and writes AnimationSpec objects for this
 * serializer context. Create_AnimationSpec either keeps the metadata returned by
 * TryGetTypeInfoForRuntimeCustomConverter or assembles object metadata. That object metadata gets
 * its property list on demand from AnimationSpecPropInit and its direct writer from
 * AnimationSpecSerializeHandler. Reading uses the parameterless constructor and then the setters.
 * Writing can go through either the property list or the handler, so both must use the same names
 * and the same order for the six properties. Effect, Direction and Axis are written through this
 * context's metadata for their own types.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext
    {
        /// <summary>
        /// Returns AnimationSpec metadata built against the given options. Whichever branch runs,
        /// the result is tagged with this context as its resolver.
        /// </summary>
        private JsonTypeInfo<AnimationSpec> Create_AnimationSpec(JsonSerializerOptions options)
        {
            // A true result means metadata for AnimationSpec already exists for these options, and
            // it is used as it is apart from the resolver tag.
            if (!TryGetTypeInfoForRuntimeCustomConverter<AnimationSpec>(options, out JsonTypeInfo<AnimationSpec> jsonTypeInfo))
            {
                // Instances are created only through the parameterless constructor, with no
                // parameterized path, so every property must be settable after construction. The
                // property initializer ignores its argument and uses the options captured here
                // instead.
                JsonObjectInfoValues<AnimationSpec> objectInfo = new JsonObjectInfoValues<AnimationSpec>
                {
                    ObjectCreator = static () => new AnimationSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AnimationSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(AnimationSpec).GetConstructor(global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = AnimationSpecSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AnimationSpec>(options, objectInfo);
                // Null leaves number handling for this type to the options and to per-property
                // settings.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches so the library records this context as the source of the
            // metadata.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds one JsonPropertyInfo per property, in the order Effect, Direction, Duration,
        /// ByParagraph, Intensity, Axis. The library calls this lazily through
        /// PropertyMetadataInitializer, not when the type info is created.
        /// </summary>
        private static JsonPropertyInfo[] AnimationSpecPropInit(JsonSerializerOptions options)
        {
            // The size must equal the number of blocks below. Adding a property means growing the
            // array and filling the next index.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            // Getter and setter cast the boxed instance to AnimationSpec, so they only work on
            // that type. Converter and JsonPropertyName are null, so the converter and the
            // serialized name come from the options and from PropertyName.
            JsonPropertyInfoValues<AnimationEffect> info0 = new JsonPropertyInfoValues<AnimationEffect>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).Effect,
                Setter = static (obj, value) => ((AnimationSpec)obj).Effect = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Effect",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("Effect", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(AnimationEffect), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<AnimationEffect>(options, info0);

            // Direction follows the same pattern as Effect, using its own type's metadata.
            JsonPropertyInfoValues<AnimationDirection> info1 = new JsonPropertyInfoValues<AnimationDirection>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).Direction,
                Setter = static (obj, value) => ((AnimationSpec)obj).Direction = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Direction",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("Direction", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(AnimationDirection), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<AnimationDirection>(options, info1);

            // Duration is a double handled by the options' number converter, subject to any number
            // handling set there.
            JsonPropertyInfoValues<double> info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).Duration,
                Setter = static (obj, value) => ((AnimationSpec)obj).Duration = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Duration",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("Duration", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            // ByParagraph is a plain boolean property.
            JsonPropertyInfoValues<bool> info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).ByParagraph,
                Setter = static (obj, value) => ((AnimationSpec)obj).ByParagraph = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ByParagraph",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("ByParagraph", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);

            // Intensity is a second double, handled like Duration.
            JsonPropertyInfoValues<double> info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).Intensity,
                Setter = static (obj, value) => ((AnimationSpec)obj).Intensity = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Intensity",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("Intensity", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            // Axis is typed ModelAxis and is the last entry, at index 5.
            JsonPropertyInfoValues<ModelAxis> info5 = new JsonPropertyInfoValues<ModelAxis>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnimationSpec),
                Converter = null,
                Getter = static obj => ((AnimationSpec)obj).Axis,
                Setter = static (obj, value) => ((AnimationSpec)obj).Axis = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Axis",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnimationSpec).GetProperty("Axis", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(ModelAxis), global::System.Array.Empty<global::System.Type>(), null), 
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<ModelAxis>(options, info5);


            // Every slot from 0 to 5 has been filled by this point, so the array holds no null
            // entries.
            return properties;
        }

        /// <summary>
        /// Writes an AnimationSpec straight to the writer without consulting the property list. A
        /// null instance becomes the JSON literal null. Any other instance becomes one object
        /// holding all six properties, with none skipped.
        /// </summary>
        private void AnimationSpecSerializeHandler(Utf8JsonWriter writer, AnimationSpec? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Property order here matches AnimationSpecPropInit, so the output does not depend on
            // which path the library takes.
            writer.WriteStartObject();

            // Names come from the PropName_ fields rather than the PropertyName strings above, so
            // renaming a property means updating both.
            writer.WritePropertyName(PropName_effect);
            // Going through the context's AnimationEffect metadata uses whatever converter that
            // type has here, which keeps this output in line with the metadata path.
            JsonSerializer.Serialize(writer, value.Effect, AnimationEffect);

            writer.WritePropertyName(PropName_direction);
            JsonSerializer.Serialize(writer, value.Direction, AnimationDirection);

            // WriteNumber writes the double as a plain JSON number and ignores number handling
            // options. A NaN or infinite Duration or Intensity makes it throw instead of writing a
            // named literal.
            writer.WriteNumber(PropName_duration, value.Duration);
            // Written as the JSON literal true or false.
            writer.WriteBoolean(PropName_byParagraph, value.ByParagraph);
            writer.WriteNumber(PropName_intensity, value.Intensity);

            writer.WritePropertyName(PropName_axis);
            // Axis goes through ModelAxis metadata, like Effect and Direction.
            JsonSerializer.Serialize(writer, value.Axis, ModelAxis);

            // Closes the object opened above. Exactly one value has been written for each of the
            // six names in between.
            writer.WriteEndObject();
        }
    }
}
