using ImageMagick;
using NortaRo.Core.Media.Imaging;
using NortaRo.Imaging.Magick;
using Xunit;

namespace NortaRo.Tests.Magick;

public class MagickSecurityTests
{
    [Theory]
    [InlineData(MagickFormat.Svg, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"4\" height=\"4\"/>")]
    [InlineData(MagickFormat.Mvg, "viewbox 0 0 4 4\nfill red\nrectangle 0,0 4,4")]
    [InlineData(MagickFormat.Txt, "# ImageMagick pixel enumeration: 1,1,255,srgb\n0,0: (255,0,0)  #FF0000  red")]
    public void The_policy_refuses_vector_and_script_like_coders(MagickFormat format, string content)
    {
        // Each test sets the policy up itself, since xUnit runs tests in no fixed order.
        MagickSecurity.EnsureInitialized();

        Assert.ThrowsAny<MagickException>(() =>
            new MagickImage(System.Text.Encoding.UTF8.GetBytes(content), new MagickReadSettings { Format = format }));
    }

    [Fact]
    public void The_policy_refuses_indirect_reads_and_pictures_past_the_size_limits()
    {
        MagickSecurity.EnsureInitialized();
        var list = Path.GetTempFileName();
        try
        {
            // A leading '@' makes ImageMagick read a list of file names from that file. The empty
            // temp file is enough to show that such reads are refused.
            Assert.ThrowsAny<MagickException>(() => new MagickImage("@" + list));
        }
        finally { File.Delete(list); }
        // One pixel past the width limit must fail, even for a single-row picture.
        Assert.ThrowsAny<MagickException>(() => new MagickImage(MagickColors.Red, MagickSecurity.MaxDimension + 1u, 1));
        Assert.Contains("<policy domain=\"coder\" rights=\"none\" pattern=\"*\" />", MagickSecurity.PolicyXml);
        Assert.Contains("HTTPS", MagickSecurity.PolicyXml);
    }

    [Fact]
    public void The_allowed_picture_coders_still_read_and_write()
    {
        var processor = new MagickImageProcessor();

        Assert.True(processor.CanWrite(ImageEncodeFormat.Png));
        Assert.True(processor.CanWrite(ImageEncodeFormat.Jpeg));
        Assert.True(processor.CanWrite(ImageEncodeFormat.WebP));
        Assert.Contains(ImageFormatKind.Png, processor.ReadableFormats);
        // SVG is refused by the policy, so it must not be offered as readable either.
        Assert.DoesNotContain(ImageFormatKind.Svg, processor.ReadableFormats);
    }
}
