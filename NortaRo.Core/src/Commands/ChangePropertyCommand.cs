using System.Reflection;

namespace NortaRo.Core.Commands;

/// <summary>
/// Sets one public property of <c>target</c> by name, remembering the value given as the old one
/// for undo. The new value is converted to the property's type (numbers to each other, enums from
/// their name).
/// </summary>
public sealed class ChangePropertyCommand : IModelCommand
{
    private readonly object _target;
    private readonly PropertyInfo _property;
    private readonly object? _oldValue;
    private readonly object? _newValue;

    public ChangePropertyCommand(object target, string propertyName, object? oldValue, object? newValue,
        string? description = null)
    {
        _target = target ?? throw new ArgumentNullException(nameof(target));
        _property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
            ?? throw new ArgumentException($"{target.GetType().Name} has no property '{propertyName}'.", nameof(propertyName));
        _oldValue = oldValue;
        _newValue = Convert(newValue, _property.PropertyType);
        Description = description ?? $"Change {propertyName}";
    }

    public string Description { get; }

    public void Execute() => _property.SetValue(_target, _newValue);

    public void Undo() => _property.SetValue(_target, _oldValue);

    private static object? Convert(object? value, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value is null || target.IsInstanceOfType(value)) return value;
        if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
        return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
    }
}
