namespace NortaRo.Core.Media.Recording;

public readonly record struct ScreenRegion(int X, int Y, int Width, int Height)
{
    public const int MinSide = 16;

    /// <summary>
    /// Regions with a side under 16 pixels count as invalid.
    /// </summary>
    public bool IsValid => Width >= MinSide && Height >= MinSide;

    /// The region with each side rounded down to an even count.
    public ScreenRegion Even() => this with { Width = Width & ~1, Height = Height & ~1 };
}
