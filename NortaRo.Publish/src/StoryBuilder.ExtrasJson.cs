/*
 * Adds course-wide and per-slide extras to the story JSON that the builder is assembling.
 * AddCourseExtras reads the project's player settings and writes labels, glossary, resources,
 * downloads, display flags and package languages onto the story object and its existing "player"
 * child. Entries that cannot be published, such as rejected links, unresolved files or download
 * triggers aimed at non-file resources, are dropped and a message is added to the shared warnings
 * list. AddSlideExtras adds notes, search text and menu title to each slide, building the
 * project's search text once and reusing it for later slides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Import;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Search;

namespace NortaRo.Publish;

public sealed partial class StoryBuilder
{
    /// <summary>Language, glossary, resources and player display options.</summary>
    private void AddCourseExtras(JsonObject story)
    {
        Project project = _project;
        // The story must already hold a "player" object, which this method changes in place.
        JsonObject player = (JsonObject)story["player"]!;
        AddSlideFeatureConfig(player);
        LanguageInfo language = project.Localization.Source;
        story["dir"] = CourseDirection.IsRightToLeft(project) ? "rtl" : "ltr";

        // Player text in the course language (only the labels that differ from the defaults).
        var labels = new JsonObject();
        foreach ((string key, string text) in project.Player.Labels)
        {
            // A label is kept only when its key has a default, its text is not blank and it
            // differs from that default, so filled-in labels with unknown keys are dropped too.
            if (PlayerLabels.Defaults.TryGetValue(key, out string? fallback)
                && !string.IsNullOrWhiteSpace(text) && text != fallback)
            {
                labels[key] = text;
            }
        }

        // When no label differs, no "labels" key is written at all.
        if (labels.Count > 0)
        {
            story["labels"] = labels;
        }

        if (project.Player.ShowGlossary && project.Glossary.Count > 0)
        {
            var terms = new JsonArray();
            // Terms with a blank Term are skipped.
            foreach (GlossaryTerm term in
                     project.Glossary.Where(t => !string.IsNullOrWhiteSpace(t.Term)))
            {
                var node = new JsonObject
                {
                    ["id"] = term.Id,
                    ["term"] = term.Term,
                    ["definition"] = term.Definition,
                };
                Set(node, "short", string.IsNullOrWhiteSpace(term.ShortName) ? null : term.ShortName);
                if (!string.IsNullOrWhiteSpace(term.Link))
                {
                    // Per the warning text, only http, https, mailto or relative links pass; a
                    // rejected link drops just the link and keeps the term.
                    if (GlossaryCsv.IsSafeLink(term.Link))
                    {
                        node["link"] = term.Link;
                    }
                    else
                    {
                        _warnings.Add($"Glossary term '{term.Term}': the link '{term.Link}' is not an http, "
                                      + "https, mailto or relative link and was left out.");
                    }
                }

                terms.Add(node);
            }

            // If every term was blank, neither "glossary" nor "inlineGlossary" is written, even
            // with ShowGlossary on.
            if (terms.Count > 0)
            {
                story["glossary"] = terms;
                player["inlineGlossary"] = project.Player.InlineGlossaryTerms;
            }
        }

        if (project.Player.ShowResources || SlidesNeedResources)
        {
            if (project.Resources.Count > 0)
            {
                var resources = new JsonArray();
                foreach (ResourceItem item in project.Resources)
                {
                    // File resources resolve their asset through AssetUrl, while link resources
                    // use their stored Url, which must also pass the same link check used for
                    // glossary links.
                    string? url = item.Kind == ResourceKind.File
                        ? AssetUrl(item.AssetId, "resource '" + item.Title + "'")
                        : item.Url;
                    if (string.IsNullOrWhiteSpace(url)
                        || (item.Kind == ResourceKind.Link && !GlossaryCsv.IsSafeLink(url)))
                    {
                        _warnings.Add($"Resource '{item.Title}' has no usable "
                                      + $"{(item.Kind == ResourceKind.File ? "file" : "link")} and was left out.");
                        continue;
                    }
                    resources.Add(new JsonObject
                    {
                        ["id"] = item.Id, ["title"] = item.Title,
                        ["kind"] = item.Kind == ResourceKind.File ? "file" : "link",
                        ["url"] = url,
                    });
                }

                if (resources.Count > 0)
                {
                    story["resources"] = resources;
                }
            }
        }

        AddDownloads(story);
        player["showNotes"] = project.Player.ShowNotes;
        player["showSearch"] = project.Player.ShowSearch;
        player["showDisplayOptions"] = project.Player.ShowDisplayOptions;

        // Other languages in the course package.
        IReadOnlyList<string>? packageLanguages = _options.PackageLanguages;
        // A package with zero or one language writes no "languages" key.
        if (packageLanguages is not null && packageLanguages.Count > 1)
        {
            var available = new JsonArray();
            foreach (string code in packageLanguages)
            {
                // The course's own language, matched case-insensitively, reuses the source
                // LanguageInfo, and other codes are looked up, possibly yielding null.
                available.Add(LanguageJson(code,
                    string.Equals(code, project.Language, System.StringComparison.OrdinalIgnoreCase)
                        ? language
                        : project.Localization.Find(code)));
            }

            story["languages"] = available;
        }

        AddBackgroundAudio(story);
    }

    /// <summary>
    /// For an unknown language, a bare LanguageInfo carrying only the code decides the direction.
    /// </summary>
    private static JsonObject LanguageJson(string code, LanguageInfo? info) => new()
    {
        ["code"] = code,
        ["dir"] = (info ?? new LanguageInfo { Code = code }).IsRightToLeft ? "rtl" : "ltr",
    };

    /// <summary>
    /// Per-slide notes and search text.
    /// </summary>
    private void AddSlideExtras(JsonObject slideJson, Slide slide)
    {
        if (_project.Player.ShowNotes && !string.IsNullOrWhiteSpace(slide.Notes))
        {
            slideJson["notes"] = slide.Notes;
        }

        if (_project.Player.ShowSearch)
        {
            // Search text for the whole project is built on the first slide that needs it and
            // cached in the field for every later slide.
            _searchText ??= SlideSearchText.Build(_project);
            if (_searchText.TryGetValue(slide.Id, out string? text))
            {
                slideJson["search"] = text;
            }
        }

        if (!string.IsNullOrWhiteSpace(slide.MenuTitle))
        {
            slideJson["menuTitle"] = slide.MenuTitle;
        }

        AddSlideBackgroundAudio(slideJson, slide);
    }

    /// <summary>
    /// Publishes only resources that some DownloadFileAction references, with each id written once
    /// in a map keyed by resource id. For example, two triggers that download the same id add one
    /// entry.
    /// </summary>
    private void AddDownloads(JsonObject story)
    {
        // Only resources a trigger actually downloads.
        List<string> downloadedIds = _project.AllSlides()
            .SelectMany(s => s.AllLayers())
            .SelectMany(l => l.Triggers)
            .SelectMany(t => t.AllActions())
            .OfType<DownloadFileAction>()
            .Select(a => a.ResourceId)
            .Distinct()
            .ToList();
        if (downloadedIds.Count == 0)
        {
            return;
        }

        var downloads = new JsonObject();
        foreach (string id in downloadedIds)
        {
            ResourceItem? item = _project.Resources.FirstOrDefault(x => x.Id == id);
            // Only File resources get a URL, so a Link resource or an id with no matching resource
            // gets null and a warning.
            string? url = item?.Kind == ResourceKind.File
                ? AssetUrl(item.AssetId, "download '" + item.Title + "'")
                : null;
            if (url is null)
            {
                _warnings.Add("A Download file trigger points at "
                              + (item is null ? "a resource that no longer exists" : "'" + item.Title + "', which is not a file") + ".");
                continue;
            }

            // A non-null url means the item was found, so item is not null here.
            downloads[id] = new JsonObject { ["url"] = url, ["title"] = item!.Title };
        }

        if (downloads.Count > 0)
        {
            story["downloads"] = downloads;
        }
    }

    /// <summary>Every layer type the publisher knows how to write.</summary>
    public static IReadOnlyCollection<Type> KindWriterTypes => s_kindWriters.Keys;
}
