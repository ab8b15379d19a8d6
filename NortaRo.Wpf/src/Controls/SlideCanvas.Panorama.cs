/*
 * Shows two floating controls over the slide when exactly one panorama or 360° video is selected:
 * a button that carries that object as its command parameter, and a draggable look thumb. Both are
 * pinned near the object's top-right corner. Dragging the thumb drives a look session held in
 * _look. BeginPanoramaLook captures the object, its rendered element, its picture and its starting
 * yaw and pitch; each PanoramaLookTo call turns the preview from that start; and EndPanoramaLook
 * receives the cancel flag. UpdatePanoramaButton removes both controls and ends any session once
 * the selection no longer qualifies.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;
using Rect = System.Windows.Rect;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    /// <summary>
    /// Returns null once the button has been removed from the host, because removal clears its
    /// Parent.
    /// </summary>
    public Button? PanoramaButton => _panoramaButton?.Parent is not null ? _panoramaButton : null;

    private SlideObject? SelectedPanoramaView()
    {
        // Only a single selection whose primary object has a scene node qualifies. From that, only
        // a PanoramaObject or a VideoObject with Is360 set is returned.
        SlideObject? candidate = Selection is { Count: 1 }
            && Selection.Primary is { } primary && _nodeMap.TryGetValue(primary, out _)
            ? Selection.Primary
            : null;
        return candidate is PanoramaObject || candidate is VideoObject { Is360: true } ? candidate : null;
    }

    private void UpdatePanoramaButton()
    {
        SlideObject? view = SelectedPanoramaView();
        if (view is null)
        {
            // With nothing to show, both controls are removed from the host and an active look
            // ends as cancelled.
            if (_panoramaButton is not null) _editorHost.Children.Remove(_panoramaButton);
            if (_lookThumb is not null) _editorHost.Children.Remove(_lookThumb);
            if (_look is not null) EndPanoramaLook(true);
            return;
        }
        // The controls are created once and reused, and the command parameter is refreshed to the
        // current view on every call.
        _panoramaButton ??= CreatePanoramaButton();
        _panoramaButton.CommandParameter = view;
        if (!_editorHost.Children.Contains(_panoramaButton)) _editorHost.Children.Add(_panoramaButton);
        Rect surface = ToSurface(_nodeMap[view].Rect);
        // The control is inset 8 px from the top-right but never placed left of the object's left
        // edge, so on a narrow object it starts at that edge.
        Canvas.SetLeft(_panoramaButton, Math.Max(surface.Left, surface.Right - EditButtonSize - 8));
        Canvas.SetTop(_panoramaButton, surface.Top + 8);
        _lookThumb ??= CreateLookThumb();
        if (!_editorHost.Children.Contains(_lookThumb)) _editorHost.Children.Add(_lookThumb);
        Canvas.SetLeft(_lookThumb, Math.Max(surface.Left, surface.Right - 68 - 8 - 6));
        Canvas.SetTop(_lookThumb, surface.Top + 8);
    }

    public Thumb? PanoramaLookThumb => _lookThumb?.Parent is not null ? _lookThumb : null;
    /// <summary>
    /// This is null outside a look session.
    /// </summary>
    public (double yaw, double pitch)? PanoramaLookView => _look is { } l ? (l.Yaw, l.Pitch) : null;

    private Thumb CreateLookThumb()
    {
        var icon = new Image { Width = 20, Height = 20,
            Source = Application.Current?.TryFindResource("Icon.StartView") as ImageSource };
        RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
        var thumb = new Thumb
        {
            Width = EditButtonSize,
            Height = EditButtonSize,
            Cursor = Cursors.SizeAll,
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235)),
            BorderThickness = new Thickness(1.5),
            Template = LookThumbTemplate(icon),
            ToolTip = "Look Around: drag to turn the 360° view right here on the slide; when you let go, that view becomes the start view (Ctrl+Z undoes it)",
            Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.3 },
        };
        AutomationProperties.SetName(thumb, "Look Around");
        AutomationProperties.SetAutomationId(thumb, "PanoramaLookAroundOnCanvas");
        thumb.DragStarted += (_, _) => BeginPanoramaLook();
        thumb.DragDelta += (_, e) => PanoramaLookTo(e.HorizontalChange * Zoom, e.VerticalChange * Zoom);
        thumb.DragCompleted += (_, e) => EndPanoramaLook(e.Canceled);
        // Pressing Escape during a drag calls CancelDrag, which raises DragCompleted with Canceled
        // set, so the look ends as cancelled.
        thumb.KeyDown += (_, e) => { if (e.Key == Key.Escape && thumb.IsDragging) { thumb.CancelDrag(); e.Handled = true; } };
        return thumb;
    }

    /// <summary>
    /// The template copies only the icon's Source into a new image. The round grip border takes the
    /// thumb's background, border brush and border thickness by template binding.
    /// </summary>
    private static ControlTemplate LookThumbTemplate(Image icon)
    {
        var template = new ControlTemplate(typeof(Thumb));
        var grip = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
        grip.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new CornerRadius(17));
        grip.SetValue(System.Windows.Controls.Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        grip.SetValue(System.Windows.Controls.Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        grip.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        var image = new FrameworkElementFactory(typeof(Image));
        image.SetValue(Image.SourceProperty, icon.Source);
        image.SetValue(WidthProperty, 20.0);
        image.SetValue(HeightProperty, 20.0);
        grip.AppendChild(image);
        template.VisualTree = grip;
        return template;
    }

    public bool BeginPanoramaLook()
    {
        SlideObject? view = SelectedPanoramaView();
        // Returns false and leaves _look unchanged when the selection is not an IPanoramaView,
        // there is no project, the object has no rendered element, or no picture can be made.
        if (view is not IPanoramaView spec || Project is not { } project ||
            !_elements.TryGetValue(view, out FrameworkElement? element) || element is null)
        { return false; }
        BitmapSource? picture = SlideRenderer.PanoramaPictureOf(view, CreateRenderContext(project));
        if (picture is null) return false;
        // The start and current angles both begin at the stored initial view. The picture is kept
        // so every drag step reuses it instead of rendering it again.
        _look = (view, spec, picture, element, spec.InitialYaw, spec.InitialPitch, spec.InitialYaw, spec.InitialPitch);
        return true;
    }

    public void PanoramaLookTo(double dx, double dy)
    {
        // Does nothing unless a session is active and its object still has a scene node.
        if (_look is not { } l || !_nodeMap.TryGetValue(l.View, out SceneNode? node)) return;
        double width = node.Rect.Width, height = node.Rect.Height;
        // Screen pixels map to degrees by the cover-frame field of view over the element's on-screen height.
        double sensitivity = PanoramaMath.CoverFov(l.Spec.InitialFov, width / Math.Max(1, height)) / Math.Max(1, height * Zoom);
        // dx and dy are applied as offsets to the start angles. At 0.3° per pixel, a 100 px drag
        // to the right moves yaw from 10 to -20 before wrapping. A positive dy increases pitch,
        // which is clamped to ±85°.
        double yaw = PanoramaMath.WrapYaw(l.StartYaw - dx * sensitivity);
        double pitch = Math.Clamp(l.StartPitch + dy * sensitivity, -85, 85);
        // Only the current angles change; the start angles stay fixed for the whole drag.
        _look = l with { Yaw = yaw, Pitch = pitch };
        EmbedVisuals.ShowPanoramaView(l.Element, l.Spec, l.Picture, yaw, pitch, width, height, draft: true);
    }
}
