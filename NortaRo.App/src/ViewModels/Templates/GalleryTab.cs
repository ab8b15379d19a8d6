namespace NortaRo.App.ViewModels.Templates;

/// <summary>The tabs of the template gallery.</summary>
public enum GalleryTab
{
    All,
    Featured,
    BuiltIn,
    Personal,
    Imported,
}
