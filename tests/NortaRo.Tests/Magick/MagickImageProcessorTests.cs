using ImageMagick;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Imaging.Magick;
using Xunit;

namespace NortaRo.Tests.Magick;

public sealed class MagickImageProcessorTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, which Dispose deletes.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-magick-").FullName;
    private readonly MagickImageProcessor _processor = new();

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>A picture made here: a red rectangle, or a transparent one with a red right half.</summary>
    private string Picture(string name, uint width, uint height, MagickFormat format, bool transparentHalf = false)
    {
        using var image = new MagickImage(transparentHalf ? MagickColors.Transparent : MagickColors.Red, width, height);
        if (transparentHalf)
            image.Draw(new ImageMagick.Drawing.Drawables().FillColor(MagickColors.Red).Rectangle(width / 2.0, 0, width, height));
        var path = Path.Combine(_dir, name);
        image.Write(path, format);
        return path;
    }

    [Fact]
    public void Probe_reads_size_format_and_alpha_of_a_picture()
    {
        var path = Picture("photo.png", 120, 80, MagickFormat.Png, transparentHalf: true);

        var info = _processor.Probe(path);

        Assert.Equal(ImageFormatKind.Png, info.Format);
        Assert.Equal((120, 80, 1), (info.Width, info.Height, info.FrameCount));
        Assert.True(info.HasAlpha);
        Assert.Equal(new FileInfo(path).Length, info.Bytes);
    }

    [Fact]
    public void Convert_crops_resizes_and_encodes_to_the_asked_format()
    {
        var source = Picture("wide.png", 400, 200, MagickFormat.Png, transparentHalf: true);
        // The "out" folder does not exist yet, so Convert has to create it.
        var target = Path.Combine(_dir, "out", "wide.jpg");

        var result = _processor.Convert(source, target, new ImageEncodeOptions
        {
            Format = ImageEncodeFormat.Jpeg,
            Crop = new ImageCropPercent(50, 0, 0, 0),
            MaxWidth = 100,
        });

        Assert.Equal((100, 100, ImageEncodeFormat.Jpeg), (result.Width, result.Height, result.Format));
        Assert.Equal(new FileInfo(target).Length, result.Bytes);
        var written = _processor.Probe(target);
        // JPEG carries no alpha, so the written file reports none.
        Assert.Equal((ImageFormatKind.Jpeg, 100, 100, false), (written.Format, written.Width, written.Height, written.HasAlpha));
        using var check = new MagickImage(target);
        var pixel = check.GetPixels().GetPixel(50, 50).ToColor()!;
        Assert.True(pixel.R > 200 && pixel.G < 60, "the kept right half is the red one");
    }

    [Fact]
    public void Convert_applies_picture_adjustments_to_the_pixels()
    {
        var source = Picture("red.png", 40, 40, MagickFormat.Png);
        var target = Path.Combine(_dir, "grey.png");

        _processor.Convert(source, target, new ImageEncodeOptions
        {
            Format = ImageEncodeFormat.Png,
            Adjust = new PictureAdjust(0, 0, ImageRecolor.Grayscale, null, null, 0, 0),
        });

        using var check = new MagickImage(target);
        var pixel = check.GetPixels().GetPixel(20, 20).ToColor()!;
        Assert.Equal(pixel.R, pixel.G);
        Assert.Equal(pixel.G, pixel.B);
        // Greyscale red sits between black and white, so the bounds are loose on purpose.
        Assert.InRange((int)pixel.R, 20, 235);
    }

    [Fact]
    public void A_colour_key_takes_out_the_key_colour_under_an_artistic_effect()
    {
        // 16 copies of 4 bytes make a 4 by 4 RGBA picture of opaque pure green.
        var pixels = Enumerable.Repeat(new byte[] { 0, 255, 0, 255 }, 16).SelectMany(p => p).ToArray();

        // The key "#00FF00" matches every pixel, so every alpha must end at 0 despite the
        // glow-edge effect at 50.
        new PictureAdjust(0, 0, ImageRecolor.None, null, "#00FF00", 0, 0, ArtisticEffect.GlowEdges, 50)
            .Apply(pixels, 4, 4, PixelOrder.Rgba);

        Assert.All(pixels.Where((_, i) => i % 4 == 3), a => Assert.Equal(0, a));
    }

    [Fact]
    public void A_file_that_is_not_a_picture_is_refused_whatever_its_name()
    {
        var fake = Path.Combine(_dir, "fake.png");
        // SVG text saved under a .png name; the content decides, not the extension.
        File.WriteAllText(fake, "<svg xmlns=\"http://www.w3.org/2000/svg\"><rect width=\"10\" height=\"10\"/></svg>");

        Assert.Null(_processor.Probe(fake));
        Assert.Throws<ImageRejectedException>(() =>
            _processor.Convert(fake, Path.Combine(_dir, "x.png"), new ImageEncodeOptions { Format = ImageEncodeFormat.Png }));
        // A missing file throws instead of returning null.
        Assert.Throws<FileNotFoundException>(() => _processor.Probe(Path.Combine(_dir, "missing.png")));
    }
}
