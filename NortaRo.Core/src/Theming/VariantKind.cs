/*
 * Names three variant kinds; Custom is the zero default value.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Media;

namespace NortaRo.Core.Theming
{
    public enum VariantKind { Custom, Dark, HighContrast }
}
