using System.Globalization;
using System.Reflection;

namespace NortaRo.Core.Commands;

/// <summary>
/// A single-property change as an undoable command, reflected by name — the same mechanism a
/// form field uses to write a property, just reversible.
///
/// <para>
/// Snapshots the old value at construction (so the command records where it started, not where
/// it ended) and can merge with the one before it when the same property on the same object is
/// changed again — dragging a slider fires dozens of writes, and undoing a drag should step
/// back once, not once per pixel.
/// </para>
/// </summary>
public sealed class SetPropertyCommand<T> : IMergeableCommand, IPropertyWriteCommand
{
    private readonly Action<T> _setter;
    private readonly T _oldValue;
    private T _newValue;

    public SetPropertyCommand(
        object target,
        string propertyName,
        Func<T> getter,
        Action<T> setter,
        T newValue,
        string? description = null)
    {
        // Null is rejected because Target is the merge key, and a null target could merge with any
        // other null-target command.
        Target = target ?? throw new ArgumentNullException(nameof(target));
        PropertyName = propertyName;
        _setter = setter;
        // The getter runs immediately, so the command must be built before the setter is applied
        // anywhere.
        _oldValue = getter();
        _newValue = newValue;
        Description = description ?? $"Change {propertyName}";
    }

    public object Target { get; }
    public string PropertyName { get; }
    public T OldValue => _oldValue;
    public T NewValue => _newValue;

    public string Description { get; }

    public void Execute() => _setter(_newValue);
    public void Undo() => _setter(_oldValue);

    public bool TryMerge(IModelCommand next)
    {
        // Target is compared with != on object, which is reference equality, so two equal-valued
        // records stay separate steps.
        if (next is not SetPropertyCommand<T> other ||
            other.Target != Target ||
            other.PropertyName != PropertyName ||
            other.Description != Description)
            return false;
        // Only the end value moves forward; _oldValue stays at the first command's snapshot, so
        // one Undo reverts the whole drag.
        _newValue = other._newValue;
        return true;
    }
}

/// <summary>
/// Entry points for building property commands without naming <c>T</c> at the call site, rather
/// than rebuilding a getter/setter pair by hand per property.
/// </summary>
public static class SetPropertyCommand
{
    /// <summary>
    /// The boxed variant: the property's declared type is resolved by reflection, and the value
    /// is converted to it (numeric types tolerate each other; enums accept their own name). This
    /// is the shape every UI control wants — a textbox, a checkbox, a combo box and a colour
    /// picker all hold <c>object?</c> until they write back.
    /// </summary>
    public static IModelCommand Create(object target, string propertyName, object? value,
        string? description = null)
    {
        ArgumentNullException.ThrowIfNull(target);

        var prop = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
            ?? throw new ArgumentException($"{target.GetType().Name} has no property '{propertyName}'.", nameof(propertyName));
        // Init-only setters are public but carry the IsExternalInit modifier on their return; they
        // are rejected along with private or missing setters.
        if (prop.SetMethod is not { IsPublic: true } ||
            prop.SetMethod.ReturnParameter.GetRequiredCustomModifiers().Any(m => m.Name == "IsExternalInit"))
            throw new ArgumentException($"{target.GetType().Name}.{propertyName} is not settable.", nameof(propertyName));

        // Convert here rather than casting in the setter, so a numeric box can hand over the
        // decimal it parsed and get an int, and a combo box can hand over the enum name it holds.
        if (value is not null && !prop.PropertyType.IsInstanceOfType(value))
        {
            // Nullable properties convert to the underlying type: a decimal 3.0m going to an int?
            // property becomes 3.
            var target_ = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            // Enum.Parse is case-sensitive here and throws on an unknown name; any other mismatch
            // goes to Convert.ChangeType, which throws when no conversion exists.
            value = target_.IsEnum && value is string s
                ? Enum.Parse(target_, s)
                : Convert.ChangeType(value, target_, CultureInfo.InvariantCulture);
        }

        // Instantiated over object?, so merging matches only other boxed commands, never a typed
        // SetPropertyCommand<T> for the same property.
        return new SetPropertyCommand<object?>(
            target, propertyName,
            getter: () => prop.GetValue(target),
            setter: v => prop.SetValue(target, v),
            newValue: value,
            description: description);
    }

    /// <summary>The type-checked variant, for callers that already have a typed getter/setter.</summary>
    public static SetPropertyCommand<T> Create<T>(
        object target, string propertyName, Func<T> getter, Action<T> setter, T value,
        string? description = null) =>
        new(target, propertyName, getter, setter, value, description);
}
