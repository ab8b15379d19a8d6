/*
 * Four paste modes; UseDestinationTheme is the zero default value.
 */
namespace NortaRo.Core.Tools
{
    public enum PasteMode { UseDestinationTheme, KeepSourceFormatting, Picture, TextOnly }
}
