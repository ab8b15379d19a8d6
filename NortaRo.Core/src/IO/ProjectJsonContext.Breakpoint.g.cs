#pragma warning disable CS8765 // Nullability of type of parameter doesn't match overridden member (possibly because of nullability attributes).
#pragma warning disable CA1861 // Avoid constant arrays as arguments
#nullable disable annotations // Marking nullable annotation attributes is enabled by default, regardless of the "Nullable" MSBuild property, since the source generator is not nullability-oblivious.

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
#pragma warning disable SYSLIB1223 // Ignore obsoletions
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Breakpoint> Create_Breakpoint(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.Breakpoint>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Breakpoint>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.Breakpoint), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.Breakpoint>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.Breakpoint>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>> NullableBreakpoint
        {
            get => _NullableBreakpoint ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>)Options.GetTypeInfo(typeof(global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>> Create_NullableBreakpoint(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::NortaRo.Core.Model.Breakpoint>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointChangedEvent> BreakpointChangedEvent
        {
            get => _BreakpointChangedEvent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointChangedEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BreakpointChangedEvent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointChangedEvent> Create_BreakpointChangedEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BreakpointChangedEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointChangedEvent>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BreakpointChangedEvent> objectInfo = new()
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.BreakpointChangedEvent(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => BreakpointChangedEventPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointChangedEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = BreakpointChangedEventSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.BreakpointChangedEvent>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BreakpointChangedEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BreakpointChangedEvent),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.BreakpointChangedEvent)obj).Breakpoint,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BreakpointChangedEvent)obj).Breakpoint = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Breakpoint",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointChangedEvent).GetProperty("Breakpoint", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::NortaRo.Core.Model.Breakpoint>>(options, info0);

            return properties;
        }

        private void BreakpointChangedEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.BreakpointChangedEvent? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::System.Nullable<global::NortaRo.Core.Model.Breakpoint> __value_Breakpoint = value.Breakpoint;
            if (__value_Breakpoint != null)
            {
                writer.WritePropertyName(PropName_breakpoint);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Breakpoint, NullableBreakpoint);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointCondition> BreakpointCondition
        {
            get => _BreakpointCondition ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointCondition>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BreakpointCondition));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointCondition> Create_BreakpointCondition(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BreakpointCondition>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointCondition>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BreakpointCondition> objectInfo = new()
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.BreakpointCondition(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => BreakpointConditionPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointCondition).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = BreakpointConditionSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.BreakpointCondition>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BreakpointConditionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.Breakpoint>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BreakpointCondition),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.BreakpointCondition)obj).Breakpoint,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BreakpointCondition)obj).Breakpoint = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Breakpoint",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointCondition).GetProperty("Breakpoint", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::NortaRo.Core.Model.Breakpoint), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.Breakpoint>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BreakpointCondition),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.BreakpointCondition)obj).Negate,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BreakpointCondition)obj).Negate = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Negate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointCondition).GetProperty("Negate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ConditionLogic>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.TriggerCondition)obj).Logic,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).Logic = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Logic",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("Logic", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::NortaRo.Core.Model.ConditionLogic), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ConditionLogic>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.TriggerCondition)obj).OpenGroups,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).OpenGroups = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OpenGroups",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("OpenGroups", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.TriggerCondition)obj).CloseGroups,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).CloseGroups = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CloseGroups",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("CloseGroups", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

            return properties;
        }

        private void BreakpointConditionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.BreakpointCondition? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_breakpoint);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Breakpoint, Breakpoint);

            writer.WriteBoolean(PropName_negate, value.Negate);

            writer.WritePropertyName(PropName_logic);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Logic, ConditionLogic);

            int __value_OpenGroups = value.OpenGroups;
            if (!global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(default(int)!, __value_OpenGroups))
            {
                writer.WriteNumber(PropName_openGroups, __value_OpenGroups);
            }

            int __value_CloseGroups = value.CloseGroups;
            if (!global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(default(int)!, __value_CloseGroups))
            {
                writer.WriteNumber(PropName_closeGroups, __value_CloseGroups);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointOverrides> BreakpointOverrides
        {
            get => _BreakpointOverrides ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointOverrides>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BreakpointOverrides));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointOverrides> Create_BreakpointOverrides(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BreakpointOverrides>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BreakpointOverrides>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BreakpointOverrides> objectInfo = new()
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.BreakpointOverrides(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => BreakpointOverridesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BreakpointOverrides).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = BreakpointOverridesSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.BreakpointOverrides>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
#pragma warning restore SYSLIB1223
    }
}
#pragma warning restore CS8765 // Nullability of type of parameter doesn't match overridden member (possibly because of nullability attributes).
#pragma warning restore CA1861 // Avoid constant arrays as arguments
#nullable restore
