using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// A theme property whose value an object holds on its base and which can be overridden.
public sealed class OverridableProperty
{
	private readonly Func<SlideObject, object?> _getBase;
	private readonly Action<SlideObject, object?> _setBase;
	private readonly Func<PropOverrides, object?> _getOverride;
	private readonly Action<PropOverrides, object?> _setOverride;
	private readonly Func<SlideObject, bool>? _appliesTo;

	/// <summary>
	/// The four delegates read and write the value on an object's base and on a PropOverrides;
	/// appliesTo is an optional extra filter.
	/// </summary>
	internal OverridableProperty(string name, Type valueType, PropertyGroup group, bool containerOnly,
		Func<SlideObject, object?> getBase, Action<SlideObject, object?> setBase,
		Func<PropOverrides, object?> getOverride, Action<PropOverrides, object?> setOverride,
		Func<SlideObject, bool>? appliesTo = null)
	{
		Name = name;
		ValueType = valueType;
		Group = group;
		ContainerOnly = containerOnly;
		_getBase = getBase;
		_setBase = setBase;
		_getOverride = getOverride;
		_setOverride = setOverride;
		_appliesTo = appliesTo;
	}

	public string Name { get; }
	public Type ValueType { get; }
	public PropertyGroup Group { get; }

	/// Container-only properties apply only to containers.
	public bool ContainerOnly { get; }

	/// <summary>
	/// Both checks must pass: a container-only property needs a ContainerObject, and the optional
	/// filter defaults to true when not given.
	/// </summary>
	public bool AppliesTo(SlideObject obj) => (!ContainerOnly || obj is ContainerObject) && (_appliesTo?.Invoke(obj) ?? true);

	public object? GetBase(SlideObject obj) => _getBase(obj);
	public void SetBase(SlideObject obj, object? value) => _setBase(obj, value);
	/// <summary>
	/// Reads only the override record; whether a value is set there and wins over the base is
	/// decided by the caller.
	/// </summary>
	public object? GetOverride(PropOverrides overrides) => _getOverride(overrides);
	public void SetOverride(PropOverrides overrides, object? value) => _setOverride(overrides, value);

	public override string ToString() => Name;
}
