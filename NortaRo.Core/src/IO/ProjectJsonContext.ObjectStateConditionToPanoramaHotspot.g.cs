#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS8518 // An expression of type 'object' can never match the provided pattern.

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ObjectStateConditionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ObjectStateCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).ObjectId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ObjectStateCondition).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ObjectStateCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).StateName,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).StateName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StateName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ObjectStateCondition).GetProperty("StateName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            });
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ObjectStateCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).Negate,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ObjectStateCondition)obj).Negate = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Negate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ObjectStateCondition).GetProperty("Negate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            });

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ConditionLogic>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.TriggerCondition)obj).Logic,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).Logic = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Logic",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("Logic", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ConditionLogic), global::System.Array.Empty<global::System.Type>(), null),
            });

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.TriggerCondition)obj).OpenGroups,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).OpenGroups = value!,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OpenGroups",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("OpenGroups", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            });

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.TriggerCondition),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.TriggerCondition)obj).CloseGroups,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.TriggerCondition)obj).CloseGroups = value!,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CloseGroups",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.TriggerCondition).GetProperty("CloseGroups", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            });

            return properties;
        }

        private void ObjectStateConditionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.ObjectStateCondition? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                var value_objectId = value.ObjectId;
                if (value_objectId != null)
                {
                    writer.WriteString(PropName_objectId, value_objectId);
                }
            }

            {
                var value_stateName = value.StateName;
                if (value_stateName != null)
                {
                    writer.WriteString(PropName_stateName, value_stateName);
                }
            }

            {
                global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> info = Boolean;
                writer.WriteBoolean(PropName_negate, value.Negate);
            }

            {
                var value_logic = value.Logic;
                writer.WritePropertyName(PropName_logic);
                global::System.Text.Json.JsonSerializer.Serialize(writer, value_logic, ConditionLogic);
            }

            {
                var value_openGroups = value.OpenGroups;
                if (!global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(default, value_openGroups))
                {
                    global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> info = Int32;
                    writer.WriteNumber(PropName_openGroups, value_openGroups);
                }
            }

            {
                var value_closeGroups = value.CloseGroups;
                if (!global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(default, value_closeGroups))
                {
                    global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> info = Int32;
                    writer.WriteNumber(PropName_closeGroups, value_closeGroups);
                }
            }

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OnSlideKind> OnSlideKind
        {
            get => _OnSlideKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OnSlideKind>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.OnSlideKind));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OnSlideKind> Create_OnSlideKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.OnSlideKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OnSlideKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.OnSlideKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.OnSlideKind>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.OnSlideKind>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OptionOverride> OptionOverride
        {
            get => _OptionOverride ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OptionOverride>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.OptionOverride));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OptionOverride> Create_OptionOverride(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.OptionOverride>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OptionOverride> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.OptionOverride), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.OptionOverride>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.OptionOverride>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OrientationChangedEvent> OrientationChangedEvent
        {
            get => _OrientationChangedEvent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OrientationChangedEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.OrientationChangedEvent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OrientationChangedEvent> Create_OrientationChangedEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.OrientationChangedEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OrientationChangedEvent>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.OrientationChangedEvent>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.OrientationChangedEvent(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => OrientationChangedEventPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.OrientationChangedEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = OrientationChangedEventSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OrientationChangedEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ScreenOrientation?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.OrientationChangedEvent),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.OrientationChangedEvent)obj).Orientation,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.OrientationChangedEvent)obj).Orientation = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Orientation",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.OrientationChangedEvent).GetProperty("Orientation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ScreenOrientation?), global::System.Array.Empty<global::System.Type>(), null),
            });

            return properties;
        }

        private void OrientationChangedEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.OrientationChangedEvent? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                var value_orientation = value.Orientation;
                if (value_orientation != null)
                {
                    writer.WritePropertyName(PropName_orientation);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, value_orientation, NullableScreenOrientation);
                }
            }

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OutcomeMode> OutcomeMode
        {
            get => _OutcomeMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OutcomeMode>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.OutcomeMode));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OutcomeMode> Create_OutcomeMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.OutcomeMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.OutcomeMode> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.OutcomeMode), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.OutcomeMode>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.OutcomeMode>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelOperation> PanelOperation
        {
            get => _PanelOperation ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelOperation>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PanelOperation));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelOperation> Create_PanelOperation(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PanelOperation>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelOperation> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.PanelOperation), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.PanelOperation>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.PanelOperation>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelPlacement> PanelPlacement
        {
            get => _PanelPlacement ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelPlacement>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PanelPlacement));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelPlacement> Create_PanelPlacement(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PanelPlacement>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanelPlacement> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.PanelPlacement), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.PanelPlacement>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.PanelPlacement>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanoramaHotspot> PanoramaHotspot
        {
            get => _PanoramaHotspot ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanoramaHotspot>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.PanoramaHotspot));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanoramaHotspot> Create_PanoramaHotspot(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.PanoramaHotspot>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.PanoramaHotspot>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.PanoramaHotspot>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.PanoramaHotspot(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PanoramaHotspotPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.PanoramaHotspot).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS8518
