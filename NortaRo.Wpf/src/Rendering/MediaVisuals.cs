using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// How video and audio objects look on the slide while not playing: a video as its poster (or
/// first frame) under a play mark and, when it shows controls, a control bar; an audio object with
/// a visible player as a small player bar.
/// </summary>
public static class MediaVisuals
{
    private const string WaitingFrameTag = "cf-video-frame";
    private static readonly Brush s_screen = Frozen(new SolidColorBrush(Color.FromRgb(0x1F, 0x23, 0x2B)));
    private static readonly Brush s_mark = Frozen(new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)));
    private static readonly Brush s_bar = Frozen(new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)));
    private static readonly Brush s_track = Frozen(new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF)));

    /// <summary>True when the audio object shows a player on the slide.</summary>
    public static bool ShowsPlayer(AudioObject audio) => audio.ShowControls;

    /// <summary>A video at rest: <paramref name="poster"/>, else <paramref name="firstFrame"/> (which may
    /// still be decoding), under a play mark. A web video with no poster says where it plays from.</summary>
    public static FrameworkElement CreateVideo(VideoObject video, double w, double h, double cornerRadius,
        ImageSource? poster, Image? firstFrame, Brush accent, Project project, bool web)
    {
        var grid = new Grid { Width = Math.Max(0, w), Height = Math.Max(0, h), Background = s_screen, ClipToBounds = true };
        if (cornerRadius > 0)
            grid.Clip = new RectangleGeometry(new Rect(0, 0, Math.Max(0, w), Math.Max(0, h)), cornerRadius, cornerRadius);
        var stretch = video.Fit switch
        {
            MediaFit.Fill => Stretch.Fill,
            MediaFit.Cover => Stretch.UniformToFill,
            MediaFit.None => Stretch.None,
            _ => Stretch.Uniform,
        };
        if (poster is not null)
            grid.Children.Add(new Image { Source = poster, Stretch = stretch });
        else if (firstFrame is not null)
        {
            firstFrame.Stretch = stretch;
            // A frame still decoding stays hidden until FrameReady shows it.
            if (firstFrame.Source is null)
            {
                firstFrame.Visibility = Visibility.Hidden;
                firstFrame.Tag = WaitingFrameTag;
            }
            grid.Children.Add(firstFrame);
        }
        if (web && poster is null)
            grid.Children.Add(new TextBlock
            {
                Text = "Web video",
                Foreground = Brushes.White,
                Opacity = 0.8,
                Margin = new Thickness(8),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            });
        var side = Math.Clamp(Math.Min(w, h) * 0.22, 12, 72);
        grid.Children.Add(PlayMark(side, s_mark));
        if (video.ShowControls && h >= 40)
            grid.Children.Add(ControlBar(Math.Min(32, h * 0.15), accent));
        return grid;
    }

    /// <summary>An audio player bar: a play button and the track, in the player's accent.</summary>
    public static FrameworkElement CreateAudio(AudioObject audio, double w, double h, Brush accent, Project project)
    {
        var height = Math.Max(0, h);
        var border = new Border
        {
            Width = Math.Max(0, w),
            Height = height,
            CornerRadius = new CornerRadius(Math.Min(height / 2, 8)),
            Background = s_screen,
        };
        border.Child = ControlBar(height, accent, withBackground: false);
        return border;
    }

    /// <summary>Shows a first frame that was still decoding when its video was drawn.</summary>
    public static void FrameReady(Image image)
    {
        if (!Equals(image.Tag, WaitingFrameTag)) return;
        image.Tag = null;
        image.Visibility = Visibility.Visible;
    }

    private static FrameworkElement PlayMark(double side, Brush fill)
    {
        var triangle = new Polygon
        {
            Points = [new Point(0, 0), new Point(side * 0.86, side / 2), new Point(0, side)],
            Fill = fill,
            Margin = new Thickness(side * 0.12, 0, 0, 0),
        };
        return new Border
        {
            Width = side * 1.6,
            Height = side * 1.6,
            CornerRadius = new CornerRadius(side * 0.8),
            Background = s_bar,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Viewbox { Child = triangle, Margin = new Thickness(side * 0.45) },
            IsHitTestVisible = false,
        };
    }

    private static FrameworkElement ControlBar(double height, Brush accent, bool withBackground = true)
    {
        var bar = new Grid
        {
            Height = Math.Max(0, height),
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = withBackground ? s_bar : null,
            IsHitTestVisible = false,
        };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0, height)) });
        bar.ColumnDefinitions.Add(new ColumnDefinition());
        var play = new Viewbox
        {
            Margin = new Thickness(height * 0.3),
            Child = new Polygon { Points = [new Point(0, 0), new Point(8.6, 5), new Point(0, 10)], Fill = Brushes.White },
        };
        bar.Children.Add(play);
        var track = new Grid { Height = Math.Max(2, height * 0.12), Margin = new Thickness(4, 0, height * 0.4, 0), VerticalAlignment = VerticalAlignment.Center };
        track.Children.Add(new Rectangle { Fill = s_track, RadiusX = 2, RadiusY = 2 });
        track.Children.Add(new Rectangle { Fill = accent, RadiusX = 2, RadiusY = 2, HorizontalAlignment = HorizontalAlignment.Left, Width = 0 });
        Grid.SetColumn(track, 1);
        bar.Children.Add(track);
        return bar;
    }

    private static T Frozen<T>(T f) where T : Freezable
    {
        f.Freeze();
        return f;
    }
}
