namespace NortaRo.Core.Samples;

/// <summary>
/// Sizing for a generated heavy project: slide count, scenes, media volume and assessment bank
/// size. The two canonical sizes are deliberately large - they exist to make the editor
/// work hard.
/// </summary>
/// <param name="Slides">Number of slides.</param>
/// <param name="Scenes">Number of scenes.</param>
/// <param name="Images">Number of images.</param>
/// <param name="ImageWidth">Pixel width of each raster image.</param>
/// <param name="ImageHeight">Pixel height of each raster image.</param>
/// <param name="AudioClips">Number of audio clips.</param>
/// <param name="AudioSeconds">Length of each audio clip.</param>
/// <param name="Videos">Number of videos.</param>
/// <param name="VideoBytes">Minimum encoded size of each video.</param>
/// <param name="Banks">Number of question banks.</param>
/// <param name="QuestionsPerBank">Questions in each bank.</param>
public sealed record HeavyProjectSpec(
    int Slides = 120,
    int Scenes = 8,
    int Images = 24,
    int ImageWidth = 1600,
    int ImageHeight = 900,
    int AudioClips = 8,
    double AudioSeconds = 4,
    int Videos = 4,
    int VideoBytes = 2 << 20,
    int Banks = 3,
    int QuestionsPerBank = 10)
{
    /// <summary>The standard stress project.</summary>
    public static HeavyProjectSpec Standard { get; } = new();

    /// <summary>
    /// A much smaller project than Standard, for comparing runs at two sizes.
    /// </summary>
    public static HeavyProjectSpec Small { get; } = new(
        Slides: 12, Scenes: 2, Images: 3, ImageWidth: 64, ImageHeight: 36,
        AudioClips: 2, AudioSeconds: 0.5, Videos: 1, VideoBytes: 1 << 16,
        Banks: 1, QuestionsPerBank: 3);
}
