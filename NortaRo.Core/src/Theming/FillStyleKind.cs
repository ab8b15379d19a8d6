/*
 * Names three fill styles, with None as the zero default.
 */
namespace NortaRo.Core.Theming
{
    public enum FillStyleKind { None, Solid, Gradient }
}
