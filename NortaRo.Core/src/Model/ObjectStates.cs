/*
 * Maps each ObjectCursor a state can carry to its CSS cursor keyword; any value without its own
 * arm, including an undefined enum value, falls back to "grab".
 */
namespace NortaRo.Core.Model;

public static class ObjectCursors
{
    /// <summary>The CSS cursor a state asks for.</summary>
    public static string Css(ObjectCursor c) => c switch
    {
        ObjectCursor.Hand => "pointer",
        ObjectCursor.Arrow => "default",
        ObjectCursor.Help => "help",
        ObjectCursor.NotAllowed => "not-allowed",
        ObjectCursor.Move => "move",
        ObjectCursor.Text => "text",
        ObjectCursor.Crosshair => "crosshair",
        ObjectCursor.ZoomIn => "zoom-in",
        _ => "grab"
    };
}
