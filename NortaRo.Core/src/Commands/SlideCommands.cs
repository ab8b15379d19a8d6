/*
 * Builds one undoable command that moves a fixed slide's objects, layer by layer, into a static,
 * unpadded root container, turning their pixel positions and sizes into percentages of the stage.
 * Layer contents and geometry are captured when the command is built. Undo rebuilds the layers
 * from those captured values.
 */
namespace NortaRo.Core.Commands;

using NortaRo.Core.Model;

/// <summary>Switching a slide between the fixed stage and the percentage-based responsive root (<see cref="Slide.Root"/>).</summary>
public static class SlideCommands
{
    /// <summary>
    /// Wraps everything on the slide in a percentage-sized container.
    /// The root takes each existing position as a percentage of the stage; undo restores the geometry exactly.
    /// </summary>
    public static IModelCommand ConvertToResponsive(Project project, Slide slide)
    {
        if (slide.Mode == SlideLayoutMode.Responsive)
            throw new InvalidOperationException("The slide is already responsive.");
        var w = project.SlideWidth;
        var h = project.SlideHeight;
        // Each layer's original object list, captured before any change. Undo puts every layer
        // back to exactly this order.
        var before = slide.AllLayers().ToDictionary(l => l, l => l.Objects.ToList());
        var geometry = slide.AllObjects().ToDictionary(o => o, o => (o.X, o.Y, o.Width, o.Height, o.WidthMode, o.HeightMode));
        // Roots are created on the first execute and reused on later executes, so the same
        // container instance comes back after undo and redo.
        var roots = new Dictionary<Layer, ContainerObject>();
        return new DelegateCommand("Convert to Responsive",
            () =>
            {
                foreach (var (layer, objects) in before)
                {
                    if (!roots.TryGetValue(layer, out var root))
                    {
                        root = Slide.CreateRootContainer();
                        root.Mode = ContainerMode.Static;
                        root.Padding = Insets.Zero;
                        root.AspectRatio = w / h;
                        roots[layer] = root;
                    }
                    layer.Objects.Clear();
                    // Clearing the reused root first keeps a redo from adding the same children
                    // twice.
                    root.Children.Clear();
                    foreach (var o in objects)
                    {
                        // Example: on a 1000×500 stage, X 250 becomes 25 and Height 100 becomes 20
                        // percent.
                        o.X = o.X / w * 100;
                        o.Y = o.Y / h * 100;
                        o.Width = o.Width / w * 100;
                        o.Height = o.Height / h * 100;
                        o.WidthMode = SizeMode.Percent;
                        o.HeightMode = SizeMode.Percent;
                        root.Children.Add(o);
                    }
                    layer.Objects.Add(root);
                }
                slide.Mode = SlideLayoutMode.Responsive;
            },
            () =>
            {
                foreach (var (layer, objects) in before)
                {
                    // Children are detached from the root before going back onto the layer, so no
                    // object is left in two collections.
                    if (roots.TryGetValue(layer, out var root)) root.Children.Clear();
                    layer.Objects.Clear();
                    foreach (var o in objects) layer.Objects.Add(o);
                }
                // Geometry is restored from the stored values rather than recomputed from the
                // percentages, so no rounding is carried back.
                foreach (var (o, g) in geometry)
                {
                    o.X = g.X;
                    o.Y = g.Y;
                    o.Width = g.Width;
                    o.Height = g.Height;
                    o.WidthMode = g.WidthMode;
                    o.HeightMode = g.HeightMode;
                }
                slide.Mode = SlideLayoutMode.Fixed;
            });
    }
}
