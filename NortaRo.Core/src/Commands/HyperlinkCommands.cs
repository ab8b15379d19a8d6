using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Commands;

/// <summary>URL hyperlinks on an object's rich text, as undoable Text-replacing edits.</summary>
public static class HyperlinkCommands
{
    /// <summary>Link over the character range of one paragraph; a null spec removes it.</summary>
    public static IModelCommand SetLink(SlideObject obj, int paragraph, int start, int end, HyperlinkSpec spec) =>
        SetText(obj, obj.Text == null ? null : RichTextLinks.WithLink(obj.Text, paragraph, start, end, spec),
            spec == null ? "Remove Hyperlink" : "Insert Hyperlink");

    /// <summary>Every text block of an object gets the link (spec null clears them all) as one
    /// undoable <see cref="RichText"/> replacement.</summary>
    public static IModelCommand SetLinkOnAll(SlideObject obj, HyperlinkSpec spec) =>
        SetText(obj, obj.Text == null ? null : RichTextLinks.WithLinkEverywhere(obj.Text, spec),
            spec == null ? "Remove Hyperlinks" : "Insert Hyperlink");

    /// <summary>Insert new linked text at the caret.</summary>
    public static IModelCommand InsertLinked(SlideObject obj, int paragraph, int offset, string linkText, HyperlinkSpec spec)
    {
        // An object without text starts from empty plain text, so a link can still be inserted.
        RichText base_ = obj.Text ?? RichText.FromPlain(string.Empty);
        RichText next = RichTextLinks.InsertLinked(base_, paragraph, offset, linkText, spec);
        return SetText(obj, next, "Insert Hyperlink");
    }

    private static IModelCommand SetText(SlideObject obj, RichText next, string description) =>
        new SetPropertyCommand<RichText>(obj, nameof(SlideObject.Text), () => obj.Text, v => obj.Text = v, next ?? obj.Text, description);
}

/// <summary>A reversible action whose Execute/Undo are supplied as delegates.</summary>
public sealed class DelegateCommand : IModelCommand
{
    private readonly Action _execute, _undo;
    public string Description { get; }

    public DelegateCommand(string description, Action execute, Action undo)
    {
        Description = description;
        // Both delegates are checked here, so Execute and Undo never hit a null delegate later.
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _undo = undo ?? throw new ArgumentNullException(nameof(undo));
    }

    public void Execute() => _execute();
    public void Undo() => _undo();
}
