/*
 * Supplies System.Text.Json metadata for four model types on ProjectJsonContext: QuestionBank,
 * PropOverrides, QuestionDifficulty and QuestionSpec. Each public typed property asks Options for
 * its type's metadata once and caches the result in a backing field. Each Create_ method builds
 * that metadata, unless a helper already yields type info for a converter supplied at runtime.
 * QuestionBank is read and written through a per-property metadata array, and QuestionSpec
 * registers a dedicated serialize handler. PropOverrides has a hand-written writer that omits
 * every null member, and QuestionDifficulty is stored as an enum string.
 */
#pragma warning disable
namespace NortaRo.Core.IO {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    public sealed partial class ProjectJsonContext: global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver {
        /// <summary>
        /// Read-side entry point for QuestionBank metadata. The first read resolves through
        /// Options.GetTypeInfo and stores the result in _QuestionBank. Later reads return the
        /// cached instance without asking the options again.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionBank> QuestionBank {
            get => _QuestionBank ?? (_QuestionBank = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionBank>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuestionBank)));
        }
        /// <summary>
        /// Builds the QuestionBank object metadata from the options passed in. It does not read the
        /// cached property above.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionBank> Create_QuestionBank(global::System.Text.Json.JsonSerializerOptions options) {
            // When the helper produces type info, that info is used unchanged and none of the
            // object metadata below is built. Only OriginatingResolver is still stamped on it.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuestionBank>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionBank> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuestionBank> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuestionBank>
                {
                    // Deserialization starts from an empty QuestionBank made by the parameterless
                    // constructor. Each JSON property found is then applied through its setter in
                    // QuestionBankPropInit, so members absent from the JSON keep whatever the
                    // constructor set.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.QuestionBank(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => QuestionBankPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuestionBank).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.QuestionBank>(options, objectInfo);
                // Null leaves number handling to the JsonSerializerOptions instead of overriding
                // it for this type.
                jsonTypeInfo.NumberHandling = null;
            }
            // Runs on both branches, so even converter-backed info is marked as coming from this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] QuestionBankPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Five entries: Name, Questions and Slides are declared on QuestionBank, and Id and
            // ExtensionData are declared on ModelObject. Array position does not set output order;
            // the Order values do.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuestionBank),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuestionBank)obj).Name,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuestionBank)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuestionBank).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Both flags mark Name as non-nullable. When the options enforce nullable annotations,
            // a null Name is rejected on read and on write. Otherwise a null passes through
            // unchanged.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // Questions is bound as a whole collection. On read, the setter assigns the collection
            // the serializer produced for the JSON array rather than adding into the existing
            // instance.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.QuizQuestionObject>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuestionBank),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuestionBank)obj).Questions,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuestionBank)obj).Questions = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Questions",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuestionBank).GetProperty("Questions", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.QuizQuestionObject>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.QuizQuestionObject>>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            // Slides follows the same pattern as Questions: a non-nullable ObservableCollection
            // that is replaced through its setter.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.Slide>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuestionBank),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuestionBank)obj).Slides,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuestionBank)obj).Slides = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Slides",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuestionBank).GetProperty("Slides", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.Slide>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.Slide>>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            // Id is declared on ModelObject. Its getter and setter cast to ModelObject, so they
            // work only because the QuestionBank instance passed in is also a ModelObject.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            // Properties are written in ascending Order, and entries without an Order set it to 0.
            // With Id at -100 and Name, Questions and Slides at 0, Id is always the first property
            // written for a QuestionBank.
            properties[3].Order = -100;
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            // The dictionary value type is JsonElement, so any unknown property value, whether
            // object, array or scalar, can be held without a matching model type.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // No nullability flags are set here, so the null checks applied to the other four
            // properties do not apply to the extension dictionary.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>(options, info4);
            return properties;
        }
        /// <summary>
        /// Writer used for PropOverrides values. Each member is emitted only when it is non-null,
        /// so an override object with a single member set produces a JSON object with just that one
        /// property.
        /// </summary>
        private void PropOverridesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.PropOverrides value)
        {
            // A null PropOverrides becomes a JSON null literal, and no object braces are written.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            
            // Reading into a local first means each property getter is called exactly once per
            // serialization.
            double? __value_X = value.X;
            if (__value_X != null)
            {
                writer.WritePropertyName(PropName_x);
                // Numbers are handed to the context's NullableDouble metadata instead of a direct
                // writer call. Any converter or number-handling setting registered for double? in
                // the options therefore applies to every numeric override.
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_X, NullableDouble);
            }
            
            // Y follows the same pattern as X: it is skipped when null and otherwise written
            // through NullableDouble.
            double? __value_Y = value.Y;
            if (__value_Y != null)
            {
                writer.WritePropertyName(PropName_y);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Y, NullableDouble);
            }
            
            // Width and Height only appear when set. An unset size stays absent from the JSON and
            // is never written as 0.
            double? __value_Width = value.Width;
            if (__value_Width != null)
            {
                writer.WritePropertyName(PropName_width);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Width, NullableDouble);
            }
            
            double? __value_Height = value.Height;
            if (__value_Height != null)
            {
                writer.WritePropertyName(PropName_height);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Height, NullableDouble);
            }
            
            double? __value_Rotation = value.Rotation;
            if (__value_Rotation != null)
            {
                writer.WritePropertyName(PropName_rotation);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Rotation, NullableDouble);
            }
            
            double? __value_Opacity = value.Opacity;
            if (__value_Opacity != null)
            {
                writer.WritePropertyName(PropName_opacity);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Opacity, NullableDouble);
            }
            
            // Strings bypass the serializer and go straight to WriteString. Escaping is therefore
            // done by the writer's encoder settings rather than by a string converter.
            string? __value_Fill = value.Fill;
            if (__value_Fill != null)
            {
                writer.WriteString(PropName_fill, __value_Fill);
            }
            
            // Stroke uses the same direct string path as Fill.
            string? __value_Stroke = value.Stroke;
            if (__value_Stroke != null)
            {
                writer.WriteString(PropName_stroke, __value_Stroke);
            }
            
            double? __value_StrokeWidth = value.StrokeWidth;
            if (__value_StrokeWidth != null)
            {
                writer.WritePropertyName(PropName_strokeWidth);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_StrokeWidth, NullableDouble);
            }
            
            double? __value_CornerRadius = value.CornerRadius;
            if (__value_CornerRadius != null)
            {
                writer.WritePropertyName(PropName_cornerRadius);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_CornerRadius, NullableDouble);
            }
            
            double? __value_FontScale = value.FontScale;
            if (__value_FontScale != null)
            {
                writer.WritePropertyName(PropName_fontScale);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_FontScale, NullableDouble);
            }
            
            // A Hidden value of false is still written, because only null is skipped. That keeps
            // an explicit false distinct from an unset value.
            bool? __value_Hidden = value.Hidden;
            if (__value_Hidden != null)
            {
                writer.WritePropertyName(PropName_hidden);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Hidden, NullableBoolean);
            }
            
            // Enum members are serialized through their own nullable type metadata. Whether they
            // appear as names or numbers depends on how that metadata is configured.
            global::NortaRo.Core.Model.SizeMode? __value_WidthMode = value.WidthMode;
            if (__value_WidthMode != null)
            {
                writer.WritePropertyName(PropName_widthMode);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_WidthMode, NullableSizeMode);
            }
            
            // HeightMode is paired with WidthMode and written through the same NullableSizeMode
            // metadata.
            global::NortaRo.Core.Model.SizeMode? __value_HeightMode = value.HeightMode;
            if (__value_HeightMode != null)
            {
                writer.WritePropertyName(PropName_heightMode);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_HeightMode, NullableSizeMode);
            }
            
            // The minimum and maximum limits are written independently. This writer does not check
            // that a minimum is at most its maximum.
            double? __value_MinWidth = value.MinWidth;
            if (__value_MinWidth != null)
            {
                writer.WritePropertyName(PropName_minWidth);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_MinWidth, NullableDouble);
            }
            
            double? __value_MaxWidth = value.MaxWidth;
            if (__value_MaxWidth != null)
            {
                writer.WritePropertyName(PropName_maxWidth);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_MaxWidth, NullableDouble);
            }
            
            double? __value_MinHeight = value.MinHeight;
            if (__value_MinHeight != null)
            {
                writer.WritePropertyName(PropName_minHeight);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_MinHeight, NullableDouble);
            }
            
            double? __value_MaxHeight = value.MaxHeight;
            if (__value_MaxHeight != null)
            {
                writer.WritePropertyName(PropName_maxHeight);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_MaxHeight, NullableDouble);
            }
            
            double? __value_Grow = value.Grow;
            if (__value_Grow != null)
            {
                writer.WritePropertyName(PropName_grow);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Grow, NullableDouble);
            }
            
            double? __value_AspectRatio = value.AspectRatio;
            if (__value_AspectRatio != null)
            {
                writer.WritePropertyName(PropName_aspectRatio);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_AspectRatio, NullableDouble);
            }
            
            // Margin is written as a nested value through NullableInsets, so its inner shape is
            // defined by that metadata rather than here.
            global::NortaRo.Core.Model.Insets? __value_Margin = value.Margin;
            if (__value_Margin != null)
            {
                writer.WritePropertyName(PropName_margin);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Margin, NullableInsets);
            }
            
            global::NortaRo.Core.Model.AlignSelf? __value_AlignSelf = value.AlignSelf;
            if (__value_AlignSelf != null)
            {
                writer.WritePropertyName(PropName_alignSelf);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_AlignSelf, NullableAlignSelf);
            }
            
            // This Order is a PropOverrides data member. It has no link to the
            // JsonPropertyInfo.Order used above for Id.
            int? __value_Order = value.Order;
            if (__value_Order != null)
            {
                writer.WritePropertyName(PropName_order);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Order, NullableInt32);
            }
            
            double? __value_FontMin = value.FontMin;
            if (__value_FontMin != null)
            {
                writer.WritePropertyName(PropName_fontMin);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_FontMin, NullableDouble);
            }
            
            double? __value_FontMax = value.FontMax;
            if (__value_FontMax != null)
            {
                writer.WritePropertyName(PropName_fontMax);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_FontMax, NullableDouble);
            }
            
            global::NortaRo.Core.Model.MediaFit? __value_Fit = value.Fit;
            if (__value_Fit != null)
            {
                writer.WritePropertyName(PropName_fit);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Fit, NullableMediaFit);
            }
            
            double? __value_FocusX = value.FocusX;
            if (__value_FocusX != null)
            {
                writer.WritePropertyName(PropName_focusX);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_FocusX, NullableDouble);
            }
            
            double? __value_FocusY = value.FocusY;
            if (__value_FocusY != null)
            {
                writer.WritePropertyName(PropName_focusY);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_FocusY, NullableDouble);
            }
            
            // AnswerColumns is an int? and is written through NullableInt32, with zero and
            // negative values passed through unchanged.
            int? __value_AnswerColumns = value.AnswerColumns;
            if (__value_AnswerColumns != null)
            {
                writer.WritePropertyName(PropName_answerColumns);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_AnswerColumns, NullableInt32);
            }
            
            global::NortaRo.Core.Model.ParagraphAlign? __value_ParagraphAlign = value.ParagraphAlign;
            if (__value_ParagraphAlign != null)
            {
                writer.WritePropertyName(PropName_paragraphAlign);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_ParagraphAlign, NullableParagraphAlign);
            }
            
            // Priority is an int? written through NullableInt32 and is omitted only when null.
            int? __value_Priority = value.Priority;
            if (__value_Priority != null)
            {
                writer.WritePropertyName(PropName_priority);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Priority, NullableInt32);
            }
            
            // The container-layout group runs from Mode to AlignItems: Mode, Direction, WrapMode,
            // Gap, Padding, Justify and AlignItems. It is written only for members that are set,
            // just like the element-level group above it.
            global::NortaRo.Core.Model.ContainerMode? __value_Mode = value.Mode;
            if (__value_Mode != null)
            {
                writer.WritePropertyName(PropName_mode);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Mode, NullableContainerMode);
            }
            
            global::NortaRo.Core.Model.LayoutDirection? __value_Direction = value.Direction;
            if (__value_Direction != null)
            {
                writer.WritePropertyName(PropName_direction);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Direction, NullableLayoutDirection);
            }
            
            global::NortaRo.Core.Model.WrapMode? __value_WrapMode = value.WrapMode;
            if (__value_WrapMode != null)
            {
                writer.WritePropertyName(PropName_wrapMode);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_WrapMode, NullableWrapMode);
            }
            
            double? __value_Gap = value.Gap;
            if (__value_Gap != null)
            {
                writer.WritePropertyName(PropName_gap);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Gap, NullableDouble);
            }
            
            // Padding reuses the same NullableInsets metadata as Margin.
            global::NortaRo.Core.Model.Insets? __value_Padding = value.Padding;
            if (__value_Padding != null)
            {
                writer.WritePropertyName(PropName_padding);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Padding, NullableInsets);
            }
            
            global::NortaRo.Core.Model.JustifyContent? __value_Justify = value.Justify;
            if (__value_Justify != null)
            {
                writer.WritePropertyName(PropName_justify);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Justify, NullableJustifyContent);
            }
            
            global::NortaRo.Core.Model.AlignItems? __value_AlignItems = value.AlignItems;
            if (__value_AlignItems != null)
            {
                writer.WritePropertyName(PropName_alignItems);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_AlignItems, NullableAlignItems);
            }
            
            // Members always appear in the fixed order of the checks above, whatever order they
            // were assigned in.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Cached typed metadata for the QuestionDifficulty enum, resolved through Options on first
        /// access just like QuestionBank.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionDifficulty> QuestionDifficulty {
            get => _QuestionDifficulty ?? (_QuestionDifficulty = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionDifficulty>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuestionDifficulty)));
        }
        /// <summary>
        /// Builds value metadata for the enum. An enum is written as a single value, so no property
        /// array is built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionDifficulty> Create_QuestionDifficulty(global::System.Text.Json.JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuestionDifficulty>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionDifficulty> jsonTypeInfo))
            {
                // The JsonStringEnumConverter makes the enum appear as a member-name string on
                // write. On read it accepts names, and by default also integers. ExpandConverter
                // adapts that converter to the type and the options before use.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::NortaRo.Core.Model.QuestionDifficulty), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.QuestionDifficulty>(), options, true);
                // CreateValueInfo ties the chosen converter to the type, so every read and write
                // of QuestionDifficulty passes through it.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.QuestionDifficulty>(
                    options, converter);
            }
            // Marked as originating from this context, as in the other Create_ methods.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached typed metadata for QuestionSpec, resolved and stored in _QuestionSpec on first
        /// access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionSpec> QuestionSpec {
            get => _QuestionSpec ?? (_QuestionSpec = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionSpec>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuestionSpec)));
        }
        /// <summary>
        /// Follows the QuestionBank pattern: a runtime converter takes precedence, and otherwise
        /// object metadata is built around a parameterless constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionSpec> Create_QuestionSpec(global::System.Text.Json.JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuestionSpec>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionSpec> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuestionSpec> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuestionSpec>
                {
                    // Reading starts from a new QuestionSpec and fills it through the setters
                    // described by QuestionSpecPropInit.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.QuestionSpec(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => QuestionSpecPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuestionSpec).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = QuestionSpecSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.QuestionSpec>(options, objectInfo);
                // No type-level number handling, so the options' setting applies to QuestionSpec.
                jsonTypeInfo.NumberHandling = null;
            }
            // Stamped on both branches, so the returned info always reports this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore
