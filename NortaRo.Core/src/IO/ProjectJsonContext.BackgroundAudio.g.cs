#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Constant variable is assigned but never used
#nullable enable annotations
namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioAction> BackgroundAudioAction
        {
            get => _BackgroundAudioAction ?? (_BackgroundAudioAction = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BackgroundAudioAction)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioAction> Create_BackgroundAudioAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BackgroundAudioAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioAction> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BackgroundAudioAction> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BackgroundAudioAction>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.BackgroundAudioAction(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => BackgroundAudioActionPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioAction).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = BackgroundAudioActionSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.BackgroundAudioAction>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BackgroundAudioActionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.BackgroundAudioOperation>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Operation,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Operation = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Operation",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioAction).GetProperty("Operation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.BackgroundAudioOperation), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.BackgroundAudioOperation>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Track,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Track = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Track",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioAction).GetProperty("Track", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Volume,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioAction)obj).Volume = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Volume",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioAction).GetProperty("Volume", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            return properties;
        }
        private void BackgroundAudioActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.BackgroundAudioAction? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_operation);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Operation, BackgroundAudioOperation);
            writer.WriteNumber(PropName_track, value.Track);
            writer.WriteNumber(PropName_volume, value.Volume);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioOperation> BackgroundAudioOperation
        {
            get => _BackgroundAudioOperation ?? (_BackgroundAudioOperation = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioOperation>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BackgroundAudioOperation)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioOperation> Create_BackgroundAudioOperation(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BackgroundAudioOperation>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioOperation> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(
                    typeof(global::NortaRo.Core.Model.BackgroundAudioOperation),
                    new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.BackgroundAudioOperation>(),
                    options,
                    isNonNullableValueTypeConverter: true);

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.BackgroundAudioOperation>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioSettings> BackgroundAudioSettings
        {
            get => _BackgroundAudioSettings ?? (_BackgroundAudioSettings = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioSettings>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.BackgroundAudioSettings)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioSettings> Create_BackgroundAudioSettings(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.BackgroundAudioSettings>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.BackgroundAudioSettings> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BackgroundAudioSettings> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.BackgroundAudioSettings>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.BackgroundAudioSettings(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => BackgroundAudioSettingsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = BackgroundAudioSettingsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.BackgroundAudioSettings>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BackgroundAudioSettingsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Tracks!,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Tracks = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tracks",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("Tracks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<string>>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Volume,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Volume = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Volume",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("Volume", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Loop,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).Loop = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Loop",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("Loop", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).FadeSeconds,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).FadeSeconds = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FadeSeconds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("FadeSeconds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).DuckUnderMedia,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).DuckUnderMedia = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DuckUnderMedia",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("DuckUnderMedia", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).DuckLevel,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).DuckLevel = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DuckLevel",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("DuckLevel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).ShowToggle,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.BackgroundAudioSettings)obj).ShowToggle = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowToggle",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("ShowToggle", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.BackgroundAudioSettings),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsEnabled",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.BackgroundAudioSettings).GetProperty("IsEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);

            return properties;
        }
        private void BackgroundAudioSettingsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.BackgroundAudioSettings? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            global::System.Collections.Generic.IReadOnlyList<string>? tracksValue = value.Tracks;
            if (tracksValue != null)
            {
                writer.WritePropertyName(PropName_tracks);
                IReadOnlyListStringSerializeHandler(writer, tracksValue);
            }
            writer.WriteNumber(PropName_volume, value.Volume);
            writer.WriteBoolean(PropName_loop, value.Loop);
            writer.WriteNumber(PropName_fadeSeconds, value.FadeSeconds);
            writer.WriteBoolean(PropName_duckUnderMedia, value.DuckUnderMedia);
            writer.WriteNumber(PropName_duckLevel, value.DuckLevel);
            writer.WriteBoolean(PropName_showToggle, value.ShowToggle);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Breakpoint> Breakpoint
        {
            get => _Breakpoint ?? (_Breakpoint = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.Breakpoint>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.Breakpoint)));
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
