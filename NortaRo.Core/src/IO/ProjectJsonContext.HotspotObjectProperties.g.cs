#nullable disable annotations
#nullable enable warnings

namespace NortaRo.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Converters;
    using System.Text.Json.Serialization.Metadata;
    using NortaRo.Core.Model;
    using NortaRo.Core.Theming;

    /// <summary>
    /// Source-generated JSON type info for the types that participate in project
    /// serialization, themes and the polymorphic SlideObject and Trigger hierarchies.
    /// </summary>
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true, WriteIndented = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
    [JsonSerializable(typeof(Project))]
    [JsonSerializable(typeof(SlideObject))]
    [JsonSerializable(typeof(Slide))]
    [JsonSerializable(typeof(Layer))]
    [JsonSerializable(typeof(Scene))]
    [JsonSerializable(typeof(Trigger))]
    [JsonSerializable(typeof(List<SlideObject>))]
    [JsonSerializable(typeof(List<Trigger>))]
    [JsonSerializable(typeof(PropOverrides))]
    [JsonSerializable(typeof(CourseTheme))]
    [JsonSerializable(typeof(SlideMaster))]
    [JsonSerializable(typeof(SlideLayout))]
    [JsonSerializable(typeof(Theme))]
    [JsonSerializable(typeof(QuestionBank))]
    [System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "9.0.12.47515")]
    public sealed partial class ProjectJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }

    /// <summary>Property metadata for <c>NortaRo.Core.Model.HotspotObject</c>.</summary>
    public sealed partial class ProjectJsonContext
    {
        private static JsonPropertyInfo[] HotspotObjectPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[62];

            var info0 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.ShapeKind>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.HotspotObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.HotspotObject)obj).Shape,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.HotspotObject)obj).Shape = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Shape",
                JsonPropertyName = null
            };
            info0.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.HotspotObject).GetProperty("Shape", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ShapeKind), System.Array.Empty<global::System.Type>(), null);
            var property0 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ShapeKind>(options, info0);
            properties[0] = property0;

            var info1 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.HotspotObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.HotspotObject)obj).Polygon,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.HotspotObject)obj).Polygon = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Polygon",
                JsonPropertyName = null
            };
            info1.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.HotspotObject).GetProperty("Polygon", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>), System.Array.Empty<global::System.Type>(), null);
            var property1 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::NortaRo.Core.Model.HotspotPoint>>(options, info1);
            properties[1] = property1;

            var info2 = new JsonPropertyInfoValues<string?>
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
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null
            };
            info2.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Kind", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property2 = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            property2.IsGetNullable = false;
            properties[2] = property2;

            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Name,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            info3.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property3 = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            property3.IsGetNullable = false;
            property3.IsSetNullable = false;
            properties[3] = property3;

            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).X,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).X = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "X",
                JsonPropertyName = null
            };
            info4.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("X", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property4 = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);
            properties[4] = property4;

            var info5 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Y,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Y = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Y",
                JsonPropertyName = null
            };
            info5.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Y", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property5 = JsonMetadataServices.CreatePropertyInfo<double>(options, info5);
            properties[5] = property5;

            var info6 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Width,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Width = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Width",
                JsonPropertyName = null
            };
            info6.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Width", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property6 = JsonMetadataServices.CreatePropertyInfo<double>(options, info6);
            properties[6] = property6;

            var info7 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Height,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Height = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Height",
                JsonPropertyName = null
            };
            info7.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Height", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property7 = JsonMetadataServices.CreatePropertyInfo<double>(options, info7);
            properties[7] = property7;

            var info8 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Rotation,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Rotation = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Rotation",
                JsonPropertyName = null
            };
            info8.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Rotation", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property8 = JsonMetadataServices.CreatePropertyInfo<double>(options, info8);
            properties[8] = property8;

            var info9 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Opacity,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Opacity = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Opacity",
                JsonPropertyName = null
            };
            info9.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Opacity", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property9 = JsonMetadataServices.CreatePropertyInfo<double>(options, info9);
            properties[9] = property9;

            var info10 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Fill,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Fill = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fill",
                JsonPropertyName = null
            };
            info10.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fill", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property10 = JsonMetadataServices.CreatePropertyInfo<string>(options, info10);
            properties[10] = property10;

            var info11 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Stroke,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Stroke = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Stroke",
                JsonPropertyName = null
            };
            info11.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Stroke", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property11 = JsonMetadataServices.CreatePropertyInfo<string>(options, info11);
            properties[11] = property11;

            var info12 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeWidth,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeWidth = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StrokeWidth",
                JsonPropertyName = null
            };
            info12.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeWidth", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property12 = JsonMetadataServices.CreatePropertyInfo<double>(options, info12);
            properties[12] = property12;

            var info13 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).CornerRadius,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).CornerRadius = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CornerRadius",
                JsonPropertyName = null
            };
            info13.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("CornerRadius", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property13 = JsonMetadataServices.CreatePropertyInfo<double>(options, info13);
            properties[13] = property13;

            var info14 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.RichText?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Text,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Text = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Text",
                JsonPropertyName = null
            };
            info14.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Text", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.RichText), System.Array.Empty<global::System.Type>(), null);
            var property14 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.RichText?>(options, info14);
            properties[14] = property14;

            var info15 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontScale,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontScale = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FontScale",
                JsonPropertyName = null
            };
            info15.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontScale", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property15 = JsonMetadataServices.CreatePropertyInfo<double>(options, info15);
            properties[15] = property15;

            var info16 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Hidden,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Hidden = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Hidden",
                JsonPropertyName = null
            };
            info16.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Hidden", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property16 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info16);
            properties[16] = property16;

            var info17 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectEffects>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Effects,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Effects = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Effects",
                JsonPropertyName = null
            };
            info17.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Effects", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ObjectEffects), System.Array.Empty<global::System.Type>(), null);
            var property17 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ObjectEffects>(options, info17);
            property17.IsGetNullable = false;
            property17.IsSetNullable = false;
            properties[17] = property17;

            var info18 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.StrokeDash>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeDash,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StrokeDash = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StrokeDash",
                JsonPropertyName = null
            };
            info18.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeDash", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StrokeDash), System.Array.Empty<global::System.Type>(), null);
            var property18 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.StrokeDash>(options, info18);
            properties[18] = property18;

            var info19 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipH,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipH = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FlipH",
                JsonPropertyName = null
            };
            info19.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipH", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property19 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info19);
            properties[19] = property19;

            var info20 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipV,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FlipV = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FlipV",
                JsonPropertyName = null
            };
            info20.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipV", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property20 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info20);
            properties[20] = property20;

            var info21 = new JsonPropertyInfoValues<global::System.Nullable<global::NortaRo.Core.Model.ObjectCursor>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Cursor,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Cursor = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Cursor",
                JsonPropertyName = null
            };
            info21.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Cursor", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<global::NortaRo.Core.Model.ObjectCursor>), System.Array.Empty<global::System.Type>(), null);
            var property21 = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::NortaRo.Core.Model.ObjectCursor>>(options, info21);
            properties[21] = property21;

            var info22 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ButtonSet,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ButtonSet = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ButtonSet",
                JsonPropertyName = null
            };
            info22.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ButtonSet", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property22 = JsonMetadataServices.CreatePropertyInfo<string>(options, info22);
            properties[22] = property22;

            var info23 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).LockAspectRatio,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).LockAspectRatio = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LockAspectRatio",
                JsonPropertyName = null
            };
            info23.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("LockAspectRatio", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property23 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info23);
            properties[23] = property23;

            var info24 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Locked,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Locked = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Locked",
                JsonPropertyName = null
            };
            info24.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Locked", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property24 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info24);
            properties[24] = property24;

            var info25 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).EditorHidden,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).EditorHidden = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EditorHidden",
                JsonPropertyName = null
            };
            info25.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("EditorHidden", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property25 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info25);
            properties[25] = property25;

            var info26 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).InitialState,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).InitialState = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InitialState",
                JsonPropertyName = null
            };
            info26.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("InitialState", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property26 = JsonMetadataServices.CreatePropertyInfo<string>(options, info26);
            property26.IsGetNullable = false;
            property26.IsSetNullable = false;
            properties[26] = property26;

            var info27 = new JsonPropertyInfoValues<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).States,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).States = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "States",
                JsonPropertyName = null
            };
            info27.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("States", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>), System.Array.Empty<global::System.Type>(), null);
            var property27 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>>(options, info27);
            property27.IsGetNullable = false;
            property27.IsSetNullable = false;
            properties[27] = property27;

            var info28 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.StateMembership>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).StateOf,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).StateOf = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StateOf",
                JsonPropertyName = null
            };
            info28.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StateOf", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StateMembership), System.Array.Empty<global::System.Type>(), null);
            var property28 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.StateMembership>(options, info28);
            properties[28] = property28;

            var info29 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.AnswerPart?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerOf,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerOf = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AnswerOf",
                JsonPropertyName = null
            };
            info29.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerOf", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AnswerPart), System.Array.Empty<global::System.Type>(), null);
            var property29 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AnswerPart?>(options, info29);
            properties[29] = property29;

            var info30 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.TooltipSpec?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Tooltip,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Tooltip = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tooltip",
                JsonPropertyName = null
            };
            info30.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Tooltip", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TooltipSpec), System.Array.Empty<global::System.Type>(), null);
            var property30 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.TooltipSpec?>(options, info30);
            properties[30] = property30;

            var info31 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.AccessibilityInfo>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Accessibility,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Accessibility = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Accessibility",
                JsonPropertyName = null
            };
            info31.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Accessibility", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AccessibilityInfo), System.Array.Empty<global::System.Type>(), null);
            var property31 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AccessibilityInfo>(options, info31);
            property31.IsGetNullable = false;
            property31.IsSetNullable = false;
            properties[31] = property31;

            var info32 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.TimelineInfo>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Timeline,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Timeline = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Timeline",
                JsonPropertyName = null
            };
            info32.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Timeline", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TimelineInfo), System.Array.Empty<global::System.Type>(), null);
            var property32 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.TimelineInfo>(options, info32);
            property32.IsGetNullable = false;
            property32.IsSetNullable = false;
            properties[32] = property32;

            var info33 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).WidthMode,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).WidthMode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WidthMode",
                JsonPropertyName = null
            };
            info33.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("WidthMode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), System.Array.Empty<global::System.Type>(), null);
            var property33 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SizeMode>(options, info33);
            properties[33] = property33;

            var info34 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).HeightMode,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).HeightMode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HeightMode",
                JsonPropertyName = null
            };
            info34.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("HeightMode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), System.Array.Empty<global::System.Type>(), null);
            var property34 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SizeMode>(options, info34);
            properties[34] = property34;

            var info35 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MinWidth,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MinWidth = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinWidth",
                JsonPropertyName = null
            };
            info35.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinWidth", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property35 = JsonMetadataServices.CreatePropertyInfo<double>(options, info35);
            properties[35] = property35;

            var info36 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxWidth,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxWidth = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxWidth",
                JsonPropertyName = null
            };
            info36.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxWidth", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property36 = JsonMetadataServices.CreatePropertyInfo<double>(options, info36);
            properties[36] = property36;

            var info37 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MinHeight,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MinHeight = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinHeight",
                JsonPropertyName = null
            };
            info37.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinHeight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property37 = JsonMetadataServices.CreatePropertyInfo<double>(options, info37);
            properties[37] = property37;

            var info38 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxHeight,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).MaxHeight = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxHeight",
                JsonPropertyName = null
            };
            info38.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxHeight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property38 = JsonMetadataServices.CreatePropertyInfo<double>(options, info38);
            properties[38] = property38;

            var info39 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Grow,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Grow = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Grow",
                JsonPropertyName = null
            };
            info39.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Grow", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property39 = JsonMetadataServices.CreatePropertyInfo<double>(options, info39);
            properties[39] = property39;

            var info40 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AspectRatio,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AspectRatio = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AspectRatio",
                JsonPropertyName = null
            };
            info40.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AspectRatio", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property40 = JsonMetadataServices.CreatePropertyInfo<double>(options, info40);
            properties[40] = property40;

            var info41 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Order,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Order = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Order",
                JsonPropertyName = null
            };
            info41.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Order", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Array.Empty<global::System.Type>(), null);
            var property41 = JsonMetadataServices.CreatePropertyInfo<int>(options, info41);
            properties[41] = property41;

            var info42 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Priority,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Priority = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Priority",
                JsonPropertyName = null
            };
            info42.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Priority", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Array.Empty<global::System.Type>(), null);
            var property42 = JsonMetadataServices.CreatePropertyInfo<int>(options, info42);
            properties[42] = property42;

            var info43 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMin,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMin = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FontMin",
                JsonPropertyName = null
            };
            info43.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMin", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property43 = JsonMetadataServices.CreatePropertyInfo<double>(options, info43);
            properties[43] = property43;

            var info44 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMax,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FontMax = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FontMax",
                JsonPropertyName = null
            };
            info44.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMax", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property44 = JsonMetadataServices.CreatePropertyInfo<double>(options, info44);
            properties[44] = property44;

            var info45 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.MediaFit>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Fit,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Fit = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fit",
                JsonPropertyName = null
            };
            info45.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.MediaFit), System.Array.Empty<global::System.Type>(), null);
            var property45 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.MediaFit>(options, info45);
            properties[45] = property45;

            var info46 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusX,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusX = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FocusX",
                JsonPropertyName = null
            };
            info46.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusX", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property46 = JsonMetadataServices.CreatePropertyInfo<double>(options, info46);
            properties[46] = property46;

            var info47 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusY,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).FocusY = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FocusY",
                JsonPropertyName = null
            };
            info47.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusY", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(double), System.Array.Empty<global::System.Type>(), null);
            var property47 = JsonMetadataServices.CreatePropertyInfo<double>(options, info47);
            properties[47] = property47;

            var info48 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerColumns,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AnswerColumns = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AnswerColumns",
                JsonPropertyName = null
            };
            info48.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerColumns", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Array.Empty<global::System.Type>(), null);
            var property48 = JsonMetadataServices.CreatePropertyInfo<int>(options, info48);
            properties[48] = property48;

            var info49 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.ParagraphAlign>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ParagraphAlign,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ParagraphAlign = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ParagraphAlign",
                JsonPropertyName = null
            };
            info49.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ParagraphAlign", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ParagraphAlign), System.Array.Empty<global::System.Type>(), null);
            var property49 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ParagraphAlign>(options, info49);
            properties[49] = property49;

            var info50 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.Insets>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Margin,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Margin = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Margin",
                JsonPropertyName = null
            };
            info50.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Margin", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.Insets), System.Array.Empty<global::System.Type>(), null);
            var property50 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.Insets>(options, info50);
            properties[50] = property50;

            var info51 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.AlignSelf>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).AlignSelf,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).AlignSelf = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AlignSelf",
                JsonPropertyName = null
            };
            info51.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AlignSelf", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AlignSelf), System.Array.Empty<global::System.Type>(), null);
            var property51 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AlignSelf>(options, info51);
            properties[51] = property51;

            var info52 = new JsonPropertyInfoValues<global::NortaRo.Core.Model.BreakpointOverrides>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).Overrides,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).Overrides = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Overrides",
                JsonPropertyName = null
            };
            info52.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Overrides", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.BreakpointOverrides), System.Array.Empty<global::System.Type>(), null);
            var property52 = JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.BreakpointOverrides>(options, info52);
            property52.IsGetNullable = false;
            property52.IsSetNullable = false;
            properties[52] = property52;

            var info53 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).PlaceholderIdx,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).PlaceholderIdx = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PlaceholderIdx",
                JsonPropertyName = null
            };
            info53.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("PlaceholderIdx", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<int>), System.Array.Empty<global::System.Type>(), null);
            var property53 = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info53);
            properties[53] = property53;

            var info54 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).TextStyleId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).TextStyleId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TextStyleId",
                JsonPropertyName = null
            };
            info54.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("TextStyleId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property54 = JsonMetadataServices.CreatePropertyInfo<string>(options, info54);
            properties[54] = property54;

            var info55 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).ShapeStyleId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).ShapeStyleId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShapeStyleId",
                JsonPropertyName = null
            };
            info55.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ShapeStyleId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property55 = JsonMetadataServices.CreatePropertyInfo<string>(options, info55);
            properties[55] = property55;

            var info56 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).OverriddenProps,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).OverriddenProps = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OverriddenProps",
                JsonPropertyName = null
            };
            info56.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("OverriddenProps", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<string>), System.Array.Empty<global::System.Type>(), null);
            var property56 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info56);
            properties[56] = property56;

            var info57 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolId,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SymbolId",
                JsonPropertyName = null
            };
            info57.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property57 = JsonMetadataServices.CreatePropertyInfo<string>(options, info57);
            properties[57] = property57;

            var info58 = new JsonPropertyInfoValues<global::System.Nullable<global::NortaRo.Core.Model.SymbolOverride>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolOverrides,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.SlideObject)obj).SymbolOverrides = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SymbolOverrides",
                JsonPropertyName = null
            };
            info58.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolOverrides", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<global::NortaRo.Core.Model.SymbolOverride>), System.Array.Empty<global::System.Type>(), null);
            var property58 = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::NortaRo.Core.Model.SymbolOverride>>(options, info58);
            properties[58] = property58;

            var info59 = new JsonPropertyInfoValues<bool>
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
                NumberHandling = null,
                PropertyName = "SupportsText",
                JsonPropertyName = null
            };
            info59.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SupportsText", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(bool), System.Array.Empty<global::System.Type>(), null);
            var property59 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info59);
            properties[59] = property59;

            var info60 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.ModelObject)obj).Id,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            info60.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<global::System.Type>(), null);
            var property60 = JsonMetadataServices.CreatePropertyInfo<string>(options, info60);
            property60.Order = -100;
            property60.IsGetNullable = false;
            property60.IsSetNullable = false;
            properties[60] = property60;

            var info61 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.ModelObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.ModelObject)obj).ExtensionData = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null
            };
            info61.AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), System.Array.Empty<global::System.Type>(), null);
            var property61 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>(options, info61);
            properties[61] = property61;

            return properties;
        }
    }
}
