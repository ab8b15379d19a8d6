#nullable disable

namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>> Create_IReadOnlyListChartSeries(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListChartSeriesSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries>, global::NortaRo.Core.Charts.ChartSeries>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListChartSeriesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Charts.ChartSeries> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Charts.ChartSeries item in value)
            {
                ChartSeriesSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>> IReadOnlyListElseIfBranch
        {
            get => _IReadOnlyListElseIfBranch ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>> Create_IReadOnlyListElseIfBranch(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListElseIfBranchSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch>, global::NortaRo.Core.Model.ElseIfBranch>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListElseIfBranchSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.ElseIfBranch> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.ElseIfBranch item in value)
            {
                ElseIfBranchSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>> IReadOnlyListHotspotPoint
        {
            get => _IReadOnlyListHotspotPoint ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>> Create_IReadOnlyListHotspotPoint(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHotspotPointSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>, global::NortaRo.Core.Model.HotspotPoint>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListHotspotPointSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.HotspotPoint item in value)
            {
                HotspotPointSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>> IReadOnlyListSlideGuide
        {
            get => _IReadOnlyListSlideGuide ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>> Create_IReadOnlyListSlideGuide(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSlideGuideSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide>, global::NortaRo.Core.Model.SlideGuide>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListSlideGuideSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.SlideGuide> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.SlideGuide item in value)
            {
                SlideGuideSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>> IReadOnlyListTimelineSpan
        {
            get => _IReadOnlyListTimelineSpan ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>> Create_IReadOnlyListTimelineSpan(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTimelineSpanSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan>, global::NortaRo.Core.Model.TimelineSpan>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListTimelineSpanSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TimelineSpan> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.TimelineSpan item in value)
            {
                TimelineSpanSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>> IReadOnlyListTriggerAction
        {
            get => _IReadOnlyListTriggerAction ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>> Create_IReadOnlyListTriggerAction(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTriggerActionSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction>, global::NortaRo.Core.Model.TriggerAction>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListTriggerActionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerAction> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.TriggerAction item in value)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, item, TriggerAction);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>> IReadOnlyListTriggerCondition
        {
            get => _IReadOnlyListTriggerCondition ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>> Create_IReadOnlyListTriggerCondition(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTriggerConditionSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition>, global::NortaRo.Core.Model.TriggerCondition>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListTriggerConditionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.TriggerCondition> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (global::NortaRo.Core.Model.TriggerCondition item in value)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, item, TriggerCondition);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> IReadOnlyListString
        {
            get => _IReadOnlyListString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<string>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> Create_IReadOnlyListString(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<string>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListStringSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<string>, string>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void IReadOnlyListStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<string> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (string item in value)
            {
                writer.WriteStringValue(item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<double>> ListDouble
        {
            get => _ListDouble ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<double>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<double>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<double>> Create_ListDouble(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<double>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<double>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<double>>()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<double>(),
                    SerializeHandler = ListDoubleSerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<double>, double>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void ListDoubleSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<double> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                writer.WriteNumberValue(value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>> ListMenuEntry
        {
            get => _ListMenuEntry ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>));
        }
        #nullable restore

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>> Create_ListMenuEntry(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>> typeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>>(options, out typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>>()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>(),
                    SerializeHandler = ListMenuEntrySerializeHandler
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry>, global::NortaRo.Core.Model.MenuEntry>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void ListMenuEntrySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.MenuEntry> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], MenuEntry);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        #nullable disable annotations // Marking the property type as nullable-oblivious.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>> ListSlideObject
        {
            get => _ListSlideObject ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>));
        }
        #nullable restore
    }
}
