/*
 * Supplies System.Text.Json metadata and direct write routines for ClickEvent, ClickOutsideEvent,
 * CloseLightboxAction, CompleteCourseAction and ConnectorEnd, plus string-based enum handling for
 * CompareOperator, CompletionStatusFilter and ConditionLogic, as part of the partial
 * ProjectJsonContext. Each public JsonTypeInfo property resolves its type once through
 * Options.GetTypeInfo and caches the result in a backing field. Each Create_ method builds a
 * type's metadata unless the options already carry a runtime converter for that type. The metadata
 * ties together a creator, a PropInit method that lists the properties, and a SerializeHandler
 * that writes JSON straight to a Utf8JsonWriter without walking that list.
 */
#pragma warning disable 8603, 8604, 8618, 8620, 8714, 8765, 9074

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the one-entry property list for ClickEvent, its string ObjectId. The serializer
        /// uses this list on paths that do not go through ClickEventSerializeHandler, such as
        /// reading JSON back into a ClickEvent.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ClickEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // Getter and setter cast the untyped instance to ClickEvent, so an object of any other
            // type passed in throws InvalidCastException. PropertyName keeps the C# member name,
            // and JsonPropertyName is null, so no attribute renames it here; the options' naming
            // policy can still change the JSON name.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ClickEvent),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ClickEvent)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ClickEvent)obj).ObjectId = value,
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ClickEvent).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo binds these values to the given options, so the property picks up
            // that instance's converters and naming policy.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Both flags mark ObjectId as non-nullable. When the options enforce nullable
            // annotations, a null read from or written to this property is treated as an error
            // instead of being accepted.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes a ClickEvent directly: JSON null for a null instance, otherwise an object with at
        /// most one member. For example, a ClickEvent whose ObjectId is null becomes an empty
        /// object, not an object with a null member.
        /// </summary>
        private void ClickEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.ClickEvent? value)
        {
            // A null instance becomes the literal null and never opens an object, so the start and
            // end object calls below always stay paired.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_ObjectId = value.ObjectId;
            // A null ObjectId is skipped entirely, so on this path the member is absent rather
            // than written as null. The property name comes from the cached PropName_objectId
            // field and not from the PropertyName string above.
            if (__value_ObjectId != null)
            {
                writer.WriteString(PropName_objectId, __value_ObjectId);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily resolves and caches the ClickOutsideEvent metadata. The first read asks
        /// Options.GetTypeInfo and stores the cast result, and later reads return the stored
        /// instance. Two threads reading at once can each run the lookup, and the last assignment
        /// wins.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ClickOutsideEvent> ClickOutsideEvent
        {
            get => _ClickOutsideEvent ?? (_ClickOutsideEvent = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ClickOutsideEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ClickOutsideEvent)));
        }

        /// <summary>
        /// Builds ClickOutsideEvent metadata for the options passed in. A converter registered on
        /// those options takes priority over the object description built here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ClickOutsideEvent> Create_ClickOutsideEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options hold a custom converter for this type, the helper returns metadata
            // built around it, and the whole object description below is skipped. Only the
            // resolver tag is applied afterwards in that case.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ClickOutsideEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ClickOutsideEvent> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.ClickOutsideEvent>
                {
                    // Deserialization creates instances with the public parameterless constructor
                    // and then fills properties through the setters from
                    // ClickOutsideEventPropInit.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.ClickOutsideEvent(),
                    PropertyMetadataInitializer = _ => ClickOutsideEventPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ClickOutsideEvent).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ClickOutsideEventSerializeHandler
                };

                // CreateObjectInfo joins the creator, the deferred property list and the fast
                // writer into one JsonTypeInfo bound to these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.ClickOutsideEvent>(options, objectInfo);
                // A null NumberHandling sets no type-level override, so number handling falls back
                // to whatever the options specify.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            // Marking this context as the resolver that produced the info applies to both
            // branches, whether it came from a runtime converter or from the object description.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ClickOutsideEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // ObjectIds is exposed as IReadOnlyList<string>. The setter assigns whatever list the
            // serializer reads, and the null-forgiving operator only silences the nullable
            // warning; it adds no runtime check.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ClickOutsideEvent),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ClickOutsideEvent)obj).ObjectIds,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ClickOutsideEvent)obj).ObjectIds = value!,
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ObjectIds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ClickOutsideEvent).GetProperty("ObjectIds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Both nullability flags are then cleared so the list is treated as non-nullable in
            // both directions when annotations are enforced.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<string>>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes ClickOutsideEvent directly. The list is omitted when null; otherwise its name is
        /// written first and the array itself is delegated to IReadOnlyListStringSerializeHandler.
        /// </summary>
        private void ClickOutsideEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.ClickOutsideEvent? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_ObjectIds = value.ObjectIds;
            // The null check must come before WritePropertyName. Writing the name and then
            // skipping the value would leave the writer holding a dangling property name, which
            // makes it throw.
            if (__value_ObjectIds != null)
            {
                writer.WritePropertyName(PropName_objectIds);
                IReadOnlyListStringSerializeHandler(writer, __value_ObjectIds);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily resolves and caches CloseLightboxAction metadata through Options.GetTypeInfo, in
        /// the same way as the other type-info properties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CloseLightboxAction> CloseLightboxAction
        {
            get => _CloseLightboxAction ?? (_CloseLightboxAction = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CloseLightboxAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.CloseLightboxAction)));
        }

        /// <summary>
        /// Builds metadata for CloseLightboxAction, a type with a parameterless constructor and no
        /// serialized members.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CloseLightboxAction> Create_CloseLightboxAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.CloseLightboxAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CloseLightboxAction> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.CloseLightboxAction>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.CloseLightboxAction(),
                    PropertyMetadataInitializer = _ => CloseLightboxActionPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CloseLightboxAction).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CloseLightboxActionSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.CloseLightboxAction>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CloseLightboxActionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // An empty array, not null, tells the serializer the type has no properties. When
            // reading, every incoming member is therefore left unmapped.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[0];
            return properties;
        }

        /// <summary>
        /// Any non-null CloseLightboxAction is written as an empty object, and a null instance as
        /// the literal null.
        /// </summary>
        private void CloseLightboxActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.CloseLightboxAction? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();


            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily resolves and caches CompareOperator metadata through Options.GetTypeInfo.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompareOperator> CompareOperator
        {
            get => _CompareOperator ?? (_CompareOperator = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompareOperator>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.CompareOperator)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompareOperator> Create_CompareOperator(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.CompareOperator>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompareOperator> jsonTypeInfo))
            {
                // CompareOperator is written and read as enum member names rather than numbers.
                // ExpandConverter adapts the string-enum converter factory into a concrete
                // converter for these options before it is used.
                var stringEnumConverter = (global::System.Text.Json.Serialization.JsonConverter)ExpandConverter(typeof(global::NortaRo.Core.Model.CompareOperator), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.CompareOperator>(), options, true);
                // CreateValueInfo, not CreateObjectInfo, is used because the enum is a single JSON
                // value with no properties, so no creator, property list or fast writer is needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.CompareOperator>(options, stringEnumConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lazily resolves and caches CompleteCourseAction metadata through Options.GetTypeInfo.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompleteCourseAction> CompleteCourseAction
        {
            get => _CompleteCourseAction ?? (_CompleteCourseAction = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompleteCourseAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.CompleteCourseAction)));
        }

        /// <summary>
        /// Builds object metadata for CompleteCourseAction: a parameterless constructor, one
        /// settable Status property, and a direct writer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompleteCourseAction> Create_CompleteCourseAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.CompleteCourseAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompleteCourseAction> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.CompleteCourseAction>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.CompleteCourseAction(),
                    PropertyMetadataInitializer = _ => CompleteCourseActionPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CompleteCourseAction).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CompleteCourseActionSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.CompleteCourseAction>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CompleteCourseActionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // Status is typed CourseCompletionStatus. Converter is null, so the converter is taken
            // from that type's own metadata under these options.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.CourseCompletionStatus>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.CompleteCourseAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.CompleteCourseAction)obj).Status,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.CompleteCourseAction)obj).Status = value,
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Status",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.CompleteCourseAction).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.CourseCompletionStatus), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Unlike the string properties above, no nullability flags are set after creation, so
            // Status keeps the defaults CreatePropertyInfo assigns.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.CourseCompletionStatus>(options, info0);

            return properties;
        }

        /// <summary>
        /// Writes CompleteCourseAction directly. Status has no null check and is always written, so
        /// every non-null instance becomes an object with exactly one member.
        /// </summary>
        private void CompleteCourseActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.CompleteCourseAction? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_status);
            // The value is serialized through the context's CourseCompletionStatus type info, so
            // it follows that type's converter rather than being written inline here.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Status, CourseCompletionStatus);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily resolves and caches CompletionStatusFilter metadata through Options.GetTypeInfo.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompletionStatusFilter> CompletionStatusFilter
        {
            get => _CompletionStatusFilter ?? (_CompletionStatusFilter = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompletionStatusFilter>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.CompletionStatusFilter)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompletionStatusFilter> Create_CompletionStatusFilter(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.CompletionStatusFilter>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.CompletionStatusFilter> jsonTypeInfo))
            {
                // CompletionStatusFilter uses the same string-name enum handling as
                // CompareOperator, so changing a member's name changes the JSON it reads and
                // writes.
                var stringEnumConverter = (global::System.Text.Json.Serialization.JsonConverter)ExpandConverter(typeof(global::NortaRo.Core.Model.CompletionStatusFilter), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.CompletionStatusFilter>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.CompletionStatusFilter>(options, stringEnumConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lazily resolves and caches ConditionLogic metadata through Options.GetTypeInfo.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConditionLogic> ConditionLogic
        {
            get => _ConditionLogic ?? (_ConditionLogic = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConditionLogic>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ConditionLogic)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConditionLogic> Create_ConditionLogic(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ConditionLogic>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConditionLogic> jsonTypeInfo))
            {
                // ConditionLogic values are also written as member names through the same
                // converter setup.
                var stringEnumConverter = (global::System.Text.Json.Serialization.JsonConverter)ExpandConverter(typeof(global::NortaRo.Core.Model.ConditionLogic), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.ConditionLogic>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.ConditionLogic>(options, stringEnumConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lazily resolves and caches ConnectorEnd metadata through Options.GetTypeInfo.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConnectorEnd> ConnectorEnd
        {
            get => _ConnectorEnd ?? (_ConnectorEnd = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConnectorEnd>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ConnectorEnd)));
        }

        /// <summary>
        /// Builds ConnectorEnd metadata around its two-argument constructor, because its properties
        /// cannot be set after the object is created.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConnectorEnd> Create_ConnectorEnd(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ConnectorEnd>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ConnectorEnd> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.ConnectorEnd>
                {
                    // With no parameterless creator, deserialization must gather the constructor
                    // arguments first. The argument list is read by position, a string at index 0
                    // and an int at index 1, so it must match the order from
                    // ConnectorEndCtorParamInit and the constructor lookup's parameter types.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::NortaRo.Core.Model.ConnectorEnd((string)args[0], (int)args[1]),
                    PropertyMetadataInitializer = _ => ConnectorEndPropInit(options),
                    ConstructorParameterMetadataInitializer = ConnectorEndCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ConnectorEnd).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new global::System.Type[] {typeof(string), typeof(int)}, null),
                    SerializeHandler = ConnectorEndSerializeHandler
                };

                // The constructor-parameter initializer and the parameterized creator together
                // replace the ObjectCreator path used by the other object types in this file.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.ConnectorEnd>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists the two ConnectorEnd properties in the order ObjectId, then Site. Neither can be
        /// written after construction, so they matter mainly for serialization and for matching
        /// incoming members to constructor arguments.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ConnectorEndPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            // The setter always throws InvalidOperationException, so ObjectId can only be set
            // through the constructor argument, never by assigning the property after creation.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ConnectorEnd),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ConnectorEnd)obj).ObjectId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ConnectorEnd).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Site is an int with the same throwing setter, so a JSON Site value reaches the
            // object only as the constructor's second argument.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ConnectorEnd),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ConnectorEnd)obj).Site,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Site",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ConnectorEnd).GetProperty("Site", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No nullability flags are needed for Site because an int can never hold null.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            return properties;
        }

        /// <summary>
        /// Writes ConnectorEnd directly with ObjectId first and then Site. For example, an instance
        /// with a null ObjectId and Site 2 becomes an object holding only the Site number, 2.
        /// </summary>
        private void ConnectorEndSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.ConnectorEnd? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_ObjectId = value.ObjectId;
            // A null ObjectId is omitted rather than written as null, just as in
            // ClickEventSerializeHandler.
            if (__value_ObjectId != null)
            {
                writer.WriteString(PropName_objectId, __value_ObjectId);
            }

            // Site is written unconditionally as a JSON number, since an int has no null case to
            // skip.
            writer.WriteNumber(PropName_site, value.Site);

            writer.WriteEndObject();
        }
    }
}
#pragma warning restore 8603, 8604, 8618, 8620, 8714, 8765, 9074
