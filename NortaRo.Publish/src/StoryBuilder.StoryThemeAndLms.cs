/*
 * Builds the JSON story object that the player page embeds, from the loaded project and the
 * publish options. BuildStory picks the scenes in scope and throws if they hold no slides. It then
 * fills the story section by section: metadata, theme, player settings, responsive breakpoints,
 * quiz and result scopes, LMS, variables, scenes, optional banks, slides and menu. One ordinal set
 * of exported slide IDs is built early and filters every slide reference, so IDs of slides cut
 * from the export are dropped or replaced. BuildPlayer creates the player object, and several
 * helpers then edit it in place, so it must run before them.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Publish;

/// <summary>
/// Assembles the story object embedded in the player page.
/// </summary>
public sealed partial class StoryBuilder
{
    private JsonObject BuildStory()
    {
        var project = _project;
        var scope = SelectScope(project, _options);
        // Slides are flattened in scope order, scene by scene. An empty result throws here, which
        // is why slides[0] can be read below without a check.
        var slides = scope.SelectMany(s => s.Slides).ToList();
        if (slides.Count == 0)
            throw new InvalidOperationException("There is nothing to publish: the project has no slides.");
        // Ordinal comparison means IDs that differ only in case count as different slides. Every
        // cross-reference written below is checked against this set.
        var slideIds = slides.Select(s => s.Id).ToHashSet(StringComparer.Ordinal);

        var story = new JsonObject
        {
            ["format"] = 1,
            ["generator"] = "NortaRo",
            ["id"] = project.Id,
            ["title"] = _options.Title ?? project.Title,
        };
        Set(story, "description", project.Description);
        Set(story, "author", project.Author);
        Set(story, "language", string.IsNullOrWhiteSpace(project.Language) ? "en" : project.Language);
        story["preview"] = _options.IsPreview;
        story["slideWidth"] = R(project.SlideWidth);
        story["slideHeight"] = R(project.SlideHeight);
        // Falls back to the first exported slide when the project has no start slide or its start
        // slide is outside the scope. For example, exporting only the second scene makes that
        // scene's first slide the start.
        string startSlide = project.StartSlideId != null && slideIds.Contains(project.StartSlideId)
            ? project.StartSlideId
            : slides[0].Id;
        story["startSlideId"] = startSlide;
        story["theme"] = BuildTheme(project);
        story["player"] = BuildPlayer(project.Player);
        var accentText = NortaRo.Core.Accessibility.PlayerColors.AccentText(project);
        // These player additions cast story["player"] back to JsonObject and edit it in place.
        // They depend on the object BuildPlayer put there just above. Each colour is written only
        // when its helper returns non-null.
        if (accentText != null) ((JsonObject)story["player"]!)["accentText"] = accentText;
        var focusRing = NortaRo.Core.Accessibility.PlayerColors.FocusRing(project);
        if (focusRing != null) ((JsonObject)story["player"]!)["focusRing"] = focusRing;
        AddPlayerLogoAndCaptions((JsonObject)story["player"]!, project.Player);
        AddPlayerLinks((JsonObject)story["player"]!, slideIds);
        AddPlayerChrome((JsonObject)story["player"]!);
        AddPanelLayout((JsonObject)story["player"]!);
        story["responsive"] = new JsonObject
        {
            ["desktopMin"] = R(project.Responsive.DesktopMinWidth),
            ["tabletMin"] = R(project.Responsive.TabletMinWidth),
        };
        // Short landscape phones get the mobile shell only with the switch on.
        if (project.Responsive.ShortLandscapeAsMobile)
            story["responsive"]!["shortLandscapeMax"] = R(project.Responsive.ShortLandscapeMaxHeight);

        // A result slide that is not part of this export becomes null rather than a dangling ID.
        string? quizResultSlideId = project.Quiz.ResultSlideId != null && slideIds.Contains(project.Quiz.ResultSlideId)
            ? project.Quiz.ResultSlideId : null;
        var quiz = project.Quiz;
        story["quiz"] = new JsonObject
        {
            ["passingPercent"] = R(quiz.PassingPercent),
            ["resultSlideId"] = quizResultSlideId,
            ["roundUp"] = quiz.RoundUp,
            ["reviewMode"] = E(quiz.ReviewMode),
            ["resetMode"] = E(quiz.ResetMode),
            ["onlyScoreViewed"] = quiz.OnlyScoreViewed,
            ["attempts"] = quiz.Attempts,
            ["reviewAttempts"] = quiz.ReviewShowsAttempts,
            ["showKey"] = quiz.ReviewShowsCorrectAnswers,
            ["timer"] = new JsonObject
            {
                ["enabled"] = quiz.TimerEnabled,
                ["seconds"] = R(quiz.TimeLimitSeconds),
                ["start"] = E(quiz.TimerStart),
                ["format"] = E(quiz.TimerFormat),
            },
        };
        // Only the submit action is written. Any other time-up action leaves timeUp absent from
        // the timer object.
        if (quiz.TimeUpAction == QuestionTimeoutAction.SubmitAnswer)
            ((JsonObject)story["quiz"]!["timer"]!)["timeUp"] = "submit";
        // The values from TimeExtension.ToStory are read by key and cast into a new object. A
        // missing key or a value of another type would throw at the cast.
        if (TimeExtension.ToStory(project) is { } timeExt)
            story["quiz"]!["timeExt"] = new JsonObject
            {
                ["extend"] = (bool)timeExt["extend"],
                ["seconds"] = R((double)timeExt["seconds"]),
                ["max"] = (int)timeExt["max"],
                ["warn"] = R((double)timeExt["warn"]),
                ["learner"] = (bool)timeExt["learner"],
                ["limits"] = (bool)timeExt["limits"],
            };

        var results = new JsonArray();
        // Result slides are taken from the whole project but kept only if exported. Their question
        // and result lists are filtered the same way, so an entry may carry empty arrays.
        var resultSlides = project.AllSlides()
            .Where(s => s.ResultScope != null && slideIds.Contains(s.Id));
        foreach (var s in resultSlides)
        {
            var r = s.ResultScope!;
            var entry = new JsonObject
            {
                ["slideId"] = s.Id,
                ["key"] = ResultSlideScope.CleanKey(r.Key),
                ["calc"] = E(r.Calculates),
                ["slides"] = new JsonArray(r.QuestionSlideIds
                    .Where(slideIds.Contains).Select(JsonNode (x) => JsonValue.Create(x)!).ToArray()),
                ["results"] = new JsonArray(r.ResultSlideIds
                    .Where(slideIds.Contains).Select(JsonNode (x) => JsonValue.Create(x)!).ToArray()),
            };
            // Optional per-scope overrides are written only when set, leaving the project-wide
            // quiz values in force otherwise.
            if (r.PassingPercent is { } pass) entry["passingPercent"] = R(pass);
            // Negative attempt counts clamp to zero, so -3 is written as 0.
            if (r.Attempts is { } tries) entry["attempts"] = Math.Max(0, tries);
            // Zero or a negative limit leaves timeLimit absent rather than writing a non-positive
            // time.
            if (r.TimeLimitSeconds > 0) entry["timeLimit"] = R(r.TimeLimitSeconds);
            if (r.ShowsCorrectAnswers is { } showKey) entry["showKey"] = showKey;
            AddResultBreakdown(entry, s);
            results.Add(entry);
        }
        // The results key appears only when at least one result slide survives the export filter.
        if (results.Count > 0)
            story["quiz"]!["results"] = results;

        // LMS is built after the quiz so both read the same exported-ID set.
        story["lms"] = BuildLms(slideIds);
        AddCourseExtras(story);

        var variables = new JsonArray();
        foreach (var v in project.Variables)
        {
            // The default value is converted to the variable's declared type first. A Number
            // variable left at 0 then takes its slider's start when OwnSliderStart returns a
            // non-zero value. For example, a default of 0 with a slider starting at 5 is written
            // as 5.
            VarValue value = v.DefaultValue.ConvertTo(v.Type);
            // A slider variable with no explicit start value begins at its slider's
            // configured start.
            if (v.Type == VariableType.Number && value == VarValue.FromNumber(0))
                if (OwnSliderStart(project, v) is { } n and not 0)
                    value = VarValue.FromNumber(n);
            var entry = new JsonObject
            {
                ["name"] = v.Name,
                ["type"] = E(v.Type),
                ["value"] = VarJson(value),
            };
            // Flags are written only when they differ from writable, persisted, non-random, not
            // empty-if-zero and not shared, which keeps entries short.
            if (v.Access == VariableAccess.ReadOnly) entry["access"] = "readOnly";
            if (!v.Persist) entry["persist"] = false;
            // Random bounds are emitted only for Number variables. RandomInit on any other type is
            // ignored.
            if (v.RandomInit && v.Type == VariableType.Number)
            {
                entry["randomMin"] = R(v.RandomMin);
                entry["randomMax"] = R(v.RandomMax);
            }
            if (v.EmptyIfZero) entry["emptyIfZero"] = true;
            if (v.Shared) entry["shared"] = true;
            variables.Add(entry);
        }
        story["variables"] = variables;

        var scenes = new JsonArray();
        // Scenes and slides both walk scope in the same order, so each scene's slideIds list
        // matches its run in the slides array.
        foreach (var (scene, sceneSlides) in scope)
        {
            var entry = new JsonObject
            {
                ["id"] = scene.Id,
                ["name"] = scene.Name,
            };
            // A scene without a start slide (or whose start slide was cut away)
            // begins at its first remaining slide.
            string sceneStart = scene.StartSlideId is { } start
                                && sceneSlides.Any(s => s.Id == start)
                ? start
                : sceneSlides[0].Id;
            entry["startSlideId"] = sceneStart;
            entry["slideIds"] = new JsonArray(sceneSlides.Select(s => (JsonNode)s.Id).ToArray());
            scenes.Add(entry);
        }
        story["scenes"] = scenes;

        // Question banks - only when the project uses them.
        if (slides.Any(s => s.Draw != null))
            story["banks"] = BuildBanks(slides);

        // Each slide is built together with its owning scene. The finished array is handed to
        // AddCustomMenu after it is stored.
        var outSlides = new JsonArray();
        foreach (var (scene, sceneSlides) in scope)
            foreach (var slide in sceneSlides)
                outSlides.Add(BuildSlide(slide, scene));
        story["slides"] = outSlides;

        AddCustomMenu(story, outSlides);
        return story;
    }
    /// <summary>
    /// Colours are resolved by prefixing each name in Theme.ColorNames with "@". Roles come from a
    /// resolver over the project's primary theme and are written as hex. The scheme is the enum
    /// name of the options' CSS mode in lower case.
    /// </summary>
    private JsonObject BuildTheme(Project p)
    {
        var theme = p.Theme;
        var colors = new JsonObject();
        foreach (var name in Theme.ColorNames)
            colors[name] = theme.ResolveColor("@" + name);
        // The colour roles come from the project's primary theme.
        var resolved = new NortaRo.Core.Theming.ThemeResolver(NortaRo.Core.Theming.ProjectThemes.Primary(p)).Roles;
        var roles = new JsonObject();
        foreach (var (role, rgba) in resolved) roles[role] = rgba.ToHex();

        var scheme = _options.ThemeCss.Mode;
        return new JsonObject
        {
            ["name"] = theme.Name,
            ["headingFont"] = theme.HeadingFont,
            ["bodyFont"] = theme.BodyFont,
            ["colors"] = colors,
            ["roles"] = roles,
            ["scheme"] = scheme.ToString().ToLowerInvariant(),
        };
    }
    /// <summary>
    /// The logo is written only when an asset ID is set and AssetUrl yields a URL. A missing alt
    /// text becomes an empty string.
    /// </summary>
    private void AddPlayerLogoAndCaptions(JsonObject j, PlayerSettings s)
    {
        if (s.LogoAssetId is { } logo && AssetUrl(logo, "player logo") is { } logoUrl)
            j["logo"] = new JsonObject { ["url"] = logoUrl, ["alt"] = s.LogoAltText ?? "" };
        // The cover belongs to the whole course: only a full-course export carries it.
        if (_options.Scope == PublishScope.WholeProject
            && s.CoverAssetId is { } cover && AssetUrl(cover, "player cover photo") is { } coverUrl)
            j["cover"] = new JsonObject
            {
                ["url"] = coverUrl,
                ["alt"] = s.CoverAltText ?? "",
                ["placement"] = E(s.CoverPlacement),
            };

        // Captions carry only what differs from the player's defaults.
        var captions = new JsonObject();
        if (s.CaptionPosition != CaptionPosition.Bottom) captions["position"] = E(s.CaptionPosition);
        // A tolerance of 1e-9 keeps floating-point noise from counting as a change. Kept values
        // are rounded to three places, so 1.23456 becomes 1.235.
        if (Math.Abs(s.CaptionScale - 1) > 1e-9) captions["scale"] = Math.Round(s.CaptionScale, 3);
        Set(captions, "color", s.CaptionTextColor);
        Set(captions, "background", s.CaptionBackground);
        Set(captions, "font", s.CaptionFont);
        if (captions.Count > 0) j["captions"] = captions;
    }
    /// <summary>
    /// Static and reads only the settings passed in, so project-level colours and assets are added
    /// by the caller afterwards.
    /// </summary>
    private static JsonObject BuildPlayer(PlayerSettings s)
    {
        var p = new JsonObject
        {
            ["showSidebarMenu"] = s.ShowSidebarMenu,
            ["sidebarPosition"] = E(s.SidebarPosition),
            ["showSeekbar"] = s.ShowSeekbar,
            ["allowSeeking"] = s.AllowSeeking,
            ["seekViewedOnly"] = s.SeekViewedOnly,
            ["showPrevNext"] = s.ShowPrevNext,
            ["showTitle"] = s.ShowTitle,
            ["enableKeyboardNav"] = s.EnableKeyboardNav,
            ["browserHistory"] = s.BrowserHistory,
            ["navigation"] = E(s.Navigation),
            ["lockedPrevNext"] = s.LockedPrevNext,
            ["resume"] = E(s.Resume),
            ["darkChrome"] = s.DarkChrome,
            ["phoneOrientation"] = E(s.PhoneOrientation),
            ["menuNumbers"] = s.MenuNumbers,
            ["menuWrap"] = s.MenuWrapTitles,
            ["menuTooltips"] = s.MenuTooltips,
            ["menuAutoCollapse"] = s.MenuAutoCollapse,
            ["playerSize"] = E(s.PlayerSize),
            ["pinchZoom"] = s.PinchZoom,
            ["zoomToFitSwitch"] = s.ZoomToFitSwitch,
            ["menuResults"] = s.MenuResultIcons,
            ["sidebarCollapsed"] = s.SidebarStartsCollapsed,
            ["showVolume"] = s.ShowVolume,
            ["showReplay"] = s.ShowReplay,
        };
        // Only an opt-in new-window launch is in the story.
        if (s.LaunchInNewWindow)
            p["launch"] = new JsonObject
            {
                ["size"] = E(s.LaunchWindowSize),
                ["width"] = Math.Round(s.LaunchWidth),
                ["height"] = Math.Round(s.LaunchHeight),
            };
        Set(p, "accentColor", s.AccentColor);
        return p;
    }
    /// <summary>How the package reports, given both the project's choice and the
    /// export-screen override that can replace it.</summary>
    public static LmsReporting ReportingFor(Project project, PublishOptions options) =>
        options.UseProjectLms
            ? project.Lms.Reporting
            : options.Completion switch
            {
                ScormCompletion.PassedFailed => LmsReporting.PassedFailed,
                ScormCompletion.CompletedIncomplete => LmsReporting.CompletedIncomplete,
                ScormCompletion.CompletedFailed => LmsReporting.CompletedFailed,
                _ => LmsReporting.PassedIncomplete,
            };

    /// <summary>
    /// The LMS type is "none" for previews and for targets without a manifest. In that case the
    /// method returns before the target adds its own vocabulary.
    /// </summary>
    private JsonObject BuildLms(IReadOnlySet<string> exportedIds)
    {
        var lms = new JsonObject();
        // What the package declares and how it reports; a preview launches
        // outside a course.
        var target = Targets.PackageTargets.For(_options.Target);
        bool offline = _options.IsPreview || target.Manifest == null;
        lms["type"] = offline ? "none" : target.LmsType;

        var l = _project.Lms;
        // Completion is scoped by the Completion Criteria, progress included.
        var counted = NortaRo.Core.Runtime.LmsRules.CountedSlides(_project)
            .Where(s => exportedIds.Contains(s.Id)).ToList();
        lms["reporting"] = E(ReportingFor(_project, _options));
        // Tracking is written as the enum's integer value, not its name.
        lms["tracking"] = (int)NortaRo.Core.Runtime.LmsRules.EffectiveTracking(_project);
        lms["slidesViewedThreshold"] = R(l.SlidesViewedThreshold);
        lms["slidesViewedUnit"] = E(l.SlidesViewedUnit);
        lms["countedSlideIds"] = new JsonArray(counted.Select(JsonNode (s) => JsonValue.Create(s.Id)!).ToArray());

        // LRS configuration: the endpoint and the Basic Auth header are computed
        // here. Previews omit the LRS.
        if (!_options.IsPreview && LrsRules.IsUsable(l))
            lms["lrs"] = new JsonObject
            {
                ["endpoint"] = LrsRules.Endpoint(l),
                ["auth"] = LrsRules.BasicAuth(l.LrsKey, l.LrsSecret),
                ["learner"] = E(l.LrsLearner),
                ["activityId"] = TinCanManifest.ActivityId(_project, _options),
            };
        // withLms is added only when the LRS object exists. If the LRS was omitted, the project's
        // LrsWithLms setting has no effect.
        if (lms["lrs"] is JsonObject lrs && l.LrsWithLms) lrs["withLms"] = true;
        if (offline) return lms;
        // The target describes its own LMS vocabulary.
        target.DescribeLms(lms, _project, _options);
        return lms;
    }
}
