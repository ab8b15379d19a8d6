/*
 * Describes the CharacterLook and CharacterObject models to System.Text.Json so they can be read
 * and written without reflection-driven discovery. CharacterLookPropInit builds one property
 * descriptor for each of the eight string members, and CharacterLookCtorParamInit lists the same
 * eight names as init-only members in the same order. CharacterLookSerializeHandler writes a
 * CharacterLook directly to a Utf8JsonWriter and leaves out any member whose value is null. For
 * CharacterObject, the CharacterObject property caches the type info that Options resolves, and
 * Create_CharacterObject builds it from a parameterless constructor and CharacterObjectPropInit
 * unless the options supply their own converter for that type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns the eight property descriptors for CharacterLook, used when the serializer first
        /// asks for that type's properties. Each array index matches the Position of the same-named
        /// entry in CharacterLookCtorParamInit and the write order in
        /// CharacterLookSerializeHandler, so a member added here must be added at the same place in
        /// both.
        /// </summary>
        private static JsonPropertyInfo[] CharacterLookPropInit(JsonSerializerOptions options)
        {
            // The size is fixed at eight, so every slot from 0 to 7 must be filled below, or a
            // null descriptor is returned.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[8];

            // Every descriptor in this method has the same shape: a getter that casts the boxed
            // object to CharacterLook and reads one property, and a setter that throws. The setter
            // throws because the properties are init-only, so deserialized values must reach the
            // object through the initializer metadata from CharacterLookCtorParamInit instead.
            var info0 = new JsonPropertyInfoValues<global::System.String>
            {
                // AttributeProviderFactory looks up the matching property by reflection only when
                // attributes are asked for. It searches public and non-public instance members and
                // requires a string type with no index parameters.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Body,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Body",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Body", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo binds these values to the given options, so the descriptor uses
            // that options instance's naming and converter settings.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Marking both directions as non-nullable tells the serializer that Body must not hold
            // null. Clearing these two flags is what separates a required string such as Body from
            // the optional ones.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Head,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Head",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Head", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Face,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Face",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Face", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).FacialHair,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FacialHair",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("FacialHair", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // FacialHair is the first member whose nullability flags stay at their defaults. A
            // null value is therefore accepted, which agrees with IsNullable = true for FacialHair
            // in CharacterLookCtorParamInit.
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Accessory,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Accessory",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Accessory", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Accessory, like FacialHair, keeps the default flags and may be null. It is also
            // marked nullable in the constructor parameter list.
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Skin,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Skin",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Skin", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // From Skin onward, the members are non-nullable again, matching positions 5 to 7 in
            // CharacterLookCtorParamInit.
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;
            var info6 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Clothes,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Clothes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Clothes", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;
            var info7 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CharacterLook),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CharacterLook)obj).Ink,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Ink",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterLook).GetProperty("Ink", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;
            // All eight descriptors are now filled, indices 0 to 7.
            return properties;
        }

        /// <summary>
        /// Writes a CharacterLook as a JSON object by reading each property once and writing it
        /// under its PropName_ field. Any null property is left out entirely rather than written as
        /// a JSON null. For example, if only Body and Skin are set, the object holds just those two
        /// members, in that order.
        /// </summary>
        private void CharacterLookSerializeHandler(Utf8JsonWriter writer, global::NortaRo.Core.Model.CharacterLook value)
        {
            // A null CharacterLook becomes a JSON null literal and not an empty object, so a
            // reader sees null where the value was missing.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The start and end calls must stay paired. Returning between them without calling
            // WriteEndObject would leave the writer inside an unclosed object.
            writer.WriteStartObject();
            {
                // Each property is read into a local so the getter runs only once per member, both
                // for the null test and for the write.
                string valueBody = value.Body;
                // This null test applies to required members like Body as well, so a null Body is
                // left out of the output, not written as null.
                if (valueBody != null)
                {
                    writer.WriteString(PropName_body, valueBody);
                }
                string valueHead = value.Head;
                if (valueHead != null)
                {
                    writer.WriteString(PropName_head, valueHead);
                }
                string valueFace = value.Face;
                if (valueFace != null)
                {
                    writer.WriteString(PropName_face, valueFace);
                }
                // FacialHair and Accessory are the members allowed to be null, so these branches
                // are the ones expected to skip in normal use.
                string valueFacialHair = value.FacialHair;
                if (valueFacialHair != null)
                {
                    writer.WriteString(PropName_facialHair, valueFacialHair);
                }
                string valueAccessory = value.Accessory;
                if (valueAccessory != null)
                {
                    writer.WriteString(PropName_accessory, valueAccessory);
                }
                string valueSkin = value.Skin;
                if (valueSkin != null)
                {
                    writer.WriteString(PropName_skin, valueSkin);
                }
                string valueClothes = value.Clothes;
                if (valueClothes != null)
                {
                    writer.WriteString(PropName_clothes, valueClothes);
                }
                // Ink is written last, matching its last position in the property and
                // constructor-parameter arrays.
                string valueInk = value.Ink;
                if (valueInk != null)
                {
                    writer.WriteString(PropName_ink, valueInk);
                }
            }

            // Closes the object opened above. The output is an object even when every member is
            // null and skipped, in which case it is an empty object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the eight CharacterLook members as initializer parameters so that deserialization
        /// can supply init-only values, which the throwing setters cannot set. Each Position must
        /// equal the index of the same-named descriptor in CharacterLookPropInit.
        /// </summary>
        private static JsonParameterInfoValues[] CharacterLookCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // IsMemberInitializer marks each entry as an object-initializer member and not a
                // true constructor argument. IsNullable is true only at positions 3 and 4
                // (FacialHair and Accessory), which matches the members left with default
                // nullability in CharacterLookPropInit.
                Name = "Body",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Head",
                ParameterType = typeof(global::System.String),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Face",
                ParameterType = typeof(global::System.String),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "FacialHair",
                ParameterType = typeof(global::System.String),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Accessory",
                ParameterType = typeof(global::System.String),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Skin",
                ParameterType = typeof(global::System.String),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Clothes",
                ParameterType = typeof(global::System.String),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Ink",
                ParameterType = typeof(global::System.String),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Resolves the CharacterObject type info through Options on first access and keeps it in
        /// _CharacterObject for later calls. The cast assumes that Options returns a JsonTypeInfo
        /// of exactly that generic type.
        /// </summary>
        public JsonTypeInfo<global::NortaRo.Core.Model.CharacterObject> CharacterObject => _CharacterObject ?? (_CharacterObject = (JsonTypeInfo<global::NortaRo.Core.Model.CharacterObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.CharacterObject)));

        /// <summary>
        /// Builds the type info for CharacterObject, and this context is recorded as its source.
        /// </summary>
        private JsonTypeInfo<global::NortaRo.Core.Model.CharacterObject> Create_CharacterObject(JsonSerializerOptions options)
        {
            // If the options carry a custom converter for CharacterObject at runtime, the method
            // returns true and its type info is used as-is, and the metadata below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.CharacterObject>(options, out JsonTypeInfo<global::NortaRo.Core.Model.CharacterObject> jsonTypeInfo))
            {
                // CharacterObject is created with its parameterless constructor and then has its
                // properties set. ConstructorParameterMetadataInitializer is null, so no
                // constructor arguments are bound from JSON.
                var objectInfo = new JsonObjectInfoValues<global::NortaRo.Core.Model.CharacterObject>
                {
                    // The lambda calls new CharacterObject() once for each deserialized object.
                    ObjectCreator = () => new global::NortaRo.Core.Model.CharacterObject(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CharacterObjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CharacterObject).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = null,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling means this type sets no number handling of its own and
                // follows what the options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, including the custom-converter branch, so the returned type
            // info always names this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
