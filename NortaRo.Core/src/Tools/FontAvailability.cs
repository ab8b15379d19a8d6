/*
 * Three font availability states; Installed is the zero default value.
 */
namespace NortaRo.Core.Tools
{
    public enum FontAvailability { Installed, Embedded, Missing }
}
