/*
 * Recognised image formats; Unknown is zero, so an unset value reads as Unknown.
 */
namespace NortaRo.Core.Media.Imaging;

public enum ImageFormatKind
{
    Unknown,
    Png,
    Jpeg,
    Gif,
    WebP,
    Avif,
    Heic,
    Bmp,
    Tiff,
    Tga,
    Ico,
    Psd,
    Raw,
    Emf,
    Wmf,
    Svg,
}
