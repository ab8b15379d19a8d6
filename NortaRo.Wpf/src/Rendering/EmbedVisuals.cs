using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using WpfPanel = System.Windows.Controls.Panel;
using WpfTextBlock = System.Windows.Controls.TextBlock;

namespace NortaRo.Wpf.Rendering;

using Controls = System.Windows.Controls;

/// <summary>
/// The non-video embeds: a <b>web object</b> is drawn as a link card, and a <b>panorama</b> as an image
/// projected through <see cref="PanoramaViews"/> under its hotspots.
/// </summary>
public static class EmbedVisuals
{
    // Tags on what the panorama pass writes into the element <see cref="CreatePanorama"/> returned — the
    // picture and the hotspot layer — so <see cref="ShowPanoramaView"/> can find them again.
    private const string PanoramaViewTag = "cf-pano-view";
    private const string PanoramaSpotsTag = "cf-pano-spots";

    // Frozen once and shared by every embed.
    private static readonly Brush s_cardFill = Frozen(new SolidColorBrush(Color.FromRgb(241, 245, 249)));
    private static readonly Brush s_cardStroke = Frozen(new SolidColorBrush(Color.FromRgb(148, 163, 184)));
    private static readonly Brush s_text = Frozen(new SolidColorBrush(Color.FromRgb(0x33, 0x41, 0x55)));
    private static readonly Brush s_subText = Frozen(new SolidColorBrush(Color.FromRgb(0x64, 0x74, 0x8B)));
    private static readonly Brush s_spotFill = Frozen(new SolidColorBrush(Color.FromRgb(0x0F, 0x17, 0x2A)));

    // --- Web object: a card naming where it points -------------------------------------------------

    public static FrameworkElement CreateWeb(WebObject web, double w, double h)
    {
        var stack = new Controls.StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = Math.Max(40, w - 16),
        };
        stack.Children.Add(new WpfTextBlock
        {
            Text = web.Display == WebDisplay.NewWindow ? "↗  Opens in a new window"
                 : web.Source == WebSourceKind.Html ? "</>  HTML code" : "🌐  Web page",
            Foreground = s_subText,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        stack.Children.Add(new WpfTextBlock
        {
            Text = string.IsNullOrWhiteSpace(web.Title) ? "Web object" : web.Title,
            Foreground = s_text, FontSize = 18, FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 4, 0, 2),
        });
        stack.Children.Add(new WpfTextBlock
        {
            Text = WebObjectModel.Describe(web),
            Foreground = s_subText, FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
        });

        return new Controls.Border
        {
            Width = w, Height = h,
            Background = s_cardFill,
            BorderBrush = s_cardStroke, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
            Child = stack,
        };
    }

    // --- Panorama: image + hotspots ----------------------------------------------------------------

    /// <summary>The visual for a 360° object; without a picture it asks for one.</summary>
    public static FrameworkElement CreatePanorama(PanoramaObject pano, double w, double h, ImageSource image)
        => CreatePanorama(pano, w, h, image, "360° image: choose a picture", null);

    /// <summary>
    /// The visual for a panorama. Without a usable picture it shows <paramref name="emptyText"/> and, when
    /// given, a small badge in the corner.
    /// </summary>
    public static FrameworkElement CreatePanorama(
        IPanoramaView pano, double w, double h, ImageSource image,
        string emptyText, string? badge)
    {
        var grid = new Controls.Grid
        {
            Width = w, Height = h,
            ClipToBounds = true,
            Background = Brushes.DarkSlateGray,
        };
        // Any image that is not a BitmapSource, null included, gets the empty-state text, since
        // the projection needs pixels.
        if (image is not BitmapSource bmp)
        {
            grid.Children.Add(new WpfTextBlock
            {
                Text = emptyText,
                Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center, Margin = new Thickness(12),
            });
            if (badge is not null)
            {
                grid.Children.Add(Badge(badge));
            }
            return grid;
        }

        FillPanorama(grid, pano, bmp, w, h, badge);
        return grid;
    }

    /// <summary>
    /// Draws a <b>panorama</b> into <paramref name="grid"/> — its image, its hotspot layer, and (when
    /// given) a badge — and frames it at the view the panorama's own initial fields choose. Clears
    /// <paramref name="grid"/> first.
    /// </summary>
    public static void FillPanorama(
        Controls.Grid grid, IPanoramaView pano, BitmapSource picture, double w, double h, string? badge)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(pano);
        ArgumentNullException.ThrowIfNull(picture);
        // Clearing first lets the same grid be filled again without stacking old layers.
        grid.Children.Clear();

