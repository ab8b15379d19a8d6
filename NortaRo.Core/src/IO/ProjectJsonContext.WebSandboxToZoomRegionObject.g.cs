#pragma warning disable

namespace NortaRo.Core.IO
{
    using global::NortaRo.Core.Model;
    using global::NortaRo.Core.Theming;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSandbox> WebSandbox
        {
            get => _WebSandbox ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSandbox>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.WebSandbox));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSandbox> Create_WebSandbox(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.WebSandbox>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSandbox> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.WebSandbox), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.WebSandbox>(), options, useDefaultCharacterEscaping: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.WebSandbox>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSourceKind> WebSourceKind
        {
            get => _WebSourceKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSourceKind>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.WebSourceKind));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSourceKind> Create_WebSourceKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.WebSourceKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WebSourceKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.WebSourceKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.WebSourceKind>(), options, useDefaultCharacterEscaping: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.WebSourceKind>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode> WrapMode
        {
            get => _WrapMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.WrapMode));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode> Create_WrapMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.WrapMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.WrapMode), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.WrapMode>(), options, useDefaultCharacterEscaping: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.WrapMode>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode?> NullableWrapMode
        {
            get => _NullableWrapMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode?>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.WrapMode?));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode?> Create_NullableWrapMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.WrapMode?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.WrapMode?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::NortaRo.Core.Model.WrapMode>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.WrapMode?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiStatementAction> XapiStatementAction
        {
            get => _XapiStatementAction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiStatementAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.XapiStatementAction));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiStatementAction> Create_XapiStatementAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.XapiStatementAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiStatementAction> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.XapiStatementAction> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.XapiStatementAction>
                {
                    ObjectCreator = static () => new global::NortaRo.Core.Model.XapiStatementAction(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => XapiStatementActionPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = XapiStatementActionSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.XapiStatementAction>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] XapiStatementActionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Verb,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Verb = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Verb",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Verb", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).VerbDisplay,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).VerbDisplay = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "VerbDisplay",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("VerbDisplay", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).ActivityId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).ActivityId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActivityId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("ActivityId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).ActivityName,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).ActivityName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActivityName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("ActivityName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Score,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Score = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Score",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Score", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.XapiSuccess>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Success,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Success = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Success",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Success", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::NortaRo.Core.Model.XapiSuccess), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Completion,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Completion = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Completion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Completion", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.Boolean), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Response,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Response = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Response",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Response", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.XapiStatementAction),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Extensions,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.XapiStatementAction)obj).Extensions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Extensions",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.XapiStatementAction).GetProperty("Extensions", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.String), global::System.Type.EmptyTypes, modifiers: null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;
            return properties;
        }

        private void XapiStatementActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.XapiStatementAction? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            global::System.String? __verb = value.Verb;
            if (__verb != null)
            {
                writer.WriteString(PropName_verb, __verb);
            }
            global::System.String? __verbDisplay = value.VerbDisplay;
            if (__verbDisplay != null)
            {
                writer.WriteString(PropName_verbDisplay, __verbDisplay);
            }
            global::System.String? __activityId = value.ActivityId;
            if (__activityId != null)
            {
                writer.WriteString(PropName_activityId, __activityId);
            }
            global::System.String? __activityName = value.ActivityName;
            if (__activityName != null)
            {
                writer.WriteString(PropName_activityName, __activityName);
            }
            global::System.String? __score = value.Score;
            if (__score != null)
            {
                writer.WriteString(PropName_score, __score);
            }
            writer.WritePropertyName(PropName_success);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Success, XapiSuccess);
            writer.WriteBoolean(PropName_completion, value.Completion);
            global::System.String? __response = value.Response;
            if (__response != null)
            {
                writer.WriteString(PropName_response, __response);
            }
            global::System.String? __extensions = value.Extensions;
            if (__extensions != null)
            {
                writer.WriteString(PropName_extensions, __extensions);
            }
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiSuccess> XapiSuccess
        {
            get => _XapiSuccess ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiSuccess>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.XapiSuccess));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiSuccess> Create_XapiSuccess(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!global::System.Text.Json.Serialization.JsonSerializerContext.TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.XapiSuccess>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.XapiSuccess> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.XapiSuccess), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.XapiSuccess>(), options, useDefaultCharacterEscaping: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.XapiSuccess>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ZoomRegionObject> ZoomRegionObject
        {
            get => _ZoomRegionObject ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.ZoomRegionObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.ZoomRegionObject));
        }
    }
}
#pragma warning restore
