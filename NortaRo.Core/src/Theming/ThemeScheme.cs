/*
 * Names three theme schemes; Light is the default zero value.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming
{
    public enum ThemeScheme { Light, Dark, HighContrast }
}
