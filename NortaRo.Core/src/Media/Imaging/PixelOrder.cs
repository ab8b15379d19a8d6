/*
 * Byte order of pixel channels; Bgra8 is another name for Bgra.
 */
namespace NortaRo.Core.Media.Imaging;

public enum PixelOrder { Rgba, Bgra, Bgra8 = Bgra }
