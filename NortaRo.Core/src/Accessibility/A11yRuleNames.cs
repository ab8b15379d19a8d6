/*
 * Turns an audit rule into the name shown in a report, in the reader's language where a table has
 * it. Name takes the two-letter language of the given or current UI culture, looks it up in
 * Translations and then looks the rule up in that language's table. A missing language, a missing
 * rule or a blank entry all fall through to the English table, and a rule absent from that too
 * comes out as its enum name. Both tables are static and built once. Only German, Spanish and
 * French have translation tables, so English readers are served by the fallback.
 */
using System.Globalization;

namespace NortaRo.Core.Accessibility;

/// <summary>The name of every finding the audit can give a slide, for reports the author reads.</summary>
/// <remarks>
/// The words live here in Core, so that a report built for a file means the same thing on any machine,
/// without resources from the host.
/// </remarks>
public static class A11yRuleNames
{
    /// <summary>
    /// The rule's name in the culture's language (the current UI culture by default), falling back to English
    /// and then to the rule's own name.
    /// </summary>
    public static string Name(A11yRule rule, CultureInfo? culture = null)
    {
        // Only the language part of the culture is used, so de-AT and de-DE both read the German
        // table and regional variants need no tables of their own. A culture whose language has no
        // table, English among them, finds nothing and goes on to the English fallback.
        var language = (culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
        // The outer lookup ignores case because the table was built with OrdinalIgnoreCase, so
        // "DE" matches as well as "de". An entry that is empty or only whitespace counts as
        // missing, so a half-filled translation table shows the English name for those rules
        // rather than a blank label.
        if (Translations.TryGetValue(language, out var words)
            && words.TryGetValue(rule, out var word) && !string.IsNullOrWhiteSpace(word))
        {
            // Reached only when this exact rule has a non-blank translation in this language.
            return word;
        }
        // A rule the English table lacks still gets a label. A defined value shows its enum name,
        // such as SlideTitle, and an undefined value cast from an integer, like (A11yRule)99,
        // shows the number as text, "99".
        return English.TryGetValue(rule, out var name) ? name : rule.ToString();
    }

    /// <summary>Every rule the audit can report has an English name.</summary>
    public static IReadOnlyDictionary<A11yRule, string> English { get; } = new Dictionary<A11yRule, string>
    {
        [A11yRule.MissingAltText] = "Alt text",
        [A11yRule.LowContrast] = "Contrast",
        [A11yRule.EmptyControl] = "Label or name",
        [A11yRule.TabOrder] = "Focus order",
        [A11yRule.FocusGap] = "Keyboard access",
        [A11yRule.MediaAlternative] = "Captions or transcript",
        [A11yRule.SmallFont] = "Text size",
        [A11yRule.ColorOnly] = "Colour alone",
        [A11yRule.TableHeader] = "Table headers",
        [A11yRule.TargetSize] = "Target size",
        [A11yRule.PointerAlternative] = "Pointer and orientation",
        [A11yRule.MediaControl] = "Media and timing control",
        [A11yRule.SlideTitle] = "Slide title",
        [A11yRule.LinkText] = "Link text",
        [A11yRule.HeadingOrder] = "Heading order",
        [A11yRule.Flashing] = "Flashing content",
        [A11yRule.StateAltText] = "State alt text",
    };

    /// <summary>
    /// The audit's own translations, one table per two-letter language code.
    /// </summary>
    public static IReadOnlyDictionary<string, IReadOnlyDictionary<A11yRule, string>> Translations { get; } =
        new Dictionary<string, IReadOnlyDictionary<A11yRule, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["de"] = new Dictionary<A11yRule, string>
            {
                [A11yRule.MissingAltText] = "Alternativtext",
                [A11yRule.LowContrast] = "Kontrast",
                [A11yRule.EmptyControl] = "Beschriftung",
                [A11yRule.TabOrder] = "Fokusreihenfolge",
                [A11yRule.FocusGap] = "Tastaturzugang",
                [A11yRule.MediaAlternative] = "Untertitel oder Transkript",
                [A11yRule.SmallFont] = "Schriftgröße",
                [A11yRule.ColorOnly] = "Nur Farbe",
                [A11yRule.TableHeader] = "Tabellenköpfe",
                [A11yRule.TargetSize] = "Zielgröße",
                [A11yRule.PointerAlternative] = "Zeiger und Ausrichtung",
                [A11yRule.MediaControl] = "Medien- und Zeitsteuerung",
                [A11yRule.SlideTitle] = "Folientitel",
                [A11yRule.LinkText] = "Linktext",
                [A11yRule.HeadingOrder] = "Überschriftenfolge",
                [A11yRule.Flashing] = "Blitzen",
                [A11yRule.StateAltText] = "Alternativtext des Zustands",
            },
            ["es"] = new Dictionary<A11yRule, string>
            {
                [A11yRule.MissingAltText] = "Texto alternativo",
                [A11yRule.LowContrast] = "Contraste",
                [A11yRule.EmptyControl] = "Etiqueta o nombre",
                [A11yRule.TabOrder] = "Orden del foco",
                [A11yRule.FocusGap] = "Acceso por teclado",
                [A11yRule.MediaAlternative] = "Subtítulos o transcripción",
                [A11yRule.SmallFont] = "Tamaño del texto",
                [A11yRule.ColorOnly] = "Solo color",
                [A11yRule.TableHeader] = "Encabezados de tabla",
                [A11yRule.TargetSize] = "Tamaño del objetivo",
                [A11yRule.PointerAlternative] = "Puntero y orientación",
                [A11yRule.MediaControl] = "Control de medios y tiempo",
                [A11yRule.SlideTitle] = "Título de la diapositiva",
                [A11yRule.LinkText] = "Texto del enlace",
                [A11yRule.HeadingOrder] = "Orden de los encabezados",
                [A11yRule.Flashing] = "Destellos",
                [A11yRule.StateAltText] = "Texto alternativo del estado",
            },
            ["fr"] = new Dictionary<A11yRule, string>
            {
                [A11yRule.MissingAltText] = "Texte alternatif",
                [A11yRule.LowContrast] = "Contraste",
                [A11yRule.EmptyControl] = "Libellé ou nom",
                [A11yRule.TabOrder] = "Ordre du focus",
                [A11yRule.FocusGap] = "Accès au clavier",
                [A11yRule.MediaAlternative] = "Sous-titres ou transcription",
                [A11yRule.SmallFont] = "Taille du texte",
                [A11yRule.ColorOnly] = "Couleur seule",
                [A11yRule.TableHeader] = "En-têtes de tableau",
                [A11yRule.TargetSize] = "Taille de la cible",
                [A11yRule.PointerAlternative] = "Pointeur et orientation",
                [A11yRule.MediaControl] = "Contrôle des médias et du temps",
                [A11yRule.SlideTitle] = "Titre de la diapositive",
                [A11yRule.LinkText] = "Texte du lien",
                [A11yRule.HeadingOrder] = "Ordre des titres",
                [A11yRule.Flashing] = "Clignotement",
                [A11yRule.StateAltText] = "Texte alternatif de l’état",
            },
        };
}
