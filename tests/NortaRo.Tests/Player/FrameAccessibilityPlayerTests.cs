using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The frame's skip link, slide announcement, named dialogs and regions, its messages for a course that ended or
/// cannot be played, and its captions button and settings, in the course's own words (story.labels), published to the
/// web folder and played in headless Chromium.</summary>
public sealed class FrameAccessibilityPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder to publish into, and Dispose deletes it
    /// with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-framegap-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// These helpers are the minimal set these scenarios use: player state, a query, an element by
    /// data-id, and a jump to a slide.
    /// </summary>
    private const string Helpers = """
        var P = function () { return w().NortaRoPlayer.state; };
        var q = function (s) { return d().querySelector(s); };
        var obj = function (id) { return q('[data-id="' + id + '"]'); };
        var go = function (id) { w().NortaRoPlayer.goToSlide(id); };
        """;

    /// <summary>Three slides, each with a line of text naming it.</summary>
    private static Project Course()
    {
        var project = Project.CreateNew("Gaps");
        var scene = project.Scenes[0];
        scene.Slides[0].Name = "Intro";
        scene.Slides.Add(Slide.CreateFixed("Details"));
        scene.Slides.Add(Slide.CreateFixed("End"));
        foreach (var slide in scene.Slides)
            slide.BaseLayer.Objects.Add(new TextBoxObject { Name = "Text", X = 80, Y = 200, Width = 800, Height = 80, Text = RichText.FromPlain("This is " + slide.Name, 28) });
        return project;
    }

    /// <summary>
    /// Adds a labelled button to the layer at the given x and returns it, so a trigger can name its
    /// id.
    /// </summary>
    internal static ButtonObject Button(Layer layer, string name, double x)
    {
        var b = new ButtonObject { Name = name, X = x, Y = 40, Width = 120, Height = 40, Text = RichText.FromPlain(name, 16) };
        layer.Objects.Add(b);
        return b;
    }

    [Fact]
    public void A_skip_link_leads_to_the_slide_and_each_slide_shown_is_announced()
    {
        var project = Course();
        project.Player.Labels["skipToContent"] = "Zum Inhalt springen";
        // {0} is the slide's position, {1} is the count and {2} is the name, giving "Folie 1 von
        // 3: Intro".
        project.Player.Labels["slideOf"] = "Folie {0} von {1}: {2}";

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + """
            var skip = q('.cf-skip');
            log('skip: ' + skip.textContent + ' first: ' + (q('.cf-player').firstElementChild === skip));
            skip.click();
            log('focus: ' + d().activeElement.className);
            log('said: ' + q('[role="status"]').textContent);
            q('.cf-next').click();
            return after(300, function () { log('then: ' + q('[role="status"]').textContent); });
            """);

        // The skip link must be the player's first child so it is the first thing focus reaches.
        // Clicking it moves focus to the viewport.
        Assert.Contains("skip: Zum Inhalt springen first: true", log);
        Assert.Contains("focus: cf-viewport", log);
        Assert.Contains("said: Folie 1 von 3: Intro", log);
        Assert.Contains("then: Folie 2 von 3: Details", log);
    }

    [Fact]
    public void The_lightbox_the_panels_and_a_notes_search_hit_carry_the_courses_names()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        project.Player.ShowNotes = true;
        project.Player.ShowSearch = true;
        // The notes are on the second slide, so the search hit names "Details" followed by the
        // notes label.
        slides[1].Notes = "Remember the bandwidth.";
        var open = Button(slides[0].BaseLayer, "Open", 40);
        slides[0].BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = slides[2].Id }, new ClickEvent { ObjectId = open.Id }));
        project.Player.Labels["lightbox"] = "Fenster";
        project.Player.Labels["panels"] = "Kursbereiche";
        project.Player.Labels["searchNotes"] = "Notizen";

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + $$"""
            var region = q('.cf-panels');
            log('region: ' + region.getAttribute('role') + ' ' + region.getAttribute('aria-label') + ' holds ' +
              Array.prototype.map.call(region.children, function (p) { return p.getAttribute('data-panel'); }).join(','));
            var box = q('.cf-search-box');
            box.value = 'bandwidth';
            box.dispatchEvent(new (w().Event)('input'));
            log('hit: ' + q('.cf-search-hit').textContent);
            obj('{{open.Id}}').click();
            log('lightbox: ' + q('.cf-lightbox').getAttribute('role') + ' ' + q('.cf-lightbox').getAttribute('aria-label'));
            """);

        // Only the notes and search panels are switched on, so the region holds just those two.
        Assert.Contains("region: region Kursbereiche holds notes,search", log);
        Assert.Contains("hit: Details (Notizen)", log);
        Assert.Contains("lightbox: dialog Fenster", log);
    }

    [Fact]
    public void Exit_course_in_a_window_that_stays_open_says_the_course_has_ended()
    {
        var project = Course();
        var exit = Button(project.Scenes[0].Slides[0].BaseLayer, "Exit", 40);
        // In the headless window, exiting doesn't close anything, so the player shows the ended
        // message as an alert.
        project.Scenes[0].Slides[0].BaseLayer.Triggers.Add(Trigger.Create(new ExitCourseAction(), new ClickEvent { ObjectId = exit.Id }));
        project.Player.Labels["courseEnded"] = "Der Kurs ist beendet.";

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + $$"""
            log('before: ' + !!q('.cf-ended'));
            obj('{{exit.Id}}').click();
            return after(300, function () { log('ended: ' + q('.cf-ended').getAttribute('role') + ' ' + q('.cf-ended').textContent); });
            """);

        Assert.Contains("before: false", log);
        Assert.Contains("ended: alert Der Kurs ist beendet.", log);
    }

    [Fact]
    public void A_missing_slide_and_a_story_that_fails_to_load_speak_the_courses_words()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        var away = Button(slides[0].BaseLayer, "Away", 40);
        // This jump goes to an id the package doesn't contain, so the player stays on Intro and
        // shows a notice.
        slides[0].BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = "not-in-this-package" }, new ClickEvent { ObjectId = away.Id }));
        project.Player.Labels["pageUnavailable"] = "Diese Seite ist nicht verfügbar.";
        project.Player.Labels["loadError"] = "Dieser Kurs konnte nicht geladen werden.";
        var output = PlayerBrowser.Publish(project, _dir);
        // Removes the script the player loads for the second slide, so going to slides[1] shows
        // the unavailable message in place.
        File.Delete(Path.Combine(output, "slides", "2.js"));

        var log = PlayerBrowser.Run(output, Helpers + $$"""
            obj('{{away.Id}}').click();
            log('jump: ' + q('.cf-notice').textContent + ' on ' + P().slide.name);
            go('{{slides[1].Id}}');
            log('part: ' + q('.cf-slide .cf-unavailable').textContent);
            """);
        Assert.Contains("jump: Diese Seite ist nicht verfügbar. on Intro", log);
        Assert.Contains("part: Diese Seite ist nicht verfügbar.", log);

        // Both story files are removed so the story can't load from either one. The second run
        // then uses no helpers, since the player never starts.
        File.Delete(Path.Combine(output, "story.js"));
        File.Delete(Path.Combine(output, "story.json"));
        log = PlayerBrowser.Run(output, "log('error: ' + d().getElementById('cf-errors').textContent.trim());");
        Assert.Contains("error: Dieser Kurs konnte nicht geladen werden.", log);
    }

    [Fact]
    public void The_captions_button_turns_the_slides_captions_off_and_on_and_the_settings_size_them()
    {
        var project = Course();
        var clip = project.Scenes[0].Slides[0];
        // The video doesn't autoplay. Its single caption track is what the captions button
        // switches.
        var video = new VideoObject { Name = "Video", X = 40, Y = 300, Width = 320, Height = 180, AutoPlay = false };
        var track = new CaptionTrack { Language = "en", Label = "English" };
        track.Cues.Add(new CaptionCue { Start = 0, End = 2, Text = "Hello there" });
        video.CaptionTracks.Add(track);
        clip.BaseLayer.Objects.Add(video);
        project.Player.Labels["closedCaptions"] = "Untertitel";
        project.Player.Labels["captionsOff"] = "Untertitel aus";
        project.Player.Labels["captionSettings"] = "Untertiteleinstellungen";

        // Captions start showing. Turning them off stays off after leaving for a slide with no
        // video, where the button hides, and coming back.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + """
            var cc = q('.cf-captions'), mode = function () { return q('.cf-slide video').textTracks[0].mode; };
            log('button: ' + cc.textContent + ' pressed ' + cc.getAttribute('aria-pressed') + ' captions ' + mode());
            cc.click();
            log('off: pressed ' + cc.getAttribute('aria-pressed') + ' captions ' + mode() + ' said ' + q('[role="status"]').textContent);
            q('.cf-next').click();
            return after(300, function () {
              log('no video: hidden ' + cc.hidden);
              q('.cf-prev').click();
            }).then(function () { return after(300, function () {
              log('back: captions ' + mode());
              cc.click();
              log('on: captions ' + mode());
              var set = q('.cf-panel-toggle[data-panel="captionSettings"]');
              set.click();
              var size = q('.cf-caption-size');
              size.value = '2';
              size.dispatchEvent(new (w().Event)('change'));
              log('settings: ' + set.textContent + ' rule ' + q('.cf-captions-style').textContent);
              w().localStorage.removeItem('cf-captions');
            }); });
            """);

        Assert.Contains("button: Untertitel pressed true captions showing", log);
        Assert.Contains("off: pressed false captions hidden said Untertitel aus", log);
        Assert.Contains("no video: hidden true", log);
        Assert.Contains("back: captions hidden", log);
        Assert.Contains("on: captions showing", log);
        // A caption size of 2 becomes a cue font-size of 200%.
        Assert.Contains("settings: Untertiteleinstellungen rule .cf-player video::cue {font-size:200%;}", log);
    }
}
