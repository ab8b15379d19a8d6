namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Picture is the default value of an unset purpose. Asset, InsertPicture, Display and ConvertForSpeed
/// name Picture (a picture that is shown, and so may be downscaled); Generic and WorkingCopy name General.
/// </summary>
public enum ImageImportPurpose
{
    Picture,
    General,
    Asset = Picture,
    InsertPicture = Picture,
    Display = Picture,
    ConvertForSpeed = Picture,
    Generic = General,
    WorkingCopy = General,
}
