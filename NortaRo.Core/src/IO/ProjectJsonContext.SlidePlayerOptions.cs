/*
 * Supplies the System.Text.Json contract for SlidePlayerOptions inside ProjectJsonContext, so the
 * serializer can read and write that model from metadata declared here instead of discovering it
 * at run time. The public SlidePlayerOptions property fetches the contract once through
 * Options.GetTypeInfo and caches it in _SlidePlayerOptions. Create_SlidePlayerOptions builds the
 * object contract, and SlidePlayerOptionsPropInit supplies the thirteen property entries when the
 * serializer asks for them. Writing reads eleven values through getters plus the read-only
 * IsDefault. Reading collects the eleven values into an argument array and builds the object in
 * one initializer, because the property setters throw and cannot assign them one by one.
 */
#nullable enable
#pragma warning disable CS0162
#pragma warning disable CS1591
#pragma warning disable EXTEXP0001

namespace NortaRo.Core.IO
{
    using global::NortaRo.Core.Model;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlidePlayerOptions> SlidePlayerOptions
        {
            // The ??= pattern caches the first result, so later reads skip the options lookup. Two
            // threads reading this for the first time may each call GetTypeInfo, and the field
            // keeps whichever assignment runs last. The cast to the generic JsonTypeInfo holds
            // because the request is typed with typeof(SlidePlayerOptions).
            get => _SlidePlayerOptions ?? (_SlidePlayerOptions = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlidePlayerOptions>)Options.GetTypeInfo(typeof(global::NortaRo.Core.Model.SlidePlayerOptions)));
        }

        /// <summary>
        /// Builds the contract for one JsonSerializerOptions instance. The same options object is
        /// captured below and passed to SlidePlayerOptionsPropInit, so every property converter is
        /// resolved against the options that own this contract.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlidePlayerOptions> Create_SlidePlayerOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call returns true, its out value is used as it stands and none of the
            // object metadata below is built. Only a false result leads to the CreateObjectInfo
            // path, and the resolver stamp further down runs in both cases.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::NortaRo.Core.Model.SlidePlayerOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::NortaRo.Core.Model.SlidePlayerOptions> jsonTypeInfo))
            {
                // CreateObjectInfo receives delegates rather than finished data. The property list
                // and the constructor parameter list are produced only when the serializer calls
                // the initializers, not when this method runs.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::NortaRo.Core.Model.SlidePlayerOptions>(options, new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::NortaRo.Core.Model.SlidePlayerOptions>
                {
                    // With no parameterless creator, deserialization fills an object array and
                    // calls ObjectWithParameterizedConstructorCreator, which assigns all eleven
                    // values in one object initializer. Index i of args must match properties[i]
                    // and the matching constructor parameter entry. For example, a JSON Swipe
                    // value lands in args[3] and becomes Swipe, and NextGate is the only type
                    // taken from args[10]. Reordering either list without the other would assign
                    // values to the wrong members or fail the cast. The attribute factory finds
                    // the empty instance constructor through reflection only when attributes are
                    // requested.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::NortaRo.Core.Model.SlidePlayerOptions() { PrevButton = (global::NortaRo.Core.Model.OptionOverride)args[0], NextButton = (global::NortaRo.Core.Model.OptionOverride)args[1], SubmitButton = (global::NortaRo.Core.Model.OptionOverride)args[2], Swipe = (global::NortaRo.Core.Model.OptionOverride)args[3], Menu = (global::NortaRo.Core.Model.OptionOverride)args[4], Seekbar = (global::NortaRo.Core.Model.OptionOverride)args[5], Title = (global::NortaRo.Core.Model.OptionOverride)args[6], Resources = (global::NortaRo.Core.Model.OptionOverride)args[7], AllowSeeking = (global::NortaRo.Core.Model.OptionOverride)args[8], BackgroundAudio = (global::NortaRo.Core.Model.OptionOverride)args[9], NextEnabled = (global::NortaRo.Core.Model.NextGate)args[10] },
                    PropertyMetadataInitializer = _ => SlidePlayerOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = SlidePlayerOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = SlidePlayerOptionsSerializeHandler
                });
                // A null type-level setting leaves number handling to whatever
                // JsonSerializerOptions.NumberHandling specifies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Records this context as the resolver that produced the contract, including when the
            // converter branch supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            // The caller receives the contract with OriginatingResolver already set in either
            // branch.
            return jsonTypeInfo;
        }

        /// <summary>
        /// Static, so it keeps no state between calls. It is invoked through the
        /// PropertyMetadataInitializer lambda, which ignores its own argument and passes the
        /// options captured by Create_SlidePlayerOptions.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SlidePlayerOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Holds 13 entries: eleven read and written values at indexes 0 to 10, an
            // always-ignored bool at 11 and a read-only bool at 12. Properties are written in this
            // array order.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];
            // PrevButton is entry 0 and pairs with args[0] in the creator. Its setter throws
            // because the member is init-only, so a value read from JSON can reach the object only
            // through the argument array. A null Converter means the converter for OptionOverride
            // is looked up from the options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // With JsonPropertyName null, the JSON name is the PropertyName, adjusted by the
                // options' naming policy if one is set. With IgnoreCondition null, the options'
                // default ignore condition decides whether a value is skipped.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).PrevButton,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PrevButton",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("PrevButton", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // NextButton is entry 1 and pairs with args[1]. It uses the same OptionOverride
            // pattern as PrevButton: a getter for writing, a throwing setter, and reading only
            // through the creator.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // Only the getter, the PropertyName and the reflection lookup name differ from
                // entry 0. All three must name the same member, or the attribute lookup and the
                // JSON name will disagree.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).NextButton,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NextButton",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("NextButton", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // SubmitButton is entry 2 and pairs with args[2]. Renaming it in the model means
            // changing the getter, the PropertyName string and the GetProperty string together.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // Public, non-virtual instance property with no custom converter and no
                // JsonInclude. The serializer treats it like the other OptionOverride entries.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).SubmitButton,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SubmitButton",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("SubmitButton", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Swipe is entry 3 and pairs with args[3]. In the trace above, a JSON "Swipe" member
            // is routed here by name and then placed at index 3 for the creator.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // The GetProperty lookup passes typeof(OptionOverride) as the return type, so a
                // change to the model property's type must also be made here and in the generic
                // argument.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).Swipe,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Swipe",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("Swipe", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Menu is entry 4 and pairs with args[4]. Writing reads the current value through the
            // getter. Reading never calls the throwing setter because the parameterized creator
            // handles construction.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // Not extension data, so unknown JSON members are not collected into this
                // property.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).Menu,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Menu",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("Menu", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Seekbar is entry 5 and pairs with args[5]. Its array position also fixes where it
            // appears in the written JSON object, between Menu and Title.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // NumberHandling is left at default, so the options' number handling applies to
                // this property as well.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).Seekbar,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Seekbar",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("Seekbar", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Title is entry 6 and pairs with args[6]. Its value has the OptionOverride type even
            // though the name suggests text, so the OptionOverride converter from the options
            // formats it.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // The DeclaringType is SlidePlayerOptions, which is the type the getter lambda
                // casts its argument to.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).Title,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Title",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Resources is entry 7 and pairs with args[7]. The cast inside the getter would throw
            // if it received an object of another type, but this list is used only for
            // SlidePlayerOptions.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // Same flags as the other OptionOverride entries: public, non-virtual, no ignore
                // override and no JsonInclude.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).Resources,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Resources",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("Resources", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // AllowSeeking is entry 8 and pairs with args[8]. It is an OptionOverride rather than
            // a bool, so its JSON form is whatever the OptionOverride converter produces.
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // The AttributeProviderFactory runs only when attributes for this property are
                // requested, so the reflection lookup is not part of ordinary reads and writes.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).AllowSeeking,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AllowSeeking",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("AllowSeeking", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // BackgroundAudio is entry 9 and pairs with args[9]. It is the value that is stored,
            // while PlaysBackgroundAudio at index 11 is excluded from JSON.
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.OptionOverride>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.OptionOverride>
            {
                // Same getter and setter pattern as the entries before it. Only this stored value
                // takes part in reading and writing.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).BackgroundAudio,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BackgroundAudio",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("BackgroundAudio", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.OptionOverride), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // NextEnabled is entry 10 and pairs with args[10]. It is the only entry of type
            // NextGate, so its converter is resolved for NextGate and the creator casts args[10]
            // to NextGate rather than OptionOverride.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.NextGate>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.NextGate>
            {
                // The lookup name and the type passed to GetProperty must stay NextEnabled and
                // NextGate to match the getter.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).NextEnabled,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NextEnabled",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("NextEnabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::NortaRo.Core.Model.NextGate), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // PlaysBackgroundAudio has IgnoreCondition set to Always and has neither getter nor
            // setter. It is never written, and a read cannot reach the instance. The entry still
            // describes the member so its attributes can be found through the factory.
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                // Getter and Setter are null because an always-ignored property is never read from
                // or written to the object.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PlaysBackgroundAudio",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("PlaysBackgroundAudio", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // IsDefault is written from its getter but has no setter and no creator argument. A
            // JSON IsDefault value therefore cannot change a deserialized object, and the model
            // recomputes it from the other members when it is read. If the options set
            // IgnoreReadOnlyProperties, it is left out of the output as well.
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                // IgnoreCondition is null here, unlike entry 11, so IsDefault is written whenever
                // the options' default ignore rules allow it.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlidePlayerOptions),
                Converter = null,
                Getter = static obj => ((global::NortaRo.Core.Model.SlidePlayerOptions)obj).IsDefault,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsDefault",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlidePlayerOptions).GetProperty("IsDefault", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), Array.Empty<global::System.Type>(), modifiers: null)
            });
            // Returns the completed 13-entry array to the PropertyMetadataInitializer lambda. The
            // serializer uses it to build the property list for this contract.
            return properties;
        }
    }
}
