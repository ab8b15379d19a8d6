#pragma warning disable CS8669
namespace NortaRo.Core.IO
{
    using System.Text.Json;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class ProjectJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Creates a new array and new JsonPropertyInfo objects on every call, and caches nothing
        /// here, so any reuse is up to the caller. Every entry is built against the options passed
        /// in. For each entry that leaves a field null, the options supply the converter, naming
        /// policy, ignore default and number handling. An entry's array position is its place in
        /// the written JSON, with two exceptions: Id is moved forward by an explicit Order, and the
        /// extension data entries are written after the regular members.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DropdownObjectPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length must match the slots filled below, because every slot is addressed by a
            // literal index. To add a property, raise this count and give the new entry the next
            // free slot. Otherwise the assignment throws IndexOutOfRangeException, and a count
            // larger than the slots filled leaves null entries at the end.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[68];

            // Slot 0 is Items, a List<string> with both a getter and a setter. Because a setter
            // exists and this entry sets no creation handling, reading JSON builds a new list and
            // assigns it. Whatever list the object already held is replaced rather than added to,
            // unless the options prefer populating. An input of ["a","b"] therefore leaves exactly
            // two entries.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
            {
                // IsProperty marks the member as a property rather than a field. IsPublic true
                // lets the entry take part without a JsonInclude attribute, and HasJsonInclude
                // false records that none is present. These flags recur unchanged in every block
                // below.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).Items,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).Items = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Items",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("Items", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The type argument is inferred from info0. JsonPropertyName is null, so the JSON
            // member name is PropertyName passed through the options' naming policy: "Items" with
            // no policy, or "items" under camel case. Name matching on read is case-sensitive
            // unless the options enable case-insensitive matching. Converter is null, so the
            // List<string> converter is looked up from the options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // The flag can only be cleared after creation, because it lives on the returned
            // JsonPropertyInfo. It must also be set before the owning metadata is first used,
            // since the entry becomes read-only then and later changes throw
            // InvalidOperationException. With RespectNullableAnnotations on in the options, a null
            // Items makes writing throw instead of producing JSON null.
            properties[0].IsGetNullable = false;
            // This is the read-side counterpart: under RespectNullableAnnotations, "Items": null
            // in the input raises a JsonException rather than storing null. With that option off,
            // neither flag has a visible effect. In that case the `value!` in the setter only
            // quiets the nullable warning, and null would be assigned as it is.
            properties[0].IsSetNullable = false;

            // Slot 1 is Placeholder, declared as string?. Neither nullability flag is cleared
            // afterwards, so null is accepted on read and emitted on write. IgnoreCondition is
            // null, so the options' DefaultIgnoreCondition decides whether a null Placeholder is
            // written as "Placeholder": null or left out entirely.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                // Converter stays null in every block of this method, so each property type is
                // resolved through the options. A converter registered there for a type applies to
                // every matching entry below without edits to this code.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).Placeholder,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).Placeholder = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Placeholder",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("Placeholder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // This is the same call as slot 0, but with the type argument spelled out. The
            // explicit and inferred forms produce the same kind of JsonPropertyInfo.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info1);

            // Slot 2 is SelectedIndex, an int. The metadata imposes no range, so -1, or an index
            // past the end of Items, is stored as given; any bound check belongs to the property
            // setter. `value!` on a value type changes nothing at run time.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                // NumberHandling null defers to the options. With the default strict handling,
                // "SelectedIndex": "3" fails with a JsonException. AllowReadingFromString in the
                // options would accept it and store 3.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).SelectedIndex,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).SelectedIndex = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SelectedIndex",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("SelectedIndex", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The type argument is inferred as Int32 from info2. A JSON value that is not a whole
            // number, such as 2.5, fails on read instead of being truncated. So does one outside
            // the Int32 range, such as 3000000000.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            // Slot 3 is Writes, typed DropdownWrites?. The attribute lookup below uses
            // typeof(DropdownWrites) without the `?`, because a nullable reference annotation has
            // no runtime type of its own. Compare slot 27, where a nullable value type has to be
            // spelled out. The nested object goes through whatever metadata the options resolve
            // for DropdownWrites, and null is allowed in both directions.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.DropdownWrites?>
            {
                // AttributeProviderFactory runs only when something asks for the property's
                // attributes. It finds the PropertyInfo by name, with public or non-public
                // instance binding, an exact return type and an empty index list, so it never
                // matches an indexer. If the property's declared type differs from the type named
                // here, the lookup returns null.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).Writes,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).Writes = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Writes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("Writes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.DropdownWrites), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The type argument carries the nullable annotation, and none of the nullability flags
            // are changed afterwards. The entry therefore keeps the default, which lets null
            // through on both sides.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.DropdownWrites?>(options, info3);

            // Slot 4 is FontSize, a double. Writing NaN or an infinity fails unless the options'
            // number handling allows named floating-point literals. With that flag set, these
            // values are written as the strings "NaN", "Infinity" or "-Infinity" and read back the
            // same way.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).FontSize,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).FontSize = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FontSize",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("FontSize", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info4);

            // Slot 5 is VariableName, a string? with no nullability flags cleared. An absent
            // member leaves the property at whatever value the object already had. An explicit
            // null overwrites that value with null.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).VariableName,
                Setter = static (obj, value) => ((global::NortaRo.Core.Model.DropdownObject)obj).VariableName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "VariableName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("VariableName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No flags follow this call, so "VariableName": null is stored as null even when
            // RespectNullableAnnotations is on.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info5);

            // Slot 6 is StartIndex, which has a getter but a null Setter. It is written on
            // serialization, but any "StartIndex" member in the input is skipped on read. If the
            // options set IgnoreReadOnlyProperties, it is left out of the output as well. A loaded
            // object's StartIndex never comes from the JSON.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).StartIndex,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StartIndex",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("StartIndex", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The entry still gets a full JsonPropertyInfo even though its value is only ever
            // taken from the object. The missing setter is the only thing that keeps
            // deserialization away from it.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info6);

            // Slot 7 is ShownText, another getter-only member, typed string without `?`. Nothing
            // is ever read into it, so only the get side receives a nullability flag below.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.DropdownObject),
                Converter = null,
                Getter = static (obj) => ((global::NortaRo.Core.Model.DropdownObject)obj).ShownText,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShownText",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.DropdownObject).GetProperty("ShownText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info7);
            // Under RespectNullableAnnotations, a null returned by the ShownText getter makes
            // serialization throw. There is no IsSetNullable line, because there is no setter to
            // guard.
            properties[7].IsGetNullable = false;

            // Slot 8 starts the members declared on SlideObject. The casts in these delegates
            // succeed only because DropdownObject instances are SlideObject instances. Kind is
            // marked JsonIgnoreCondition.Always and has no getter or setter, so it is never
            // written and never assigned from JSON.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                // Getter and Setter are both null here. Under IgnoreCondition.Always, neither
                // would be called even if they were supplied.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info8);
            // This flag has no effect while the entry is ignored. It would matter only if the
            // ignore condition on this entry were changed before the metadata is locked.
            properties[8].IsGetNullable = false;

            // Slot 9 is Name, a non-nullable string with both accessors. An absent "Name" member
            // leaves the existing value untouched. Only an explicit null reaches the nullability
            // checks below.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info9);
            // Both sides are marked non-nullable. With RespectNullableAnnotations, a null Name is
            // refused on write and an incoming null is refused on read. Without that option, both
            // pass through unchanged.
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            // Slots 10 to 13 hold X, Y, Width and Height as doubles, with no converter or number
            // handling of their own. Each is assigned on its own as its member is read, so a
            // loaded object can hold any combination of values, including a negative Width.
            // Nothing in this metadata relates one value to another.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("X", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info10);

            // Y accepts any JSON number form, including exponent notation: 1.5e2 in the input
            // arrives as 150.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Y", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info11);

            // Width is a plain double. A JSON integer such as 200 is read as 200.0 and written
            // back as 200, since the writer emits whole doubles without a fractional part.
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Width", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info12);

            // Height follows the same rules as Width. MinHeight and MaxHeight further down are
            // separate entries, and they are not applied to this value while reading.
            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Height", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info13);

            // Slot 14 is Rotation, stored exactly as read. No wrapping into a fixed range happens
            // at this layer, so 450 stays 450 rather than becoming 90.
            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Rotation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info14);

