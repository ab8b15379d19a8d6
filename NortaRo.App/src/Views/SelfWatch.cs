using System.Windows;
using System.Windows.Data;

namespace NortaRo.App.Views;

/// <summary>
/// Watches a dependency property of an element without subclassing it: a private attached
/// property is bound to the watched property of the same element, and its change callback runs
/// the handler while the watch is attached.
/// </summary>
public static class SelfWatch
{
    /// <summary>Registers the attached watch property that calls <paramref name="changed"/> with the
    /// element whenever its watched value changes.</summary>
    public static DependencyProperty Register(string name, Type owner, Action<DependencyObject> changed) =>
        DependencyProperty.RegisterAttached(name, typeof(object), owner,
            new PropertyMetadata(null, (d, e) =>
            {
                if (BindingOperations.IsDataBound(d, e.Property)) changed(d);
            }));

    /// <summary>Starts watching <paramref name="source"/> on <paramref name="d"/> through
    /// <paramref name="watch"/>.</summary>
    public static void Watch(DependencyObject d, DependencyProperty watch, DependencyProperty source) =>
        BindingOperations.SetBinding(d, watch, new Binding { Path = new PropertyPath(source), Source = d, Mode = BindingMode.OneWay });

    /// <summary>Stops the watch; the handler is not called again until the next <see cref="Watch"/>.</summary>
    public static void Unwatch(DependencyObject d, DependencyProperty watch) =>
        BindingOperations.ClearBinding(d, watch);
}
