/*
 * Wraps one named property as four delegates: two read and write its value on an object's base,
 * and two read and write it in a PropOverrides. The class keeps no value of its own; each call
 * goes straight to the matching delegate.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// A theme property whose value an object holds on its base and which can be overridden.
public sealed class OverridableProperty
{
	private readonly Func<SlideObject, object?> _getBase;
	private readonly Action<SlideObject, object?> _setBase;
	private readonly Func<PropOverrides, object?> _getOverride;
	private readonly Action<PropOverrides, object?> _setOverride;
	/// <summary>
	/// Optional extra filter. When it is null, AppliesTo lets any object pass that the
	/// ContainerOnly rule allows.
	/// </summary>
	private readonly Func<SlideObject, bool>? _appliesTo;

	internal OverridableProperty(string Name, Type Type, PropertyGroup Group, bool OnlyForContainer,
		Func<SlideObject, object?> Get, Action<SlideObject, object?> Set,
		Func<PropOverrides, object?> GetOverride, Action<PropOverrides, object?> SetOverride,
		Func<SlideObject, bool>? AppliesTo = null)
	{
		this.Name = Name;
		ValueType = Type;
		this.Group = Group;
		ContainerOnly = OnlyForContainer;
		_getBase = Get;
		_setBase = Set;
		_getOverride = GetOverride;
		_setOverride = SetOverride;
		_appliesTo = AppliesTo;
	}

	public string Name { get; }
	public Type ValueType { get; }
	public PropertyGroup Group { get; }

	/// Container-only properties apply only to containers.
	public bool ContainerOnly { get; }

	/// <summary>
	/// Both tests must pass. Because &amp;&amp; short-circuits, a container-only property checked
	/// against a non-container returns false without calling the extra filter.
	/// </summary>
	public bool AppliesTo(SlideObject obj) => (!ContainerOnly || obj is ContainerObject) && (_appliesTo?.Invoke(obj) ?? true);

	public object? GetBase(SlideObject obj) => _getBase(obj);
	public void SetBase(SlideObject obj, object? value) => _setBase(obj, value);
	public object? GetOverride(PropOverrides overrides) => _getOverride(overrides);
	public void SetOverride(PropOverrides overrides, object? value) => _setOverride(overrides, value);

	public override string ToString() => Name;
}
