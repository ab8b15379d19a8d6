namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes a <see cref="global::NortaRo.Core.Model.Insets"/> value as a JSON object.
        /// </summary>
        /// <param name="writer">The <see cref="global::System.Text.Json.Utf8JsonWriter"/> to write to.</param>
        /// <param name="value">The value to serialize</param>
        private void InsetsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.Insets value)
        {
            writer.WriteStartObject();
            writer.WriteNumber(PropName_left, ((global::NortaRo.Core.Model.Insets)value).Left);
            writer.WriteNumber(PropName_top, ((global::NortaRo.Core.Model.Insets)value).Top);
            writer.WriteNumber(PropName_right, ((global::NortaRo.Core.Model.Insets)value).Right);
            writer.WriteNumber(PropName_bottom, ((global::NortaRo.Core.Model.Insets)value).Bottom);
            writer.WriteNumber(PropName_horizontal, ((global::NortaRo.Core.Model.Insets)value).Horizontal);
            writer.WriteNumber(PropName_vertical, ((global::NortaRo.Core.Model.Insets)value).Vertical);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] InsetsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Left,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Left",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Left", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Top,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Top",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Top", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Right,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Right",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Right", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Bottom,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Bottom",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Bottom", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Horizontal,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Horizontal",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Horizontal", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.Insets),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.Insets)obj).Vertical,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Vertical",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetProperty("Vertical", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            return properties;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] InsetsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Left",
                ParameterType = typeof(double),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Top",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Right",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Bottom",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Writes a <see cref="global::NortaRo.Core.Model.InteractionSubmittedEvent"/> as a JSON object.
        /// </summary>
        /// <param name="writer">The <see cref="global::System.Text.Json.Utf8JsonWriter"/> to write to.</param>
        /// <param name="value">The value to serialize</param>
        private void InteractionSubmittedEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.InteractionSubmittedEvent value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            string? __value_objectId = value.ObjectId;
            if (__value_objectId != null)
            {
                writer.WriteString(PropName_objectId, __value_objectId);
            }
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] InteractionSubmittedEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.InteractionSubmittedEvent),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.InteractionSubmittedEvent)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.InteractionSubmittedEvent)obj).ObjectId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.InteractionSubmittedEvent).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            return properties;
        }

        /// <summary>
        /// The JsonTypeInfo for global::NortaRo.Core.Model.ImageRecolor.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ImageRecolor> ImageRecolor
        {
            get => _ImageRecolor ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ImageRecolor>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ImageRecolor));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ImageRecolor> Create_ImageRecolor(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.ImageRecolor>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ImageRecolor> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.ImageRecolor), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.ImageRecolor>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.ImageRecolor>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The JsonTypeInfo for global::NortaRo.Core.Model.Insets.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets> Insets
        {
            get => _Insets ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.Insets));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets> Create_Insets(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.Insets>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.Insets>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::NortaRo.Core.Model.Insets { Left = (double)args[0], Top = (double)args[1], Right = (double)args[2], Bottom = (double)args[3] },
                    PropertyMetadataInitializer = _ => InsetsPropInit(options),
                    ConstructorParameterMetadataInitializer = InsetsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.Insets).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = InsetsSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.Insets>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The JsonTypeInfo for global::System.Nullable&lt;NortaRo.Core.Model.Insets&gt;.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets?> NullableInsets
        {
            get => _NullableInsets ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets?>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.Insets?));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets?> Create_NullableInsets(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.Insets?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Insets?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::NortaRo.Core.Model.Insets>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.Insets?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The JsonTypeInfo for global::NortaRo.Core.Model.InteractionSubmittedEvent.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.InteractionSubmittedEvent> InteractionSubmittedEvent
        {
            get => _InteractionSubmittedEvent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.InteractionSubmittedEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.InteractionSubmittedEvent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.InteractionSubmittedEvent> Create_InteractionSubmittedEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.InteractionSubmittedEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.InteractionSubmittedEvent> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.InteractionSubmittedEvent>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.InteractionSubmittedEvent(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => InteractionSubmittedEventPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.InteractionSubmittedEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = InteractionSubmittedEventSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.InteractionSubmittedEvent>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The JsonTypeInfo for global::NortaRo.Core.Model.IntersectEvent.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.IntersectEvent> IntersectEvent
        {
            get => _IntersectEvent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.IntersectEvent>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.IntersectEvent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.IntersectEvent> Create_IntersectEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.IntersectEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.IntersectEvent> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.IntersectEvent>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.IntersectEvent(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => IntersectEventPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.IntersectEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = IntersectEventSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.IntersectEvent>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
