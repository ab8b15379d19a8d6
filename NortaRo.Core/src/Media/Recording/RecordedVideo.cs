/*
 * Builds a VideoObject that shows a recorded asset on a slide, with controls shown and the object
 * name used as alt text. The aspect ratio comes from the asset's pixel size. On responsive slides
 * the object fills the width and hugs its height at that ratio. On fixed slides it takes 70% of
 * the slide width, and shrinks if that makes it taller than 85% of the slide height.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Recording;

public static class RecordedVideo
{
    public const string ObjectName = "Screen Recording";
    public const double FixedSlideShare = 0.7;
    public const double FixedSlideHeightShare = 0.85;
    public const double DefaultSlideHeight = 720;
    public const double DefaultSlideWidth = 1280;

    public static VideoObject Create(
        Asset asset,
        Slide slide,
        double slideWidth = DefaultSlideWidth,
        string name = ObjectName,
        double slideHeight = 0)
    {
        // Falls back to 16:9 when either pixel side is zero or negative.
        var aspect = asset is not null && asset.PixelWidth > 0 && asset.PixelHeight > 0
            ? asset.PixelWidth / (double)asset.PixelHeight : 16.0 / 9.0;
        var placed = new VideoObject { Name = name, AssetId = asset.Id, ShowControls = true };
        placed.Accessibility.AltText = name;
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            placed.WidthMode = SizeMode.Fill;
            placed.HeightMode = SizeMode.Hug;
            placed.Width = 100;
            placed.AspectRatio = Math.Round(aspect, 4);
            // For portrait video, caps the width so the height stays within 85% of the slide
            // height; with no slide height given, 720 is used, so a 9:16 asset gets round(720 ×
            // 0.85 × 0.5625) = 344.
            if (aspect < 1)
            {
                placed.MaxWidth = Math.Round((slideHeight > 0 ? slideHeight : DefaultSlideHeight) * FixedSlideHeightShare * aspect);
                placed.AlignSelf = AlignSelf.Center;
            }
        }
        else
        {
            // With the default width of 1280 this gives 896, and a 16:9 asset then gets a height
            // of 504.
            placed.Width = Math.Round(slideWidth * FixedSlideShare);
            placed.Height = Math.Round(placed.Width / aspect);
            // The height check runs only when a slide height is passed; at 540, 504 exceeds 459,
            // so the height becomes 459 and the width becomes round(459 × 16/9) = 816.
            if (slideHeight > 0 && placed.Height > slideHeight * FixedSlideHeightShare)
            {
                placed.Height = Math.Round(slideHeight * FixedSlideHeightShare);
                placed.Width = Math.Round(placed.Height * aspect);
            }
        }
        return placed;
    }
}
