/*
 * Builds System.Text.Json contract metadata for the Placeholder, PlaceholderKind,
 * PlayAnimationAction and PlayerButtonAction model types as part of the ProjectJsonContext partial
 * class. Each public JsonTypeInfo property caches what Options.GetTypeInfo returns. The Create_
 * methods build that metadata unless TryGetTypeInfoForRuntimeCustomConverter supplies it, and each
 * stamps this context as the originating resolver. The PropInit methods give the serializer a
 * getter, setter and flags for every member, in array order. PlayAnimationAction also has a
 * handler that writes its JSON directly instead of walking the property metadata.
 */
#nullable disable annotations

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Describes the eight serialized members of Placeholder. Six are declared on Placeholder
        /// itself, and Id and ExtensionData come from ModelObject. The returned array is the member
        /// list the serializer uses to read and write a Placeholder, so a member left out here is
        /// neither written nor read.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PlaceholderPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must match the number of entries filled below. A larger size leaves
            // null slots, and a smaller one throws IndexOutOfRangeException.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];
            // Idx is an int. With NumberHandling null, it follows whatever number handling the
            // options or type set, so by default it reads and writes only as a JSON number.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                // Getter and Setter cast the untyped instance to Placeholder, so this metadata is
                // only valid for Placeholder instances. PropertyName with a null JsonPropertyName
                // lets the options' naming policy decide the JSON key.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).Idx,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).Idx = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Idx",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("Idx", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Kind uses the PlaceholderKind type metadata built in Create_PlaceholderKind, which
            // is why Converter stays null here.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.PlaceholderKind>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.PlaceholderKind>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).Kind,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).Kind = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::NortaRo.Core.Model.PlaceholderKind), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Name is a string whose nullability flags are cleared just below.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).Name,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Clearing both flags marks Name as non-nullable. When the options respect nullable
            // annotations, writing a null Name or reading a JSON null into it throws. Otherwise
            // these flags change nothing.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            // PromptText has no nullability flags cleared, so null is accepted in both directions,
            // unlike Name.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).PromptText,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).PromptText = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PromptText",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("PromptText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Visible is a plain bool read and written as JSON true or false.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).Visible,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).Visible = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Visible",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("Visible", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Template is a SlideObject, so its value is serialized with whatever metadata the
            // options resolve for SlideObject, nested as a JSON object.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SlideObject>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.SlideObject>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Placeholder),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Placeholder)obj).Template,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.Placeholder)obj).Template = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Template",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Placeholder).GetProperty("Template", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::NortaRo.Core.Model.SlideObject), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Id is declared on ModelObject, so its getter and setter cast to the base type. That
            // lets this entry work for a Placeholder through inheritance.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            // Members default to Order 0, so -100 moves Id ahead of every other member. A
            // Placeholder therefore starts with the Id entry, then Idx, Kind and the rest in array
            // order.
            properties[6].Order = -100;
            // As with Name, Id is non-nullable when the options respect nullable annotations: a
            // null Id fails on write and a JSON null Id fails on read.
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;
            // ExtensionData is flagged IsExtensionData, so it collects JSON keys that match no
            // other member. For example, an unknown key "extra" with value 5 is stored as
            // ExtensionData["extra"] holding a JsonElement, and it is written back out as a
            // top-level key on save.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), null),
            });
            // The serializer keeps this order when writing, except where Order overrides it, as
            // for Id.
            return properties;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlaceholderKind> PlaceholderKind
        {
            // The first read asks Options for the PlaceholderKind metadata and stores it in
            // _PlaceholderKind. Later reads return the stored instance without a lookup.
            get => _PlaceholderKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlaceholderKind>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PlaceholderKind));
        }

        /// <summary>
        /// Builds the value metadata for the PlaceholderKind enum. It has no members of its own;
        /// only a converter is needed.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlaceholderKind> Create_PlaceholderKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call yields metadata, that result is kept and the string-enum setup below
            // is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PlaceholderKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlaceholderKind> jsonTypeInfo))
            {
                // JsonStringEnumConverter writes each PlaceholderKind value as a JSON string
                // holding its member name rather than as its underlying number. It also reads such
                // names back.
                global::System.Text.Json.Serialization.JsonConverter numberHandlingConverter = ExpandConverter(typeof(global::NortaRo.Core.Model.PlaceholderKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.PlaceholderKind>(), options, true);
                // Wraps the resolved converter in value-type metadata, so PlaceholderKind is
                // handled as a single JSON value rather than an object with properties.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.PlaceholderKind>(options, numberHandlingConverter);
            }
            // Records this context as the resolver that produced the metadata, on both paths of
            // the branch above.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayAnimationAction> PlayAnimationAction
        {
            // Same lazy caching as PlaceholderKind: the first access goes through
            // Options.GetTypeInfo, and later reads return _PlayAnimationAction.
            get => _PlayAnimationAction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayAnimationAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PlayAnimationAction));
        }

        /// <summary>
        /// Builds the object metadata for PlayAnimationAction, combining a parameterless creator,
        /// the member list from PlayAnimationActionPropInit and a direct write handler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayAnimationAction> Create_PlayAnimationAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call yields metadata, it is used as is and the object description below is
            // not built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PlayAnimationAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayAnimationAction> jsonTypeInfo))
            {
                // ObjectCreator is what deserialization calls to get an empty instance before
                // setting members. The constructor-parameter entries are null because no
                // constructor arguments are bound from JSON.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.PlayAnimationAction>
                {
                    // PropertyMetadataInitializer ignores its argument and uses the captured
                    // options, so the member metadata is built against the same options as this
                    // type info.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.PlayAnimationAction(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PlayAnimationActionPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.PlayAnimationAction).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
SerializeHandler = PlayAnimationActionSerializeHandler
                };
                // Combines the creator, member initializer and SerializeHandler into the finished
                // metadata for the options passed in.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.PlayAnimationAction>(options, objectInfo);
                // A null NumberHandling sets no type-level override, so numeric members follow the
                // options' setting.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set after the branch, so metadata from either path records this context as its
            // origin.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the two string members of PlayAnimationAction, ObjectId and AnimationId, both
        /// marked non-nullable.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PlayAnimationActionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Exactly two slots, matching the two members filled below.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.PlayAnimationAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.PlayAnimationAction)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.PlayAnimationAction)obj).ObjectId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.PlayAnimationAction).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            // ObjectId is non-nullable when the options respect nullable annotations, so a JSON
            // null for it is rejected on read.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // AnimationId gets the same shape and non-nullable flags as ObjectId.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.PlayAnimationAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.PlayAnimationAction)obj).AnimationId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.PlayAnimationAction)obj).AnimationId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AnimationId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.PlayAnimationAction).GetProperty("AnimationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            // With these flags cleared, a null AnimationId or a JSON null for it fails only when
            // the options respect nullable annotations.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            // Array order is the member order used when the serializer walks this metadata.
            return properties;
        }

        /// <summary>
        /// Writes a PlayAnimationAction straight to the writer using the preset property names
        /// PropName_objectId and PropName_animationId. The serializer can call it in place of
        /// walking the property metadata.
        /// </summary>
        private void PlayAnimationActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.PlayAnimationAction value)
        {
            // A null instance becomes a JSON null literal instead of an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            // Each member below sits in its own block so its local value stays scoped to that one
            // write.
            writer.WriteStartObject();
            {
                // A null ObjectId is skipped entirely rather than written as a null entry. For
                // example, ObjectId "a" with a null AnimationId produces an object holding only
                // the objectId entry with value "a".
                var valueObjectId = value.ObjectId;
                if (valueObjectId != null)
                {
                    writer.WriteString(PropName_objectId, valueObjectId);
                }
            }
            {
                // AnimationId follows the same rule: it is written only when it is non-null.
                var valueAnimationId = value.AnimationId;
                if (valueAnimationId != null)
                {
                    writer.WriteString(PropName_animationId, valueAnimationId);
                }
            }
            // Closes the object started above. When both strings are null, the output is an empty
            // object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayerButtonAction> PlayerButtonAction
        {
            // Lazy cache for the PlayerButtonAction metadata, filled on first access from
            // Options.GetTypeInfo.
            get => _PlayerButtonAction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayerButtonAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PlayerButtonAction));
        }

        /// <summary>
        /// Builds the PlayerButtonAction metadata with the same steps as
        /// Create_PlayAnimationAction, using PlayerButtonActionPropInit for its members and
        /// PlayerButtonActionSerializeHandler for direct writes.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayerButtonAction> Create_PlayerButtonAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Metadata from this call takes precedence. The object description below is built only
            // when it yields none.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PlayerButtonAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PlayerButtonAction> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.PlayerButtonAction>
                {
                    // Deserialization starts from an instance made by the parameterless
                    // constructor and then assigns members through their setters.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.PlayerButtonAction(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PlayerButtonActionPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.PlayerButtonAction).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
SerializeHandler = PlayerButtonActionSerializeHandler
                };
                // Produces the object metadata bound to the supplied options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.PlayerButtonAction>(options, objectInfo);
                // No type-level number handling is set, so the options' setting applies to numeric
                // members.
                jsonTypeInfo.NumberHandling = null;
            }
            // Marks this context as the origin whichever branch produced the metadata, matching
            // the other Create_ methods.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#nullable restore