            // Slot 15 is Opacity, which is also left unclamped here. A value of 1.5 or -0.2
            // reaches the setter unchanged.
            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Opacity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info15);

            // Slots 16 and 17, Fill and Stroke, are nullable strings. Their text is carried over
            // as is: JSON escapes are decoded on read, and the writer's encoder escapes characters
            // again on write.
            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fill", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info16);

            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Stroke", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info17);

            // Slot 18 is StrokeWidth, a double with no link to Stroke. A width is kept even when
            // Stroke is null.
            var info18 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeWidth", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[18] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info18);

            // Slot 19 is CornerRadius, unbounded like the other doubles. It is not compared
            // against Width or Height here, so a radius larger than half the size is stored
            // unchanged.
            var info19 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("CornerRadius", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[19] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info19);

            // Slot 20 is Text, which holds a RichText object or null. The nested value is read and
            // written through the metadata the options resolve for RichText, so its JSON layout is
            // defined there. On read, a fresh RichText is built and assigned through this setter,
            // replacing the old one.
            var info20 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.RichText?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.RichText), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[20] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.RichText?>(options, info20);

            // Slot 21 is FontScale, a double. FontMin and FontMax in slots 49 and 50 are separate
            // members and are not used to limit this value while reading.
            var info21 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontScale", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[21] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info21);

            // Slot 22 is Hidden, a bool, so the JSON must hold literal true or false. Strings such
            // as "true" and numbers such as 1 are rejected, because number handling does not apply
            // to booleans.
            var info22 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Hidden", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[22] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info22);

            // Slot 23 is Effects, a non-nullable ObjectEffects object. Reading builds a new
            // instance and assigns it through the setter, so the existing one is replaced, unless
            // the options prefer populating existing objects.
            var info23 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectEffects>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Effects", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ObjectEffects), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[23] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ObjectEffects>(options, info23);
            // With RespectNullableAnnotations on, a null Effects makes writing throw, and a JSON
            // null for it makes reading throw. With the option off, null is accepted and stored.
            properties[23].IsGetNullable = false;
            properties[23].IsSetNullable = false;

            // Slot 24 is StrokeDash, which has no converter of its own. Its JSON form comes from
            // whatever the options resolve for the StrokeDash type. For an enum with no string
            // converter registered, that form is the underlying number.
            var info24 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.StrokeDash>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StrokeDash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StrokeDash), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[24] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.StrokeDash>(options, info24);

            // Slots 25 and 26 are the two flip flags, FlipH and FlipV. Each is a plain bool, read
            // and written independently of the other.
            var info25 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipH", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[25] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info25);

            var info26 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FlipV", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[26] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info26);

            // Slot 27 is Cursor, a nullable value type, so typeof(ObjectCursor?) names
            // Nullable<ObjectCursor>. The lookup below must use that type to match the property
            // exactly. A JSON null becomes a Cursor with no value; any other JSON value is read as
            // an ObjectCursor and wrapped.
            var info27 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ObjectCursor?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Cursor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ObjectCursor?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[27] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ObjectCursor?>(options, info27);

            // Slot 28 is ButtonSet, a nullable string with no extra flags. Null is accepted in
            // both directions.
            var info28 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ButtonSet", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[28] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info28);

            // Slots 29 to 31 are bools: LockAspectRatio, Locked and EditorHidden. Each is restored
            // only from its own member. A loaded LockAspectRatio of true does not cause
            // AspectRatio in slot 46 to be recomputed here.
            var info29 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("LockAspectRatio", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[29] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info29);

            var info30 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Locked", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[30] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info30);

            var info31 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("EditorHidden", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[31] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info31);

            // Slot 32 is InitialState, a non-nullable string. Its get side and set side are both
            // flagged below.
            var info32 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("InitialState", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[32] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info32);
            // These two flags make a null InitialState an error in either direction under
            // RespectNullableAnnotations. The name itself is stored as given, with no check here
            // that it matches an entry in States.
            properties[32].IsGetNullable = false;
            properties[32].IsSetNullable = false;

            // Slot 33 is States, an ObservableCollection<ObjectState>. On read, a new collection
            // is built and assigned through the setter. Handlers attached to the previous
            // collection's CollectionChanged event therefore never see the loaded items. For
            // "States": [], the object ends up holding a new empty collection.
            var info33 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("States", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[33] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.ObjectModel.ObservableCollection<global::NortaRo.Core.Model.ObjectState>>(options, info33);
            // States is non-nullable on both sides. Under RespectNullableAnnotations, "States":
            // null is refused, instead of leaving the object without a collection.
            properties[33].IsGetNullable = false;
            properties[33].IsSetNullable = false;

            // Slots 34 to 36, StateOf, AnswerOf and Tooltip, are nullable nested objects. When
            // unset, each is written as JSON null, subject to the options' DefaultIgnoreCondition.
            // Each is restored through the metadata the options resolve for its own type.
            var info34 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.StateMembership?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("StateOf", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.StateMembership), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[34] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.StateMembership?>(options, info34);

            var info35 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.AnswerPart?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerOf", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AnswerPart), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[35] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AnswerPart?>(options, info35);

            var info36 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.TooltipSpec?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Tooltip", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TooltipSpec), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[36] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.TooltipSpec?>(options, info36);

            // Slot 37 is Accessibility, a non-nullable nested object. The flags below apply to it
            // just as they apply to Effects.
            var info37 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.AccessibilityInfo>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Accessibility", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AccessibilityInfo), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[37] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AccessibilityInfo>(options, info37);
            properties[37].IsGetNullable = false;
            properties[37].IsSetNullable = false;

            // Slot 38 is Timeline, also a non-nullable nested object. It is flagged on both sides
            // and replaced as a whole on read.
            var info38 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.TimelineInfo>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Timeline", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.TimelineInfo), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[38] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.TimelineInfo>(options, info38);
            properties[38].IsGetNullable = false;
            properties[38].IsSetNullable = false;

            // Slots 39 and 40, WidthMode and HeightMode, share the SizeMode type. They therefore
            // share whatever converter the options resolve for that type.
            var info39 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("WidthMode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[39] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SizeMode>(options, info39);

            var info40 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.SizeMode>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("HeightMode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SizeMode), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[40] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SizeMode>(options, info40);

            // Slots 41 to 44 are the minimum and maximum sizes. They are restored independently,
            // so a document can load a MinWidth greater than MaxWidth. Nothing in this metadata
            // compares them or applies them to Width and Height.
            var info41 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinWidth", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[41] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info41);

            var info42 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxWidth", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[42] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info42);

            var info43 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MinHeight", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[43] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info43);

            var info44 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("MaxHeight", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[44] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info44);

            // Slot 45 is Grow, a double restored as given. Slot 46, AspectRatio, is handled the
            // same way, with no division or consistency check against Width and Height.
            var info45 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Grow", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[45] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info45);

            var info46 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AspectRatio", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[46] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info46);

            // Slot 47 is Order, a model property holding an int. It is unrelated to
            // JsonPropertyInfo.Order. This entry leaves that serializer Order at 0; slot 66 uses
            // it to move Id forward in the output.
            var info47 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Order", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[47] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info47);

            // Slot 48 is Priority, an int under the same strict number rules as SelectedIndex. A
            // quoted value is rejected unless the options allow reading numbers from strings.
            var info48 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Priority", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[48] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info48);

            // Slots 49 and 50, FontMin and FontMax, are restored independently. Nothing here
            // requires FontMin to be the smaller value or applies either one to FontScale.
            var info49 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMin", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[49] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info49);

            var info50 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FontMax", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[50] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info50);

            // Slot 51 is Fit, a MediaFit value. It is written in whatever form the options resolve
            // for that type.
            var info51 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.MediaFit>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Fit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.MediaFit), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[51] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.MediaFit>(options, info51);

            // Slots 52 and 53, FocusX and FocusY, are doubles with no range applied at this layer.
            var info52 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusX", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[52] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info52);

            var info53 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("FocusY", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[53] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info53);

            // Slot 54 is AnswerColumns, an int. A count of zero or a negative count is read as
            // given.
            var info54 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AnswerColumns", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[54] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info54);

            // Slot 55 is named after its own type: the property and its type are both
            // ParagraphAlign, so the lookup below names ParagraphAlign twice.
            var info55 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.ParagraphAlign>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ParagraphAlign", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.ParagraphAlign), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[55] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.ParagraphAlign>(options, info55);

            // Slot 56 is Margin, typed Insets?. Null is allowed, and an incoming object replaces
            // the old one through the setter.
            var info56 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.Insets?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Margin", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.Insets), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[56] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.Insets?>(options, info56);

            // Slot 57 is AlignSelf, another property named after its type. No converter is set
            // here, so its form comes from the options.
            var info57 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.AlignSelf>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("AlignSelf", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.AlignSelf), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[57] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.AlignSelf>(options, info57);

            // Slot 58 is Overrides, a non-nullable BreakpointOverrides object. It is flagged on
            // both sides below and replaced as a whole on read.
            var info58 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.BreakpointOverrides>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("Overrides", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.BreakpointOverrides), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[58] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.BreakpointOverrides>(options, info58);
            properties[58].IsGetNullable = false;
            properties[58].IsSetNullable = false;

            // Slot 59 is PlaceholderIdx, an int?. "PlaceholderIdx": null clears it, 4 stores 4,
            // and a missing member leaves the old value. The lookup type is Int32?, so it matches
            // the Nullable<int> property exactly.
            var info59 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("PlaceholderIdx", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[59] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32?>(options, info59);

            // Slots 60 and 61 hold style ids as nullable strings. Nothing here checks that an id
            // refers to an existing style.
            var info60 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("TextStyleId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[60] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info60);

            var info61 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("ShapeStyleId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[61] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info61);

            // Slot 62 is OverriddenProps, a nullable List<string>. Unlike Items in slot 0, its
            // nullability flags are left alone, so null is a valid value. It is written as JSON
            // null whenever the ignore settings let nulls through.
            var info62 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("OverriddenProps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[62] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>?>(options, info62);

            // Slot 63 is SymbolId, a nullable string stored without any lookup.
            var info63 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[63] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info63);

            // Slot 64 is SymbolOverrides, a nullable value type like Cursor. The lookup therefore
            // names SymbolOverride? to match Nullable<SymbolOverride>.
            var info64 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::NortaRo.Core.Model.SymbolOverride?>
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SymbolOverrides", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::NortaRo.Core.Model.SymbolOverride?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[64] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::NortaRo.Core.Model.SymbolOverride?>(options, info64);

            // Slot 65 is SupportsText, which is always ignored and has no accessors. It takes no
            // part in reading or writing; the entry only records that the property exists.
            var info65 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                // As with Kind, both delegates are null, and the Always condition guarantees they
                // are never needed.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::NortaRo.Core.Model.SlideObject),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SupportsText",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.SlideObject).GetProperty("SupportsText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[65] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info65);

            // Slot 66 starts the two members declared on ModelObject. Id's entry is typed string?,
            // yet it is flagged non-nullable below. The flags, not the type argument, decide how
            // null is treated.
            var info66 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String?>
            {
                // DeclaringType is ModelObject here, so these delegates cast to that type. They
                // work for DropdownObject instances only because those instances are ModelObject
                // instances.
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[66] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String?>(options, info66);
            // Entries are sorted by Order before writing, and every other entry here stays at 0.
            // The value -100 places Id ahead of all of them, so the output begins with "Id" and
            // the remaining members follow in this array's sequence.
            properties[66].Order = -100;
            // Under RespectNullableAnnotations, a null Id is refused both when writing and when
            // reading. Without that option, a null Id is not rejected here, and a missing one
            // simply leaves the existing value.
            properties[66].IsGetNullable = false;
            properties[66].IsSetNullable = false;

            // Slot 67 is ExtensionData, the catch-all; a type may have only one such entry.
            // IsExtensionData true sends any input member that matches no other entry into this
            // dictionary, as a JsonElement keyed by the member's name. On write, the dictionary's
            // entries come out as top-level members after the regular ones, so unknown members
            // survive a load and a save.
            var info67 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Text.Json.JsonElement>>
            {
                // If ExtensionData is null when an unmatched member is read, a new dictionary is
                // created and assigned through this setter. That is why the setter is needed even
                // though the dictionary is only ever filled.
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
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::NortaRo.Core.Model.ModelObject).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No nullability flags are changed for the dictionary. Its keys are the unmatched
            // member names exactly as they appeared in the input, with no naming policy applied.
            properties[67] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Text.Json.JsonElement>>(options, info67);

            // The array is returned with all 68 slots filled, none left null. Its order is the
            // order used for writing, adjusted only by the Order set on Id.
            return properties;
        }
    }
}
