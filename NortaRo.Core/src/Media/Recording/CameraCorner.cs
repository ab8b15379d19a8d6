/*
 * Four corner placements; an unset value reads as BottomRight.
 */
namespace NortaRo.Core.Media.Recording;

public enum CameraCorner { BottomRight, BottomLeft, TopRight, TopLeft }
