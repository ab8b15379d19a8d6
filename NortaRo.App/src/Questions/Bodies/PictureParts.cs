using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.App.Services.Imaging;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.App.Views;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// Authoring parts shared by the picture question types: the picture picker row that reuses a project
/// picture or imports a new one as an undoable step, and the surface that keeps the picture's own
/// proportions, shown as an empty 16:9 frame until a picture is chosen.
/// </summary>
internal static class PictureParts
{
    /// <summary>Width of the authoring surface (device-independent units).</summary>
    public const double SurfaceWidth = 480;

    /// <summary>Height of an empty surface, a 16:9 frame, used until a picture is chosen.</summary>
    public const double EmptyHeight = 270;

    private static string PictureFilter => PictureImporter.DialogFilter(includeSvg: false, withAllFiles: true);

    /// <summary>Asset dropdown plus a picture import button.</summary>
    public static System.Windows.UIElement Chooser(QuestionFormContext ctx, QuestionSpec spec, string description)
    {
        return FormControls.Row(
            FormControls.Combo(ctx.ImageAssets(), spec.ImageAssetId, v => ctx.Run(SetPropertyCommand.Create(spec, "ImageAssetId", v, description)), 220, "Picture"),
            new Border { Width = 8 },
            FormControls.SmallButton("Choose picture...", () =>
            {
                // Null means the import was cancelled or produced nothing; the question keeps its
                // current picture.
                Asset? asset = ctx.ImportAsset(PictureFilter, "Choose picture");
                if (asset is null)
                {
                    return;
                }
                // Adding the asset and pointing the question at it run as one composite step, so a
                // single undo removes both.
                ctx.Run(new CompositeCommand(description, [ModelCommands.AddAsset(ctx.Project, asset), SetPropertyCommand.Create(spec, "ImageAssetId", asset.Id, null)]));
            }, "Import a picture"));
    }

    /// <summary>
    /// Click surface for the picture question forms: sized to the chosen picture's aspect ratio, with the
    /// picture painted as its background.
    /// </summary>
    public static Canvas Surface(QuestionFormContext ctx, QuestionSpec spec, string automationName)
    {
        var surface = new Canvas
        {
            Width = SurfaceWidth,
            Height = EmptyHeight,
            Background = Brushes.LightGray,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Margin = new Thickness(0, 6, 0, 6),
            Focusable = true,
            ClipToBounds = true,
        };
        // The canvas has no text of its own, so screen readers get this name.
        AutomationProperties.SetName(surface, automationName);
        // With no picture file for the asset id, the surface stays an empty 16:9 gray frame.
        string? file = ctx.AssetFile(spec.ImageAssetId);
        if (file is not null)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(file);
                // OnLoad reads the file fully during EndInit, so a bad or missing file throws here
                // and is caught below.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                // Height follows the picture's proportions at the fixed width, e.g. 1000x750
                // pixels gives 480*750/1000 = 360; Math.Max guards against a zero width.
                surface.Height = Math.Round(SurfaceWidth * image.PixelHeight / Math.Max(1, image.PixelWidth));
                surface.Background = new ImageBrush(image) { Stretch = Stretch.Fill };
            }
            catch (Exception e) when (e is NotSupportedException or System.IO.IOException or InvalidOperationException or ArgumentException)
            {
                // The surface keeps its default frame.
            }
        }
        return surface;
    }
}
