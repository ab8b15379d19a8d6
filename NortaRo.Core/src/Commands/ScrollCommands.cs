using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>Undoable scroll settings on a panel or frame: setting the panel makes it one.</summary>
public static class ScrollCommands
{
    /// <summary>
    /// Passing null removes scrolling, and the undo description follows that choice.
    /// </summary>
    public static IModelCommand SetScroll(ContainerObject c, ScrollOptions? options) =>
        new SetPropertyCommand<ScrollOptions?>(c, nameof(ContainerObject.Scroll),
            () => c.Scroll, v => c.Scroll = v, options, options is null ? "Remove Scrolling" : "Scrolling Panel");

    /// <summary>Edits a copy of the panel's options and writes it back as one undoable step.</summary>
    public static IModelCommand Edit(ContainerObject c, Func<ScrollOptions, ScrollOptions> edit,
        string description) =>
        new SetPropertyCommand<ScrollOptions?>(c, nameof(ContainerObject.Scroll),
            () => c.Scroll, v => c.Scroll = v, edit(c.Scroll ?? new ScrollOptions()), description);
}
