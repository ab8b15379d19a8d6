/*
 * Builds the table of System.Text.Json property entries for NortaRo.Core.Model.SlideObject, so
 * this JsonSerializerContext can read and write slide objects through typed lambdas instead of
 * finding members by reflection at run time. SlideObjectPropInit fills a fixed array of 60 slots.
 * For each property it fills a JsonPropertyInfoValues record with a getter, a setter and a lazy
 * attribute lookup, then passes that record and the caller's options to
 * JsonMetadataServices.CreatePropertyInfo. A few of the created entries are adjusted afterwards,
 * either to mark them non-nullable or to move Id to the front of the output. Fifty-eight entries
 * are declared on SlideObject, and two of those (Kind and SupportsText) are excluded from JSON
 * entirely. The last two entries come from ModelObject: the Id and a catch-all dictionary for JSON
 * members that match nothing else.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.Encodings.Web;

namespace NortaRo.Core.IO;

public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    #region Property metadata initialization

    /// <summary>
    /// Every JsonPropertyInfo built here is bound to the options passed in, so JSON names,
    /// converters and number handling are resolved against those options rather than fixed in this
    /// method. The array order is the default write order, and only the Order value set on the Id
    /// entry changes it. If two entries produce the same JSON name after the naming policy runs,
    /// System.Text.Json throws an InvalidOperationException when it configures the type.
    /// </summary>
    private static JsonPropertyInfo[] SlideObjectPropInit(JsonSerializerOptions options)
    {
        // The length matches the entries filled below, indices 0 to 59. To add a property, raise
        // this count and use the next free index. Writing to index 60 or beyond with the length
        // unchanged throws IndexOutOfRangeException as soon as this method runs.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[60];

        // Kind stays in the table only as a description. IgnoreCondition.Always means it is never
        // written and never read, which is why no getter or setter is supplied. A member named
        // Kind in incoming JSON is therefore not applied to the model through this entry.
        JsonPropertyInfoValues<string> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null
        };

        // The attribute lookup runs lazily, only when something asks the created JsonPropertyInfo
        // for its attribute provider. It matches by name, by return type string and by an empty
        // index-parameter list, so renaming or retyping the model property makes the lookup return
        // null instead of failing here.
        info0.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Kind", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info0 = info0;
        // Because Converter is null, the converter comes from the options for the property type.
        // Because JsonPropertyName is null, the written name is PropertyName passed through the
        // options' naming policy. For example, JsonNamingPolicy.CamelCase turns Kind into kind,
        // and with no policy the name stays Kind.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, __info0);
        // When the options enable RespectNullableAnnotations, a getter marked non-nullable makes
        // the serializer throw if it finds null. Here the flag is recorded on an entry that has no
        // getter to call.
        properties[0].IsGetNullable = false;

        // Name is a public read-write string, so it needs no JsonInclude (HasJsonInclude stays
        // false). The setter uses the null-forgiving operator, so nothing in the lambda itself
        // stops a null from being assigned. The two flags set after creation are what guard it.
        JsonPropertyInfoValues<string> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Name,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Name = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Name",
            JsonPropertyName = null
        };

        info1.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info1 = info1;
        // CreatePropertyInfo copies the getter and setter delegates into the entry. The serializer
        // calls them with the SlideObject instance as object, and the cast inside each lambda
        // restores the concrete type.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, __info1);
        // With both flags false and RespectNullableAnnotations on, writing an object whose Name is
        // null throws. Reading {"Name": null} also throws a JsonException instead of storing null.
        // With the option off, these two flags change nothing.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        // X is a double and is read from and written as a JSON number. A quoted value such as
        // "12.5" is refused with a JsonException unless the options' NumberHandling includes
        // AllowReadingFromString.
        JsonPropertyInfoValues<double> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).X,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).X = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "X",
            JsonPropertyName = null
        };

        info2.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("X", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info2 = info2;
        // A NaN or infinite X can be written only when NumberHandling includes
        // AllowNamedFloatingPointLiterals. Otherwise the writer throws when it reaches this
        // member.
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, __info2);

        // Y follows X. The setter runs only for members present in the input, so a document
        // without Y leaves whatever value the SlideObject already had.
        JsonPropertyInfoValues<double> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Y,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Y = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Y",
            JsonPropertyName = null
        };

        info3.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Y", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info3 = info3;
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, __info3);

        // Width goes straight from JSON through the setter lambda. This table applies no range, so
        // 0 or -5 reaches the model property unchanged, and the model alone decides what such a
        // value means.
        JsonPropertyInfoValues<double> info4 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Width,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Width = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Width",
            JsonPropertyName = null
        };

        info4.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Width", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info4 = info4;
        properties[4] = JsonMetadataServices.CreatePropertyInfo(options, __info4);

        // Doubles such as Height are written in the shortest form that reads back to the same
        // value. For example, 0.1 + 0.2 stored here is written as 0.30000000000000004 and reads
        // back bit-for-bit equal.
        JsonPropertyInfoValues<double> info5 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Height,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Height = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Height",
            JsonPropertyName = null
        };

        info5.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Height", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info5 = info5;
        properties[5] = JsonMetadataServices.CreatePropertyInfo(options, __info5);

        // Rotation is stored exactly as given, so 450 is not reduced to 90 and -30 is not turned
        // into 330 by serialization.
        JsonPropertyInfoValues<double> info6 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Rotation,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Rotation = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Rotation",
            JsonPropertyName = null
        };

        info6.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Rotation", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info6 = info6;
        properties[6] = JsonMetadataServices.CreatePropertyInfo(options, __info6);

        // Opacity is not range-checked here either, so 1.5 or -0.2 in the input reaches the setter
        // as it is.
        JsonPropertyInfoValues<double> info7 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Opacity,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Opacity = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Opacity",
            JsonPropertyName = null
        };

        info7.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Opacity", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info7 = info7;
        properties[7] = JsonMetadataServices.CreatePropertyInfo(options, __info7);

        // Fill is a string with no nullability flags set afterwards, so null is accepted on read.
        // On write, null is emitted as JSON null, unless the options' DefaultIgnoreCondition is
        // WhenWritingNull, in which case the member is left out.
        JsonPropertyInfoValues<string> info8 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Fill,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Fill = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Fill",
            JsonPropertyName = null
        };

        info8.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fill", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info8 = info8;
        properties[8] = JsonMetadataServices.CreatePropertyInfo(options, __info8);

        // Stroke has the same rules as Fill. An empty string is written as "" and stays distinct
        // from null when read back.
        JsonPropertyInfoValues<string> info9 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Stroke,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Stroke = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Stroke",
            JsonPropertyName = null
        };

        info9.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Stroke", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info9 = info9;
        properties[9] = JsonMetadataServices.CreatePropertyInfo(options, __info9);

        // The entry sets no NumberHandling of its own (it stays default), so StrokeWidth inherits
        // number handling from the options. A value set on this record would apply to this one
        // member only.
        JsonPropertyInfoValues<double> info10 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeWidth,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeWidth = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "StrokeWidth",
            JsonPropertyName = null
        };

        info10.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeWidth", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info10 = info10;
        properties[10] = JsonMetadataServices.CreatePropertyInfo(options, __info10);

        // If the options use DefaultIgnoreCondition.WhenWritingDefault, a CornerRadius of 0 is
        // left out of the output. Reading such a document then leaves the property at whatever the
        // object already held.
        JsonPropertyInfoValues<double> info11 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).CornerRadius,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).CornerRadius = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "CornerRadius",
            JsonPropertyName = null
        };

        info11.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("CornerRadius", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info11 = info11;
        properties[11] = JsonMetadataServices.CreatePropertyInfo(options, __info11);

        // Text is a RichText object. It is written as a nested JSON object using the metadata the
        // options resolve for RichText. The setter suppresses the null warning, but unlike Name no
        // nullability flags are set after creation, so a null Text is not rejected even with
        // RespectNullableAnnotations on.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.RichText> info12 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Text,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Text = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Text",
            JsonPropertyName = null
        };

        info12.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Text", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.RichText), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.RichText> __info12 = info12;
        properties[12] = JsonMetadataServices.CreatePropertyInfo(options, __info12);

        // A whole JSON number such as 2 reads into FontScale as 2.0, and 2.0 is written back as 2,
        // because the writer emits the shortest form.
        JsonPropertyInfoValues<double> info13 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontScale,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontScale = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FontScale",
            JsonPropertyName = null
        };

        info13.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontScale", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info13 = info13;
        properties[13] = JsonMetadataServices.CreatePropertyInfo(options, __info13);

        // Hidden accepts only JSON true or false. The strings "true" and "false" and the numbers 0
        // and 1 all produce a JsonException, because number handling does not apply to bool.
        JsonPropertyInfoValues<bool> info14 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Hidden,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Hidden = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Hidden",
            JsonPropertyName = null
        };

        info14.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Hidden", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info14 = info14;
        properties[14] = JsonMetadataServices.CreatePropertyInfo(options, __info14);

        // Effects is a nested ObjectEffects object, and it is one of the entries tightened to
        // non-null after creation.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectEffects> info15 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Effects,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Effects = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Effects",
            JsonPropertyName = null
        };

        info15.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Effects", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ObjectEffects), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectEffects> __info15 = info15;
        // Unless the options set PreferredObjectCreationHandling to Populate, reading Effects
        // builds a new ObjectEffects and passes it to the setter. That replaces the existing
        // instance instead of filling it in.
        properties[15] = JsonMetadataServices.CreatePropertyInfo(options, __info15);
        // Under RespectNullableAnnotations, a null Effects throws on write, and {"Effects": null}
        // throws on read.
        properties[15].IsGetNullable = false;
        properties[15].IsSetNullable = false;

        // StrokeDash has no converter named on the entry, so its JSON form is whatever the
        // options' converter for the StrokeDash type produces.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.StrokeDash> info16 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeDash,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeDash = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "StrokeDash",
            JsonPropertyName = null
        };

        info16.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeDash", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StrokeDash), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.StrokeDash> __info16 = info16;
        properties[16] = JsonMetadataServices.CreatePropertyInfo(options, __info16);

        // FlipH and FlipV are independent bools. The table puts no rule on their combination, so
        // both being true round-trips as written.
        JsonPropertyInfoValues<bool> info17 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipH,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipH = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FlipH",
            JsonPropertyName = null
        };

        info17.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipH", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info17 = info17;
        properties[17] = JsonMetadataServices.CreatePropertyInfo(options, __info17);

        JsonPropertyInfoValues<bool> info18 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipV,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipV = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FlipV",
            JsonPropertyName = null
        };

        info18.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipV", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info18 = info18;
        properties[18] = JsonMetadataServices.CreatePropertyInfo(options, __info18);

        // Cursor is declared as ObjectCursor? and gets no flags afterwards, so null is allowed. A
        // missing member leaves Cursor at its current value, while an explicit null sets it to
        // null.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectCursor?> info19 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Cursor,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Cursor = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Cursor",
            JsonPropertyName = null
        };

        info19.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Cursor", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ObjectCursor?), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectCursor?> __info19 = info19;
        properties[19] = JsonMetadataServices.CreatePropertyInfo(options, __info19);

        // ButtonSet is an optional string. Null and absent are both possible, and on output a null
        // appears as JSON null unless the options skip nulls.
        JsonPropertyInfoValues<string> info20 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ButtonSet,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ButtonSet = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ButtonSet",
            JsonPropertyName = null
        };

        info20.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ButtonSet", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info20 = info20;
        properties[20] = JsonMetadataServices.CreatePropertyInfo(options, __info20);

        // LockAspectRatio is only stored. Nothing here links it to the AspectRatio entry further
        // down, so either can be read without the other.
        JsonPropertyInfoValues<bool> info21 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).LockAspectRatio,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).LockAspectRatio = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LockAspectRatio",
            JsonPropertyName = null
        };

        info21.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("LockAspectRatio", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info21 = info21;
        properties[21] = JsonMetadataServices.CreatePropertyInfo(options, __info21);

        // Locked is a plain bool. A document that omits it leaves the model's existing value in
        // place, because no setter call is made.
        JsonPropertyInfoValues<bool> info22 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Locked,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Locked = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Locked",
            JsonPropertyName = null
        };

        info22.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Locked", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info22 = info22;
        properties[22] = JsonMetadataServices.CreatePropertyInfo(options, __info22);

        // EditorHidden is kept as its own member, separate from Hidden. The serializer reads and
        // writes each of them independently.
        JsonPropertyInfoValues<bool> info23 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).EditorHidden,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).EditorHidden = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "EditorHidden",
            JsonPropertyName = null
        };

        info23.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("EditorHidden", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info23 = info23;
        properties[23] = JsonMetadataServices.CreatePropertyInfo(options, __info23);

        // InitialState is a string. After creation it is tightened to non-null in both directions,
        // the same way as Name.
        JsonPropertyInfoValues<string> info24 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).InitialState,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).InitialState = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "InitialState",
            JsonPropertyName = null
        };

        info24.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("InitialState", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info24 = info24;
        properties[24] = JsonMetadataServices.CreatePropertyInfo(options, __info24);
        // Under RespectNullableAnnotations, an explicit "InitialState": null fails to read instead
        // of clearing the value.
        properties[24].IsGetNullable = false;
        properties[24].IsSetNullable = false;

        // States is an ObservableCollection<ObjectState> written as a JSON array of ObjectState
        // objects. Reading an array creates a new collection and hands it to the setter, so any
        // CollectionChanged handlers attached to the old collection stay on the old instance.
        JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.ObjectState>> info25 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).States,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).States = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "States",
            JsonPropertyName = null
        };

        info25.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("States", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(ObservableCollection<global::NortaRo.Core.Model.ObjectState>), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<ObservableCollection<global::NortaRo.Core.Model.ObjectState>> __info25 = info25;
        properties[25] = JsonMetadataServices.CreatePropertyInfo(options, __info25);
        // Both flags false: under RespectNullableAnnotations, a null States throws on write, and
        // {"States": null} throws on read instead of leaving States null.
        properties[25].IsGetNullable = false;
        properties[25].IsSetNullable = false;

        // StateOf holds a StateMembership. Its JSON shape comes from the metadata the options
        // resolve for that type, since the entry names no converter.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.StateMembership> info26 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StateOf,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StateOf = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "StateOf",
            JsonPropertyName = null
        };

        info26.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StateOf", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StateMembership), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.StateMembership> __info26 = info26;
        properties[26] = JsonMetadataServices.CreatePropertyInfo(options, __info26);

        // AnswerOf holds an AnswerPart and is handled the same way as StateOf: it uses its type's
        // own metadata and has no nullability flags set here.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AnswerPart> info27 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerOf,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerOf = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AnswerOf",
            JsonPropertyName = null
        };

        info27.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerOf", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AnswerPart), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AnswerPart> __info27 = info27;
        properties[27] = JsonMetadataServices.CreatePropertyInfo(options, __info27);

        // Tooltip is a TooltipSpec with no nullability flags set afterwards, so null passes
        // through in both directions even under RespectNullableAnnotations.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.TooltipSpec> info28 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Tooltip,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Tooltip = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Tooltip",
            JsonPropertyName = null
        };

        info28.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Tooltip", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TooltipSpec), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.TooltipSpec> __info28 = info28;
        properties[28] = JsonMetadataServices.CreatePropertyInfo(options, __info28);

        // Accessibility is tightened to non-null after creation, like Effects.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AccessibilityInfo> info29 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Accessibility,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Accessibility = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Accessibility",
            JsonPropertyName = null
        };

        info29.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Accessibility", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AccessibilityInfo), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AccessibilityInfo> __info29 = info29;
        properties[29] = JsonMetadataServices.CreatePropertyInfo(options, __info29);
        properties[29].IsGetNullable = false;
        properties[29].IsSetNullable = false;

        // The setter runs only for members present in the input, so a document without Timeline
        // leaves whatever TimelineInfo the object already holds. Only an explicit null can trip
        // the non-null check set below.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.TimelineInfo> info30 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Timeline,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Timeline = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Timeline",
            JsonPropertyName = null
        };

        info30.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Timeline", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TimelineInfo), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.TimelineInfo> __info30 = info30;
        properties[30] = JsonMetadataServices.CreatePropertyInfo(options, __info30);
        properties[30].IsGetNullable = false;
        properties[30].IsSetNullable = false;

        // WidthMode and HeightMode use the options' converter for SizeMode. Nothing in this table
        // ties them to Width, Height or the minimum and maximum sizes that follow.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode> info31 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).WidthMode,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).WidthMode = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "WidthMode",
            JsonPropertyName = null
        };

        info31.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("WidthMode", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode> __info31 = info31;
        properties[31] = JsonMetadataServices.CreatePropertyInfo(options, __info31);

        JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode> info32 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).HeightMode,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).HeightMode = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HeightMode",
            JsonPropertyName = null
        };

        info32.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("HeightMode", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode> __info32 = info32;
        properties[32] = JsonMetadataServices.CreatePropertyInfo(options, __info32);

        // MinWidth, MaxWidth, MinHeight and MaxHeight are stored independently. The table does not
        // check that a minimum is below its maximum, so MinWidth 200 with MaxWidth 100 reads back
        // exactly as written.
        JsonPropertyInfoValues<double> info33 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MinWidth,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MinWidth = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MinWidth",
            JsonPropertyName = null
        };

        info33.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinWidth", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info33 = info33;
        properties[33] = JsonMetadataServices.CreatePropertyInfo(options, __info33);

        JsonPropertyInfoValues<double> info34 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxWidth,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxWidth = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MaxWidth",
            JsonPropertyName = null
        };

        info34.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxWidth", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info34 = info34;
        properties[34] = JsonMetadataServices.CreatePropertyInfo(options, __info34);

        JsonPropertyInfoValues<double> info35 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MinHeight,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MinHeight = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MinHeight",
            JsonPropertyName = null
        };

        info35.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinHeight", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info35 = info35;
        properties[35] = JsonMetadataServices.CreatePropertyInfo(options, __info35);

        JsonPropertyInfoValues<double> info36 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxHeight,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxHeight = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MaxHeight",
            JsonPropertyName = null
        };

        info36.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxHeight", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info36 = info36;
        properties[36] = JsonMetadataServices.CreatePropertyInfo(options, __info36);

        // Grow is a double written and read without scaling, so 1 in JSON becomes 1.0 in the
        // model.
        JsonPropertyInfoValues<double> info37 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Grow,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Grow = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Grow",
            JsonPropertyName = null
        };

        info37.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Grow", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info37 = info37;
        properties[37] = JsonMetadataServices.CreatePropertyInfo(options, __info37);

        // AspectRatio is a stored value, not worked out from Width and Height during
        // serialization. An object 200 wide and 100 high can carry AspectRatio 1.5 in JSON and
        // keep it after reading.
        JsonPropertyInfoValues<double> info38 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AspectRatio,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AspectRatio = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AspectRatio",
            JsonPropertyName = null
        };

        info38.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AspectRatio", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info38 = info38;
        properties[38] = JsonMetadataServices.CreatePropertyInfo(options, __info38);

        // Order is an int, so a JSON value such as 2.5 or 3000000000 fails with a JsonException
        // instead of being rounded or wrapped. This model property is unrelated to the
        // JsonPropertyInfo.Order that is set only on the Id entry.
        JsonPropertyInfoValues<int> info39 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Order,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Order = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Order",
            JsonPropertyName = null
        };

        info39.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Order", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<int> __info39 = info39;
        properties[39] = JsonMetadataServices.CreatePropertyInfo(options, __info39);

        // Priority has the same limits as Order: only whole numbers from -2147483648 to 2147483647
        // are accepted.
        JsonPropertyInfoValues<int> info40 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Priority,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Priority = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Priority",
            JsonPropertyName = null
        };

        info40.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Priority", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<int> __info40 = info40;
        properties[40] = JsonMetadataServices.CreatePropertyInfo(options, __info40);

        // FontMin and FontMax are separate doubles, and the table enforces no ordering between
        // them or against FontScale.
        JsonPropertyInfoValues<double> info41 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMin,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMin = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FontMin",
            JsonPropertyName = null
        };

        info41.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMin", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info41 = info41;
        properties[41] = JsonMetadataServices.CreatePropertyInfo(options, __info41);

        JsonPropertyInfoValues<double> info42 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMax,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMax = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FontMax",
            JsonPropertyName = null
        };

        info42.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMax", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info42 = info42;
        properties[42] = JsonMetadataServices.CreatePropertyInfo(options, __info42);

        // Fit is a MediaFit value, resolved by whatever converter the options supply for that
        // type.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.MediaFit> info43 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Fit,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Fit = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Fit",
            JsonPropertyName = null
        };

        info43.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fit", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.MediaFit), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.MediaFit> __info43 = info43;
        properties[43] = JsonMetadataServices.CreatePropertyInfo(options, __info43);

        // FocusX and FocusY are stored as given. No range is applied, so any finite double in the
        // input is kept.
        JsonPropertyInfoValues<double> info44 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusX,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusX = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FocusX",
            JsonPropertyName = null
        };

        info44.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusX", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info44 = info44;
        properties[44] = JsonMetadataServices.CreatePropertyInfo(options, __info44);

        JsonPropertyInfoValues<double> info45 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusY,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusY = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "FocusY",
            JsonPropertyName = null
        };

        info45.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusY", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(double), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<double> __info45 = info45;
        properties[45] = JsonMetadataServices.CreatePropertyInfo(options, __info45);

        // AnswerColumns is an int, like Order. This table allows 0 or a negative number and leaves
        // it to the model to interpret.
        JsonPropertyInfoValues<int> info46 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerColumns,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerColumns = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AnswerColumns",
            JsonPropertyName = null
        };

        info46.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerColumns", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<int> __info46 = info46;
        properties[46] = JsonMetadataServices.CreatePropertyInfo(options, __info46);

        // ParagraphAlign has the same name as its type. PropertyName supplies the JSON member
        // name, while the generic argument supplies the value type.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ParagraphAlign> info47 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ParagraphAlign,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ParagraphAlign = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ParagraphAlign",
            JsonPropertyName = null
        };

        info47.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ParagraphAlign", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ParagraphAlign), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.ParagraphAlign> __info47 = info47;
        properties[47] = JsonMetadataServices.CreatePropertyInfo(options, __info47);

        // Margin has type Insets but is written under the member name Margin, or that name
        // converted by the naming policy, never under the type name.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.Insets> info48 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Margin,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Margin = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Margin",
            JsonPropertyName = null
        };

        info48.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Margin", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.Insets), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.Insets> __info48 = info48;
        properties[48] = JsonMetadataServices.CreatePropertyInfo(options, __info48);

        // AlignSelf is another member named after its type. It is resolved by the options'
        // metadata for AlignSelf and has no extra flags.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AlignSelf> info49 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AlignSelf,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AlignSelf = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AlignSelf",
            JsonPropertyName = null
        };

        info49.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AlignSelf", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AlignSelf), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.AlignSelf> __info49 = info49;
        properties[49] = JsonMetadataServices.CreatePropertyInfo(options, __info49);

        // Overrides is a BreakpointOverrides object and is tightened to non-null after creation.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.BreakpointOverrides> info50 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Overrides,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Overrides = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Overrides",
            JsonPropertyName = null
        };

        info50.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Overrides", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.BreakpointOverrides), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.BreakpointOverrides> __info50 = info50;
        properties[50] = JsonMetadataServices.CreatePropertyInfo(options, __info50);
        // Under RespectNullableAnnotations, a null Overrides throws on write, and an explicit
        // "Overrides": null throws on read.
        properties[50].IsGetNullable = false;
        properties[50].IsSetNullable = false;

        // PlaceholderIdx is int?. JSON null sets it to null, a whole number within int range sets
        // the value, and a missing member leaves it unchanged. With
        // DefaultIgnoreCondition.WhenWritingNull, a null index is left out of the output.
        JsonPropertyInfoValues<int?> info51 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).PlaceholderIdx,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).PlaceholderIdx = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "PlaceholderIdx",
            JsonPropertyName = null
        };

        info51.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("PlaceholderIdx", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(int?), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<int?> __info51 = info51;
        properties[51] = JsonMetadataServices.CreatePropertyInfo(options, __info51);

        // TextStyleId is an optional string with no null checks, so an unset id round-trips as
        // null.
        JsonPropertyInfoValues<string> info52 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).TextStyleId,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).TextStyleId = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "TextStyleId",
            JsonPropertyName = null
        };

        info52.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("TextStyleId", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info52 = info52;
        properties[52] = JsonMetadataServices.CreatePropertyInfo(options, __info52);

        // ShapeStyleId follows TextStyleId: an optional string, written as JSON null when unset
        // unless the options skip nulls.
        JsonPropertyInfoValues<string> info53 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ShapeStyleId,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ShapeStyleId = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShapeStyleId",
            JsonPropertyName = null
        };

        info53.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ShapeStyleId", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info53 = info53;
        properties[53] = JsonMetadataServices.CreatePropertyInfo(options, __info53);

        // OverriddenProps is a List<string> written as a JSON array of strings. Duplicates and
        // order are kept exactly as read. The setter suppresses the null warning, but no
        // nullability flags follow, so a null list is not rejected.
        JsonPropertyInfoValues<List<string>> info54 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).OverriddenProps,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).OverriddenProps = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "OverriddenProps",
            JsonPropertyName = null
        };

        info54.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("OverriddenProps", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(List<string>), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<List<string>> __info54 = info54;
        properties[54] = JsonMetadataServices.CreatePropertyInfo(options, __info54);

        // SymbolId is an optional string. This table reads and writes it independently of
        // SymbolOverrides.
        JsonPropertyInfoValues<string> info55 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolId,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolId = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SymbolId",
            JsonPropertyName = null
        };

        info55.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolId", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info55 = info55;
        properties[55] = JsonMetadataServices.CreatePropertyInfo(options, __info55);

        // SymbolOverrides is declared as SymbolOverride?, so null is a legal value in both
        // directions and no flags are tightened.
        JsonPropertyInfoValues<global::NortaRo.Core.Model.SymbolOverride?> info56 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolOverrides,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolOverrides = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SymbolOverrides",
            JsonPropertyName = null
        };

        info56.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolOverrides", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SymbolOverride?), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<global::NortaRo.Core.Model.SymbolOverride?> __info56 = info56;
        properties[56] = JsonMetadataServices.CreatePropertyInfo(options, __info56);

        // SupportsText, like Kind, is excluded with IgnoreCondition.Always and has no getter or
        // setter. It is never written, and a SupportsText member in JSON is not applied through
        // this entry.
        JsonPropertyInfoValues<bool> info57 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SupportsText",
            JsonPropertyName = null
        };

        info57.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SupportsText", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<bool> __info57 = info57;
        properties[57] = JsonMetadataServices.CreatePropertyInfo(options, __info57);

        // Id is declared on ModelObject, so DeclaringType and the casts in the lambdas use
        // ModelObject. The lambdas still work for a SlideObject because this table lists the
        // member among SlideObject's properties, and the instance reaches them as object.
        JsonPropertyInfoValues<string> info58 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Id",
            JsonPropertyName = null
        };

        // The attribute lookup searches ModelObject, the type where the member is declared, using
        // the same name, return type and empty-parameter match as the other entries.
        info58.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<string> __info58 = info58;
        properties[58] = JsonMetadataServices.CreatePropertyInfo(options, __info58);
        // Order -100 sorts Id ahead of every other entry, since they all keep the default Order of
        // 0. As a result Id is the first member written even though it sits at index 58. The sort
        // is stable, so the remaining entries keep their array order.
        properties[58].Order = -100;
        // Id is non-nullable in both directions under RespectNullableAnnotations, so a document
        // containing "Id": null fails to read.
        properties[58].IsGetNullable = false;
        properties[58].IsSetNullable = false;

        // IsExtensionData makes this dictionary the target for any JSON member that matches no
        // entry in the table. For example, reading {"Id":"a","Extra":5} stores the key Extra with
        // a JsonElement holding 5. On write, its entries are emitted inline as top-level members
        // rather than under an ExtensionData key, so unknown members survive a read-and-write
        // round trip.
        JsonPropertyInfoValues<Dictionary<string, JsonElement>> info59 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
            Converter = null,
            Getter = static (obj) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
            Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = true,
            NumberHandling = default,
            PropertyName = "ExtensionData",
            JsonPropertyName = null
        };

        info59.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, typeof(Dictionary<string, JsonElement>), Array.Empty<Type>(), null);
        JsonPropertyInfoValues<Dictionary<string, JsonElement>> __info59 = info59;
        // A type may have only one extension-data entry, and marking a second one throws
        // InvalidOperationException when the metadata is configured. If the dictionary is null
        // when an unknown member arrives, the serializer creates one and assigns it through the
        // setter.
        properties[59] = JsonMetadataServices.CreatePropertyInfo(options, __info59);

        // The array is returned as filled. Naming-policy conversion, Order sorting and
        // duplicate-name checks happen later, when the serializer configures SlideObject's type
        // info from these entries.
        return properties;
    }
    #endregion
}
