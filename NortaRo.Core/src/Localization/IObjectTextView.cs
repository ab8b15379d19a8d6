using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Per-object translated text, for writers that work per slide rather than per
/// project.
///
/// Falls back to the source text per slot not yet translated, so a half-translated course
/// exports fully readable rather than with blanks.</summary>
public interface IObjectTextView
{
    string Language { get; }
    RichText Resolve(SlideObject obj, string stateName);
    /// <summary>
    /// True when the object's text comes from the source because no translation exists yet.
    /// </summary>
    bool IsFallback(SlideObject obj);

    /// <summary>The asset to use in place of <paramref name="assetId"/>; by default the asset itself.</summary>
    string Media(string assetId) => assetId;
}
