/*
 * Carries a shape's freeform outline: its D string plus width and height.
 */
namespace NortaRo.Core.Model;

public sealed record FreeformOutline(string D, double Width, double Height);
