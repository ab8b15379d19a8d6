using System.Globalization;
using System.Xml.Linq;

namespace NortaRo.Publish;

/// <summary>
/// Course-level LOM metadata for the SCORM manifests, built from the project's
/// discovery fields: title, description, keywords, author and duration.
///
/// <para>Optional values the author did not set, such as the author or the
/// duration, are left out rather than guessed.</para>
/// </summary>
public static class ScormLom
{
    public static readonly XNamespace Imsmd = "http://www.imsglobal.org/xsd/imsmd_rootv1p2p1";
    public static readonly XNamespace Lom = "http://ltsc.ieee.org/xsd/LOM";

    /// <summary>keyword is unbounded; a project that accumulates a search index over
    /// a long quiz must still produce a manifest a strict LMS will accept.</summary>
    private const int MaxKeywords = 50;

    /// <summary>The distinct keywords, in order of first appearance and bounded. Blank
    /// and duplicate entries are dropped because an empty langstring is schema-valid
    /// and useless to a catalog.</summary>
    public static IReadOnlyList<string> Keywords(NortaRo.Core.Model.Project project)
    {
        // Splits on comma, semicolon or newline. "Safety; safety, ,Fire" gives "Safety", "Fire":
        // the first spelling is kept, the case-insensitive repeat and the blank are dropped, and
        // the list is cut to 50 items.
        return (project.Keywords ?? string.Empty)
            .Split([',', ';', '\n'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(MaxKeywords)
            .ToList();
    }

    /// <summary>The course's estimated duration as an ISO 8601 duration, or null when it
    /// is unknown. EstimatedMinutes of 0 means "not estimated", which is not the same as
    /// a course that takes no time at all.</summary>
    public static string? Duration(int minutes)
    {
        // Zero or negative minutes produce no duration element at all, never "PT0M".
        if (minutes <= 0) { return null; }
        var hours = minutes / 60;
        var rest = minutes % 60;
        // For example, 90 gives "PT1H30M", 120 gives "PT2H" and 45 gives "PT45M". Since minutes is
        // above zero, at least one part is always present.
        return "PT" + (hours > 0 ? hours.ToString(CultureInfo.InvariantCulture) + "H" : string.Empty)
            + (rest > 0 ? rest.ToString(CultureInfo.InvariantCulture) + "M" : string.Empty);
    }

    /// <summary>The metadata language. A course the author wrote without naming a
    /// language is English by default.</summary>
    private static string Lang(NortaRo.Core.Model.Project project)
        => string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language.Trim();

    /// <summary>The person or organisation the course is from, as a vCard.</summary>
    private static string VCard(string name) => "BEGIN:VCARD\nVERSION:3.0\nFN:" + name.Replace("\r", string.Empty).Replace("\n", " ") + "\nEND:VCARD";

    /// <summary>The LOM element for a SCORM 1.2 manifest. <paramref name="title"/> is
    /// the resolved course title, so the catalog title and the player's page title can
    /// never disagree.</summary>
    public static XElement ForScorm12(NortaRo.Core.Model.Project project, string title)
    {
        ArgumentNullException.ThrowIfNull(project);
        var lang = Lang(project);
        // Every free-text langstring carries the course language. Vocabulary values below use
        // "x-none" because they are tokens, not prose.
        XElement LangString(string text) => new(Imsmd + "langstring", new XAttribute(XNamespace.Xml + "lang", lang), text);
        static XElement Vocab(string name, string value) => new(Imsmd + name,
            new XElement(Imsmd + "source", new XElement(Imsmd + "langstring", new XAttribute(XNamespace.Xml + "lang", "x-none"), "LOMv1.0")),
            new XElement(Imsmd + "value", new XElement(Imsmd + "langstring", new XAttribute(XNamespace.Xml + "lang", "x-none"), value)));

        var general = new XElement(Imsmd + "general",
            new XElement(Imsmd + "title", LangString(title)),
            new XElement(Imsmd + "language", lang));
        // A blank description is left out rather than written as an empty langstring; the text is
        // trimmed.
        if (!string.IsNullOrWhiteSpace(project.Description)) { general.Add(new XElement(Imsmd + "description", LangString(project.Description.Trim()))); }
        foreach (var keyword in Keywords(project)) { general.Add(new XElement(Imsmd + "keyword", LangString(keyword))); }

        // The imsmd prefix is declared on lom itself, so the fragment carries its own namespace
        // wherever the manifest embeds it.
        var lom = new XElement(Imsmd + "lom", new XAttribute(XNamespace.Xmlns + "imsmd", Imsmd.NamespaceName), general);
        if (!string.IsNullOrWhiteSpace(project.Author))
        {
            lom.Add(new XElement(Imsmd + "lifecycle", new XElement(Imsmd + "contribute", Vocab("role", "Author"),
                new XElement(Imsmd + "centity", new XElement(Imsmd + "vcard", VCard(project.Author.Trim()))))));
        }

        // Technical must come after lifecycle and before educational, matching the LOM element
        // order; reordering these Add calls changes the document order.
        lom.Add(new XElement(Imsmd + "technical", new XElement(Imsmd + "format", "text/html")));
        var duration = Duration(project.EstimatedMinutes);
        if (duration is not null)
        {
            lom.Add(new XElement(Imsmd + "educational", new XElement(Imsmd + "typicallearningtime", new XElement(Imsmd + "datetime", duration))));
        }

        return lom;
    }

    /// <summary>The LOM element for a SCORM 2004 manifest, in the IEEE LOM binding.</summary>
    public static XElement ForScorm2004(NortaRo.Core.Model.Project project, string title)
    {
        ArgumentNullException.ThrowIfNull(project);
        var lang = Lang(project);
        // In the IEEE binding, language is an unprefixed attribute on string, unlike xml:lang in
        // the 1.2 binding.
        XElement Str(string name, string text) => new(Lom + name, new XElement(Lom + "string", new XAttribute("language", lang), text));

        var general = new XElement(Lom + "general", Str("title", title), new XElement(Lom + "language", lang));
        if (!string.IsNullOrWhiteSpace(project.Description)) { general.Add(Str("description", project.Description.Trim())); }
        foreach (var keyword in Keywords(project)) { general.Add(Str("keyword", keyword)); }

        // Makes Lom the default namespace, so the lom children serialise without a prefix.
        var lom = new XElement(Lom + "lom", new XAttribute("xmlns", Lom.NamespaceName), general);
        if (!string.IsNullOrWhiteSpace(project.Author))
        {
            // This binding spells the element lifeCycle and the role value "author" in lower case,
            // unlike the SCORM 1.2 form.
            lom.Add(new XElement(Lom + "lifeCycle", new XElement(Lom + "contribute",
                new XElement(Lom + "role", new XElement(Lom + "source", "LOMv1.0"), new XElement(Lom + "value", "author")),
                new XElement(Lom + "entity", VCard(project.Author.Trim())))));
        }

        lom.Add(new XElement(Lom + "technical", new XElement(Lom + "format", "text/html")));
        var duration = Duration(project.EstimatedMinutes);
        if (duration is not null)
        {
            lom.Add(new XElement(Lom + "educational", new XElement(Lom + "typicalLearningTime", new XElement(Lom + "duration", duration))));
        }

        return lom;
    }
}
