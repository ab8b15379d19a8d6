using ImageMagick;
using NortaRo.Core.Model;
using NortaRo.Imaging.Magick;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Publish;

/// <summary>Pictures are re-encoded for the package: in the chosen format, at the size they are shown at.</summary>
public sealed class PublishPictureTests : IDisposable
{
    private readonly PublishFixture _course = new();

    public void Dispose() => _course.Dispose();

    [Fact]
    public async Task A_picture_is_published_smaller_in_the_chosen_format_and_the_story_follows_it()
    {
        // The photo is 1600x1200 but shown at 320x240, so resizing to display size has room to
        // shrink it.
        var (png, asset, _) = await AddPhotoAsync();
        var images = new PublishImageOptions
        {
            Processor = new MagickImageProcessor(), Quality = ImageQualityPreset.Medium, Format = ImageOutputFormat.WebP,
            ResizeToDisplaySize = true, CacheDirectory = Path.Combine(_course.Root, "cache"),
        };

        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web) with { Images = images });

        // The extension follows the chosen format, and story.json must point at the new .webp
        // name.
        var published = Path.Combine(result.OutputDirectory, "assets", Path.ChangeExtension(asset.FileName, ".webp"));
        Assert.True(File.Exists(published));
        Assert.True(new FileInfo(published).Length < new FileInfo(png).Length);
        // The one picture is both considered and re-encoded.
        Assert.Equal((1, 1), (result.Images!.Considered, result.Images.Optimized));
        Assert.Contains("assets/" + Path.GetFileName(published), PublishFixture.Read(result, "story.json"));
        Assert.Empty(PackageIntegrity.VerifyFolder(result.OutputDirectory));
    }

    [Fact]
    public async Task Compressing_pictures_replaces_each_with_a_smaller_copy_cut_to_its_crop()
    {
        var (_, asset, photo) = await AddPhotoAsync();
        // Cropping half the width off the right must be baked into the compressed copy.
        photo.CropRight = 50;

        var result = PictureCompression.Run(_course.Project, _course.Assets, new MagickImageProcessor(), null,
            new PictureCompressOptions());
        // The assertions on the photo come after Execute, which applies the replacement to the
        // project.
        result.Command!.Execute();

        var item = Assert.Single(result.Items);
        Assert.Equal("cropped and compressed", item.Note);
        Assert.True(item.Saved > 0);
        // The photo points at a new asset that the project holds, and its crop is reset to 0
        // because the copy is already cut.
        Assert.NotEqual(asset.Id, photo.AssetId);
        Assert.Equal(0, photo.CropRight);
        Assert.Contains(_course.Project.Assets, a => a.Id == photo.AssetId);
    }

    /// <summary>A noisy 1600x1200 PNG, shown at 320x240 on the first slide.</summary>
    private async Task<(string Png, Asset Asset, ImageObject Photo)> AddPhotoAsync()
    {
        var png = Path.Combine(_course.Root, "photo.png");
        MagickSecurity.EnsureInitialized(); // as the program does before any picture work
        using (var image = new MagickImage(MagickColors.SteelBlue, 1600, 1200))
        {
            // Gaussian noise keeps the PNG large, so the re-encoded copy is reliably smaller than
            // the source.
            image.AddNoise(NoiseType.Gaussian);
            await image.WriteAsync(png, MagickFormat.Png);
        }

        // The imported asset also has to be added to the project, so that publishing and
        // compression find it.
        var asset = _course.Assets.Import(png);
        _course.Project.Assets.Add(asset);
        var photo = new ImageObject { Name = "Photo", AssetId = asset.Id, X = 40, Y = 160, Width = 320, Height = 240 };
        _course.Project.Scenes[0].Slides[0].BaseLayer.Objects.Add(photo);
        return (png, asset, photo);
    }
}
