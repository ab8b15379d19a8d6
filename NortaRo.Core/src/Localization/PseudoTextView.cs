using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>The pseudo-locale, shown as an object's content.</summary>
public sealed class PseudoTextView : IObjectTextView
{
    /// <summary>
    /// Cached per object and state. The source markup is stored with each result so an edited text
    /// can be detected.
    /// </summary>
    private readonly Dictionary<(string ObjectId, string? StateName), (string Markup, RichText Text)> _cache = new();

    public string Language => PseudoLocalizer.Code;

    public RichText? Resolve(SlideObject obj, string? stateName)
    {
        var source = stateName is null ? obj.Text : obj.FindState(stateName)?.Text;
        // Blank or missing text has nothing to pseudo-localise, so null is returned.
        if (source is null || source.PlainText.Trim().Length == 0) return null;

        var markup = RichTextMarkup.ToMarkup(source);
        // Keyed on the markup as well as the object, so editing the text on the
        // canvas re-pads it next time the preview asks, rather than serving the
        // stale translation until the project is reloaded.
        if (_cache.TryGetValue((obj.Id, stateName), out var hit) && hit.Markup == markup) return hit.Text;

        // Uses the source as the formatting template, so the pseudo text keeps the original runs
        // and paragraphs.
        var pseudo = RichTextMarkup.FromMarkup(PseudoLocalizer.Transform(markup), source);
        _cache[(obj.Id, stateName)] = (markup, pseudo);
        return pseudo;
    }

    /// <summary>
    /// Every string is generated from the source, so none of them ever counts as a fallback.
    /// </summary>
    public bool IsFallback(SlideObject obj) => false;
}
