/*
 * Image output encodings, with Png at zero as the default.
 */
namespace NortaRo.Core.Media.Imaging;

public enum ImageEncodeFormat { Png, Jpeg, WebP, Avif }
