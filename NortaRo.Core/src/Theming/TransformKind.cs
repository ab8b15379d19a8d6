/*
 * Enumerates eight transform kinds, numbered zero through seven in order.
 */
namespace NortaRo.Core.Theming
{
    public enum TransformKind { LumMod, LumOff, SatMod, Tint, Shade, Alpha, Lighter, Darker }
}
