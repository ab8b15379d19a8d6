/*
 * Part of a System.Text.Json serializer context that writes and describes quiz question data for
 * project files. QuestionSpecSerializeHandler writes a QuestionSpec straight to a Utf8JsonWriter
 * in a fixed property order. It hands collections to per-collection handlers and passes other
 * values to JsonSerializer together with this context's metadata members. The typed metadata
 * properties fetch their JsonTypeInfo from Options on first use and cache it. Each Create_ method
 * lets a converter registered on the options take over, and otherwise builds the metadata itself.
 * The two enums become JSON strings, and QuizChoice is described property by property so the
 * serializer can construct it, read it and fill it.
 */
#pragma warning disable CS0162, CS8632
#pragma warning disable CA1501, CA1502, CA1506
#nullable disable annotations

namespace NortaRo.Core.IO
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    // These options apply to every type handled through this context. A property named
    // ShuffleItems is written as "shuffleItems", null reference values are left out when writing,
    // enums become strings and output is indented. On reading, comments are skipped, trailing
    // commas are accepted, and "NaN" or "Infinity" strings are allowed for floating-point numbers.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Project))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideObject))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Slide))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Layer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Scene))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Trigger))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.PropOverrides))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Theming.CourseTheme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideMaster))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.SlideLayout))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.Theme))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NortaRo.Core.Model.QuestionBank))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "9.0.12.47515")]
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        // Writes one QuestionSpec as a JSON object with a fixed property order. Reference-typed
        // members are checked for null and left out when null, which matches the WhenWritingNull
        // setting. Booleans, numbers and the values passed to JsonSerializer are always written,
        // so false and 0 still appear in the output. Names come from the PropName_ members, which
        // are shared with the rest of the context.
        private void QuestionSpecSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::NortaRo.Core.Model.QuestionSpec? value)
        {
            // A null spec becomes the JSON literal null, not an empty object, so a reader can tell
            // the two cases apart.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every path after this point must reach the matching WriteEndObject, or the writer is
            // left inside an unfinished object.
            writer.WriteStartObject();
            {
                // The getter is read once into a local, so the null check and the write both see
                // the same instance.
                var __value_Pairs = value.Pairs;
                if (__value_Pairs != null)
                {
                    writer.WritePropertyName(PropName_pairs);
                    // The property name is written first because the collection handler writes
                    // only the array value.
                    ObservableCollectionMatchPairSerializeHandler(writer, __value_Pairs);
                }
            }

            {
                var __value_Distractors = value.Distractors;
                if (__value_Distractors != null)
                {
                    writer.WritePropertyName(PropName_distractors);
                    // Distractors, Items and Scale all share the QuizChoice collection handler, so
                    // each one produces the same array shape.
                    ObservableCollectionQuizChoiceSerializeHandler(writer, __value_Distractors);
                }
            }

            {
                var __value_Items = value.Items;
                if (__value_Items != null)
                {
                    writer.WritePropertyName(PropName_items);
                    ObservableCollectionQuizChoiceSerializeHandler(writer, __value_Items);
                }
            }

            {
                var __value_Scale = value.Scale;
                if (__value_Scale != null)
                {
                    writer.WritePropertyName(PropName_scale);
                    ObservableCollectionQuizChoiceSerializeHandler(writer, __value_Scale);
                }
            }

            // ShuffleItems has no null check and is written even when false.
            writer.WriteBoolean(PropName_shuffleItems, value.ShuffleItems);
            writer.WritePropertyName(PropName_comparison);
            // Comparison is written through the serializer with this context's NumericComparison
            // metadata, so that metadata's converter decides the JSON form. Serialize writes only
            // a value, which is why the name is written just before it.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Comparison, NumericComparison);
            // NumberValue, NumberMax and NumberTolerance are written on every call, including when
            // they are zero.
            writer.WriteNumber(PropName_numberValue, value.NumberValue);
            writer.WriteNumber(PropName_numberMax, value.NumberMax);
            writer.WriteNumber(PropName_numberTolerance, value.NumberTolerance);
            {
                var __value_ExtraConditions = value.ExtraConditions;
                if (__value_ExtraConditions != null)
                {
                    writer.WritePropertyName(PropName_extraConditions);
                    // ExtraConditions is written only when the collection exists. An empty
                    // collection is still written, as an empty array.
                    ObservableCollectionNumericConditionSerializeHandler(writer, __value_ExtraConditions);
                }
            }

            writer.WritePropertyName(PropName_numericMatch);
            // NumericMatch is written the same way as Comparison, through the serializer with the
            // metadata member NumericMatch.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.NumericMatch, NumericMatch);
            {
                var __value_ImageAssetId = value.ImageAssetId;
                if (__value_ImageAssetId != null)
                {
                    // Only null is left out here. An empty ImageAssetId string is still written as
                    // "".
                    writer.WriteString(PropName_imageAssetId, __value_ImageAssetId);
                }
            }

            {
                var __value_Regions = value.Regions;
                if (__value_Regions != null)
                {
                    writer.WritePropertyName(PropName_regions);
                    // Regions is written only when non-null, through the HotspotRegion collection
                    // handler.
                    ObservableCollectionHotspotRegionSerializeHandler(writer, __value_Regions);
                }
            }

            // OverSlide and SubmitOnClick are written on every call, whatever their value.
            writer.WriteBoolean(PropName_overSlide, value.OverSlide);
            writer.WriteBoolean(PropName_submitOnClick, value.SubmitOnClick);
            {
                var __value_Markers = value.Markers;
                if (__value_Markers != null)
                {
                    writer.WritePropertyName(PropName_markers);
                    // Markers is written only when non-null, through the GraphicMarker collection
                    // handler.
                    ObservableCollectionGraphicMarkerSerializeHandler(writer, __value_Markers);
                }
            }

            {
                var __value_Template = value.Template;
                if (__value_Template != null)
                {
                    // Template follows the same rule as ImageAssetId: left out when null, written
                    // even when empty.
                    writer.WriteString(PropName_template, __value_Template);
                }
            }

            // CaseSensitive is always present in the output.
            writer.WriteBoolean(PropName_caseSensitive, value.CaseSensitive);
            {
                var __value_DragItems = value.DragItems;
                if (__value_DragItems != null)
                {
                    writer.WritePropertyName(PropName_dragItems);
                    // DragItems and DropTargets each go through their own collection handler, and
                    // each is left out independently when null.
                    ObservableCollectionDragItemSerializeHandler(writer, __value_DragItems);
                }
            }

            {
                var __value_DropTargets = value.DropTargets;
                if (__value_DropTargets != null)
                {
                    writer.WritePropertyName(PropName_dropTargets);
                    ObservableCollectionDropTargetSerializeHandler(writer, __value_DropTargets);
                }
            }

            writer.WriteBoolean(PropName_snapToTarget, value.SnapToTarget);
            writer.WriteBoolean(PropName_stackItems, value.StackItems);
            writer.WritePropertyName(PropName_tiling);
            // Tiling is written through the serializer with the DropTiling metadata, after its
            // property name.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Tiling, DropTiling);
            // The drag-and-drop booleans that follow are written unconditionally, in this order.
            writer.WriteBoolean(PropName_revealOneAtATime, value.RevealOneAtATime);
            writer.WriteBoolean(PropName_returnIfOutside, value.ReturnIfOutside);
            writer.WriteBoolean(PropName_markOnDrop, value.MarkOnDrop);
            writer.WriteBoolean(PropName_returnIfIncorrect, value.ReturnIfIncorrect);
            // The size values are always written, so a zero width or height still appears as 0.
            writer.WriteNumber(PropName_areaWidth, value.AreaWidth);
            writer.WriteNumber(PropName_areaHeight, value.AreaHeight);
            writer.WriteNumber(PropName_itemWidth, value.ItemWidth);
            writer.WriteNumber(PropName_itemHeight, value.ItemHeight);
            writer.WriteNumber(PropName_maxLength, value.MaxLength);
            // Closes the object opened at the start of the method. Nothing more is written for
            // this spec after it.
            writer.WriteEndObject();
        }

        #region ProjectJsonContext.QuestionTimeoutAction
        // The metadata is looked up through Options on the first read and cached in the backing
        // field by ??=, so later reads skip the lookup. The cast to the typed JsonTypeInfo relies
        // on the options returning the typed instance for this enum.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionTimeoutAction> QuestionTimeoutAction
        {
            get => _QuestionTimeoutAction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionTimeoutAction>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuestionTimeoutAction));
        }

        // A converter registered on the options at runtime takes priority. Only when none is found
        // is the string enum converter used. In either case, this context is recorded as the
        // resolver that produced the metadata.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionTimeoutAction> Create_QuestionTimeoutAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuestionTimeoutAction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionTimeoutAction> jsonTypeInfo))
            {
                // JsonStringEnumConverter<T> is a factory, so it goes through ExpandConverter with
                // the options before it serves as the value converter. It is built with no naming
                // policy, so members are written under their declared names, not camel-cased.
                global::System.Text.Json.Serialization.JsonConverter valueConverter = ExpandConverter(typeof(global::NortaRo.Core.Model.QuestionTimeoutAction), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.QuestionTimeoutAction>(), options, true);
                // Value metadata treats the enum as one JSON value with no properties of its own.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.QuestionTimeoutAction>(options, valueConverter);
            }
            // Marks this context as the origin of the metadata, including when it came from a
            // runtime custom converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        #endregion

        #region ProjectJsonContext.QuestionType
        // Cached the same way as QuestionTimeoutAction: fetched from Options on the first read and
        // then reused.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionType> QuestionType
        {
            get => _QuestionType ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionType>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuestionType));
        }

        // Like Create_QuestionTimeoutAction, this defers to a runtime converter if one exists.
        // Otherwise it writes QuestionType values as string names through the expanded enum
        // converter.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionType> Create_QuestionType(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuestionType>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuestionType> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter valueConverter = ExpandConverter(typeof(global::NortaRo.Core.Model.QuestionType), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::NortaRo.Core.Model.QuestionType>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::NortaRo.Core.Model.QuestionType>(options, valueConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        #endregion

        #region ProjectJsonContext.QuizChoice
        // Metadata for QuizChoice, fetched lazily and cached in the backing field after the first
        // access.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizChoice> QuizChoice
        {
            get => _QuizChoice ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizChoice>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuizChoice));
        }

        // Builds object metadata for QuizChoice unless a runtime converter for the type is
        // registered on the options.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizChoice> Create_QuizChoice(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.QuizChoice>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizChoice> jsonTypeInfo))
            {
                // No parameterized constructor and no SerializeHandler are given. Reading
                // therefore creates an empty instance and assigns each property through its
                // setter, and writing goes through the property metadata rather than a dedicated
                // writer method.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuizChoice> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.QuizChoice>
                {
                    // Deserialization calls the parameterless constructor first, then fills the
                    // properties that appear in the JSON. Properties absent from the input keep
                    // whatever the constructor set.
                    ObjectCreator = static () => new global::NortaRo.Core.Model.QuizChoice(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => QuizChoicePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                // The property list is built lazily by QuizChoicePropInit, and only when the
                // serializer first needs it.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.QuizChoice>(options, objectInfo);
                // A null NumberHandling here means the options-level setting applies to this type.
                // A Points value of double.NaN is then written as the string "NaN" and read back
                // from it.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set after either branch, so metadata from a runtime converter is also attributed to
            // this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Describes the ten serialized properties of QuizChoice. Eight are declared on QuizChoice
        // and two, Id and ExtensionData, come from ModelObject. JsonPropertyName is null
        // throughout, so the camel-case policy derives the JSON names, for example IsCorrect
        // becomes "isCorrect".
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] QuizChoicePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of slots filled below, indexes 0 to 9. An
            // unfilled slot would leave a null entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[10];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).Text,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).Text = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Text",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Text is flagged as not nullable for both get and set. These flags only take effect
            // when the options enable RespectNullableAnnotations, in which case a null Text is
            // rejected.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).IsCorrect,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).IsCorrect = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsCorrect",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("IsCorrect", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // IsCorrect is a bool, so it has no nullability flags. A missing property leaves the
            // constructor's value in place.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).Feedback,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).Feedback = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Feedback",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("Feedback", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Feedback has no nullability flags, so a null value is allowed when reading. When
            // writing, a null Feedback is omitted.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).Points,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).Points = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Points",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("Points", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Points is a double, and it follows the named floating-point literal handling
            // inherited from the options.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).GoTo,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).GoTo = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GoTo",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("GoTo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // GoTo, like Feedback, can be null and is then left out of the output.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).Anchored,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).Anchored = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Anchored",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("Anchored", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Anchored is an ordinary bool property with a getter and a setter.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).ObjectId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).ObjectId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ObjectId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("ObjectId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // ObjectId is a nullable string property, read and written through the QuizChoice
            // accessors.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ChoiceStateStyle>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.QuizChoice),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.QuizChoice)obj).States,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.QuizChoice)obj).States = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "States",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.QuizChoice).GetProperty("States", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ChoiceStateStyle>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // States is marked not nullable on get and set, with the same condition on
            // RespectNullableAnnotations as Text.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ChoiceStateStyle>>(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;
            // Id is declared on ModelObject, so its accessors cast to ModelObject. This works for
            // QuizChoice instances because this metadata describes Id as one of their properties.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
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
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);
            // An order of -100 sorts Id ahead of the other properties, which keep the default
            // order 0. A written choice therefore begins with "id" before "text".
            properties[8].Order = -100;
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;
            // ExtensionData is the catch-all for JSON properties that match no member. For
            // example, an input property "color": "red" is stored under the key "color" and
            // written back as a top-level property, not nested under "extensionData".
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>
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
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // This is the last slot, index 9, and it completes the ten entries the array was sized
            // for.
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>(options, info9);
            // The serializer takes this array as the full property set of QuizChoice. Any property
            // not listed here is not serialized.
            return properties;
        }
        #endregion

        #region ProjectJsonContext.QuizQuestionObject
        // Metadata for QuizQuestionObject, looked up through Options on the first read and cached
        // in the backing field for later reads.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizQuestionObject> QuizQuestionObject
        {
            get => _QuizQuestionObject ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.QuizQuestionObject>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.QuizQuestionObject));
        }
        #endregion
    }
}
