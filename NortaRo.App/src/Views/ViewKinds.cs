namespace NortaRo.App.Views;

/// <summary>Which design catalogue a <see cref="GalleryDropDown"/> shows.</summary>
public enum GalleryKind
{
    Themes,
    Variants,
    Colors,
    Fonts,
    Effects,
    Backgrounds,
}

/// <summary>The brush of the Remove Background window: mark areas to keep or remove, or pick an area.</summary>
public enum BackgroundTool
{
    Area,
    Keep,
    Remove,
}
