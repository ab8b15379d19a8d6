/*
 * Builds and caches System.Text.Json serialization metadata for several List<T> types used by the
 * project model and theming. Each Create_ method first asks
 * TryGetTypeInfoForRuntimeCustomConverter for ready-made metadata. If that returns false, it
 * builds list metadata from an empty-list factory and a direct serialize handler. Each handler
 * writes null for a null list and otherwise a JSON array, passing every element either to a
 * per-element handler on this context or to JsonSerializer.Serialize with a context property. The
 * public List properties resolve their metadata once through Options.GetTypeInfo and keep it in a
 * backing field for later reads.
 */
#nullable disable annotations // Nullability info is in contract
#pragma warning disable CS8765 // Type of parameter doesn't match overridden member (due to nullability attributes)
namespace NortaRo.Core.IO
{
    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the metadata for List&lt;SlideObject&gt; from the given options; the List
        /// property getters below reach methods like this through Options.GetTypeInfo.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>> Create_ListSlideObject(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Declared without a value because it is filled on one of two paths: the out argument
            // of the check below, or the list metadata built inside the if block.
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>> jsonTypeInfo;
            // A true result means jsonTypeInfo already holds usable metadata, and the collection
            // setup is skipped. Only the OriginatingResolver assignment below then applies to it.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>>(options, out jsonTypeInfo))
            {
                // Describes the list to the library: how to make an empty instance and how to
                // write one directly. No element metadata is supplied here, so CreateListInfo has
                // to obtain it for SlideObject itself.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>>()
                {
                    // Called when reading JSON to get an empty list, which then receives each
                    // element in array order. A JSON array with three items leads to one new List
                    // and three Add calls.
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>(),
                    SerializeHandler = this.ListSlideObjectSerializeHandler
                };
                // Supplies both the list type and its element type, so the library treats the
                // value as an ordered sequence of SlideObject and not as an object with
                // properties.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>, global::NortaRo.Core.Model.SlideObject>(options, collectionInfo);
                // Null leaves out any per-type number rule, so the NumberHandling set on the
                // options applies to this list.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths, including metadata taken from the custom-converter check. It
            // records this context as the resolver the metadata came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a List&lt;SlideObject&gt; straight to the writer. It is the SerializeHandler
        /// given to Create_ListSlideObject and serves as the direct write path for this list type.
        /// </summary>
        private void ListSlideObjectSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.SlideObject>? value)
        {
            // A null list is written as the JSON literal null and not as an empty array, so null
            // and empty stay different after a round trip.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Each call writes one full array: start token, elements in index order, end token. An
            // empty list comes out as [] because the loop body never runs when Count is 0.
            writer.WriteStartArray();

            // Walks by index over the live list. Count is read again before each pass, so elements
            // come out in the same order they have in the list.
            for (int i = 0; i < value.Count; i++)
            {
                // Unlike the TableCell, TabStop and similar handlers, SlideObject elements go
                // through JsonSerializer.Serialize with this context's SlideObject metadata and
                // not through a direct handler call. Each element is therefore written according
                // to that metadata, whatever it contains.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], SlideObject);
            }

            // Closes the array opened above. The writer needs start and end tokens to match, so an
            // early return between them would leave an unbalanced array.
            writer.WriteEndArray();
        }

