/*
 * Describes an audio input by name, with flags for loopback and computer sound.
 */
namespace NortaRo.Core.Media.Recording;

public sealed record AudioInputDevice(string Name, bool IsLoopback = false)
{
    public bool IsComputerSound { get; init; }
}
