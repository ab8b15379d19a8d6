/*
 * Lists four text case options; None is the zero default.
 */
namespace NortaRo.Core.Theming
{
    public enum TextCase { None, Upper, Lower, Capitalize }
}