        /// <summary>
        /// Same steps as Create_ListSlideObject for List&lt;TableCell&gt;. Only the handler
        /// differs: it calls TableCellSerializeHandler for each element.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>> Create_ListTableCell(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>(),
                    SerializeHandler = this.ListTableCellSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>, global::NortaRo.Core.Model.TableCell>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes null for a null list and otherwise one array. For a list with two cells the
        /// output is [, the first cell, the second cell, ] in that order.
        /// </summary>
        private void ListTableCellSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Elements go straight to TableCellSerializeHandler on this context and do not
                // pass through JsonSerializer.Serialize. The element writer is fixed here and does
                // not depend on which metadata the options resolve for TableCell.
                this.TableCellSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Builds metadata for List&lt;TabStop&gt; in the same two-path way: it reuses the result
        /// of the custom-converter check if it returns true, and otherwise builds list metadata
        /// around ListTabStopSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>> Create_ListTabStop(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>(),
                    SerializeHandler = this.ListTabStopSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>, global::NortaRo.Core.Model.TabStop>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null becomes JSON null. Any other list, empty lists included, becomes an array whose
        /// entries are written by TabStopSerializeHandler in index order.
        /// </summary>
        private void ListTabStopSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Each TabStop element is handed to the direct handler, which receives the element
                // as it is, including a null entry, and decides how to write it.
                this.TabStopSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;TextParagraph&gt;. It has the same structure as the other Create_
        /// methods, with ListTextParagraphSerializeHandler as the direct writer and a parameterless
        /// List constructor as the factory.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>> Create_ListTextParagraph(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>(),
                    SerializeHandler = this.ListTextParagraphSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>, global::NortaRo.Core.Model.TextParagraph>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a paragraph list as an array. A null list is written as null, so a reader gets
        /// null back and not an empty list.
        /// </summary>
        private void ListTextParagraphSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Each paragraph is written by TextParagraphSerializeHandler. Nested lists such as
                // ListTextRun have their own handlers in this context.
                this.TextParagraphSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;TextRun&gt;. When the custom-converter check returns false, list
        /// metadata is built from an empty-list factory and ListTextRunSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>> Create_ListTextRun(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>(),
                    SerializeHandler = this.ListTextRunSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>, global::NortaRo.Core.Model.TextRun>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a run list as an array in list order. For a list of two runs the output is [, the
        /// first run, the second run, ]. A null list gives null.
        /// </summary>
        private void ListTextRunSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Runs are written by the direct TextRunSerializeHandler, the same direct style
                // used for cells, tab stops and paragraphs.
                this.TextRunSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;Trigger&gt;. Its serialize handler writes elements through the
        /// context's Trigger metadata property and not through a direct element handler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>> Create_ListTrigger(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>(),
                    SerializeHandler = this.ListTriggerSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>, global::NortaRo.Core.Model.Trigger>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes null; otherwise an array whose elements are written one by one in
        /// index order.
        /// </summary>
        private void ListTriggerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Like SlideObject, each Trigger element goes through JsonSerializer.Serialize
                // with the Trigger metadata property. Whatever that metadata contains decides how
                // each element is written, not a fixed handler in this file.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], Trigger);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;ColorSchemeVariant&gt; from the theming namespace. It has the same
        /// two paths as the model lists above, with ListColorSchemeVariantSerializeHandler as the
        /// direct writer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>> Create_ListColorSchemeVariant(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>(),
                    SerializeHandler = this.ListColorSchemeVariantSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>, global::NortaRo.Core.Theming.ColorSchemeVariant>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a list of scheme variants as a JSON array, or null when the list itself is null.
        /// </summary>
        private void ListColorSchemeVariantSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Each variant is written by ColorSchemeVariantSerializeHandler directly, in list
                // order.
                this.ColorSchemeVariantSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;CourseTheme&gt;. Its handler writes elements through the
        /// CourseTheme metadata property, as the SlideObject and Trigger handlers do.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>> Create_ListCourseTheme(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>(),
                    SerializeHandler = this.ListCourseThemeSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>, global::NortaRo.Core.Theming.CourseTheme>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Null list becomes null; otherwise one array, with each theme written through
        /// JsonSerializer.Serialize.
        /// </summary>
        private void ListCourseThemeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Uses the CourseTheme metadata property for each element, so each theme is
                // written according to whatever that metadata resolves to.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], CourseTheme);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;EffectStyleDef&gt;. If the custom-converter check returns false, a
        /// List factory and ListEffectStyleDefSerializeHandler are wrapped by CreateListInfo.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>> Create_ListEffectStyleDef(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>(),
                    SerializeHandler = this.ListEffectStyleDefSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>, global::NortaRo.Core.Theming.EffectStyleDef>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes effect style definitions as an array in list order. For an empty list the output
        /// is [] and for a null list it is null.
        /// </summary>
        private void ListEffectStyleDefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Each effect style is passed to EffectStyleDefSerializeHandler on this context.
                this.EffectStyleDefSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for List&lt;FillStyleDef&gt;. It follows the same steps, with
        /// ListFillStyleDefSerializeHandler as the direct writer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>> Create_ListFillStyleDef(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>>()
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>(),
                    SerializeHandler = this.ListFillStyleDefSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>, global::NortaRo.Core.Theming.FillStyleDef>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes fill style definitions as an array, or null for a null list, and keeps the list
        /// order.
        /// </summary>
        private void ListFillStyleDefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                // Each fill style goes to FillStyleDefSerializeHandler. The array end token is
                // written only after every element has been handed off.
                this.FillStyleDefSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Public accessor for List&lt;TableCell&gt; metadata. The first read resolves it through
        /// Options.GetTypeInfo and stores it in _ListTableCell; later reads return the stored
        /// instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>> ListTableCell
        {
            // ??= calls GetTypeInfo only while the field is null. The cast requires the resolver
            // chain in Options to return a JsonTypeInfo typed for List<TableCell>, or the cast
            // throws.
            get => _ListTableCell ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.TableCell>));
        }

        /// <summary>
        /// Lazily resolved List&lt;TabStop&gt; metadata, kept in _ListTabStop after the first read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>> ListTabStop
        {
            get => _ListTabStop ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.TabStop>));
        }

        /// <summary>
        /// Lazily resolved List&lt;TextParagraph&gt; metadata. Because it goes through Options, the
        /// result reflects the options this context is attached to.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>> ListTextParagraph
        {
            get => _ListTextParagraph ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextParagraph>));
        }

        /// <summary>
        /// Lazily resolved List&lt;TextRun&gt; metadata, cached in _ListTextRun after the first
        /// successful lookup.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>> ListTextRun
        {
            get => _ListTextRun ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.TextRun>));
        }

        /// <summary>
        /// Lazily resolved List&lt;Trigger&gt; metadata. Reading it does not serialize anything; it
        /// only returns the resolved metadata.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>> ListTrigger
        {
            get => _ListTrigger ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Model.Trigger>));
        }

        /// <summary>
        /// Lazily resolved List&lt;ColorSchemeVariant&gt; metadata, cached in
        /// _ListColorSchemeVariant.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>> ListColorSchemeVariant
        {
            get => _ListColorSchemeVariant ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Theming.ColorSchemeVariant>));
        }

        /// <summary>
        /// Lazily resolved List&lt;CourseTheme&gt; metadata, looked up through Options and cast to
        /// the typed form.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>> ListCourseTheme
        {
            get => _ListCourseTheme ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Theming.CourseTheme>));
        }

        /// <summary>
        /// Lazily resolved List&lt;EffectStyleDef&gt; metadata, cached after the first read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>> ListEffectStyleDef
        {
            get => _ListEffectStyleDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Theming.EffectStyleDef>));
        }

        /// <summary>
        /// Lazily resolved List&lt;FillStyleDef&gt; metadata, cached in _ListFillStyleDef.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>> ListFillStyleDef
        {
            get => _ListFillStyleDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Theming.FillStyleDef>));
        }

        /// <summary>
        /// Lazily resolved List&lt;LineStyleDef&gt; metadata. Like the others, it relies on
        /// Options.GetTypeInfo returning JsonTypeInfo&lt;List&lt;LineStyleDef&gt;&gt; for the cast
        /// to succeed.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.LineStyleDef>> ListLineStyleDef
        {
            get => _ListLineStyleDef ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::NortaRo.Core.Theming.LineStyleDef>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::NortaRo.Core.Theming.LineStyleDef>));
        }
    }
}
#pragma warning restore CS8765 // Type of parameter doesn't match overridden member (due to nullability attributes)
