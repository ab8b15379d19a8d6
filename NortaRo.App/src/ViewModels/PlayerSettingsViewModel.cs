/*
 * Builds the grouped property editors for a document's player and quiz settings. Each editor reads
 * its current value from the project's player or quiz settings through a closure, and writes back
 * through a local Set helper that runs a SetPropertyCommand on the document. All sections are
 * refreshed once at construction. Afterwards every document model change refreshes each section
 * except the lazy ones that are collapsed, and a lazy section catches up as soon as it is
 * expanded. Static helpers supply the font choices and the contrast text shown in the Colors
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed class PlayerSettingsViewModel : ObservableObject
{
    /// <summary>
    /// Key of the Menu editor section, and the only section key here exposed as a public constant.
    /// </summary>
    public const string MenuKey = "player.menu";

    // Sections that are only refreshed on model changes while they are expanded.
    private static readonly HashSet<string> s_lazy = new(StringComparer.Ordinal)
    {
        "player.branding", "player.panels", "player.captions", "player.labels", "player.audio"
    };

    /// <summary>
    /// Each name becomes a choice whose label and stored value are the same string.
    /// </summary>
    private static readonly string[] s_webSafeFonts =
    {
        "Segoe UI", "Arial", "Verdana", "Tahoma", "Trebuchet MS", "Georgia", "Times New Roman", "Courier New"
    };

    /// <summary>
    /// Every section and editor is created here, and each editor is wired to read from and write to
    /// the document passed in.
    /// </summary>
    public PlayerSettingsViewModel(DocumentViewModel doc)
    {
        // Captured once, so editor closures read and write these particular instances; the Course
        // menu info instead reads doc.Project.Player again on each refresh.
        PlayerSettings p = doc.Project.Player;
        QuizSettings q = doc.Project.Quiz;

        // Every edit made from this panel passes through here, so each write is one executed
        // command followed by a SealMerge on the document's undo history. Target is the settings
        // object whose property named by prop is set, and description is the text given to the
        // command.
        void Set(object target, string prop, object? v, string description)
        {
            doc.Execute(SetPropertyCommand.Create(target, prop, v, description));
            doc.Undo.SealMerge();
        }

        // Shorthand for a checkbox bound to a property of the player settings only; quiz settings
        // never go through it. The text argument is both the checkbox caption and the command
        // description, and the read value is wrapped in a one-element array as the editor expects.
        BoolEditor Bool(string label, string text, Func<bool> read, string prop) =>
            new BoolEditor(label, () => new[] { read() }, v => Set(p, prop, v, text)) { Text = text };

        // Choice editors store the enum value or option value, not the label; for example, Resume
        // maps Prompt and Always to their own labels and any other value to "Never resume". Title
        // text stores null for a blank or whitespace entry, and otherwise stores the trimmed text,
        // so "  My Course " becomes "My Course". The Results slide list starts with "(none)" for
        // null, followed by each slide from AllSlides with its Id as the value; this list is
        // computed once, when the view model is built. The last five sections, built by Branding
        // and Page, are exactly the keys listed in s_lazy.
        Sections = new[]
        {
            new PropertySection("Player features", "player.features")
                .Add(Bool("Title", "Course title", () => p.ShowTitle, "ShowTitle"))
                .Add(Bool("Menu", "Sidebar slide menu", () => p.ShowSidebarMenu, "ShowSidebarMenu"))
                .Add(Bool("Buttons", "Previous / Next buttons", () => p.ShowPrevNext, "ShowPrevNext"))
                .Add(Bool("Seekbar", "Seekbar", () => p.ShowSeekbar, "ShowSeekbar"))
                .Add(new ChoiceEditor("Size", ChoiceEditor.EnumOptions<PlayerSizeMode>(m =>
                        m == PlayerSizeMode.FillWindow ? "Scale to fill browser window" : "Lock at optimal size"),
                        () => new object?[] { p.PlayerSize }, v => Set(p, "PlayerSize", v, "Player Size"))
                { Compact = true, Hint = "Fixed-size slides: optimal size never shows a slide larger than it was made (it still shrinks into a small window)" })
                .Add(Bool("Zoom to fit", "Learner can switch Zoom to fit on or off", () => p.ZoomToFitSwitch, "ZoomToFitSwitch"))
                .Add(Bool("Volume", "Volume control (mute button and slider)", () => p.ShowVolume, "ShowVolume"))
                .Add(Bool("Replay", "Replay slide button", () => p.ShowReplay, "ShowReplay"))
                .Add(Bool("Play / pause", "Play / pause button also where the seekbar is hidden", () => p.ShowPlayPause, "ShowPlayPause"))
                .Add(new TextEditor("Title text", () => new[] { p.TitleText },
                        v => Set(p, "TitleText", string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Player Title Text"))
                { Placeholder = "The project title", Hint = "Text of the title bar when it should differ from the project title (%Variables% work; translated with the course)" }),

            new PropertySection("Menu editor", MenuKey)
                .Add(new ActionEditor("Course menu")
                {
                    ReadInfo = () => doc.Project.Player.CustomMenu is { } menu
                        ? "Custom menu: " + MenuEditorViewModel.Summary(doc.Project, menu)
                        : "The menu follows the story structure (scenes and slides).",
                    Buttons = [new ActionButton("Edit menu...", new RelayCommand(() => Views.PlayerWindow.EditMenu(doc)), "Icon.Menu")]
                }),

            new PropertySection("Colors", "player.colors")
                .Add(new ColorEditor("Accent", doc.Project.Theme, () => new[] { p.AccentColor },
                        v => Set(p, "AccentColor", v, "Player Accent")) { Hint = "None = theme accent 1" })
                .Add(Bool("Dark", "Dark player chrome", () => p.DarkChrome, "DarkChrome"))
                .Add(new ColorEditor("Background", doc.Project.Theme, () => new[] { p.ChromeBackground },
                        v => Set(p, "ChromeBackground", v, "Player Background"))
                { AllowNone = true, Hint = "Title bar, menu, panels and player bar. None = the light or dark default; the learner's dark scheme and high contrast still win" })
                .Add(new ColorEditor("Text", doc.Project.Theme, () => new[] { p.ChromeText },
                        v => Set(p, "ChromeText", v, "Player Text Color"))
                { AllowNone = true, Hint = "Text and icons of the player chrome. None = the light or dark default" })
                .Add(new ActionEditor("Contrast") { ReadInfo = () => ChromeContrastInfo(doc.Project) })
                .Add(new ChoiceEditor("Font", PlayerFontOptions(doc.Project), () => new object?[] { p.PlayerFont },
                        v => Set(p, "PlayerFont", v, "Player Font"))
                { Searchable = true, Hint = "Font of the player's own text; the theme fonts are embedded when you publish" }),

            new PropertySection("Title bar links", "player.links")
                .Add(new ActionEditor("Links")
                {
                    ReadInfo = () => PlayerLinksViewModel.Summary(doc.Project),
                    Buttons = [new ActionButton("Edit links...", new RelayCommand(() =>
                        { if (Application.Current?.MainWindow is { } owner) Views.PlayerLinksWindow.Show(owner, doc); }), "Icon.Hyperlink")]
                }),

            new PropertySection("Navigation and resume", "player.nav")
                .Add(new ChoiceEditor("Menu navigation", ChoiceEditor.EnumOptions<NavigationRestriction>(), () => new object?[] { p.Navigation },
                        v => Set(p, "Navigation", v, "Navigation"))
                { Compact = true })
                .Add(new BoolEditor("Locked Prev / Next", () => new[] { p.LockedPrevNext },
                        v => Set(p, "LockedPrevNext", v, "Prev and Next While Locked"))
                { Text = "Prev and Next work while locked", Icon = "Icon.LockedPrevNext",
                  Hint = "With Locked navigation, learners still move one slide at a time with Prev, Next, swipes and keys; only the menu is locked." })
                .Add(new ChoiceEditor("Resume", ChoiceEditor.EnumOptions<ResumeBehavior>(r =>
                        r == ResumeBehavior.Prompt ? "Prompt to resume" : r == ResumeBehavior.Always ? "Always resume" : "Never resume"),
                        () => new object?[] { p.Resume }, v => Set(p, "Resume", v, "Resume"))
                { Compact = true })
                .Add(new BoolEditor("Browser Back", () => new[] { p.BrowserHistory },
                        v => Set(p, "BrowserHistory", v, "Browser Back"))
                { Text = "Browser Back and Forward move between slides", Icon = "Icon.BrowserBack",
                  Hint = "Web output keeps the slide in the address (#slide=...), so Back returns to the previous slide and a link can open a slide. LMS packages never change the browser history." }),

            new PropertySection("Quiz", "player.quiz")
                .Add(new NumberEditor("Passing score", () => new[] { q.PassingPercent },
                        v => Set(q, "PassingPercent", v, "Passing Score"))
                { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0 })
                .Add(new ChoiceEditor("Results slide", new[] { new ChoiceOption("(none)", null) }.Concat(doc.Project.AllSlides()
                        .Select(s => new ChoiceOption(s.Name, s.Id))).ToList(), () => new object?[] { q.ResultSlideId },
                        v => Set(q, "ResultSlideId", v, "Results Slide"))),

            new PropertySection("Menu and seekbar options", "player.seek")
                .Add(new ChoiceEditor("Menu side", ChoiceEditor.EnumOptions<SidebarPosition>(), () => new object?[] { p.SidebarPosition },
                        v => Set(p, "SidebarPosition", v, "Menu Side"))
                { Compact = true })
                .Add(Bool("Start closed", "Sidebar starts collapsed", () => p.SidebarStartsCollapsed, "SidebarStartsCollapsed"))
                .Add(Bool("Seeking", "Allow dragging the seekbar", () => p.AllowSeeking, "AllowSeeking"))
                .Add(Bool("Seek limit", "Only over what the learner has already viewed (free after the slide is played to the end)", () => p.SeekViewedOnly, "SeekViewedOnly"))
                .Add(Bool("Numbers", "Number entries automatically", () => p.MenuNumbers, "MenuNumbers"))
                .Add(Bool("Long titles", "Wrap long titles", () => p.MenuWrapTitles, "MenuWrapTitles"))
                .Add(Bool("Tooltips", "Show tooltip on hover", () => p.MenuTooltips, "MenuTooltips"))
                .Add(Bool("Scenes", "Auto-collapse menu as the learner moves on", () => p.MenuAutoCollapse, "MenuAutoCollapse"))
                .Add(Bool("Results", "Mark questions right / wrong in the menu after the quiz", () => p.MenuResultIcons, "MenuResultIcons")),

            new PropertySection("Touch, keyboard and phones", "player.input")
                .Add(Bool("Touch", "Swipe left / right to change slide", () => p.SwipeNavigation, "SwipeNavigation"))
                .Add(Bool("Zoom", "Pinch to zoom the slide (double tap resets)", () => p.PinchZoom, "PinchZoom"))
                .Add(Bool("Keyboard", "Keyboard shortcuts", () => p.EnableKeyboardNav, "EnableKeyboardNav"))
                .Add(new ChoiceEditor("Phones", ChoiceEditor.EnumOptions<PhoneOrientation>(o =>
                        o == PhoneOrientation.Landscape ? "Ask for landscape" : o == PhoneOrientation.Portrait ? "Ask for portrait" : "Any orientation"),
                        () => new object?[] { p.PhoneOrientation }, v => Set(p, "PhoneOrientation", v, "Phone Orientation"))
                { Compact = true, Hint = "On phones a turned device shows a \"turn your device\" message over the course" }),

            new PropertySection("Browser window", "player.window")
                .Add(Bool("New window", "Launch the course in a new window", () => p.LaunchInNewWindow, "LaunchInNewWindow"))
                .Add(new ChoiceEditor("Window size", ChoiceEditor.EnumOptions<LaunchWindowSize>(w =>
                        w == LaunchWindowSize.FullScreen ? "Full screen" : w == LaunchWindowSize.Custom ? "Custom size" : "Learner's current browser size"),
                        () => new object?[] { p.LaunchWindowSize }, v => Set(p, "LaunchWindowSize", v, "Launch Window Size"))
                { Compact = true, Hint = "The page the learner opens shows a Launch course button and opens the course window (not in Preview)" })
                .Add(new NumberEditor("Width", () => new[] { p.LaunchWidth },
                        v => Set(p, "LaunchWidth", v, "Launch Window Width"))
                { Unit = "px", Minimum = 320, Maximum = 7680, Decimals = 0, Hint = "Width and height apply to Custom size" })
                .Add(new NumberEditor("Height", () => new[] { p.LaunchHeight },
                        v => Set(p, "LaunchHeight", v, "Launch Window Height"))
                { Unit = "px", Minimum = 240, Maximum = 4320, Decimals = 0 }),

            Branding(doc),

            Page(new PropertySection("Glossary, resources and notes", "player.panels"), ProjectSettingsPages.PanelsPage(doc)),
            Page(new PropertySection("Captions", "player.captions"), ProjectSettingsPages.CaptionsPage(doc)),
            Page(new PropertySection("Text labels", "player.labels"), ProjectSettingsPages.TextLabelsPage(doc)),
            Page(new PropertySection("Background audio", "player.audio"), ProjectSettingsPages.BackgroundAudioPage(doc)),
        };

        // A section that becomes expanded is refreshed at once, which brings a lazy section up to
        // date after model changes it skipped while collapsed. Each foreach iteration has its own
        // section variable, so every handler refreshes its own section.
        foreach (PropertySection section in Sections)
            section.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(PropertySection.IsExpanded) && section.IsExpanded) RefreshSection(section); };
        // The first refresh ignores the lazy rule, so every editor holds a value from the start,
        // including editors in collapsed sections.
        foreach (PropertySection section in Sections) RefreshSection(section);

        // Any change to the document model leads to a Refresh, whatever property changed.
        doc.ModelChanged += (_, _) => Refresh();
    }

    public IReadOnlyList<PropertySection> Sections { get; }

    /// <summary>
    /// A section is skipped only when it is both collapsed and lazy. For example, a collapsed
    /// "player.audio" is skipped, while a collapsed "player.colors" is still refreshed because it
    /// is not in s_lazy.
    /// </summary>
    private void Refresh()
    {
        foreach (PropertySection section in Sections)
            if (section.IsExpanded || !s_lazy.Contains(section.Key)) RefreshSection(section);
    }

    private static void RefreshSection(PropertySection s)
    {
        // Each editor re-reads its value through the read closure it was built with.
        foreach (PropertyEditor e in s.Editors) e.Refresh();
    }

    // The theme's body and heading fonts, followed by common web-safe fonts.
    internal static List<ChoiceOption> PlayerFontOptions(Project project)
    {
        // A null value stands for the default theme body font and "+major" stands for the theme
        // heading font. The font names in the labels are read from the theme each time the list is
        // built.
        var options = new List<ChoiceOption>
        {
            new($"Theme body font ({project.Theme.BodyFont}) (default)", null),
            new($"Theme heading font ({project.Theme.HeadingFont})", "+major"),
        };
        // The web-safe fonts follow the two theme entries in their fixed order.
        options.AddRange(s_webSafeFonts.Select(f => new ChoiceOption(f, f)));
        return options;
    }

    // Describes the contrast between the player chrome's background and text colours.
    internal static string ChromeContrastInfo(Project project)
    {
        PlayerSettings p = project.Player;
        // When neither chrome colour is set, no measurement is made and a fixed message is
        // returned.
        if (p.ChromeBackground == null && p.ChromeText == null) return "Default colours (readable in light and dark)";
        // Unset sides take the light or dark default of the chrome.
        string background = project.Theme.ResolveColor(p.ChromeBackground) ?? (p.DarkChrome ? "#0F172A" : "#F8FAFC");
        // A colour that is unset, or that ResolveColor turns into null, falls back to the chrome
        // default for the current DarkChrome setting. For example, with DarkChrome on, a custom
        // text colour and no background, the background is taken as "#0F172A".
        string text = project.Theme.ResolveColor(p.ChromeText) ?? (p.DarkChrome ? "#E2E8F0" : "#0F172A");
        // Only the red, green and blue parts are used; the fourth output is discarded. If either
        // colour string fails to parse, no ratio is computed and a fixed message is returned.
        if (!ColorValue.TryParse(background, out byte br, out byte bg, out byte bb, out _)
            || !ColorValue.TryParse(text, out byte tr, out byte tg, out byte tb, out _))
            return "Contrast cannot be measured for these colours";
        // The background colour is passed first and the text colour second.
        double ratio = ColorMath.ContrastRatio((br, bg, bb), (tr, tg, tb));
        // The 4.5 threshold is checked on the unrounded ratio. A ratio of 4.49 is therefore judged
        // too low, yet it is shown as "4.5:1" by the one-decimal format below.
        string verdict = ratio >= 4.5 ? "fine for text" : "too low for text (aim for 4.5:1)";
        // Formats to one decimal place, for example "7.2:1, fine for text".
        return $"{ratio:0.0}:1, {verdict}";
    }

    /// <summary>
    /// Holds only what the two ProjectSettingsPages helpers add to it: first the logo editors, then
    /// the cover photo editors.
    /// </summary>
    private static PropertySection Branding(DocumentViewModel doc)
    {
        var section = new PropertySection("Logo and cover photo", "player.branding");
        ProjectSettingsPages.AddLogo(doc, section);
        ProjectSettingsPages.AddCoverPhoto(doc, section);
        return section;
    }

    // A project-settings page already built for the settings tab: move its editors into a player section.
    private static PropertySection Page(PropertySection section, PropertySection page)
    {
        // Walks a snapshot of page.Editors taken by ToList rather than the collection itself. The
        // editors keep their page order, and only they, not the page's own title or key, end up in
        // the player section.
        foreach (PropertyEditor e in page.Editors.ToList()) section.Add(e);
        // Returns the section passed in, with the page's editors appended after any it already
        // held.
        return section;
    }
}
