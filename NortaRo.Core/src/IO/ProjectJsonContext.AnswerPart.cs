/*
 * Supplies the System.Text.Json metadata for AnswerPart, whose four string properties can only be
 * set while the object is being initialized. The public AnswerPart property fetches that metadata
 * from Options and caches it. Create_AnswerPart builds it by pairing the property list from
 * AnswerPartPropInit with the four parameter descriptions from AnswerPartCtorParamInit. On
 * reading, the library gathers the JSON values into an argument array by position, and the creator
 * copies them into a new object in one initializer, because every property setter here throws.
 * AnswerPartSerializeHandler writes an instance directly and leaves out any property whose value
 * is null.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext
    {
        /// <summary>
        /// Cached AnswerPart metadata, resolved through the options that own this context.
        /// </summary>
        public JsonTypeInfo<AnswerPart> AnswerPart
        {
            // The first read asks Options for the metadata and stores the cast result in
            // _AnswerPart. Later reads return the stored value without another lookup.
            get => _AnswerPart ?? (_AnswerPart = (JsonTypeInfo<AnswerPart>)Options.GetTypeInfo(typeof(AnswerPart)));
        }
        /// <summary>
        /// Builds AnswerPart metadata unless TryGetTypeInfoForRuntimeCustomConverter already
        /// supplies it. Either result is tagged with this context.
        /// </summary>
        private JsonTypeInfo<AnswerPart> Create_AnswerPart(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AnswerPart>(options, out JsonTypeInfo<AnswerPart> jsonTypeInfo))
            {
                // ObjectCreator is null, so on read the parameterized creator is the only way to
                // make an instance. args[0] to args[3] line up with Positions 0 to 3 in
                // AnswerPartCtorParamInit, so the argument order and those positions must change
                // together. The attribute provider looks up the parameterless constructor, which
                // runs before the initializer sets the four values.
                JsonObjectInfoValues<AnswerPart> objectInfo = new JsonObjectInfoValues<AnswerPart>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new AnswerPart { QuestionId = (string)args[0], Role = (string)args[1], ItemId = (string)args[2], ScaleId = (string)args[3] },
                    PropertyMetadataInitializer = _ => AnswerPartPropInit(options),
                    ConstructorParameterMetadataInitializer = AnswerPartCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(AnswerPart).GetConstructor(global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = AnswerPartSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AnswerPart>(options, objectInfo);
                // Null leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches so the library records this context as the source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds the property entries for QuestionId, Role, ItemId and ScaleId. Each getter reads
        /// the instance. Each setter throws InvalidOperationException, because on read the values
        /// arrive through the creator instead.
        /// </summary>
        private static JsonPropertyInfo[] AnswerPartPropInit(JsonSerializerOptions options)
        {
            // The size must match both the four entries below and the four constructor parameters.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

            JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnswerPart),
                Converter = null,
                Getter = static obj => ((AnswerPart)obj).QuestionId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "QuestionId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnswerPart).GetProperty("QuestionId", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // QuestionId is marked non-nullable for both reading and writing. When the options
            // respect nullable annotations, a null value for it is rejected.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnswerPart),
                Converter = null,
                Getter = static obj => ((AnswerPart)obj).Role,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Role",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnswerPart).GetProperty("Role", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Role gets the same non-nullable marking as QuestionId.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // ItemId keeps the default nullable markings, so null is allowed in both directions.
            JsonPropertyInfoValues<string> info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnswerPart),
                Converter = null,
                Getter = static obj => ((AnswerPart)obj).ItemId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ItemId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnswerPart).GetProperty("ItemId", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // ScaleId is nullable, like ItemId.
            JsonPropertyInfoValues<string> info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AnswerPart),
                Converter = null,
                Getter = static obj => ((AnswerPart)obj).ScaleId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ScaleId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(AnswerPart).GetProperty("ScaleId", global::System.Reflection.BindingFlags.Public |
                    global::System.Reflection.BindingFlags.NonPublic |
                    global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            return properties;
        }

        /// <summary>
        /// Writes each string with WriteString under its PropName_ name and skips the null ones, so
        /// the object can have anywhere from zero to four members. Example: QuestionId "q1", Role
        /// "r", ItemId null and ScaleId "s" give an object with three members and no ItemId entry.
        /// An instance with all four values null gives an empty object.
        /// </summary>
        private void AnswerPartSerializeHandler(Utf8JsonWriter writer, AnswerPart? value)
        {
            // A null AnswerPart is written as JSON null rather than as an object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The declared non-nullability of QuestionId and Role is not relied on here; like the
            // others, they are skipped when null.
            string? questionIdValue = value.QuestionId;
            if (questionIdValue != null)
            {
                writer.WriteString(PropName_questionId, questionIdValue);
            }

            string? roleValue = value.Role;
            if (roleValue != null)
            {
                writer.WriteString(PropName_role, roleValue);
            }

            string? itemIdValue = value.ItemId;
            if (itemIdValue != null)
            {
                writer.WriteString(PropName_itemId, itemIdValue);
            }

            string? scaleIdValue = value.ScaleId;
            if (scaleIdValue != null)
            {
                writer.WriteString(PropName_scaleId, scaleIdValue);
            }

            // Closes the object, whose members appear in declaration order.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Describes the four values the parameterized creator receives. IsMemberInitializer marks
        /// them as object-initializer members rather than real constructor parameters.
        /// HasDefaultValue false means a value missing from the JSON reaches the creator as null.
        /// </summary>
        private static JsonParameterInfoValues[] AnswerPartCtorParamInit() => new JsonParameterInfoValues[]
        {
                new JsonParameterInfoValues
                {
                    // Each Name must equal its property name so JSON properties bind to the right
                    // position. IsNullable mirrors the property entries: false for QuestionId and
                    // Role, true for ItemId and ScaleId.
                    Name = "QuestionId",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                    HasDefaultValue = false
                },
                new JsonParameterInfoValues
                {
                    Name = "Role",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                    HasDefaultValue = false
                },
                new JsonParameterInfoValues
                {
                    Name = "ItemId",
                    ParameterType = typeof(string),
                    Position = 2,
                    IsNullable = true,
                    IsMemberInitializer = true,
                    HasDefaultValue = false
                },
                new JsonParameterInfoValues
                {
                    Name = "ScaleId",
                    ParameterType = typeof(string),
                    Position = 3,
                    IsNullable = true,
                    IsMemberInitializer = true,
                    HasDefaultValue = false
                }
        };
    }
}
