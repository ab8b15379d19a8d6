using System;
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Editing;

/// <summary>Crop values in percent (<see cref="ImageElement"/>): Left/Top/Right/Bottom — Left
/// trims from the frame's left, Right from its right.</summary>
public readonly record struct CropValues(
    double Left, double Top, double Right, double Bottom);

/// <summary>Pure crop geometry — no drawing. The frame is the shown rectangle; the image
/// behind it scales 100/(100-h) × 100/(100-v).</summary>
public static class CropMath
{
    private const double MinSize = 16;
    private const double MaxCrop = 90;

    /// <summary>Moving the crop by <paramref name="dx"/>/<paramref name="dy"/> paper points pans the stationary
    /// image by the opposite amount. Clamped to the picture so the frame never reveals
    /// anything outside it.</summary>
    public static CropValues Pan(Rect frame, CropValues crop, double dx, double dy)
    {
        static double R2(double v) => Math.Max(0, Math.Round(v, 2));

        // The divisor is the visible fraction of the picture; the 0.01 floor keeps the scale
        // finite when crops add up to 100 or more.
        double scaleX = frame.Width / Math.Max(0.01, 1 - (crop.Left + crop.Right) / 100);
        double scaleY = frame.Height / Math.Max(0.01, 1 - (crop.Top + crop.Bottom) / 100);
        // The pan in percent is limited by the crop on the side the image moves toward, e.g. Left
        // 10 and Right 5 allow -5 to 10, so neither side goes below zero.
        double hX = scaleX > 0 ? Math.Clamp(dx / scaleX * 100, -crop.Right, crop.Left) : 0;
        double hY = scaleY > 0 ? Math.Clamp(dy / scaleY * 100, -crop.Bottom, crop.Top) : 0;
        // The same amount leaves one side and joins the other, so the Left+Right and Top+Bottom
        // totals and the frame size stay unchanged.
        return new CropValues(R2(crop.Left - hX), R2(crop.Top - hY),
            R2(crop.Right + hX), R2(crop.Bottom + hY));
    }

    /// <summary>Outer picture extent of <paramref name="crop"/> over <paramref name="frame"/>.</summary>
    public static Rect FullPicture(Rect frame, CropValues crop)
    {
        double divX = Math.Max(0.01, 1 - (crop.Left + crop.Right) / 100);
        double divY = Math.Max(0.01, 1 - (crop.Top + crop.Bottom) / 100);
        double w = frame.Width / divX, h = frame.Height / divY;
        // The picture starts left of the frame by the left crop share of its width, e.g. frame X
        // 100, width 80, Left 10, Right 10 gives width 100 and X 90.
        return new Rect(frame.X - crop.Left / 100 * w, frame.Y - crop.Top / 100 * h, w, h);
    }

    /// <summary>One handle drag → the frame change and the crop change as a pair, both rounded
    /// to hundredths. Left/top handles move the left/top frame edge and the matching crop
    /// fields.</summary>
    public static (Rect Frame, CropValues Crop) Drag(Rect frame, CropValues crop,
        HandleKind handle, double dx, double dy)
    {
        static double R2(double v) => Math.Round(v, 2);

        // The picture size is computed once from the crop before the drag, so both edges of an
        // axis convert with the same scale.
        double divX = Math.Max(0.01, 1 - (crop.Left + crop.Right) / 100);
        double divY = Math.Max(0.01, 1 - (crop.Top + crop.Bottom) / 100);
        double pictureW = frame.Width / divX, pictureH = frame.Height / divY;
        double left = frame.Left, top = frame.Top, right = frame.Right, bottom = frame.Bottom;
        double cLeft = crop.Left, cTop = crop.Top, cRight = crop.Right, cBottom = crop.Bottom;

        // A positive d always means cropping inward. Inward motion is limited by the frame keeping
        // MinSize and by the crop left before the axis's total reaches MaxCrop, never below zero;
        // outward motion only back to zero crop on this side.
        static double Inward(double d, double side, double cropLeftToMax, double frameSize, double picture) =>
            Math.Clamp(d, -side / 100 * picture,
                Math.Max(0, Math.Min(frameSize - MinSize, cropLeftToMax / 100 * picture)));

        if (handle is HandleKind.TopLeft or HandleKind.BottomLeft or HandleKind.Left)
        {
            double d = Inward(dx, cLeft, MaxCrop - cLeft - cRight, frame.Width, pictureW);
            left += d;
            cLeft += d / pictureW * 100;
        }
        if (handle is HandleKind.TopRight or HandleKind.BottomRight or HandleKind.Right)
        {
            // dx is negated so a positive d always means cropping inward, as on the left edge.
            double d = Inward(-dx, cRight, MaxCrop - cLeft - cRight, frame.Width, pictureW);
            right -= d;
            cRight += d / pictureW * 100;
        }
        if (handle is HandleKind.TopLeft or HandleKind.TopRight or HandleKind.Top)
        {
            double d = Inward(dy, cTop, MaxCrop - cTop - cBottom, frame.Height, pictureH);
            top += d;
            cTop += d / pictureH * 100;
        }
        if (handle is HandleKind.BottomLeft or HandleKind.BottomRight or HandleKind.Bottom)
        {
            double d = Inward(-dy, cBottom, MaxCrop - cTop - cBottom, frame.Height, pictureH);
            bottom -= d;
            cBottom += d / pictureH * 100;
        }

        // Crop fields are floored at zero after rounding-prone sums so tiny negative values from
        // arithmetic never reach the model.
        return (new Rect(new Point(R2(left), R2(top)), new Point(R2(right), R2(bottom))),
            new CropValues(R2(Math.Max(0, cLeft)), R2(Math.Max(0, cTop)),
                R2(Math.Max(0, cRight)), R2(Math.Max(0, cBottom))));
    }
}
