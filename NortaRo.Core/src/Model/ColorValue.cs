/*
 * Parses the color strings the model stores into RGBA bytes and formats bytes back into uppercase
 * hex. TryParse accepts the transparent keyword and hex forms with or without alpha; Format writes
 * alpha only when it is not 255.
 */
namespace NortaRo.Core.Model;

using System;
using System.Globalization;
using System.Linq;

/// <summary>
/// <c>"transparent"</c>, <c>"#RGB"</c>, <c>"#RRGGBB"</c> or <c>"#RRGGBBAA"</c>.
/// Case-insensitive; uppercase on write.
/// </summary>
public static class ColorValue
{
    /// <summary>The transparent color.</summary>
    public const string Transparent = "transparent";

    /// <summary>True for a reference to a theme color, written <c>"@name"</c>.</summary>
    public static bool IsThemeRef(string? value) => value is not null && value.Length > 1 && value[0] == '@';

    public static bool TryParse(string? value, out byte r, out byte g, out byte b, out byte a)
    {
        // Outputs start as opaque black, so a false return leaves (0, 0, 0, 255).
        r = g = b = 0;
        a = 255;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        string text = value.Trim();
        if (text.Equals(Transparent, StringComparison.OrdinalIgnoreCase))
        {
            a = 0;
            return true;
        }

        if (text[0] != '#')
        {
            return false;
        }

        string hex = text[1..];
        if (hex.Length == 3)
        {
            // Three-digit shorthand doubles each digit: #F80 becomes FF8800.
            hex = string.Concat(hex.Select(c => new string(c, 2)));
        }

        if (hex.Length != 6 && hex.Length != 8)
        {
            return false;
        }

        if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint packed))
        {
            return false;
        }

        // Six digits pack as 0xRRGGBB and eight as 0xRRGGBBAA; each byte cast keeps the low eight
        // bits, so #11223344 gives r 0x11, g 0x22, b 0x33, a 0x44.
        if (hex.Length == 6)
        {
            r = (byte)(packed >> 16);
            g = (byte)(packed >> 8);
            b = (byte)packed;
        }
        else
        {
            r = (byte)(packed >> 24);
            g = (byte)(packed >> 16);
            b = (byte)(packed >> 8);
            a = (byte)packed;
        }
        return true;
    }

    /// <summary>Writes <c>"#RRGGBB"</c>, or <c>"#RRGGBBAA"</c> when not opaque.</summary>
    public static string Format(byte r, byte g, byte b, byte a = 255)
    {
        // Transparent input formats as #00000000, not as the transparent keyword.
        if (a != 255)
        {
            return string.Create(CultureInfo.InvariantCulture, $"#{r:X2}{g:X2}{b:X2}{a:X2}");
        }
        return string.Create(CultureInfo.InvariantCulture, $"#{r:X2}{g:X2}{b:X2}");
    }
}
