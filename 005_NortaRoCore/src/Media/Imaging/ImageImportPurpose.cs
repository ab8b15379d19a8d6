namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Picture is the default value of an unset purpose.
/// </summary>
public enum ImageImportPurpose { Picture, General }
