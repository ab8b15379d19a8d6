/*
 * Describes how four model types (FocusLostEvent, FreeformOutline, GlossaryTerm and
 * GradeQuestionAction) are read from and written to JSON, as one part of a partial
 * JsonSerializerContext. Each Create_ method first tries a converter registered at runtime for the
 * type. Failing that, it builds object metadata from a creator delegate, a property initializer
 * and, for FocusLostEvent and FreeformOutline, a hand-written serialize handler. The public
 * properties cache the typed JsonTypeInfo that Options.GetTypeInfo returns, so that lookup runs
 * only until the first non-null result is stored. Key names for the handlers come from PropName_
 * members declared elsewhere in the class.
 */
namespace NortaRo.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using NortaRo.Core.Model;

    public sealed partial class ProjectJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds FocusLostEvent metadata around its parameterless constructor, so deserialization
        /// creates an empty instance and then fills ObjectId through the property setter. If the
        /// options already supply a custom converter for this type, that converter's type info is
        /// returned instead, and none of the object metadata below is built.
        /// </summary>
        private JsonTypeInfo<global::NortaRo.Core.Model.FocusLostEvent> Create_FocusLostEvent(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.FocusLostEvent>(options, out JsonTypeInfo<global::NortaRo.Core.Model.FocusLostEvent> jsonTypeInfo))
            {
                // With ObjectWithParameterizedConstructorCreator left null, the library uses
                // ObjectCreator. The attribute provider looks up the parameterless constructor by
                // reflection only when the factory is invoked, so attributes on it can still be
                // inspected.
                JsonObjectInfoValues<global::NortaRo.Core.Model.FocusLostEvent> objectInfo = new()
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.FocusLostEvent(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => FocusLostEventPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FocusLostEvent).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = FocusLostEventSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.FocusLostEvent>(options, objectInfo);
                // Null number handling here means the NumberHandling setting from the options
                // applies rather than a per-type override.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both paths, including a type info taken from a runtime converter, so the
            // result always reports this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the single JSON-visible member, ObjectId, as a public non-virtual string
        /// property with both getter and setter. The PropertyName "ObjectId" is the CLR name.
        /// Because JsonPropertyName is null, the JSON key is left to the options' naming policy on
        /// this metadata path.
        /// </summary>
        private static JsonPropertyInfo[] FocusLostEventPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.FocusLostEvent),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.FocusLostEvent)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.FocusLostEvent)obj).ObjectId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FocusLostEvent).GetProperty("ObjectId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Marks ObjectId as non-nullable for both reading and writing. The library's
            // nullable-annotation checks use these flags to reject a null value when that option
            // is enabled.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes FocusLostEvent directly to the writer without going through the property
        /// metadata. A null instance becomes the JSON literal null, and any non-null instance
        /// becomes an object with at most one member.
        /// </summary>
        private void FocusLostEventSerializeHandler(Utf8JsonWriter writer, global::NortaRo.Core.Model.FocusLostEvent? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The value is read once into a local so the null test and the write see the same
            // string. When ObjectId is null the key is left out entirely rather than written as
            // null, so an instance with a null ObjectId serializes as {}.
            string? __value_ObjectId = value.ObjectId;
            if (__value_ObjectId != null)
            {
                // The key text comes from PropName_objectId, not from the "ObjectId" string in the
                // property metadata, so the two must agree for output and input to round-trip.
                writer.WriteString(PropName_objectId, __value_ObjectId);
            }

            writer.WriteEndObject();
        }

#pragma warning disable CA1859 // Use concrete types when possible for improved performance
        /// <summary>
        /// Lazily resolves and caches the typed metadata for FreeformOutline. The cast requires
        /// that Options.GetTypeInfo return a JsonTypeInfo&lt;FreeformOutline&gt; for this type,
        /// otherwise it throws InvalidCastException.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.FreeformOutline> FreeformOutline => _FreeformOutline ??= (JsonTypeInfo<global::NortaRo.Core.Model.FreeformOutline>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.FreeformOutline));
#pragma warning restore CA1859 // Use concrete types when possible for improved performance

        /// <summary>
        /// FreeformOutline has no parameterless creator, so deserialization collects D, Width and
        /// Height first and then calls the three-argument constructor once. The args array is
        /// indexed by the positions declared in FreeformOutlineCtorParamInit: 0 is cast to string,
        /// 1 and 2 to double.
        /// </summary>
        private JsonTypeInfo<global::NortaRo.Core.Model.FreeformOutline> Create_FreeformOutline(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.FreeformOutline>(options, out JsonTypeInfo<global::NortaRo.Core.Model.FreeformOutline> jsonTypeInfo))
            {
                // The constructor lookup passes the exact parameter list (string, double, double).
                // It has to match the constructor that ObjectWithParameterizedConstructorCreator
                // calls, or the attribute provider resolves to null.
                JsonObjectInfoValues<global::NortaRo.Core.Model.FreeformOutline> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::NortaRo.Core.Model.FreeformOutline((string)args[0], (double)args[1], (double)args[2]),
                    PropertyMetadataInitializer = _ => FreeformOutlinePropInit(options),
                    ConstructorParameterMetadataInitializer = FreeformOutlineCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FreeformOutline).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, new[] { typeof(string), typeof(double), typeof(double) }, modifiers: null),
                    SerializeHandler = FreeformOutlineSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.FreeformOutline>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Declares D, Width and Height as read-only from the serializer's point of view. Each
        /// setter throws InvalidOperationException, so values can reach a FreeformOutline only
        /// through its constructor during deserialization.
        /// </summary>
        private static JsonPropertyInfo[] FreeformOutlinePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[3];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.FreeformOutline),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.FreeformOutline)obj).D,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "D",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FreeformOutline).GetProperty("D", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Only D, the string member, gets non-nullable flags. Width and Height are value-type
            // doubles and cannot hold null.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.FreeformOutline),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.FreeformOutline)obj).Width,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Width",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FreeformOutline).GetProperty("Width", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Width carries no Converter or NumberHandling override, so it is read and written
            // with the options' default double handling.
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.FreeformOutline),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.FreeformOutline)obj).Height,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Height",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.FreeformOutline).GetProperty("Height", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes FreeformOutline members in a fixed order: D (only when non-null), then Width,
        /// then Height. For example, D "M0 0", Width 10, Height 5 gives three members in that
        /// order, while a null D gives just the Width and Height members.
        /// </summary>
        private void FreeformOutlineSerializeHandler(Utf8JsonWriter writer, global::NortaRo.Core.Model.FreeformOutline? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? __value_D = value.D;
            if (__value_D != null)
            {
                writer.WriteString(PropName_d, __value_D);
            }

            // WriteNumber always emits both doubles, even when they are 0. Unlike D, they are
            // never left out.
            writer.WriteNumber(PropName_width, value.Width);
            writer.WriteNumber(PropName_height, value.Height);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the constructor parameters that deserialization must supply. Each Position matches
        /// an index into the args array in Create_FreeformOutline. None of the three has a default
        /// value, and D is declared non-nullable.
        /// </summary>
        private static JsonParameterInfoValues[] FreeformOutlineCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // The parameter name is how the library pairs this argument with the D property
                // metadata when it gathers values from the JSON object.
                Name = "D",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Width",
                ParameterType = typeof(double),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Height",
                ParameterType = typeof(double),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

#pragma warning disable CA1859 // Use concrete types when possible for improved performance
        /// <summary>
        /// Lazily resolves and caches the typed metadata for GlossaryTerm, with the same cast
        /// requirement as the FreeformOutline accessor.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.GlossaryTerm> GlossaryTerm => _GlossaryTerm ??= (JsonTypeInfo<global::NortaRo.Core.Model.GlossaryTerm>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.GlossaryTerm));
#pragma warning restore CA1859 // Use concrete types when possible for improved performance

        /// <summary>
        /// GlossaryTerm is built with its parameterless constructor and property setters.
        /// SerializeHandler is null, so writing goes through the property metadata from
        /// GlossaryTermPropInit instead of a fast-path writer, and honors its Order and
        /// extension-data settings.
        /// </summary>
        private JsonTypeInfo<global::NortaRo.Core.Model.GlossaryTerm> Create_GlossaryTerm(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.GlossaryTerm>(options, out JsonTypeInfo<global::NortaRo.Core.Model.GlossaryTerm> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::NortaRo.Core.Model.GlossaryTerm> objectInfo = new()
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.GlossaryTerm(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => GlossaryTermPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.GlossaryTerm).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.GlossaryTerm>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Declares six members: four string properties on GlossaryTerm itself plus Id and
        /// ExtensionData, which are declared on the ModelObject base type. Only Term, Definition
        /// and Id are flagged non-nullable. ShortName and Link keep the default nullability flags.
        /// </summary>
        private static JsonPropertyInfo[] GlossaryTermPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[6];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.GlossaryTerm),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Term,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Term = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Term",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.GlossaryTerm).GetProperty("Term", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.GlossaryTerm),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Definition,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Definition = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Definition",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.GlossaryTerm).GetProperty("Definition", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.GlossaryTerm),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.GlossaryTerm)obj).ShortName,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.GlossaryTerm)obj).ShortName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShortName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.GlossaryTerm).GetProperty("ShortName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // ShortName gets no IsGetNullable or IsSetNullable assignment, so a null ShortName is
            // not flagged by the nullable-annotation checks that apply to Term and Definition.
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.GlossaryTerm),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Link,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.GlossaryTerm)obj).Link = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Link",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.GlossaryTerm).GetProperty("Link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ModelObject),
                Converter = null,
                Getter = static obj => ((ModelObject)obj).Id,
                Setter = static (obj, value) => ((ModelObject)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ModelObject).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            // An Order of -100 sorts Id ahead of the other properties, which keep the default
            // order of 0. A GlossaryTerm is therefore written with Id first, followed by Term,
            // Definition, ShortName and Link in their declared order.
            properties[4].Order = -100;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>?>
            {
                // ExtensionData is flagged IsExtensionData, so JSON members that match no declared
                // property are collected into this dictionary as JsonElement values on read and
                // written back as top-level members on write. The dictionary type is nullable, and
                // no nullability flags are set afterwards.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ModelObject),
                Converter = null,
                Getter = static obj => ((ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((ModelObject)obj).ExtensionData = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ModelObject).GetProperty("ExtensionData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Only one property per type may be marked as extension data. ExtensionData is the
            // sole such entry in this array.
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

#pragma warning disable CA1859 // Use concrete types when possible for improved performance
        /// <summary>
        /// Exposes cached metadata for GradeQuestionAction in the same way as the other accessors:
        /// the first access calls Options.GetTypeInfo and casts the result, and later accesses
        /// return the stored value.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.GradeQuestionAction> GradeQuestionAction => _GradeQuestionAction ??= (JsonTypeInfo<global::NortaRo.Core.Model.GradeQuestionAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.GradeQuestionAction));
#pragma warning restore CA1859 // Use concrete types when possible for improved performance
    }
}
