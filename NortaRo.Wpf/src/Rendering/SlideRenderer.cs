/*
 * Turns a slide model into a WPF Canvas for the designer and course preview, with each object
 * drawn at the rectangle the scene builder gives it. Render asks SlideScene.Build for positioned
 * nodes and paints the background and layout decorations. For each node it then calls CreateVisual
 * to build the element, ApplyFrame to size, place and dress it, and ApplyClip and ReflectionFor to
 * finish it. CreateVisual sets three thread-static values (right-to-left, no-wrap and an asset-id
 * resolver) that the text and list builders read, and restores them afterwards. Text helpers
 * called outside it see whatever values are current on the thread. Pictures are decoded through
 * LoadImage into one shared, size-bounded cache keyed by path and decode width.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media;
using NortaRo.Core.Localization;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Shapes;
using NortaRo.Core.Shapes.Icons;
using NortaRo.Core.Theming;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using Path = System.Windows.Shapes.Path;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Draws a slide's objects onto a canvas at the coordinates given (no layout engine). Text is
/// drawn as flowed <see cref="TextBlock"/>s. Used for the designer and course preview.
/// </summary>
public static class SlideRenderer
{
    /// <summary>
    /// Frozen brushes are read-only, so every element this class builds can share one instance
    /// without copying it.
    /// </summary>
    private static readonly Brush s_outlineBrush = Frozen(new SolidColorBrush(Color.FromArgb(160, 99, 102, 241)));
    private static readonly Brush s_labelBrush = Frozen(new SolidColorBrush(Color.FromArgb(200, 99, 102, 241)));
    private static readonly Brush s_placeholderFill = Frozen(new SolidColorBrush(Color.FromRgb(241, 245, 249)));
    private static readonly Brush s_pictureFill = Frozen(new SolidColorBrush(Color.FromRgb(226, 232, 240)));
    private static readonly Brush s_hotspotFill = Frozen(new SolidColorBrush(Color.FromArgb(40, 34, 197, 94)));

    /// <summary>
    /// Set on every framed element by ApplyFrame and read back by GetModelObject, so a hit element
    /// can be traced to the SlideObject it was drawn from.
    /// </summary>
    public static readonly DependencyProperty ModelObjectProperty =
        DependencyProperty.RegisterAttached("ModelObject", typeof(SlideObject), typeof(SlideRenderer));

    /// <summary>The space between an object and its reflection.</summary>
    public const double ReflectionGap = 2;
    /// <summary>
    /// Opacity mask for reflections: fully transparent over the top 55%, then rising to alpha 89
    /// (255 × 0.35 = 89.25, rounded) at the bottom. The reflection is flipped with its mask, so the
    /// opaque end lands next to the object and the copy fades away from it.
    /// </summary>
    private static readonly Brush s_reflectionFade = FreezeBrush(new LinearGradientBrush(
        new GradientStopCollection
        {
            new GradientStop(Color.FromArgb(0, 0, 0, 0), 0),
            new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.55),
            new GradientStop(Color.FromArgb((byte)Math.Round(255 * 0.35), 0, 0, 0), 1),
        },
        new Point(0, 0), new Point(0, 1)));
    /// <summary>
    /// WPF measures dash and gap lengths in multiples of the stroke thickness, so these patterns
    /// scale with the stroke they are put on; DashArray picks one by StrokeDash.
    /// </summary>
    private static readonly DoubleCollection s_dash = Freeze([4.0, 2.0]);
    private static readonly DoubleCollection s_dot = Freeze([1.0, 1.5]);
    private static readonly DoubleCollection s_dashDot = Freeze([4.0, 2.0, 1.0, 2.0]);
    private static readonly DoubleCollection s_longDash = Freeze([8.0, 3.0]);

    /// <summary>
    /// Stroke of the dashed frame that MarkUntranslated draws over objects showing fallback text.
    /// </summary>
    private static readonly Brush s_untranslatedBrush = Frozen(new SolidColorBrush(Color.FromRgb(0xD9, 0x77, 0x06)));
    private static readonly Brush s_zoomFrame = Frozen(new SolidColorBrush(Color.FromRgb(0x7C, 0x3A, 0xED)));
    private static readonly Brush s_zoomFill = Frozen(new SolidColorBrush(Color.FromArgb(20, 0x7C, 0x3A, 0xED)));
    private static readonly Brush s_defaultAccent = Frozen(new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)));
    /// <summary>
    /// One decode cache shared by every render; LoadImage fills it and ClearImageCache and
    /// ForgetImagesUnder empty it.
    /// </summary>
    private static readonly DecodedImageCache s_images = new(ImageCacheLimitBytes);
    /// <summary>
    /// 384 × 1024 × 1024 = 402,653,184 bytes of decoded pixels.
    /// </summary>
    public const long ImageCacheLimitBytes = 384 * 1024 * 1024;
    public static long ImageCacheBytes => s_images.Bytes;
    public static int ImageCacheCount => s_images.Count;
    /// <summary>
    /// Widest decode for ordinary pictures: a source wider than this is decoded down to it, and a
    /// narrower one keeps its own width.
    /// </summary>
    public const int MaxDecodeWidth = 3840;
    /// <summary>
    /// Decode width for equirectangular panoramas and 360° posters, a little wider than the
    /// ordinary cap.
    /// </summary>
    public const int PanoramaDecodeWidth = 4096;
    /// <summary>
    /// Dark, partly transparent brush shared by the web-video play badge and the provider label.
    /// </summary>
    private static readonly SolidColorBrush s_posterBadge = MakePosterBadge();

    public const string MissingMediaText = "Media missing";
    private const string Video360Badge = "360°";
    private const string Video360EmptyText = "360° video";

    /// <summary>
    /// Marks the element TextFor returns, so code walking a visual tree can tell an object's text
    /// from other content; read with GetIsObjectText.
    /// </summary>
    public static readonly DependencyProperty IsObjectTextProperty =
        DependencyProperty.RegisterAttached("IsObjectText", typeof(bool), typeof(SlideRenderer), new PropertyMetadata(false));

    /// <summary>
    /// Fully transparent ARGB colour that Layer gives to runs that must take up space in a glow or
    /// outline layer without showing.
    /// </summary>
    private const string Invisible = "#00000000";
    /// <summary>
    /// The Tag on every tab spacer AddTabbedRuns inserts into a paragraph.
    /// </summary>
    public const string TabSpacerTag = "cf-tab";

    public static void ClearImageCache() => s_images.Clear();

    /// <summary>
    /// A null or empty folder removes nothing and returns 0 without touching the cache; otherwise
    /// the cache's own count of removed entries is returned.
    /// </summary>
    public static int ForgetImagesUnder(string folder) => string.IsNullOrEmpty(folder) ? 0 : s_images.RemoveUnder(folder);

    /// <summary>Maps a 360° still to its tone-mapped sibling (the colour-corrected preview frame). Set by hosts that produce previews.</summary>
    public static Func<string, string?>? PanoramaPreviewResolver { get; set; }

    /// <summary>The picture used to display a panorama: its sibling tone-mapped preview frame when one exists (so a lifted sunset reads on screen the way it will after the course's colour correction), otherwise the original.</summary>
    public static BitmapSource? PanoramaPicture(PanoramaObject pano, RenderContext ctx)
    {
        // Returns null when the panorama has no asset id, the asset is not in the project, or the
        // context has no path resolver.
        var asset = pano.AssetId is null ? null : ctx.Project.FindAsset(pano.AssetId);
        var original = asset is null ? null : ctx.AssetPath?.Invoke(asset);
        if (original is null) return null;
        // The preview frame is used only when a resolver is set, returns a path and that path
        // decodes; a missing or unreadable preview falls through to the original. The preview is
        // decoded at the ordinary cap, the original at the panorama width.
        if (PanoramaPreviewResolver?.Invoke(original) is { } preview && LoadImage(preview) is { } corrected)
            return corrected;
        // A full-size equirectangular decode is far larger than a sphere is ever drawn at; this width is enough.
        return LoadImage(original, PanoramaDecodeWidth);
    }

    /// <summary>The picture an object draws: an image's own, or a panorama's (corrected when one exists).</summary>
    public static BitmapSource? PanoramaPictureOf(SlideObject o, RenderContext ctx)
    {
        // A panorama delegates to PanoramaPicture; for any other kind but video the result is
        // null.
        if (o is PanoramaObject pano) return PanoramaPicture(pano, ctx);
        // A 360° video shows its chosen poster; with none, its first frame.
        if (o is VideoObject video)
        {
            // Every link must hold (poster id set, asset found, path resolved, picture decoded)
            // for the poster to be used; any break falls back to a frame read from the video file,
            // whose path may itself be null.
            if (video.PosterAssetId is { } id && ctx.Project.FindAsset(id) is { } asset &&
                ctx.AssetPath?.Invoke(asset) is { } path && LoadImage(path, PanoramaDecodeWidth) is { } poster)
                return poster;
            return VideoFrames.SphereFrame(Video360FilePath(video, ctx));
        }
        return null;
    }

    /// <summary>
    /// A 360° file's path when it is on disk, otherwise null.
    /// </summary>
    internal static string? Video360FilePath(VideoObject video, RenderContext ctx)
    {
        // Null when the video has no asset id, the asset is unknown, there is no resolver, or the
        // resolved file is not on disk.
        var asset = video.AssetId is null ? null : ctx.Project.FindAsset(video.AssetId);
        var path = asset is null ? null : ctx.AssetPath?.Invoke(asset);
        return path is not null && File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Clips an image to its authored picture shape. The clip follows the element's actual size, so it
    /// stays true while the slide scales. An unmasked picture returns without taking the event at all.
    /// </summary>
    private static void ApplyPictureMask(FrameworkElement element, ImageObject img)
    {
        // The outline is built at the authored size, floored at 1 so a zero-size object cannot
        // produce a zero divisor; a null outline means the picture has no mask.
        var outline = PictureMask.Outline(img, Math.Max(1, img.Width), Math.Max(1, img.Height));
        if (outline is null) return;
        // The "F1 " prefix in WPF path markup selects the Nonzero fill rule for the parsed
        // outline.
        var geometry = Geometry.Parse("F1 " + outline.D);
        void update(object? _, SizeChangedEventArgs __)
        {
            // The parsed geometry is cloned on each size change so each clip carries its own
            // ScaleTransform. For example, an authored width of 200 drawn at an actual width of
            // 400 gives a horizontal scale of 2.
            var scaled = geometry.Clone();
            scaled.Transform = new ScaleTransform(element.ActualWidth / Math.Max(1, img.Width),
                element.ActualHeight / Math.Max(1, img.Height));
            element.Clip = scaled;
        }

        // Every later size change rescales the clip; the handler stays attached for the element's
        // life.
        element.SizeChanged += update;
        // An element already laid out gets its clip now; otherwise the first SizeChanged applies
        // it. The handler ignores both arguments, so null is passed for them.
        if (element.ActualWidth > 0) update(null, null!);
    }

    /// <summary>The poster shown for a web video: its picture with a play badge and the provider's name.</summary>
    private static FrameworkElement? VideoPoster(VideoObject video, string posterId, ResolvedProps r, RenderContext ctx)
    {
        // Null when the poster asset is unknown, unresolvable or fails to decode;
        // CreateVideoVisual then falls back to the generic player visual.
        var poster = ctx.Project.FindAsset(posterId);
        var file = poster is null ? null : ctx.AssetPath?.Invoke(poster);
        if (file == null || LoadImage(file) is not { } picture) return null;

        var image = new Grid { Background = Brushes.Black, ClipToBounds = true };
        image.Children.Add(new Image { Source = picture, Stretch = Stretch.UniformToFill });
        // A 44-point circle (radius 22) with a 14 × 16 triangle inside, placed by the triangle's
        // margin; hit testing is off so clicks reach the element beneath.
        var badge = new Border
        {
            Width = 44, Height = 44, CornerRadius = new CornerRadius(22),
            Background = s_posterBadge, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false,
            Child = new Path { Data = Geometry.Parse("M 0,0 L 14,8 L 0,16 Z"), Fill = Brushes.White, Margin = new Thickness(17, 14, 0, 0) },
        };
        // DownOnly lets the badge shrink on a small poster but never grow past its 44-point size.
        image.Children.Add(new Viewbox { Child = badge, StretchDirection = StretchDirection.DownOnly, MaxWidth = 64, MaxHeight = 64, IsHitTestVisible = false });
        // The provider label is added only when WebVideo recognises the link; otherwise the poster
        // shows just the picture and the badge.
        if (WebVideo.Of(video) is { } link)
            image.Children.Add(new TextBlock
            {
                Text = link.ProviderName, Foreground = Brushes.White, Background = s_posterBadge,
                Padding = new Thickness(5, 1, 5, 2), FontSize = 11, HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(6), IsHitTestVisible = false,
            });
        // A poster without rounded corners is returned as is; otherwise it is wrapped in a Border
        // carrying the corner radius.
        if (r.CornerRadius <= 0) return image;
        return new Border { CornerRadius = new CornerRadius(r.CornerRadius), Child = image, ClipToBounds = true };
    }

    private static SolidColorBrush MakePosterBadge()
    {
        var brush = new SolidColorBrush(Color.FromArgb(176, 16, 16, 16));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Either the decoded picture (with effects, crop, focal framing, blur and mask), or a
    /// placeholder when nothing can be decoded.
    /// </summary>
    private static FrameworkElement CreateImage(ImageObject img, string? assetId, ResolvedProps r, RenderContext ctx,
                                                PictureLook? look = null, PictureCrop? stateCrop = null)
    {
        // A variant binding redirects the asset this picture shows; the slide's own pick is the fallback.
        var asset = assetId is null ? null : ctx.Project.FindAsset(ctx.TextView?.Media(assetId) ?? assetId);
        var path = asset is null ? null : ctx.AssetPath?.Invoke(asset);
        if (path != null && LoadImage(path) is { } picture)
        {
            // The authored crop shows on the picture drawn; the source file stays whole.
            var source = picture;
            // Colour and tone effects are resolved against the project theme; the pixel pass runs
            // only when they would change pixels.
            var effects = PictureAdjust.From(img, look, ctx.Project.Theme.ResolveColor);
            if (!effects.IsPixelIdentity)
                source = PictureEffectsPreview.Apply(source, effects, path + "|" + File.GetLastWriteTimeUtc(path).Ticks);
            var crop = stateCrop ?? PictureCrop.Of(img);
            // Crop percentages apply to the decoded size, after effects, so they hold whatever
            // resolution the picture was decoded at.
            if (!crop.IsEmpty)
            {
                // Example: a 1000 × 800 decode cropped 10% left, 20% right, 5% top and 0% bottom
                // gives x = 100, y = 40, width 1000 − 100 − 200 = 700 and height 800 − 40 − 0 =
                // 760.
                var x = (int)(source.PixelWidth * crop.Left / 100);
                var y = (int)(source.PixelHeight * crop.Top / 100);
                // The floor of 1 keeps the crop rectangle valid when opposite crops add up to 100%
                // or more.
                var w = Math.Max(1, source.PixelWidth - x - (int)(source.PixelWidth * crop.Right / 100));
                var h = Math.Max(1, source.PixelHeight - y - (int)(source.PixelHeight * crop.Bottom / 100));
                source = new CroppedBitmap(source, new Int32Rect(x, y, w, h));
                // Frozen like the decoded bitmap, so the cropped source can be shared between
                // renders.
                source.Freeze();
            }

            // A focal point off the centre places the picture with a FocalImage; Stretch keeps the plain image.
            var framed = !FocalPoint.IsCentre(r.FocusX, r.FocusY);
            if (framed && r.Fit is MediaFit.Contain or MediaFit.Cover or MediaFit.None)
            {
                var cropped = new FocalImage { Source = source, Fit = r.Fit, FocusX = r.FocusX, FocusY = r.FocusY };
                // Blur is the one effect drawn as a WPF effect rather than baked into pixels, so
                // it is set on the element in both paths.
                if (effects.Blur > 0) cropped.Effect = PictureEffectsPreview.BlurFor(effects.Blur);
                ApplyPictureMask(cropped, img);
                return cropped;
            }

            // Fill stretches, Contain keeps the whole picture, None draws it at pixel size, and
            // Cover or any other fit fills the box and crops the overflow.
            var image = new Image { Source = source, Stretch = r.Fit switch
            {
                MediaFit.Fill => Stretch.Fill,
                MediaFit.Contain => Stretch.Uniform,
                MediaFit.None => Stretch.None,
                _ => Stretch.UniformToFill,
            } };
            if (effects.Blur > 0) image.Effect = PictureEffectsPreview.BlurFor(effects.Blur);
            ApplyPictureMask(image, img);
            return image;
        }

        // An asset that exists and could be resolved but did not load is reported as missing
        // media.
        if (asset is not null && ctx.AssetPath is not null)
        {
            return MissingMedia(r);
        }

        // With no asset id, no matching asset or no resolver, a neutral labelled picture box holds
        // the place instead.
        return Box(s_pictureFill, Brushes.SlateGray, 1, r.CornerRadius, new TextBlock
        {
            Text = "Picture",
            Foreground = Brushes.SlateGray,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        });
    }

    /// <summary>
    /// A picture that holds its place with a message when the file is gone, instead of vanishing.
    /// </summary>
    private static Border MissingMedia(ResolvedProps r) => Box(
        s_pictureFill, Brushes.IndianRed, 1, r.CornerRadius,
        new TextBlock
        {
            Text = MissingMediaText,
            Foreground = Brushes.Firebrick,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        });

    /// <summary>
    /// The usual entry point, capped at MaxDecodeWidth; panorama callers pass their own width.
    /// </summary>
    public static BitmapSource? LoadImage(string path) => LoadImage(path, MaxDecodeWidth);

    /// <summary>What decoding a missing, corrupt or unreadable picture file throws.</summary>
    private static bool IsUnreadablePicture(Exception ex) =>
        ex is IOException or NotSupportedException or FormatException or ArgumentException
            or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.COMException;

    /// <summary>
    /// Reads only the header (DelayCreation, no caching) to learn the pixel width without decoding
    /// the whole picture.
    /// </summary>
    private static int PixelWidthOf(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            return BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).PixelWidth;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or FormatException
                                          or ArgumentException or InvalidOperationException
                                          or System.Runtime.InteropServices.COMException)
        {
            // A width of 0 makes LoadImage's "wider than the cap" test false, so an unreadable
            // header just means no decode cap.
            return 0;
        }
    }

    /// <summary>
    /// Decode pictures at a bounded resolution: a camera-size source decoded in full is tens of
    /// megabytes that nothing needs. SVG is rasterised to about a slide's width. The decode is
    /// cached while the file is unchanged.
    /// </summary>
    public static BitmapSource? LoadImage(string path, int decodePixelWidth)
    {
        // Returns null for a missing file, an SVG that will not rasterise, or any
        // unreadable-picture exception; otherwise a frozen, cached bitmap.
        try
        {
            if (!File.Exists(path)) return null;
            // The last-write stamp is stored with each cache entry; the summary above says a
            // decode is reused while the file is unchanged.
            var stamp = File.GetLastWriteTimeUtc(path);
            var svg = path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase);
            // Raster keys carry the decode width, so one file decoded at 3840 and at 4096 makes
            // two entries, e.g. "photo.jpg|w3840". SVG is always rasterised at 1600 whatever width
            // is asked, so its key is the bare path.
            var key = decodePixelWidth > 0 && !svg ? path + "|w" + decodePixelWidth : path;
            if (s_images.TryGet(key, stamp) is { } cached) return cached;
            if (svg)
            {
                // SVG is rasterised at 1600 pixels wide whatever decodePixelWidth asks for.
                if (SvgRaster.Render(path, 1600) is not { } svgImage) return null;
                s_images.Add(key, stamp, svgImage);
                return svgImage;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit and then lets it go, so the file is not
            // held open by the bitmap.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path);
            // The cap is applied only to a wider source, and setting only the width keeps the
            // aspect ratio: a 6000-pixel photo decodes at 3840, while a 2000-pixel one keeps its
            // 2000.
            if (decodePixelWidth > 0 && PixelWidthOf(path) is var w && w > decodePixelWidth)
                bitmap.DecodePixelWidth = decodePixelWidth;
            bitmap.EndInit();
            // Frozen so the cached bitmap can be shared by any number of elements.
            bitmap.Freeze();
            s_images.Add(key, stamp, bitmap);
            return bitmap;
        }
        catch (Exception ex) when (IsUnreadablePicture(ex))
        {
            return null; // a missing or unreadable picture shows its placeholder rather than breaking the slide
        }
    }

    /// <summary>
    /// Three kinds of video, tried in order: a web link, a 360° sphere, then an ordinary file.
    /// </summary>
    private static FrameworkElement CreateVideoVisual(VideoObject video, ResolvedProps r, double w, double h, RenderContext ctx)
    {
        if (WebVideo.Of(video) is not null)
        {
            // A web video shows its poster picture when one decodes; otherwise a generic player
            // visual is drawn with no poster and no frame.
            if (video.PosterAssetId is { } posterId && VideoPoster(video, posterId, r, ctx) is { } webPoster)
                return webPoster;
            return MediaVisuals.CreateVideo(video, w, h, r.CornerRadius, null, null, MediaAccent(ctx), ctx.Project, true);
        }

        if (Video360.IsSphere(video))
        {
            // The sphere's picture is its chosen poster or, failing that, a frame read from the
            // file.
            if (PanoramaPictureOf(video, ctx) is { } sphere)
                return EmbedVisuals.CreatePanorama(video, w, h, sphere, Video360EmptyText, Video360Badge);
            var file = Video360FilePath(video, ctx);
            // With no picture yet, the placeholder's message says why: no file on disk, a frame
            // still being read, or frames that cannot be read so a poster must be chosen.
            var placeholder = EmbedVisuals.CreatePanorama(video, w, h, (ImageSource?)null,
                file == null ? "360° video: the file is missing"
                : VideoFrames.CanReadFrames ? "360° video: reading a frame of the file…"
                : "360° video: choose a poster frame to see it here (FFmpeg was not found)",
                Video360Badge);
            // When frames can be read, the placeholder grid is filled in place once the frame is
            // ready; it is returned now so the render does not wait.
            if (file != null && VideoFrames.CanReadFrames && placeholder is Grid grid)
                VideoFrames.WhenSphereReady(grid, file, frame => EmbedVisuals.FillPanorama(grid, video, frame, w, h, Video360Badge));
            return placeholder;
        }

        ImageSource? poster = null;
        if (video.PosterAssetId is { } id && ctx.Project.FindAsset(id) is { } posterAsset &&
            ctx.AssetPath?.Invoke(posterAsset) is { } posterPath)
            poster = LoadImage(posterPath);
        // A frame is read from the file only when there is no poster and the asset is a video.
        var firstFrame = poster is null && video.AssetId is { } assetId &&
                         ctx.Project.FindAsset(assetId) is { Kind: AssetKind.Video } videoAsset
            ? VideoFrames.For(ctx.AssetPath?.Invoke(videoAsset))
            : null;
        var visual = MediaVisuals.CreateVideo(video, w, h, r.CornerRadius, poster, firstFrame, MediaAccent(ctx), ctx.Project, false);
        // Needs a resolver and a known asset; when the resolved file is absent, the player visual
        // stays and "Media missing" is laid over it.
        if (video.AssetId is { } mediaId && ctx.AssetPath is { } resolve && ctx.Project.FindAsset(mediaId) is { } media)
        {
            var mediaPath = resolve(media);
            if (mediaPath == null || !File.Exists(mediaPath))
                return new Grid
                {
                    Children =
                    {
                        visual,
                        new TextBlock
                        {
                            Text = MissingMediaText,
                            Foreground = Brushes.White,
                            FontWeight = FontWeights.SemiBold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    },
                };
        }

        return visual;
    }

    private static Brush MediaAccent(RenderContext ctx) => PlayerAccent(ctx, ctx.Theme ?? ctx.Project.Theme);

    /// <summary>
    /// Read by every TextBlock the text builders make; t_noWrap is set per object by CreateVisual.
    /// </summary>
    private static TextWrapping Wrapping => t_noWrap ? TextWrapping.NoWrap : TextWrapping.Wrap;

    /// <summary>
    /// Whether the text being built runs right to left. Per-thread because the render runs on the UI thread.
    /// </summary>
    [ThreadStatic] private static bool t_rightToLeft;
    /// <summary>
    /// True while a text box with word wrap turned off is being built.
    /// </summary>
    [ThreadStatic] private static bool t_noWrap;

    /// <summary>
    /// Asset id to file path while an element is made, restored once it is made. A picture list item
    /// carries an asset id rather than a path.
    /// </summary>
    [ThreadStatic] private static Func<string, string?>? t_assetPath;

    /// <summary>
    /// A button with its glyph docked beside, above or behind its label.
    /// </summary>
    private static FrameworkElement ButtonWithIcon(ButtonObject b, Brush? fill, Brush? stroke, ResolvedProps r, double w, double h, Theme theme,
                                                   RichText? text)
    {
        // Icon size comes from the placement and the button's size; the glyph's colour is chosen
        // from the button and its text, with black when none resolves.
        var size = ButtonIcons.IconSize(b.IconPlacement, w, h);
        var id = b.IconId;
        var glyph = IconVisual(id, WpfColors.ToBrush(ButtonIcons.ColorFor(b, text), theme) ?? Brushes.Black, size);
        // Icon-only buttons, and buttons with no text, draw the glyph centred in the box with no
        // label.
        if (b.IconPlacement == ButtonIconPlacement.IconOnly || text is null)
        {
            glyph.HorizontalAlignment = HorizontalAlignment.Center;
            glyph.VerticalAlignment = VerticalAlignment.Center;
            return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, glyph);
        }

        // The glyph takes the label's padding on its docked side, so it sits the same distance
        // from the edge as the text would.
        var margin = text.Padding;
        // The glyph is added first and docked; LastChildFill makes the label take all the
        // remaining space.
        var grid = new DockPanel { LastChildFill = true };
        switch (b.IconPlacement)
        {
            case ButtonIconPlacement.Right:
                DockPanel.SetDock(glyph, Dock.Right);
                glyph.Margin = new Thickness(0, 0, margin.Right, 0);
                glyph.VerticalAlignment = VerticalAlignment.Center;
                break;
            case ButtonIconPlacement.Top:
                DockPanel.SetDock(glyph, Dock.Top);
                glyph.Margin = new Thickness(0, margin.Top, 0, 0);
                glyph.HorizontalAlignment = HorizontalAlignment.Center;
                break;
            // Left placement, and any placement not listed, docks the glyph on the left.
            default:
                DockPanel.SetDock(glyph, Dock.Left);
                glyph.Margin = new Thickness(margin.Left, 0, 0, 0);
                glyph.VerticalAlignment = VerticalAlignment.Center;
                break;
        }
        grid.Children.Add(glyph);
        grid.Children.Add(TextFor(text, r, theme));
        return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, grid);
    }

    /// <summary>
    /// An icon from the icon set, stroked at <paramref name="size"/> design units.
    /// </summary>
    public static FrameworkElement IconVisual(string? iconId, Brush brush, double size) => new Path
    {
        Data = IconOutline.Build(IconOutline.Resolve(iconId, null), size, size).ToGeometry(),
        Stroke = brush,
        StrokeThickness = ButtonIcons.Stroke(size),
        StrokeLineJoin = PenLineJoin.Round,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        Stretch = Stretch.None,
        Width = size,
        Height = size,
        IsHitTestVisible = false,
    };

    /// <summary>
    /// A hotspot's authored polygon, its points given as fractions of the object's size.
    /// </summary>
    private static FrameworkElement HotspotPolygonVisual(IReadOnlyList<HotspotPoint> poly, double w, double h)
    {
        // Points are fractions of the object's size: (0.5, 0) on a 200 × 100 hotspot becomes (100,
        // 0). The caller only sends polygons of three or more points.
        var figure = new PathFigure { StartPoint = new Point(poly[0].X * w, poly[0].Y * h), IsClosed = true, IsFilled = true };
        figure.Segments.Add(new PolyLineSegment(poly.Skip(1).Select(p => new Point(p.X * w, p.Y * h)), true));
        // EvenOdd leaves the areas where a self-crossing polygon overlaps itself unfilled.
        var geometry = new PathGeometry([figure]) { FillRule = FillRule.EvenOdd };
        geometry.Freeze();
        var canvas = new Canvas { Width = w, Height = h };
        canvas.Children.Add(new System.Windows.Shapes.Path
        {
            Data = geometry, Fill = s_hotspotFill,
            Stroke = Brushes.SeaGreen, StrokeThickness = 1,
        });
        return canvas;
    }

    /// <summary>Returns the model object that a rendered element was built from.</summary>
    public static SlideObject? GetModelObject(DependencyObject d) => (SlideObject?)d.GetValue(ModelObjectProperty);

    /// <summary>
    /// Draws a slide onto a canvas: its background, the layout's decorations, then each placed
    /// object with its frame, clip and reflection.
    /// </summary>
    public static Canvas Render(Slide slide, RenderContext ctx)
    {
        var project = ctx.Project;
        // The shell supplies the scheme it has in hand; the others resolve their own view here.
        var theme = ctx.Theme ?? ThemeView.ForSlide(project, slide);
        // The context now carries the resolved theme, so every helper below reads that one theme
        // instead of resolving it again.
        ctx = ctx.WithTheme(theme);
        // Builds the positioned nodes (rectangle, resolved props, state, parent, scroll, clip and
        // depth) and returns the slide's size through the out parameter.
        var nodes = SlideScene.Build(slide, new SlideScene.Options
        {
            Project = project,
            Breakpoint = ctx.Breakpoint ?? Breakpoint.Desktop,
            ResponsiveWidth = ctx.ResponsiveWidth,
            ResponsiveHeight = ctx.ResponsiveHeight,
            LayerFilter = ctx.LayerFilter,
            // Text is measured only when the context asks for it.
            Measurer = ctx.MeasureText ? new WpfContentMeasurer(theme,
                id => project.FindAsset(id) is { PixelWidth: > 0, PixelHeight: > 0 } a
                    ? (a.PixelWidth, a.PixelHeight) : null) : null,
        }, out var size);
        // The scope stays open until Render returns, so it covers every element built below.
        using var _ = Model3DVisuals.StaticScope();
        // The canvas takes the scene's size and clips to it, so anything placed past the slide's
        // edge is cut off.
        var canvas = new Canvas { ClipToBounds = true, SnapsToDevicePixels = true, Width = size.Width, Height = size.Height };
        canvas.Background = BackgroundBrush(slide, project, theme, ctx.AssetPath);

        // Decorations sit between the background and the slide's own content.
        foreach (var deco in DecorationVisuals(slide, ctx))
            canvas.Children.Add(deco);

        // Nodes are added in scene order, so later nodes paint over earlier ones.
        foreach (var node in nodes)
        {
            var visual = CreateVisual(node.Object, node.Props, node.Rect.Width, node.Rect.Height, ctx, node.State,
                                      node.Parent, node.Scroll);
            if (visual != null)
            {
                // Frame first, clip second: ApplyClip works in the element's own coordinates,
                // which ApplyFrame has just set.
                ApplyFrame(visual, node.Rect, node.Props, node.Object, ctx.GhostHiddenObjects, theme, node.State);
                ApplyClip(visual, node);
                canvas.Children.Add(visual);
                // A reflection is added right after its element, so it sits in the same place in
                // the paint order.
                if (ReflectionFor(visual, node.Object, node.Rect, state: node.State) is { } reflection)
                    canvas.Children.Add(reflection);
            }

            // Container outlines are drawn only in responsive mode and when the context asks for
            // them, and even when the container itself drew nothing.
            if (ctx.ShowContainerOutlines && node.Object is ContainerObject scrollHost && slide.Mode == SlideLayoutMode.Responsive)
                AddOutline(canvas, scrollHost, node.Rect, node.Depth);
        }

        return canvas;
    }

    /// <summary>
    /// The slide's background: its picture when one loads, otherwise its resolved colour. With no
    /// colour the theme's background is used, and white when that resolves to nothing.
    /// </summary>
    /// <remarks>
    /// A linked picture that will not load falls back to the colour behind it.
    /// </remarks>
    public static Brush BackgroundBrush(Slide slide, Project p, Theme? theme = null,
                                        Func<Asset, string?>? assetPath = null)
    {
        // Theme is optional here because the method is public; it is resolved from the slide when
        // not given.
        theme ??= ThemeView.ForSlide(p, slide);
        string? fill;
        string? assetId;
        // A slide on a layout takes its fill and picture from the cascade; a slide without one
        // uses its own fields.
        if (slide.LayoutId is not null)
            (fill, assetId, _) = LayeredCascade.ResolveBackground(CascadeContext.For(p, slide));
        else
        {
            fill = slide.Background;
            assetId = slide.BackgroundAssetId;
        }

        // The picture is tried only when the asset exists, a resolver is given and the file is on
        // disk.
        if (assetId is not null && p.FindAsset(assetId) is { } asset &&
            assetPath?.Invoke(asset) is { } path && File.Exists(path))
        {
            try
            {
                // Loaded directly, without the decode cache or a width cap, so the background
                // keeps its full resolution.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
                bitmap.Freeze();
                var brush = new ImageBrush(bitmap) { Stretch = Stretch.UniformToFill };
                brush.Freeze();
                return brush;
            }
            catch (Exception ex) when (IsUnreadablePicture(ex))
            {
                // an unreadable picture falls through to the colour behind it
            }
        }

        // With no fill, the theme's "@background" token is used; when that resolves to no brush,
        // white.
        return WpfColors.ToBrush(fill ?? "@background", theme) ?? Brushes.White;
    }

    /// <summary>
    /// Layer decorations as non-interactive visuals, for a basic-mode slide on a layout that shows them.
    /// </summary>
    public static IReadOnlyList<FrameworkElement> DecorationVisuals(Slide slide, RenderContext ctx)
    {
        var result = new List<FrameworkElement>();
        // Only fixed-mode slides that sit on a layout get decorations; every other slide gets an
        // empty list.
        if (slide.LayoutId is null || slide.Mode != SlideLayoutMode.Fixed) return result;
        var cascade = CascadeContext.For(ctx.Project, slide);
        if (!LayeredCascade.ShowsDecorations(cascade)) return result;
        // Master decorations come first and layout decorations after, so the layout's paint over
        // the master's.
        foreach (var deco in (cascade.Master?.Decorations ?? []).Concat(cascade.Layout?.Decorations ?? []))
        {
            // Decorations are resolved at the desktop breakpoint whatever breakpoint the slide is
            // rendered at.
            var r = PropertyCascade.Resolve(deco, Breakpoint.Desktop);
            var visual = CreateVisual(deco, r, r.Width, r.Height, ctx, null);
            if (visual is null) continue;
            // No state passed: decorations pick no variants.
            ApplyFrame(visual, new Rect(r.X, r.Y, Math.Max(0, r.Width), Math.Max(0, r.Height)), r, deco, false);
            visual.IsHitTestVisible = false;
            result.Add(visual);
        }
        return result;
    }

    private static void AddOutline(Canvas canvas, ContainerObject c, Rect rect, int depth)
    {
        // The dashed rectangle sits at default z-order among the slide's content.
        var rectangle = new Rectangle
        {
            Width = rect.Width,
            Height = rect.Height,
            Stroke = s_outlineBrush,
            StrokeThickness = 1,
            StrokeDashArray = [4, 3],
            IsHitTestVisible = false,
        };
        Canvas.SetLeft(rectangle, rect.X);
        Canvas.SetTop(rectangle, rect.Y);
        canvas.Children.Add(rectangle);

        var label = new TextBlock
        {
            Text = string.IsNullOrEmpty(c.Name) ? "Container" : c.Name,
            FontSize = 10,
            Foreground = Brushes.White,
            Background = s_labelBrush,
            Padding = new Thickness(3, 0, 3, 1),
            IsHitTestVisible = false,
        };
        Canvas.SetLeft(label, rect.X);
        Canvas.SetTop(label, rect.Y);
        // 1000 plus depth lifts every label above content, and a deeper container's label above
        // those of the containers around it.
        Panel.SetZIndex(label, 1000 + depth);
        canvas.Children.Add(label);
    }

    /// <summary>
    /// The node's overflow clip, moved into the element's own coordinates. A node without a clip
    /// has any earlier one cleared.
    /// </summary>
    public static void ApplyClip(FrameworkElement el, SceneNode node)
    {
        // A node with no clip clears one left on a reused element; the null check skips a needless
        // property write.
        if (node.Clip is not { } region)
        {
            if (el.Clip is not null) el.Clip = null;
            return;
        }

        // Example: a node at (100, 50) sized 200 × 100 with a clip region of (150, 0, 300, 120)
        // gives a local rect of (50, −50, 300, 120), which meets the element's box as (50, 0, 150,
        // 70).
        var visible = Rect.Intersect(
            new Rect(region.X - node.Rect.X, region.Y - node.Rect.Y, region.Width, region.Height),
            new Rect(0, 0, node.Rect.Width, node.Rect.Height));
        // No overlap makes the intersection Rect.Empty, which becomes a zero rectangle that hides
        // the whole element.
        el.Clip = new RectangleGeometry(visible.IsEmpty ? new Rect(0, 0, 0, 0) : visible);
    }

    /// <summary>
    /// Sizes, moves and dresses an already-built element: opacity, the state's turn-and-flip,
    /// its effects and soft edges, and its model object. Called by <see cref="Render"/> and the
    /// zoom re-render, so the two cannot fall out of step.
    /// </summary>
    public static void ApplyFrame(FrameworkElement el, Rect rect, ResolvedProps r, SlideObject o,
                                  bool ghostHidden, Theme? theme = null, string? state = null)
    {
        // State effects (shadow, glow, soft edges) are looked up for the given state, or for the
        // object when no state is given.
        var fx = StateLook.EffectsFor(o, state);
        el.Width = Math.Max(0, rect.Width);
        el.Height = Math.Max(0, rect.Height);
        // "Hidden at start" is invisible to the learner; while designing it ghosts instead.
        el.Opacity = r.Opacity * (ghostHidden && string.Equals(o.InitialState, "Hidden", StringComparison.OrdinalIgnoreCase) ? 0.35 : 1);
        if (r.Rotation != 0 || o.FlipH || o.FlipV)
        {
            // Turning and flipping happen about the element's centre, so it stays within its
            // rectangle.
            el.RenderTransformOrigin = new Point(0.5, 0.5);
            var group = new TransformGroup();
            // The group applies its children in order: the flip first, then the rotation.
            if (o.FlipH || o.FlipV)
                group.Children.Add(new ScaleTransform(o.FlipH ? -1 : 1, o.FlipV ? -1 : 1));
            if (r.Rotation != 0) group.Children.Add(new RotateTransform(r.Rotation));
            el.RenderTransform = group;
        }
        else el.RenderTransform = Transform.Identity;
        // Effect and mask are always assigned, even to null, so a re-frame clears an effect the
        // new state no longer has.
        el.Effect = EffectFor(fx, theme);
        el.OpacityMask = SoftEdgeMask(fx.SoftEdges, rect.Width, rect.Height);
        el.SetValue(ModelObjectProperty, o);
        Canvas.SetLeft(el, rect.X);
        Canvas.SetTop(el, rect.Y);
    }

    /// <summary>
    /// The opacity mask that fades a visual out toward its edges: a blurred black rectangle inset by
    /// the blur size, so the softening hugs the element's own box.
    /// </summary>
    public static Brush? SoftEdgeMask(double size, double width, double height)
    {
        // Returns no mask when there is no softening or the element has no area.
        if (size <= 0 || width <= 0 || height <= 0) return null;
        var blur = EffectMetrics.SoftEdgeSize(size, width, height);
        // Example: a 200 × 100 element with a blur of 10 gets a 190 × 90 black rectangle inset by
        // 5 on each side; the blur spreads its edge out to the element's border.
        var source = new Rectangle
        {
            Width = Math.Max(0, width - blur),
            Height = Math.Max(0, height - blur),
            Fill = Brushes.Black,
            Margin = new Thickness(blur / 2),
            Effect = new BlurEffect { Radius = blur, KernelType = KernelType.Gaussian },
        };
        // The Grid supplies the mask's natural size, so the brush maps it one to one onto the element.
        var holder = new Grid { Width = width, Height = height, Background = Brushes.Transparent, Children = { source } };
        // The holder is never added to a visual tree, so it is measured and arranged here to have
        // a layout before the VisualBrush samples it.
        holder.Measure(new Size(width, height)); holder.Arrange(new Rect(0, 0, width, height));
        return new VisualBrush(holder)
        {
            Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top,
            ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, width, height),
            ViewportUnits = BrushMappingMode.RelativeToBoundingBox, Viewport = new Rect(0, 0, 1, 1),
        };
    }

    /// <summary>
    /// A flipped, faded copy of the element's own visual, for the state's reflection: a
    /// <see cref="VisualBrush"/> over the live element, turned over by a -1 vertical scale and
    /// placed <see cref="ReflectionGap"/> below it. Null when the state does not reflect.
    /// </summary>
    /// <remarks>
    /// <paramref name="reuse"/> is a reflection built earlier; its brush is rebuilt whenever the
    /// element it mirrors has been replaced.
    /// </remarks>
    public static FrameworkElement? ReflectionFor(FrameworkElement el, SlideObject o, Rect rect,
                                                  Rectangle? reuse = null, string? state = null)
    {
        // Nothing is drawn when the state has no reflection or the rectangle has no area.
        if (!StateLook.EffectsFor(o, state).Reflection || rect.Width <= 0 || rect.Height <= 0) return null;
        var rect2 = reuse ?? new Rectangle
        {
            IsHitTestVisible = false,
            RenderTransformOrigin = new Point(0.5, 0.5),
        };
        rect2.Width = rect.Width;
        rect2.Height = rect.Height;
        var brush = rect2.Fill as VisualBrush;
        // The brush is rebuilt only when the reused rectangle mirrors a different element;
        // otherwise the live brush is kept.
        if (brush is null || !ReferenceEquals(brush.Visual, el))
        {
            rect2.Fill = new VisualBrush(el) { Stretch = Stretch.Fill };
        }
        // Flipped about its own centre (origin 0.5, 0.5), so the copy turns over in place below
        // the object.
        rect2.RenderTransform = new ScaleTransform(1, -1);
        rect2.OpacityMask = s_reflectionFade;
        // The reflection follows the element's opacity, so a ghosted object has a ghosted
        // reflection.
        rect2.Opacity = el.Opacity;
        Canvas.SetLeft(rect2, rect.X);
        // Example: an object at y 100, 50 high, gets its reflection at y 100 + 50 + 2 = 152.
        Canvas.SetTop(rect2, rect.Y + rect.Height + ReflectionGap);
        return rect2;
    }

    private static Brush FreezeBrush(Brush b) { b.Freeze(); return b; }

    /// <summary>The effect an object draws, or none. From the same <see cref="ObjectEffects"/> every renderer reads.</summary>
    public static Effect? EffectFor(ObjectEffects fx, Theme? theme)
    {
        // Shadow and glow share WPF's one Effect slot, so when both are set the shadow is drawn
        // and the glow is not.
        if (fx.Shadow)
        {
            return new DropShadowEffect
            {
                Color = WpfColors.ToColor(fx.ShadowColor, theme) ?? Colors.Black,
                BlurRadius = EffectMetrics.ShadowBlurRadius(fx.ShadowBlur),
                ShadowDepth = fx.ShadowDistance,
                // the model's angle runs the other way round from WPF's Direction
                Direction = ((360 - fx.ShadowAngle % 360) % 360 + 360) % 360,
                Opacity = fx.ShadowOpacity,
                RenderingBias = RenderingBias.Quality,
            };
        }

        if (fx.GlowColor is not null)
        {
            // A glow is a drop shadow with no offset, so it spreads evenly on every side; its
            // opacity is fixed at 0.9, with gold when the colour does not resolve.
            return new DropShadowEffect
            {
                Color = WpfColors.ToColor(fx.GlowColor, theme) ?? Colors.Gold,
                BlurRadius = EffectMetrics.GlowBlurRadius(fx.GlowSize),
                ShadowDepth = 0,
                Opacity = 0.9,
                RenderingBias = RenderingBias.Quality,
            };
        }

        return null;
    }

    private static DoubleCollection Freeze(DoubleCollection d) { d.Freeze(); return d; }

    /// <summary>
    /// Solid and any other style give null, which ApplyDash reads as no dash.
    /// </summary>
    public static DoubleCollection? DashArray(StrokeDash d) => d switch
    {
        StrokeDash.Dash => s_dash,
        StrokeDash.Dot => s_dot,
        StrokeDash.DashDot => s_dashDot,
        StrokeDash.LongDash => s_longDash,
        _ => null,
    };

    public static FrameworkElement? CreateVisual(SlideObject o, ResolvedProps r,
        double w, double h, RenderContext ctx, string? stateName, ContainerObject? parent = null,
        ScrollExtent? scroll = null)
    {
        // The three thread-static values are saved here and restored in finally, so this object's
        // settings never reach the next call on the thread, even when building throws.
        var wasRtl = t_rightToLeft;
        var wasAssetPath = t_assetPath;
        var wasNoWrap = t_noWrap;
        // Right-to-left follows the course's direction; a text body with its own reading direction
        // overrides it in TextForPlain.
        t_rightToLeft = CourseDirection.IsRightToLeft(ctx.Project);
        t_noWrap = o is TextBoxObject { WordWrap: false };
        var resolve = ctx.AssetPath;
        // Adapts the context's Asset-to-path resolver to an id-to-path function, because a picture
        // list bullet carries only an asset id; with no resolver it is null.
        t_assetPath = resolve is null ? null : id =>
        {
            var asset = ctx.Project.FindAsset(id);
            return asset is null ? null : resolve(asset);
        };
        FrameworkElement? visual;
        try
        {
            // The amber fallback frame is added before the dash, so ApplyDash sees the wrapped
            // element.
            visual = MarkUntranslated(CreateVisualCore(o, r, w, h, ctx, stateName, parent, scroll), o, ctx);
        }
        finally
        {
            t_rightToLeft = wasRtl;
            t_assetPath = wasAssetPath;
            t_noWrap = wasNoWrap;
        }

        // The state's dash is applied after the thread-static values have been restored.
        return ApplyDash(visual, o, stateName);
    }

    /// <summary>
    /// The state's stroke pattern on whatever stroke this element draws. With no pattern the element
    /// is left as built.
    /// </summary>
    private static FrameworkElement? ApplyDash(FrameworkElement? el, SlideObject o, string? stateName)
    {
        // A null element or a state with no dash leaves the element as built.
        if (el is null || DashArray(StateLook.StrokeDashFor(o, stateName)) is not { } dash) return el;
        switch (el)
        {
            case Shape shape:
                shape.StrokeDashArray = dash;
                return el;
            // Shapes drawn as the first child of a grid, such as an ellipse with text laid over
            // it, are dashed through that child.
            case Grid { Children.Count: > 0 } grid when grid.Children[0] is Shape shape:
                shape.StrokeDashArray = dash;
                return el;
            // A grid holding a drawn canvas, such as a line or an arrow
            case Grid { Children.Count: > 0 } grid when grid.Children[0] is Canvas { Children.Count: > 0 } canvas
                && canvas.Children[0] is Shape wrapped:
                wrapped.StrokeDashArray = dash;
                return el;
            // A canvas whose first child is a shape, such as a hotspot polygon, is dashed through
            // that shape.
            case Canvas { Children.Count: > 0 } canvas when canvas.Children[0] is Shape shape:
                shape.StrokeDashArray = dash;
                return el;
            // Only a border with a brush is matched; one with zero left thickness has no visible
            // stroke to dash and is left alone.
            case Border { BorderBrush: { } stroke } border:
                // A border cannot dash its own stroke, so a dashed rectangle takes its place over the box.
                if (border.BorderThickness.Left <= 0) return el;
                var holder = new Grid();
                // The left thickness stands for all four sides, and the top-left corner radius is
                // used for the whole rectangle.
                var width = border.BorderThickness.Left;
                border.BorderBrush = null;
                border.BorderThickness = new Thickness(0);
                holder.Children.Add(border);
                holder.Children.Add(new Rectangle
                {
                    Stroke = stroke,
                    StrokeThickness = width,
                    StrokeDashArray = dash,
                    RadiusX = border.CornerRadius.TopLeft,
                    RadiusY = border.CornerRadius.TopLeft,
                    IsHitTestVisible = false,
                });
                // The holder replaces the border in the visual tree, so the caller must use the
                // returned element.
                return holder;
            default:
                return el;
        }
    }

    private static FrameworkElement? MarkUntranslated(FrameworkElement? el, SlideObject o, RenderContext ctx)
    {
        // Only objects whose text view reports fallback text are framed; with no text view every
        // element is left alone.
        if (el is null || ctx.TextView is not { } text || !text.IsFallback(o)) return el;

        // A dashed amber frame over the object, so a transparent object still shows that its text is missing.
        var holder = new Grid { Children = { el } };
        // The frame is added after the element, so it draws on top of it and takes no clicks.
        holder.Children.Add(new Rectangle
        {
            Stroke = s_untranslatedBrush,
            StrokeThickness = 2,
            StrokeDashArray = [4, 3],
            IsHitTestVisible = false,
        });
        return holder;
    }

    private static FrameworkElement? CreateVisualCore(SlideObject o, ResolvedProps r,
        double w, double h, RenderContext ctx, string? stateName, ContainerObject? parent, ScrollExtent? scroll)
    {
        var theme = ctx.Theme ?? ctx.Project.Theme;
        // Picture fills resolve their asset through the text view's media mapping first, as
        // CreateImage does.
        var fill = WpfColors.ToFillBrush(r.Fill, theme, id =>
        {
            var asset = ctx.Project.FindAsset(ctx.TextView?.Media(id) ?? id);
            return asset is null ? null : ctx.AssetPath?.Invoke(asset);
        });
        var stroke = WpfColors.ToBrush(r.Stroke, theme);
        // A state's own text wins; with no state the object's primary text shows.
        var stateText = stateName is null ? null : o.FindState(stateName);
        // The text view's resolution wins, then the state's own text, then the object's primary
        // text.
        var text = ctx.TextView?.Resolve(o, stateText?.Name)
                   ?? stateText?.Text ?? o.Text;

        // The first matching case wins, so the narrower patterns (line and arrow, polygon hotspot,
        // over-slide hotspot) must stay ahead of the broader ones for the same type.
        switch (o)
        {
            case TableObject table:
                return TableRenderer.Create(table, r, w, h, ctx);
            case ShapeObject { Shape: ShapeKind.Line or ShapeKind.Arrow } s:
                // Lines and arrows fall back from stroke to fill to black for their colour and are
                // drawn at least 1 unit thick.
                return CreateLine(s, stroke ?? fill ?? Brushes.Black, Math.Max(1, r.StrokeWidth), w, h);
            case ShapeObject { Shape: ShapeKind.Ellipse }:
            {
                var ellipse = new Ellipse { Fill = fill, Stroke = stroke, StrokeThickness = r.StrokeWidth };
                return Overlay(ellipse, text, r, theme);
            }
            case ShapeObject s when ShapeLibrary.IsPathShape(s.Shape):
            {
                var path = ShapeVisuals.Create(s, w, h, fill, stroke, r.StrokeWidth);
                // Connector shapes never show text, even when the object has some.
                return Overlay(path, ShapeLibrary.IsConnector(s.Shape) ? null : text, r, theme);
            }
            case ShapeObject { Shape: ShapeKind.RoundedRectangle }:
                // The corner radius is at least 15% of the shorter side: a 200 × 100 shape with a
                // radius of 4 gets max(4, 15) = 15.
                var radius = Math.Max(r.CornerRadius, Math.Min(w, h) * 0.15);
                return Box(fill, stroke, r.StrokeWidth, radius, text is null ? null : TextFor(text, r, theme));
            case ShapeObject:
                return Box(fill, stroke, r.StrokeWidth, r.CornerRadius,
                    text is null ? null : TextFor(text, r, theme));
            case ImageObject img:
            {
                // The state's picture, look and crop win over the placed image's own.
                var assetId = stateText?.ImageAssetId ?? img.AssetId;
                return CreateImage(img, assetId, r, ctx, stateText?.Picture, stateText?.Crop);
            }
            case HotspotObject { Polygon: { Count: >= 3 } poly }:
            {
                return HotspotPolygonVisual(poly, w, h);
            }
            case HotspotObject:
            {
                // A hotspot without a polygon draws as an ellipse or a rectangle, depending on its
                // shape kind.
                if (o is HotspotObject { Shape: ShapeKind.Ellipse })
                {
                    return new Ellipse { Fill = s_hotspotFill, Stroke = Brushes.SeaGreen, StrokeThickness = 1 };
                }
                return new Border { Background = s_hotspotFill, BorderBrush = Brushes.SeaGreen, BorderThickness = new Thickness(1) };
            }
            case MarkerObject marker:
                // The marker button is sized to the object's shorter side, at least 4.
                return new Grid { Children = { MarkerVisuals.CreateButton(marker.Icon,
                    fill ?? MarkerVisuals.ButtonBrush(marker, theme),
                    Math.Max(4, Math.Min(w, h)), marker.Pulse, selected: false) } };

            case CheckboxObject or RadioButtonObject:
                // Checkbox and radio share one rule except for the glyph's shape.
                return CreateChoice(o, r, w, h, theme, text, stateName);
            case WebObject web: return EmbedVisuals.CreateWeb(web, w, h);
            case PanoramaObject pano: return EmbedVisuals.CreatePanorama(pano, w, h, PanoramaPicture(pano, ctx));
            case Model3DObject model: return Model3DVisuals.Create(model, fill, w, h, ctx);
            case LottieObject lottie: return LottieVisuals.Create(lottie, fill, w, h, ctx);
            case DiagramObject diagram: return ContentVisuals.CreateDiagram(diagram, w, h, theme, ctx.Breakpoint == Breakpoint.Mobile);
            case ChartObject chart: return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, ChartVisuals.Create(chart, w, h, theme));
            case TimerObject t: return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, MeterVisuals.CreateTimer(t, w, h, theme));
            case ProgressObject p: return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, MeterVisuals.CreateProgress(p, w, h, theme));
            case DropdownObject d: return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, MeterVisuals.CreateDropdown(d, w, h));
            case EquationObject eq: return ContentVisuals.CreateEquation(eq, w, h, theme, null);
            case CharacterObject c: return CharacterVisuals.Create(c.LookFor(stateName), w, h);
            case DialObject d: return InteractionVisuals.CreateDial(d, w, h, fill, stroke, r.StrokeWidth, theme);
            case QuizQuestionObject mq when mq.QuestionType == QuestionType.FreeformDragDrop && !FreeformQuestion.IsObjectDragDrop(mq):
                // The question is framed with its own fill and stroke; the stroke is drawn over the visual's edge.
                return Box(fill ?? Brushes.White, stroke ?? Brushes.LightGray, Math.Max(1, r.StrokeWidth), r.CornerRadius,
                    new DragDropVisual(mq, id => QuestionPicture(id, ctx), theme) { Margin = new Thickness(-Math.Max(1, r.StrokeWidth)) });
            case QuizQuestionObject { QuestionType: QuestionType.Hotspot, Spec.OverSlide: true } hs:
                // A hotspot question laid over the slide draws only its marker, with no picture
                // and no frame.
                return new HotspotVisual(hs, null, (0, 0), theme); // free-floating marker
            case QuizQuestionObject { QuestionType: QuestionType.Hotspot } hs when !FreeformQuestion.IsObjectHotspot(hs):
                return Box(fill ?? Brushes.White, stroke ?? Brushes.LightGray, Math.Max(1, r.StrokeWidth), r.CornerRadius,
                    new HotspotVisual(hs, QuestionPicture(hs.Spec?.ImageAssetId, ctx), HotspotVisual.PictureSize(hs, ctx.Project), theme)
                    {
                        Margin = new Thickness(-Math.Max(1, r.StrokeWidth)),
                    });
            case QuizQuestionObject q:
                return Box(fill ?? Brushes.White, stroke ?? Brushes.LightGray, Math.Max(1, r.StrokeWidth), r.CornerRadius,
                    QuizVisuals.Create(q, theme, QuizMetrics.ColumnsFor(q, r)));
            case ContainerObject c:
                // A container with neither fill nor stroke gets no box, and ScrollVisuals
                // decorates with nothing; its border width comes from the layout rules, not the
                // stroke width.
                return ScrollVisuals.Decorate(fill is null && stroke is null ? null
                    : Box(fill, stroke, LayoutRules.Border(r), r.CornerRadius, null), c, scroll, w, h);
            case VideoObject v:
                return CreateVideoVisual(v, r, w, h, ctx);
            // An audio object with a visible player draws the player in the accent colour;
            // otherwise it falls to the labelled box below.
            case AudioObject audio when MediaVisuals.ShowsPlayer(audio):
                return MediaVisuals.CreateAudio(audio, w, h, PlayerAccent(ctx, theme), ctx.Project);
            case AudioObject:
                // An audio object without a visible player keeps a labelled box on the slide.
                return Box(fill ?? s_placeholderFill, stroke ?? Brushes.Gray,
                    Math.Max(1, r.StrokeWidth), r.CornerRadius,
                    new TextBlock
                    {
                        Text = PlaceholderLabel(o),
                        Foreground = Brushes.DimGray,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                    });
            case ZoomRegionObject z:
                return ZoomRegionFrame(z);
            case SliderObject sl:
                return Box(fill, stroke, r.StrokeWidth, r.CornerRadius, MeterVisuals.CreateSlider(sl, w, h, PlayerAccent(ctx, theme)));
            case TextEntryObject t:
                // The text entry shows its variable's default value and draws on a transparent
                // fill when none is set.
                return Box(fill ?? Brushes.Transparent, stroke, r.StrokeWidth, r.CornerRadius,
                    MeterVisuals.CreateTextEntry(t, TextEntryStart(t, ctx), FontScaleOf(r), w, h));
            // Only buttons with an icon id take the icon path; other buttons fall to the default
            // box with text.
            case ButtonObject b when !string.IsNullOrEmpty(b.IconId):
                return ButtonWithIcon(b, fill, stroke, r, w, h, theme, text);
            // Any other object kind draws as a box with its text, or an empty box when it has
            // none.
            default:
                return Box(fill, stroke, r.StrokeWidth, r.CornerRadius,
                    text is null ? null : TextFor(text, r, theme));
        }
    }

    private static FrameworkElement CreateLine(ShapeObject s, Brush brush, double thickness, double w, double h)
    {
        var grid = new Grid();
        // The line runs along the middle of the box; an arrow's shaft stops 2 × thickness short of
        // the end so the head covers its tip.
        grid.Children.Add(new Line { X1 = 0, Y1 = h / 2, X2 = s.Shape == ShapeKind.Arrow ? Math.Max(0, w - thickness * 2) : w, Y2 = h / 2, Stroke = brush, StrokeThickness = thickness });
        if (s.Shape == ShapeKind.Arrow)
        {
            // The arrowhead grows with the line's thickness.
            var head = Math.Max(8, thickness * 4);
            grid.Children.Add(new Polygon { Points = [new Point(w, h / 2), new Point(w - head, h / 2 - head / 2), new Point(w - head, h / 2 + head / 2)], Fill = brush });
        }
        // A transparent background, unlike a null one, takes hits across the whole box rather than
        // only on the thin stroke.
        grid.Background = Brushes.Transparent;
        return grid;
    }

    /// <summary>
    /// A checkbox or radio as one visual: a glyph at the left, the label beside it and wrapping inside the cell.
    /// The label's own padding is taken back, so its lines sit against the glyph.
    /// </summary>
    private static FrameworkElement CreateChoice(SlideObject o, ResolvedProps r, double w, double h, Theme theme,
                                                 RichText? text, string? stateName)
    {
        // The model's own checked flag; it decides selection only when no state is given.
        var isChecked = o is CheckboxObject { IsChecked: true } or RadioButtonObject { IsChecked: true };
        // With a state, selection follows the state's name, not the model's checked flag.
        var selected = stateName is null ? isChecked : ChoiceGlyph.IsSelectedState(stateName);
        // The preview picks the "Selected" state's own colour up before the state is installed, the way a state paints one object.
        var stroke = r.Stroke;
        // An unstated, selected preview borrows the "Selected" state's stroke colour when that
        // state sets one.
        if (stateName is null && selected && o.FindState("Selected")?.Props.Stroke is { } version) stroke = version;

        // The glyph's size comes from the object's size and the label's font size at the drawn
        // scale.
        var size = ChoiceGlyph.Size(w, h, ChoiceGlyph.LabelFontSize(text ?? o.Text) * FontScaleOf(r));
        var glyph = ChoiceGlyphVisual.Create(ChoiceGlyph.Resolve(ChoiceGlyph.KindOf(o), size, stroke, selected), theme);
        glyph.Margin = new Thickness(6, 0, 8, 0);
        glyph.VerticalAlignment = VerticalAlignment.Center;

        var grid = new DockPanel { LastChildFill = true, Background = WpfColors.ToBrush(r.Fill, theme) ?? Brushes.Transparent, ClipToBounds = true };
        DockPanel.SetDock(glyph, Dock.Left);
        grid.Children.Add(glyph);
        if (text is not null)
        {
            var label = TextFor(text, r, theme);
            label.VerticalAlignment = VerticalAlignment.Center;
            // Negative margins cancel the label's own padding so its text starts right after the
            // glyph's 8-point right margin, with 4 points kept on the far side.
            label.Margin = new Thickness(-text.Padding.Left, -text.Padding.Top, 4 - text.Padding.Right, -text.Padding.Bottom);
            grid.Children.Add(label);
        }
        return grid;
    }

    /// <summary>The resolved font scale; unset reads as 1.</summary>
    private static double FontScaleOf(ResolvedProps r) => r.FontScale > 0 ? r.FontScale : 1;

    /// <summary>
    /// Where a choice's label lies in an object <paramref name="w"/> by <paramref name="h"/> points: past the glyph's label offset,
    /// and at least 20 points wide.
    /// </summary>
    /// <remarks>
    /// <paramref name="fontScale"/> is the scale the label is drawn at; a hit test has none and passes 1.
    /// </remarks>
    public static Rect ChoiceLabelRect(SlideObject o, double w, double h, double fontScale = 1)
    {
        // The indent is worked out the way CreateChoice sizes its glyph, but from the object's
        // primary text.
        var indent = ChoiceGlyph.LabelOffset(ChoiceGlyph.Size(w, h, ChoiceGlyph.LabelFontSize(o.Text) * (fontScale > 0 ? fontScale : 1)));
        // Example: w 200 with an indent of 30 gives x 30 and width 170; w 25 with the same indent
        // gives x min(30, 5) = 5 and width 20, so a narrow label still lies inside the object.
        return new Rect(Math.Min(indent, Math.Max(0, w - 20)), 0, Math.Max(20, w - indent), h);
    }

    /// <summary>
    /// Editor-only frame for a zoom region: a violet dashed outline with the region's name at its corner
    /// and a faint fill.
    /// </summary>
    private static FrameworkElement ZoomRegionFrame(ZoomRegionObject z)
    {
        // The faint fill covers the whole region, the dashed rectangle traces its edge, and the
        // name tag sits in the top-left corner.
        var grid = new Grid { Background = s_zoomFill };
        grid.Children.Add(new Rectangle
        {
            Tag = "zoomFrame",
            Stroke = s_zoomFrame,
            StrokeThickness = 2,
            StrokeDashArray = [5, 3],
            IsHitTestVisible = false,
        });
        grid.Children.Add(new Border
        {
            Background = s_zoomFrame,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Padding = new Thickness(6, 1, 6, 2),
            IsHitTestVisible = false,
            Child = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(z.Name) ? "Zoom Region" : z.Name,
                Foreground = Brushes.White,
                FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis,
            },
        });
        return grid;
    }

    /// <summary>The player's accent for a player object, in the theme's colours.</summary>
    internal static Brush PlayerAccent(RenderContext ctx, Theme theme)
        => WpfColors.ToBrush(ctx.Project.Player.AccentColor, theme) ?? WpfColors.ToBrush("@accent1", theme) ?? s_defaultAccent;

    /// <summary>The value to show in a preview text entry: the variable's default, not a random draw.</summary>
    private static string? TextEntryStart(TextEntryObject t, RenderContext ctx)
    {
        var variableName = t.VariableName;
        // A default value is shown only when the name is set and non-empty and the variable is
        // found without random initialisation; otherwise the entry starts empty.
        if (variableName is not null and not []
            && ctx.Project.FindVariable(variableName) is { RandomInit: false } v)
            return v.FormatForDisplay(v.DefaultValue);
        return null;
    }

    /// <summary>
    /// Audio shows a note symbol; any other kind shows its Kind string.
    /// </summary>
    private static string PlaceholderLabel(SlideObject o) => o switch
    {
        AudioObject => "♪",
        _ => o.Kind,
    };

    /// <summary>A quiz question's picture, resolved through the project's assets; null when it has none to show.</summary>
    private static ImageSource? QuestionPicture(string? assetId, RenderContext ctx)
        => assetId is not null && ctx.Project.FindAsset(assetId) is { } asset
            && ctx.AssetPath?.Invoke(asset) is { } file ? LoadImage(file) : null;

    private static Border Box(Brush? fill, Brush? stroke, double strokeWidth, double radius, UIElement? child)
    {
        // The border has zero thickness when there is no stroke brush, whatever the width, and
        // clips only when it holds a child.
        return new Border
        {
            Background = fill,
            BorderBrush = stroke,
            BorderThickness = new Thickness(stroke == null ? 0 : strokeWidth),
            CornerRadius = new CornerRadius(radius),
            Child = child,
            ClipToBounds = child != null,
        };
    }

    private static FrameworkElement Overlay(FrameworkElement shape, RichText? text, ResolvedProps r, Theme theme)
    {
        // Text is laid over the shape in a grid; without text the shape is returned unwrapped.
        if (text == null) return shape;
        return new Grid { Children = { shape, TextFor(text, r, theme) } };
    }

    private static Brush Frozen(SolidColorBrush b) { b.Freeze(); return b; }

    /// <summary>Where a paragraph's inlines go: the block itself, or a right-to-left span inside it.</summary>
    private static InlineCollection ParagraphInlines(InlineCollection block)
    {
        // Left-to-right paragraphs write straight into the block; right-to-left ones get a new
        // span per call, so each paragraph has its own span.
        if (!t_rightToLeft) return block;
        var span = new Span { FlowDirection = FlowDirection.RightToLeft };
        block.Add(span);
        return span.Inlines;
    }

    /// <summary>Simple text as one <see cref="TextBlock"/>, its paragraphs separated by line breaks.</summary>
    public static TextBlock TextBlockFor(RichText text, ResolvedProps r, Theme theme)
    {
        // Padding goes on the TextBlock itself here; BlockStack puts it on the stack instead.
        var block = new TextBlock
        {
            TextWrapping = Wrapping,
            IsHyphenationEnabled = text.Hyphenate,
            Padding = new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom),
            FontFamily = new FontFamily(theme.BodyFont),
            Foreground = WpfColors.ToBrush("@text", theme) ?? Brushes.Black,
        };
        block.VerticalAlignment = ToVertical(text.VerticalAlign);
        // The first paragraph's alignment serves for all of them, which IsSingleTextBlock allows
        // only when every paragraph shares one alignment.
        block.TextAlignment = ToAlignment(text.Paragraphs.FirstOrDefault()?.Align ?? default);
        for (var i = 0; i < text.Paragraphs.Count; i++)
        {
            // Paragraphs are joined by line breaks; spacing and indents are not drawn here, which
            // is why IsSingleTextBlock requires them to be zero.
            if (i > 0) block.Inlines.Add(new LineBreak());
            AddRuns(ParagraphInlines(block.Inlines), text.Paragraphs[i].Runs, r, theme);
        }
        return block;
    }

    /// <summary>
    /// An object's text. Text set to shrink on overflow is redrawn at smaller scales until it fits;
    /// the element is marked as object text.
    /// </summary>
    public static FrameworkElement TextFor(RichText text, ResolvedProps r, Theme theme)
    {
        // View-level paragraph alignment is applied first, so every path below works on the
        // adjusted text.
        text = ViewText.Apply(text, r.ParagraphAlign);
        FrameworkElement element;
        // Only horizontal text shrinks to fit; stacked and rotated text is drawn once at its set
        // scale.
        if (!text.ShrinkOnOverflow || text.Direction != TextDirection.Horizontal)
        {
            element = TextForUnscaled(text, r, theme);
        }
        else
        {
            var baseScale = r.FontScale > 0 ? r.FontScale : 1;
            element = new ShrinkToFitText(k =>
            {
                // A factor of 1 or more reuses the props unchanged; below that it scales the base:
                // a base of 1.5 with k 0.8 draws at 1.2.
                var scaled = k >= 1 ? r : r with { FontScale = baseScale * k };
                return TextForUnscaled(text, scaled, theme);
            });
        }
        // Set on whichever element is returned, the shrinking wrapper or the plain text.
        element.SetValue(IsObjectTextProperty, true);
        return element;
    }

    public static bool GetIsObjectText(DependencyObject d) => (bool)d.GetValue(IsObjectTextProperty);

    /// <summary>Whether the text can be drawn as one <see cref="TextBlock"/>: plain paragraphs with one alignment.</summary>
    public static bool IsSingleTextBlock(RichText text)
        => text.Direction == TextDirection.Horizontal && text.EffectiveColumns <= 1
           && text.Paragraphs.All(p => p.SpaceBefore == 0 && p.SpaceAfter == 0 && p.IndentLeft == 0 && p.FirstLineIndent == 0
                                       && p.List == ListStyle.None && Math.Abs(p.LineHeight - 1.2) < 1e-9
                                       && p.LineSpacingExact is null && !HasTab(p))
           && text.Paragraphs.Select(p => p.Align).Distinct().Count() <= 1;

    /// <summary>
    /// The text with its run glows and outlines drawn as layers underneath: blurred copies for a glow,
    /// eight offset copies for an outline.
    /// </summary>
    private static FrameworkElement TextForUnscaled(RichText text, ResolvedProps r, Theme theme)
    {
        // The plain text is always built, and it is the whole result when no run has a glow or an
        // outline.
        var plain = TextForPlain(text, r, theme);
        var runs = text.Paragraphs.SelectMany(p => p.Runs).Where(x => x.Text.Length > 0).ToList();
        // Runs are grouped by distinct glow size and outline width, so each size or width costs
        // one set of layers rather than one per run.
        var glowSizes = runs.Where(x => x.GlowColor != null).Select(x => x.EffectiveGlowSize).Distinct().ToList();
        var outlineWidths = runs.Where(x => x.OutlineColor != null).Select(x => x.EffectiveOutlineWidth).Distinct().ToList();
        if (glowSizes.Count == 0 && outlineWidths.Count == 0) return plain;

        // ClipToBounds is off so glows and outlines may spill past the text's box.
        var grid = new Grid { ClipToBounds = false };
        var scale = FontScaleOf(r);
        foreach (var size in glowSizes)
        {
            var glow = Layer(text, x => x.GlowColor != null && x.EffectiveGlowSize == size ? x.GlowColor : null);
            // Two blurred copies are stacked for each glow size, which makes the glow stronger
            // than a single copy would.
            for (var i = 0; i < 2; i++)
            {
                var layer = TextForPlain(glow, r, theme);
                layer.IsHitTestVisible = false;
                layer.Effect = new BlurEffect { Radius = size * scale, KernelType = KernelType.Gaussian };
                grid.Children.Add(layer);
            }
        }

        foreach (var width in outlineWidths)
        {
            var outline = Layer(text, x => x.OutlineColor != null && x.EffectiveOutlineWidth == width ? x.OutlineColor : null);
            // Example: a width of 2 at scale 1 places eight copies at 45° steps: (2, 0), (1.41,
            // 1.41), (0, 2), and so on, rounded to two decimals.
            var offset = width * scale;
            for (var n = 0; n < 8; n++)
            {
                var angle = n * Math.PI / 4;
                var layer = TextForPlain(outline, r, theme);
                layer.IsHitTestVisible = false;
                layer.RenderTransform = new TranslateTransform(Math.Round(Math.Cos(angle) * offset, 2), Math.Round(Math.Sin(angle) * offset, 2));
                grid.Children.Add(layer);
            }
        }

        // The plain text goes on last so it paints over every glow and outline layer.
        grid.Children.Add(plain);
        return grid;
    }

    /// <summary>A copy of the text whose runs take the colour given, or are invisible where it gives none.</summary>
    private static RichText Layer(RichText text, Func<TextRun, string?> color)
    {
        var copy = text.Clone();
        copy.Paragraphs = copy.Paragraphs.Select(p =>
        {
            // Runs outside the layer keep their text and size but turn invisible, so every layer
            // lines up with the plain text; highlights and shadows are dropped so they are not
            // drawn again in each copy.
            var paragraph = p.WithRuns(p.Runs.Select(x => x with { Color = color(x) ?? Invisible, Highlight = null, Shadow = false }).ToList());
            // List markers are hidden in the layers so they are not glowed or outlined.
            paragraph.ListColor = Invisible;
            return paragraph;
        }).ToList();
        return copy;
    }

    private static FrameworkElement TextForPlain(RichText text, ResolvedProps r, Theme theme)
    {
        // Auto keeps the direction already set on the thread; an explicit direction overrides it
        // just for this text and is restored afterwards.
        if (text.ReadingDirection == TextReadingDirection.Auto) return TextForPlainCore(text, r, theme);
        var wasRtl = t_rightToLeft;
        t_rightToLeft = text.ReadingDirection == TextReadingDirection.RightToLeft;
        try
        {
            return TextForPlainCore(text, r, theme);
        }
        finally
        {
            t_rightToLeft = wasRtl;
        }
    }

    private static VerticalAlignment ToVertical(VerticalTextAlign v) => v switch
    {
        VerticalTextAlign.Middle => VerticalAlignment.Center,
        VerticalTextAlign.Bottom => VerticalAlignment.Bottom,
        _ => VerticalAlignment.Top,
    };

    private static bool HasTab(TextParagraph p) => p.Runs.Any(x => x.Text.Contains('\t'));

    private static FrameworkElement TextForPlainCore(RichText text, ResolvedProps r, Theme theme)
    {
        // Worked out up front but used only for horizontal single-column text that reaches the
        // third branch.
        var single = IsSingleTextBlock(text);
        FrameworkElement element;
        if (text.Direction == TextDirection.Stacked)
        {
            // Stacked text is tested first, so a stacked body with columns still draws stacked.
            element = StackedTextPanel.For(text, r, theme);
        }
        else if (text.EffectiveColumns > 1)
        {
            // The direction is captured now because the columns panel may call the factory later,
            // after CreateVisual has restored t_rightToLeft; the factory sets it again around the
            // build.
            var rtl = t_rightToLeft;
            var columns = new TextColumnsPanel(text.EffectiveColumns, text.EffectiveColumnSpacing, rtl, () =>
            {
                var wasRtl = t_rightToLeft;
                t_rightToLeft = rtl;
                try
                {
                    // boxed is false because the columns panel, not the stack, carries the padding
                    // and vertical alignment.
                    return BlockStack(text, r, theme, false);
                }
                finally
                {
                    t_rightToLeft = wasRtl;
                }
            });
            columns.Margin = new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom);
            columns.VerticalAlignment = ToVertical(text.VerticalAlign);
            element = columns;
        }
        else if (single)
        {
            element = TextBlockFor(text, r, theme);
        }
        else
        {
            element = BlockStack(text, r, theme, true);
        }

        if (text.Direction is TextDirection.Rotate90 or TextDirection.Rotate270)
            element.LayoutTransform = new RotateTransform(text.Direction == TextDirection.Rotate90 ? 90 : 270);

        // One shadowed run puts a drop shadow on the whole text element, not just that run.
        if (text.Paragraphs.SelectMany(p => p.Runs).Any(x => x.Shadow))
            element.Effect = new DropShadowEffect { BlurRadius = 3, ShadowDepth = 2, Opacity = 0.5 };
        return element;
    }

    /// <summary>One <see cref="TextBlock"/> per paragraph, with list markers, indents and spacing.</summary>
    private static StackPanel BlockStack(RichText text, ResolvedProps r, Theme theme, bool boxed)
    {
        var stack = new StackPanel();
        if (boxed)
        {
            stack.Margin = new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom);
            stack.VerticalAlignment = ToVertical(text.VerticalAlign);
        }

        // Counters are keyed by list style and level. Example: Number at levels 0, 0, 1, 0 is
        // numbered 1, 2, then 1, then 3, because the level-0 count survives the nested item.
        var counters = new Dictionary<(ListStyle, int), int>();
        ListStyle? previous = null;
        foreach (var paragraph in text.Paragraphs)
        {
            // Numbering restarts after a paragraph outside a list or when the list style changes.
            if (paragraph.List == ListStyle.None || previous is { } prev && prev != paragraph.List)
                counters.Clear();
            previous = paragraph.List;

            // An empty paragraph uses 18 as its font size; otherwise the largest run sets the line
            // height and marker size.
            var fontSize = paragraph.Runs.Count == 0 ? 18 : paragraph.Runs.Max(x => x.FontSize);
            var block = new TextBlock
            {
                TextWrapping = Wrapping,
                IsHyphenationEnabled = text.Hyphenate,
                FontFamily = new FontFamily(theme.BodyFont),
                Foreground = WpfColors.ToBrush("@text", theme) ?? Brushes.Black,
                TextAlignment = ToAlignment(paragraph.Align),
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = paragraph.LineHeightPx(fontSize, r.FontScale),
            };
            if (HasTab(paragraph))
                AddTabbedRuns(ParagraphInlines(block.Inlines), paragraph, r, theme,
                    paragraph.List == ListStyle.None ? Math.Max(0, paragraph.FirstLineIndent) : 0);
            else
                AddRuns(ParagraphInlines(block.Inlines), paragraph.Runs, r, theme);
            // An empty paragraph gets a zero-width space at its font size so it still takes a
            // line's height.
            if (paragraph.Runs.Count == 0 || paragraph.Runs.All(x => x.Text.Length == 0))
                block.Inlines.Add(new Run("\u200B") { FontSize = Math.Max(1, fontSize * r.FontScale) });

            // Each list level adds 24 units to the left indent: level 2 with an indent of 10 gives
            // 58.
            var indent = paragraph.IndentLeft + paragraph.ListLevel * 24;
            FrameworkElement row = block;
            if (paragraph.List != ListStyle.None)
            {
                var key = (paragraph.List, paragraph.ListLevel);
                counters[key] = counters.GetValueOrDefault(key) + 1;
                var marker = new TextBlock
                {
                    Width = Math.Max(18, fontSize * r.FontScale * 1.3),
                    FontSize = Math.Max(1, fontSize * r.FontScale * ListScale(paragraph)),
                    Foreground = block.Foreground,
                    FontFamily = block.FontFamily,
                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    LineHeight = block.LineHeight,
                };
                // The marker uses the counter just advanced for this paragraph's style and level.
                ParagraphInlines(marker.Inlines).Add(new Run(ListMarkerFor(paragraph, counters[key])));
                // The marker colour is the list's own colour, else the first run's colour;
                // otherwise it keeps the body text colour.
                var markerColor = paragraph.ListColor ?? paragraph.Runs.FirstOrDefault()?.Color;
                if (markerColor != null && WpfColors.ToBrush(markerColor, theme) is { } markerBrush)
                    marker.Foreground = markerBrush;
                // A picture bullet, when one loads, takes the text marker's place with at least
                // the same width.
                var bullet = PictureBullet(paragraph, fontSize * r.FontScale, marker.Width) ?? marker;
                var dock = new DockPanel();
                // In right-to-left text the marker docks on the right, and the indent moves to the
                // right margin below.
                DockPanel.SetDock(bullet, t_rightToLeft ? Dock.Right : Dock.Left);
                dock.Children.Add(bullet);
                dock.Children.Add(block);
                row = dock;
            }
            else if (paragraph.FirstLineIndent > 0 && block.Inlines.FirstInline is { } first)
            {
                // A positive first-line indent becomes an empty spacer of that width ahead of the
                // first inline, so only the first line is pushed in.
                block.Inlines.InsertBefore(first, new InlineUIContainer(new FrameworkElement { Width = paragraph.FirstLineIndent }));
            }
            else if (paragraph.FirstLineIndent < 0)
            {
                indent -= paragraph.FirstLineIndent;
                block.Margin = new Thickness(paragraph.FirstLineIndent, 0, 0, 0);
            }

            // Space before and after always go on the top and bottom; negative indents are floored
            // at 0.
            row.Margin = t_rightToLeft && paragraph.List != ListStyle.None
                ? new Thickness(0, paragraph.SpaceBefore, Math.Max(0, indent), paragraph.SpaceAfter)
                : new Thickness(Math.Max(0, indent), paragraph.SpaceBefore, 0, paragraph.SpaceAfter);
            stack.Children.Add(row);
        }
        return stack;
    }

    /// <summary>
    /// A paragraph's runs with its tabs laid out against its tab stops: each tab becomes a spacer
    /// that brings the following text to the stop, aligned left, centred, right or on its decimal point.
    /// </summary>
    private static void AddTabbedRuns(InlineCollection inlines, TextParagraph p, ResolvedProps r, Theme theme, double startX)
    {
        // A null segment is a tab; an empty one is a line break.
        var segments = new List<(TextRun Run, string Text)?>();
        TextRun? last = null;
        foreach (var run in p.Runs)
        {
            var lines = run.Text.Split('\n');
            for (var l = 0; l < lines.Length; l++)
            {
                if (l > 0) segments.Add((run, string.Empty));
                var parts = lines[l].Split('\t');
                for (var t = 0; t < parts.Length; t++)
                {
                    if (t > 0) segments.Add(null);
                    if (parts[t].Length > 0) segments.Add((run, parts[t]));
                }
            }
            // Tracks the last run with text, for EndAfterBreak.
            if (run.Text.Length > 0) last = run;
        }

        // x follows the pen position; it starts at the first-line indent and goes back to 0 after
        // each break.
        var x = startX;
        for (var i = 0; i < segments.Count; i++)
        {
            if (segments[i] is { Text.Length: 0 })
            {
                inlines.Add(new LineBreak());
                x = 0;
                continue;
            }

            if (segments[i] is { } segment)
            {
                inlines.Add(ToRun(segment.Run with { Text = segment.Text }, r.FontScale, theme));
                x += MeasureRunWidth(segment.Run, segment.Text, r.FontScale, theme);
                continue;
            }

            var following = 0.0;
            var decimalAt = double.NaN;
            // Measures the text that follows up to the next tab or break, and the width before its
            // first '.', which the right, centre and decimal stops need.
            for (var j = i + 1; j < segments.Count && segments[j] is { Text.Length: > 0 } next; j++)
            {
                if (double.IsNaN(decimalAt) && next.Text.IndexOf('.') is var dot and >= 0)
                    decimalAt = following + MeasureRunWidth(next.Run, next.Text.Substring(0, dot), r.FontScale, theme);
                following += MeasureRunWidth(next.Run, next.Text, r.FontScale, theme);
            }

            var stop = p.NextTabStop(x);
            // Example: a decimal stop at 200 followed by "12.50", whose "12" is 14 wide, gives a
            // target of 186; from x 120 the spacer is 66 wide.
            var target = stop.Align switch
            {
                TabAlign.Right => stop.Position - following,
                TabAlign.Center => stop.Position - following / 2,
                TabAlign.Decimal => stop.Position - (double.IsNaN(decimalAt) ? following : decimalAt),
                _ => stop.Position,
            };
            // A target already behind the pen gives a zero-width spacer, never a negative one.
            var gap = Math.Max(0, target - x);
            inlines.Add(new InlineUIContainer(new FrameworkElement { Width = gap, Height = 0, Tag = TabSpacerTag })
            {
                // Aligned on the baseline so the zero-height spacer does not lift the line.
                BaselineAlignment = BaselineAlignment.Baseline,
            });
            x += gap;
        }

        EndAfterBreak(inlines, last, r.FontScale, theme);
    }

    /// <summary>The width a run's text takes, trailing spaces included.</summary>
    public static double MeasureRunWidth(TextRun run, string text, double fontScale, Theme theme)
    {
        if (text.Length == 0) return 0;
        // Superscript and subscript are measured at 0.65 of the size, matching how ToRun draws
        // them.
        var size = Math.Max(1, run.FontSize * fontScale) * (run.Baseline == TextBaseline.Normal ? 1 : 0.65);
        var typeface = new Typeface(
            new FontFamily(run.FontFamily == null ? theme.BodyFont : theme.ResolveFont(run.FontFamily)),
            run.Italic ? FontStyles.Italic : FontStyles.Normal,
            run.Bold ? FontWeights.Bold : FontWeights.Normal,
            FontStretches.Normal);
        // Measured left to right, in the invariant culture, at one pixel per DIP, and uppercased
        // when the run is all caps, the same text ToRun draws.
        return new FormattedText(run.AllCaps ? text.ToUpperInvariant() : text, CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, typeface, size, Brushes.Black, 1).WidthIncludingTrailingWhitespace;
    }

    private static TextAlignment ToAlignment(TextAlign a) => a switch
    {
        TextAlign.Center => TextAlignment.Center,
        TextAlign.Right => TextAlignment.Right,
        TextAlign.Justify => TextAlignment.Justify,
        _ => TextAlignment.Left,
    };

    /// <summary>The marker for the <paramref name="n"/>th item of a list paragraph.</summary>
    public static string ListMarkerFor(TextParagraph p, int n)
    {
        // Numbered lists offset the count by the start number: ListStart 5 makes the first item 5.
        // A start of 0 or below counts from n − 1.
        if (IsNumbered(p.List))
            return NumberMarker(p.List, n + Math.Max(0, p.ListStart) - 1, p.ListNumberFormat);
        // Bullet lists use the paragraph's custom symbol when set, otherwise the style's default.
        return !string.IsNullOrEmpty(p.ListSymbol) ? p.ListSymbol : ListMarker(p.List, n);
    }

    public static string NumberMarker(ListStyle style, int n, ListNumberFormat? format)
    {
        var marker = ListMarker(style, n);
        // Period format, or no format, keeps ListMarker's "3." as is.
        if (marker.Length == 0 || format is null or ListNumberFormat.Period) return marker;
        // The trailing period is dropped and replaced: "3." becomes "(3)" with parentheses, or
        // "3)" otherwise.
        var number = marker.Substring(0, marker.Length - 1);
        return format == ListNumberFormat.Parentheses ? "(" + number + ")" : number + ")";
    }

    /// <summary>
    /// Depends on the ListStyle members from Number through UpperRoman being declared together in
    /// that order.
    /// </summary>
    public static bool IsNumbered(ListStyle s) => s is >= ListStyle.Number and <= ListStyle.UpperRoman;

    private static FrameworkElement? PictureBullet(TextParagraph p, double fontSize, double width)
    {
        // Only bullet lists use pictures; a numbered list ignores ListPicture.
        if (p.ListPicture is not { } pictureId || IsNumbered(p.List)) return null;
        // Resolved through t_assetPath, which CreateVisual sets, so outside it no picture bullet
        // is drawn.
        if (t_assetPath?.Invoke(pictureId) is not { } path || WpfColors.PictureFile(path) is not { } picture) return null;

        // The picture is 0.8 of the font size times the list scale, at least 4.
        var size = Math.Max(4, fontSize * 0.8 * ListScale(p));
        // The holder is one line tall with the picture centred in it, so the bullet lines up with
        // the first line however many lines the paragraph wraps to.
        var lineHeight = p.LineHeightPx(fontSize, 1);
        return new Border
        {
            Width = Math.Max(width, size + 4),
            Height = lineHeight,
            VerticalAlignment = VerticalAlignment.Top,
            Child = new Image
            {
                Source = picture,
                Width = size,
                Height = size,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
    }

    /// <summary>The list marker's size as a fraction of the text's, clamped to 25–400%.</summary>
    public static double ListScale(TextParagraph p) => Math.Clamp(p.ListSize <= 0 ? 100 : p.ListSize, 25, 400) / 100;

    /// <summary>
    /// Bullet styles ignore n; numbered styles add a trailing period that NumberMarker may replace.
    /// </summary>
    public static string ListMarker(ListStyle style, int n) => style switch
    {
        ListStyle.Bullet => "•",
        ListStyle.Circle => "◦",
        ListStyle.Square => "▪",
        ListStyle.Check => "✓",
        ListStyle.Arrow => "➤",
        ListStyle.Number => $"{n}.",
        ListStyle.LowerAlpha => Alpha(n) + ".",
        ListStyle.UpperAlpha => Alpha(n).ToUpperInvariant() + ".",
        ListStyle.LowerRoman => Roman(n).ToLowerInvariant() + ".",
        ListStyle.UpperRoman => Roman(n) + ".",
        _ => string.Empty,
    };

    private static string Alpha(int n)
    {
        var result = string.Empty;
        // Bijective base 26: 1 is "a", 26 is "z", 27 is "aa" ((27 − 1) % 26 = 0 gives "a", then
        // (27 − 1) / 26 = 1 gives another "a"). Zero or below gives an empty string.
        for (; n > 0; n = (n - 1) / 26)
            result = (char)('a' + (n - 1) % 26) + result;
        return result;
    }

    private static string Roman(int n)
    {
        (int Value, string Symbol)[] numerals =
        [
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
            (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        ];
        var result = new StringBuilder();
        // Greedy subtraction from the largest value: 1994 gives M, CM, XC, IV, so "MCMXCIV"; zero
        // or below gives an empty string.
        foreach (var (value, symbol) in numerals)
        {
            for (; n >= value; n -= value)
                result.Append(symbol);
        }
        return result.ToString();
    }

    public static void AddRuns(InlineCollection inlines, IEnumerable<TextRun> runs, ResolvedProps r, Theme theme)
    {
        TextRun? last = null;
        foreach (var run in runs)
        {
            AddRunWithBreaks(inlines, run, r.FontScale, theme);
            // Only runs with text count as the last, so trailing empty runs do not hide a final
            // line break.
            if (run.Text.Length > 0) last = run;
        }
        EndAfterBreak(inlines, last, r.FontScale, theme);
    }

    public static void AddRunWithBreaks(InlineCollection inlines, TextRun run, double fontScale, Theme theme)
    {
        // A run without a newline becomes one Run; otherwise each newline becomes a LineBreak.
        if (run.Text.IndexOf('\n') < 0)
        {
            inlines.Add(ToRun(run, fontScale, theme));
            return;
        }

        var lines = run.Text.Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            if (i > 0) inlines.Add(new LineBreak());
            // Empty pieces are skipped: "a\n" gives "a" and a LineBreak with nothing after it,
            // which EndAfterBreak then fills.
            if (lines[i].Length > 0) inlines.Add(ToRun(run with { Text = lines[i] }, fontScale, theme));
        }
    }

    /// <summary>A text ending in a line break gets an empty run after it, so the last line keeps its height.</summary>
    private static void EndAfterBreak(InlineCollection inlines, TextRun? last, double fontScale, Theme theme)
    {
        // Only text whose last non-empty run ends in a newline needs the filler.
        if (last is null || !last.Text.EndsWith('\n')) return;
        // The filler is a zero-width space in the last run's formatting, so the empty last line
        // takes that run's height.
        inlines.Add(ToRun(last with { Text = "\u200B" }, fontScale, theme));
    }

    public static Run ToRun(TextRun run, double fontScale, Theme theme)
    {
        // The size is floored at 1; superscript and subscript then draw at 0.65 of it.
        var size = Math.Max(1, run.FontSize * fontScale);
        var result = new Run(run.AllCaps ? run.Text.ToUpperInvariant() : run.Text)
        {
            FontSize = run.Baseline == TextBaseline.Normal ? size : size * 0.65,
        };
        if (run.Bold) result.FontWeight = FontWeights.Bold;
        if (run.Italic) result.FontStyle = FontStyles.Italic;
        if (run.Underline || run.Strikethrough)
        {
            // Underline and strikethrough are merged into one collection, so a run can carry both.
            var decorations = new TextDecorationCollection();
            if (run.Underline)
                foreach (var decoration in TextDecorations.Underline) decorations.Add(decoration);
            if (run.Strikethrough)
                foreach (var decoration in TextDecorations.Strikethrough) decorations.Add(decoration);
            result.TextDecorations = decorations;
        }

        if (run.Baseline == TextBaseline.Superscript) result.BaselineAlignment = BaselineAlignment.Superscript;
        if (run.Baseline == TextBaseline.Subscript) result.BaselineAlignment = BaselineAlignment.Subscript;
        if (run.FontFamily != null) result.FontFamily = new FontFamily(theme.ResolveFont(run.FontFamily));
        // A link without its own colour takes the theme's "@hyperlink" colour; a run with neither
        // keeps the inherited foreground.
        if (WpfColors.ToBrush(run.Color ?? (run.Link != null ? "@hyperlink" : null), theme) is { } foreground)
            result.Foreground = foreground;
        if (WpfColors.ToBrush(run.Highlight, theme) is { } highlight)
            result.Background = highlight;
        if (RichTextFlow.ToXmlLanguage(run.Language) is { } language)
            result.Language = language;
        return result;
    }

    public static double MeasureTextHeight(RichText text, ResolvedProps r, Theme theme, double width)
    {
        // Measured through TextFor, so glow layers, columns and shrinking are included, using the
        // thread-static wrap and direction current at the call.
        var element = TextFor(text, r, theme);
        // The width is fixed and the height left unbounded, so the result is the height the
        // wrapped text needs.
        element.Measure(new Size(Math.Max(0, width), double.PositiveInfinity));
        return element.DesiredSize.Height;
    }

    public static double MeasureTextWidth(RichText text, ResolvedProps r, Theme theme)
    {
        var element = TextFor(text, r, theme);
        // Both sides are unbounded, so the result is the text's unwrapped natural width.
        element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return element.DesiredSize.Width;
    }
}
