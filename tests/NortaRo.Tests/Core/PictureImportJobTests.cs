using NortaRo.Core.Media;
using NortaRo.Core.Media.Imaging;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 14: what an inserted picture or SVG becomes before it joins the project.</summary>
public sealed class PictureImportJobTests
{
    [Fact]
    public void BitmapIsPlannedAsPngAndSvgLosesItsScript()
    {
        var bmp = new ImageInfo(ImageFormatKind.Bmp, 800, 600, 1, false, ImageOrientation.Normal, 1_440_054);
        var plan = ImageImportPlanner.Plan(bmp, ImageImportPurpose.InsertPicture, new ImageImportSettings());
        Assert.True(plan.Convert);
        Assert.Equal(ImageEncodeFormat.Png, plan.Encode!.Format);
        // The same picture as PNG needs no conversion and plans to the shared Keep instance,
        // compared by reference.
        Assert.Same(ImageImportPlan.Keep,
            ImageImportPlanner.Plan(bmp with { Format = ImageFormatKind.Png }, ImageImportPurpose.InsertPicture, new ImageImportSettings()));

        var svg = SvgSanitizer.Sanitize(
            "<svg xmlns='http://www.w3.org/2000/svg' width='40' height='20'><script>alert(1)</script><rect width='40' height='20' onclick='x()'/></svg>");
        Assert.DoesNotContain("script", svg.Svg);
        Assert.DoesNotContain("onclick", svg.Svg);
        Assert.NotEmpty(svg.Removed);
        Assert.Equal((40d, 20d), (svg.Width, svg.Height));
        // Markup whose root is not svg is refused with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => SvgSanitizer.Sanitize("<html/>"));
    }
}
