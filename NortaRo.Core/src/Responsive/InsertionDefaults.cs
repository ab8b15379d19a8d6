using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// What happens when an object is INSERTED into a container.
///
/// A lock belongs where it was put: a locked object landing inside a flow
/// container leaves its alignment untouched.
/// </summary>
public static class InsertionDefaults
{
    /// <summary>
    /// Whether dropping changes how the object and its siblings sit: only in a
    /// flow container, never for a locked object.
    /// </summary>
    public static bool AppliesTo(ContainerObject target, SlideObject? obj)
        => target.Mode == ContainerMode.Flow
           && obj is not { Locked: true }
              // A container with any role other than a root is left alone.
              && obj is not ContainerObject { Role: not ContainerRole.None };

    /// <summary>
    /// An insertion with its counterweight. New flow content is centred on the
    /// cross axis, and the first insertion into an untouched container centres
    /// its content.
    /// </summary>
    /// <param name="isRoot">
    /// The responsive root's placement through the shared path — an explicit
    /// argument, never a reference compare.
    /// </param>
    public static IModelCommand AddCentered(ContainerObject target, SlideObject obj,
        int index = -1, bool isRoot = false)
    {
        var add = ModelCommands.AddObject(target, obj, index);
        if (!AppliesTo(target, obj)) return add;

        if (obj.AlignSelf == AlignSelf.Auto)
            obj.AlignSelf = AlignSelf.Center;

        // Only the FIRST insertion centres, and only where Justify was never set.
        if (isRoot || target.Children.Count > 0
            || target.Justify != JustifyContent.Start) return add;

        // Justify is written at the Desktop breakpoint through the editor command, so undoing the
        // composite also undoes the centring.
        var justify = EditorCommands.Write(target, nameof(ContainerObject.Justify),
            JustifyContent.Center, Breakpoint.Desktop);
        return new CompositeCommand(add.Description,
            [add, new PropertyBatchCommand("Center content", [justify])]);
    }
}
