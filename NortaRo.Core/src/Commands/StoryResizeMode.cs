namespace NortaRo.Core.Commands;

/// <summary>How the content follows a story size change (<see cref="StorySizeCommands.MappingFor"/>).</summary>
public enum StoryResizeMode
{
    /// <summary>Scale everything by the smaller ratio, keeping its shape.</summary>
    Fit,
    /// <summary>Keep the content's size; it is cropped or letterboxed around the anchor.</summary>
    CropOrLetterbox,
    /// <summary>Scale each axis on its own, distorting shapes.</summary>
    Stretch,
    Scale = Fit,
    Crop = CropOrLetterbox,
}

/// <summary>Where the content sits on the new stage: a 3 x 3 compass, row by row.</summary>
public enum StoryAnchor
{
    TopLeft,
    Top,
    TopRight,
    Left,
    Center,
    Right,
    BottomLeft,
    Bottom,
    BottomRight,
}
