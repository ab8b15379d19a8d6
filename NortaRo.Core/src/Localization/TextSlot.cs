using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Something in a project whose words a translator can change — an object's content, a
/// condition's prerequisite message, a menu's prompt. One shape for them all, so the course picks
/// up everything translatable as it grows a new kind of it, rather than each translation feature
/// keeping its own list to forget to extend.</summary>
/// <remarks>The text travels as markup, because that is how a translation states formatting.</remarks>
public sealed class TextSlot
{
    private readonly Func<string> _get;
    private readonly Action<string> _set;

    /// <summary>
    /// The Plain factory escapes the text before turning newlines into &lt;br/&gt;, so the break
    /// tags it adds are not escaped. A null value reads as empty. The Rich factory's writer reads
    /// the current value as the formatting template at the moment of writing.
    /// </summary>
    public TextSlot(string key, TextSlotKind kind, string context, bool isRich,
                    Func<string> get, Action<string> set)
    {
        Key = key;
        Kind = kind;
        Context = context;
        IsRich = isRich;
        _get = get;
        _set = set;
    }

    /// <summary>Stable and unique. Half of a catalogue entry's context — the field half is
    /// <see cref="Context"/>.</summary>
    public string Key { get; }
    public TextSlotKind Kind { get; }

    /// <summary>Extraction context — the other half of the key, and the browser's grouping
    /// heading.</summary>
    public string Context { get; }

    /// <summary>Whether the text can carry formatting.</summary>
    public bool IsRich { get; }

    /// <summary>The text as markup, for the source catalogue.</summary>
    public string Source => _get();

    /// <summary>Writes a catalogue's translation back into the course as markup.</summary>
    public void Write(string markup) => _set(markup);

    /// <summary>A slot over plain text.</summary>
    public static TextSlot Plain(string key, TextSlotKind kind, string context,
                                 Func<string> get, Action<string> set)
        => new(key, kind, context, isRich: false,
               () => InlineMarkup.Escape(get() ?? string.Empty).Replace("\n", "<br/>", StringComparison.Ordinal),
               m => set(InlineMarkup.ToPlainText(m)));

    /// <summary>A slot over rich text.</summary>
    public static TextSlot Rich(string key, TextSlotKind kind, string context,
                                Func<RichText?> get, Action<RichText> set)
        => new(key, kind, context, isRich: true,
               () => RichTextMarkup.ToMarkup(get()),
               m => set(RichTextMarkup.FromMarkup(m, get())));
}
