/*
 * Identifies a video input device by its name alone, with no further data.
 */
namespace NortaRo.Core.Media.Recording;

public sealed record VideoInputDevice(string Name);