        var viewLayer = new Controls.Image
        {
            Source = picture,
            Stretch = Stretch.UniformToFill,
            Tag = PanoramaViewTag,
        };
        RenderOptions.SetBitmapScalingMode(viewLayer, BitmapScalingMode.HighQuality);
        grid.Children.Add(viewLayer);
        // Added after the picture so the dots draw above it; hit testing is off so clicks reach
        // the picture beneath.
        grid.Children.Add(new Controls.Canvas { IsHitTestVisible = false, Tag = PanoramaSpotsTag });
        if (badge is not null)
        {
            grid.Children.Add(Badge(badge));
        }

        ShowPanoramaView(grid, pano, picture, pano.InitialYaw, pano.InitialPitch, w, h, draft: false);
    }

    /// <summary>The small dark tag in the lower-left corner of a panorama.</summary>
    private static Controls.Border Badge(string text)
    {
        var border = new Controls.Border
        {
            Child = new WpfTextBlock
            {
                Text = text, Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.SemiBold,
            },
            Background = new SolidColorBrush(Color.FromArgb(0xB0, 0x10, 0x10, 0x10)),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 1, 5, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(6),
            IsHitTestVisible = false,
        };
        return border;
    }

    /// <summary>
    /// Paints one view of a panorama into the element <see cref="CreatePanorama"/> returned, and places
    /// <paramref name="pano"/>'s hotspots for it. <paramref name="draft"/> renders at half resolution.
    /// Returns <c>false</c> when the element holds no panorama picture, so the caller keeps what it had.
    /// </summary>
    public static bool ShowPanoramaView(
        DependencyObject element, IPanoramaView pano, BitmapSource picture,
        double yaw, double pitch, double w, double h, bool draft)
    {
        if (FindTagged(element, PanoramaViewTag) is not Controls.Image viewLayer)
        {
            return false;
        }

        var (pw, ph) = PanoramaViews.PixelSize(w, h);
        if (draft)
        {
            (pw, ph) = (Math.Max(1, pw / 2), Math.Max(1, ph / 2));
        }

        var view = PanoramaViews.Render(picture, yaw, pitch, pano.InitialFov, pw, ph);
        // When rendering yields null the previous picture and its stretch stay in place.
        if (view is not null)
        {
            viewLayer.Source = view;
            // The rendered view already has the frame's aspect, so Fill stretches it without
            // cropping, unlike the UniformToFill set for the raw picture.
            viewLayer.Stretch = Stretch.Fill;
        }

        // A grid without a hotspot layer still counts as success; only the picture layer is
        // required.
        if (FindTagged(element, PanoramaSpotsTag) is not Controls.Canvas spotLayer)
        {
            return true;
        }

        spotLayer.Children.Clear();
        // Clamping the height to 1 keeps a zero-height frame from dividing by zero.
        double aspect = w / Math.Max(1, h);
        double fov = PanoramaMath.CoverFov(pano.InitialFov, aspect);
        foreach (var spot in pano.Hotspots)
        {
            var (x, y, visible) = PanoramaMath.Project(spot.Yaw, spot.Pitch, yaw, pitch, fov, aspect);
            // Spots behind the viewer or outside the -1..1 square of the frame are skipped.
            if (!visible || Math.Abs(x) > 1 || Math.Abs(y) > 1)
            {
                continue;
            }
            var dot = new Ellipse { Width = 14, Height = 14, Fill = s_spotFill, Stroke = Brushes.White, StrokeThickness = 1.5 };
            // Maps x from -1..1 to 0..w and centres the 14-pixel dot; for example, x = 0 with w =
            // 400 gives left 193.
            Controls.Canvas.SetLeft(dot, (x * 0.5 + 0.5) * w - 7);
            // y grows upward in view space but downward on the canvas, so it is flipped: y = 1
            // lands at the top.
            Controls.Canvas.SetTop(dot, (0.5 - y * 0.5) * h - 7);
            spotLayer.Children.Add(dot);
        }
        return true;
    }

    /// <summary>The element with this <see cref="FrameworkElement.Tag"/>, however deep it is nested.</summary>
    private static FrameworkElement? FindTagged(DependencyObject? root, string tag)
    {
        // Tags are compared as strings, so a non-string tag never matches.
        if (root is FrameworkElement fe && fe.Tag as string == tag)
        {
            return fe;
        }
        // Visuals are searched through the visual tree; a panel with no visual children yet is searched
        // through its Children.
        int n = root is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetChildrenCount(root)
            : 0;
        // A panel that has not been laid out yet has no visual children, so its logical Children
        // are searched instead.
        if (n == 0 && root is WpfPanel panel)
        {
            foreach (UIElement child in panel.Children)
            {
                var found = FindTagged(child, tag);
                if (found is not null)
                {
                    return found;
                }
            }
            return null;
        }
        for (int i = 0; i < n; i++)
        {
            var found = FindTagged(VisualTreeHelper.GetChild(root, i), tag);
            if (found is not null)
            {
                return found;
            }
        }
        return null;
    }

    private static Brush Frozen(Brush b) { b.Freeze(); return b; }
}
