/*
 * Builds the thirteen pages of the Project Settings window as PropertySection objects, each a flat
 * list of heading, text, number, choice, boolean, color and action editors bound to the project
 * model through getter and setter lambdas. Getters read the model each time they run, so the
 * editors show the current values after an edit or an undo. Each change ends with
 * doc.Undo.SealMerge, whether it goes through Set, a transaction, a composite command or a
 * delegate command, so each change is one undo step of its own. Build puts the pages in order: it
 * reuses sections from PlayerSettingsViewModel and ProjectDialogs, moves some of them into folded
 * groups, and takes the Languages, Panels, Captions, Text Labels and Background audio pages from
 * their own builders. Player text labels change only through SetLabel, LoadLabelPreset and the
 * reset button, and SetLabel removes an entry whose text matches the built-in wording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Imaging;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The pages of the Project Settings window. The Quiz and LMS pages reuse the sections of
/// <see cref="ProjectDialogs"/>.
/// </summary>
public static partial class ProjectSettingsPages
{
    /// <summary>
    /// Key given to the folded "LMS identifier" group that Build adds to the LMS page.
    /// </summary>
    public const string LmsAdvancedKey = "lms.advanced";

    /// <summary>
    /// Open-file dialog filter written as "description|patterns" pairs: the first pair lists common
    /// audio extensions separated by semicolons, and the second pair allows any file.
    /// </summary>
    private const string AudioFilter = "Audio|*.mp3;*.m4a;*.aac;*.ogg;*.oga;*.opus;*.wav|All files|*.*";

    /// <summary>
    /// Names for the window's category list, in the same order as the pages Build returns. Two
    /// names are shorter than the page titles: "Publish" stands for "Publish defaults" and "Audio"
    /// for "Background audio".
    /// </summary>
    public static readonly string[] Categories =
    [
        "General", "Player", "Navigation", "Quiz", "LMS", "Accessibility",
        "Responsive", "Publish", "Languages", "Panels", "Captions", "Text Labels", "Audio",
    ];

    /// <summary>
    /// Name and code pairs offered by both the General and the Accessibility language pickers. Each
    /// option shows as "Name (code)", e.g. "English (UK) (en-GB)", and stores only the code.
    /// </summary>
    private static readonly (string Name, string Code)[] s_languages =
    [
        ("English", "en"), ("English (UK)", "en-GB"), ("Spanish", "es"), ("French", "fr"), ("German", "de"),
        ("Italian", "it"), ("Portuguese", "pt"), ("Dutch", "nl"), ("Swedish", "sv"), ("Polish", "pl"),
        ("Turkish", "tr"), ("Arabic", "ar"), ("Hebrew", "he"), ("Hindi", "hi"), ("Urdu", "ur"),
        ("Chinese (Simplified)", "zh-CN"), ("Japanese", "ja"), ("Korean", "ko"), ("Russian", "ru"), ("Ukrainian", "uk"),
    ];

    /// <summary>
    /// Creates a fresh set of pages for one document. The editors capture doc, project and the
    /// other locals in lambdas, so they read and write that document's model for as long as the
    /// pages live. The start-slide list is the one exception: it is built once here, when Build
    /// runs.
    /// </summary>
    public static IReadOnlyList<PropertySection> Build(DocumentViewModel doc)
    {
        var project = doc.Project;
        // Wraps the player settings so its sections can be split across the Player page below.
        // Only player sections whose key is named in the two filters further down appear on that
        // page.
        var player = new PlayerSettingsViewModel(doc);

        // Start-slide choices: the project start, then every slide.
        var startChoices = new List<ChoiceOption> { new("First slide (default)", null) }
            .Concat(project.AllSlides().Select(s => new ChoiceOption(s.Name, s.Id))).ToList();

        // The Title setter ignores blank input, so this editor never clears the title, and it
        // trims what it stores. Author and Keywords are trimmed, Description is kept as typed, and
        // all three store null when blank. Learning time is clamped and then rounded, so 12.6
        // becomes 13 and -5 becomes 0.
        var general = Page("General", "proj.general", "Icon.Settings")
            .Add(new TextEditor("Title", () => [project.Title],
                v => { if (!string.IsNullOrWhiteSpace(v)) Set(doc, project, nameof(Project.Title), v.Trim(), "Rename Project"); })
            { Hint = "Shown in the player title bar and the LMS" })
            .Add(new TextEditor("Author", () => [project.Author],
                v => Set(doc, project, nameof(Project.Author), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change Author")))
            .Add(new TextEditor("Description", () => [project.Description],
                v => Set(doc, project, nameof(Project.Description), string.IsNullOrWhiteSpace(v) ? null : v, "Change Description"))
            { MultiLine = true, Hint = "Shown in the LMS catalogue (SCORM metadata)" })
            .Add(new TextEditor("Keywords", () => [project.Keywords],
                v => Set(doc, project, nameof(Project.Keywords), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change Keywords"))
            { Hint = "Separated by commas; written to the SCORM manifest metadata" })
            .Add(new NumberEditor("Learning time", () => [project.EstimatedMinutes],
                v => Set(doc, project, nameof(Project.EstimatedMinutes), (int)Math.Round(Math.Clamp(v, 0, 100000)), "Change Learning Time"))
            { Unit = "min", Minimum = 0, Maximum = 100000, Step = 5, Decimals = 0,
              Hint = "Typical learning time for the LMS catalogue; 0 leaves it out" })
            .Add(new ChoiceEditor("Language", [.. s_languages.Select(l =>
                    new ChoiceOption($"{l.Name} ({l.Code})", l.Code))],
                () => [project.Language ?? "en"],
                v => Set(doc, project, nameof(Project.Language), v, "Change Language"))
            { Searchable = true, Hint = "Sets the page language for screen readers and the player UI text direction" })
            .Add(new HeadingEditor("Slide size", "Applies to fixed slides; responsive slides adapt to the learner's window."))
            .Add(new PairEditor("Size",
                "W", Px(doc, project, "Width", nameof(Project.SlideWidth), () => project.SlideWidth, 100, 8000),
                "H", Px(doc, project, "Height", nameof(Project.SlideHeight), () => project.SlideHeight, 100, 8000)))
            .Add(new ChoiceEditor("Preset",
                new List<ChoiceOption>
                {
                    new("16:9 (1280 x 720)", "1280x720"), new("16:10 (1280 x 800)", "1280x800"),
                    new("4:3 (1024 x 768)", "1024x768"), new("1:1 (1080 x 1080)", "1080x1080"),
                    new("9:16 (720 x 1280)", "720x1280"), new("Full HD (1920 x 1080)", "1920x1080"),
                },
                () => [$"{project.SlideWidth:0}x{project.SlideHeight:0}"],
                v =>
                {
                    // The preset value is always "WxH" from the fixed list above, so both parts
                    // parse; a custom size never reaches here because it matches no option.
                    var wh = ((string)v).Split('x');
                    // Width and height go into one transaction so a preset is a single undo step;
                    // SealMerge afterwards keeps the next edit from merging into it.
                    using var txn = doc.Undo.BeginTransaction("Slide Size");
                    // Each half of the split value is parsed as a double; for "1024x768" the width
                    // is set to 1024 and then the height to 768, both inside the open transaction.
                    doc.Execute(SetPropertyCommand.Create(project, nameof(Project.SlideWidth), double.Parse(wh[0])));
                    doc.Execute(SetPropertyCommand.Create(project, nameof(Project.SlideHeight), double.Parse(wh[1])));
                    // Commit closes both property changes as one undo step. The using declaration
                    // disposes the transaction when the lambda ends, which is after SealMerge.
                    txn.Commit();
                    doc.Undo.SealMerge();
                }) { Hint = "Common sizes; the box shows the current size even when it is custom" });

        // Player sections are split: the first four are shown open, then logo and cover photo,
        // then seek, input and window as folded groups.
        var playerPage = Fill(Page("Player", "proj.player", "Icon.PlayerSettings"),
            EditorsOf(player.Sections.Where(s => s.Key is "player.features" or "player.menu" or "player.colors" or "player.links")));
        // The logo and cover photo editors go straight onto the page, after the four open sections
        // and before the folded ones, so the order of these calls sets where they appear.
        AddLogo(doc, playerPage);
        AddCoverPhoto(doc, playerPage);
        // Each of the three remaining player sections becomes a folded group placed after the
        // cover photo editors.
        foreach (var s in player.Sections.Where(s => s.Key is "player.seek" or "player.input" or "player.window"))
            Folded(playerPage, s);

        // Each enum choice turns a value into a label with a switch whose discard arm takes the
        // rest; e.g. any NavigationRestriction other than Free or Restricted shows as Locked. In
        // the start slide list, the null option stands for the project default and each slide
        // option stores the slide's Id.
        var navigation = Page("Navigation", "proj.nav", "Icon.Navigation")
            .Add(new ChoiceEditor("Menu navigation",
                ChoiceEditor.EnumOptions<NavigationRestriction>(v => v switch
                {
                    NavigationRestriction.Free => "Free",
                    NavigationRestriction.Restricted => "Restricted",
                    _ => "Locked",
                }),
                () => [project.Player.Navigation],
                v => Set(doc, project.Player, nameof(PlayerSettings.Navigation), v, "Navigation"))
            { Segmented = true, Hint = "Free: any slide. Restricted: only slides already visited plus the next. Locked: the menu cannot be used." })
            .Add(new BoolEditor("Locked Prev / Next",
                () => [project.Player.LockedPrevNext],
                v => Set(doc, project.Player, nameof(PlayerSettings.LockedPrevNext), v, "Prev and Next While Locked"))
            { Text = "Prev and Next work while locked", Icon = "Icon.LockedPrevNext",
              Hint = "With Locked navigation, learners still move one slide at a time with Prev, Next, swipes and keys; only the menu is locked. Off: only triggers move on." })
            .Add(new ChoiceEditor("Resume",
                ChoiceEditor.EnumOptions<ResumeBehavior>(v => v switch
                {
                    ResumeBehavior.Prompt => "Ask",
                    ResumeBehavior.Always => "Always",
                    _ => "Never",
                }),
                () => [project.Player.Resume],
                v => Set(doc, project.Player, nameof(PlayerSettings.Resume), v, "Resume"))
            { Segmented = true, Hint = "What happens when a learner returns to a partly finished course" })
            .Add(new ChoiceEditor("Menu side",
                ChoiceEditor.EnumOptions<SidebarPosition>(null, d => d == SidebarPosition.Left ? "Icon.AlignLeft" : "Icon.AlignRight"),
                () => [project.Player.SidebarPosition],
                v => Set(doc, project.Player, nameof(PlayerSettings.SidebarPosition), v, "Menu Side"))
            { Segmented = true })
            .Add(new ChoiceEditor("Start slide", startChoices,
                () => [project.StartSlideId],
                v => Set(doc, project, nameof(Project.StartSlideId), v, "Start Slide"))
            { Searchable = true, Hint = "The first slide learners see" });

        var quizSections = ProjectDialogs.Quiz(doc);
        // Sections listed in PropertySection.FoldedByDefault go into folded groups below; every
        // other quiz section is shown open, so each section lands in exactly one of the two
        // places.
        var quizPage = Fill(Page("Quiz", "proj.quiz", "Icon.Quiz"),
            EditorsOf(quizSections.Where(s => !PropertySection.FoldedByDefault.Contains(s.Key))));
        // The folds are added after every open quiz section, in the order ProjectDialogs.Quiz
        // returns them.
        foreach (var s in quizSections.Where(s => PropertySection.FoldedByDefault.Contains(s.Key)))
            Folded(quizPage, s);

        // The LMS sections are fetched once and reused by the filters below, so every filter sees
        // the same editor instances. The ReferenceEquals and Except steps rely on this.
        var lmsSections = ProjectDialogs.Lms(doc);
        // "Activity id" editors are pulled out of whichever LMS section holds them and shown only
        // in the folded "LMS identifier" group; the Except below removes them from the main list
        // so they appear once.
        var lmsAdvanced = lmsSections.SelectMany(s => s.Editors).Where(e => e.Label == "Activity id").ToList();
        // Single throws if ProjectDialogs.Lms returns no section, or more than one, with key
        // "lmslrs".
        var lrsSection = lmsSections.Single(s => s.Key == "lmslrs");
        // Every LMS section except the LRS one is flattened into its heading and editors, and
        // Except then drops the Activity id editors. The section headings stay in the list.
        var lmsPage = Fill(Page("LMS", "proj.lms", "Icon.Lms"),
            EditorsOf(lmsSections.Where(s => !ReferenceEquals(s, lrsSection))).Except(lmsAdvanced));
        // The two folds follow the main LMS editors: first the identifier group under
        // LmsAdvancedKey, then the LRS section's editors under a new header with the key
        // proj.lms.lrs.
        Folded(lmsPage, Fill(new PropertySection("LMS identifier", LmsAdvancedKey), lmsAdvanced),
            "Only when your LMS asks for a fixed course id.");
        Folded(lmsPage, Fill(new PropertySection("Report to an LRS", "proj.lms.lrs"), lrsSection.Editors),
            "Send xAPI statements to your own LRS: from web output, or alongside a SCORM or AICC LMS.");

        // The Alt text row is information only, and AltTextSummary recomputes its text on each
        // read. The Language picker here edits the same Project.Language as the General page, with
        // the same options and the same undo text, so both pickers show one value.
        var accessibility = Page("Accessibility", "proj.a11y", "Icon.Accessibility")
            .Add(new HeadingEditor("Checks", "Alternative text and reading order are set per object (Properties panel, Accessibility)."))
            .Add(new ActionEditor("Alt text") { ReadInfo = () => AltTextSummary(project) })
            .Add(new BoolEditor("Keyboard",
                () => [project.Player.EnableKeyboardNav],
                v => Set(doc, project.Player, nameof(PlayerSettings.EnableKeyboardNav), v, "Keyboard shortcuts"))
            { Text = "Keyboard shortcuts in the player" })
            .Add(new BoolEditor("Contrast",
                () => [project.Player.DarkChrome],
                v => Set(doc, project.Player, nameof(PlayerSettings.DarkChrome), v, "Dark player chrome"))
            { Text = "Dark player chrome (high contrast)" })
            .Add(new ChoiceEditor("Language", [.. s_languages.Select(l =>
                    new ChoiceOption($"{l.Name} ({l.Code})", l.Code))],
                () => [project.Language ?? "en"],
                v => Set(doc, project, nameof(Project.Language), v, "Change Language"))
            { Searchable = true, Hint = "Screen readers pronounce the course in this language" });

        // Every editor on this page captures responsive, and each getter reads its current values.
        var responsive = project.Responsive;
        // The four widths are separate ResponsiveSettings properties, and each passes its own pair
        // of numbers and its own hint to Px.
        var responsivePage = Page("Responsive", "proj.responsive", "Icon.Responsive")
            .Add(new HeadingEditor("Breakpoints", "Window widths where the course switches between Desktop, Tablet and Mobile."))
            .Add(Px(doc, responsive, "Desktop from", nameof(ResponsiveSettings.DesktopMinWidth),
                () => responsive.DesktopMinWidth, 400, 4000, hint: "Windows at least this wide use Desktop values"))
            .Add(Px(doc, responsive, "Tablet from", nameof(ResponsiveSettings.TabletMinWidth),
                () => responsive.TabletMinWidth, 200, 2000, hint: "Windows from here up to Desktop use Tablet values; narrower is Mobile"))
            .Add(Px(doc, responsive, "Tablet preview", nameof(ResponsiveSettings.TabletPreviewWidth),
                () => responsive.TabletPreviewWidth, 200, 2000, hint: "Canvas width while editing Tablet"))
            .Add(Px(doc, responsive, "Mobile preview", nameof(ResponsiveSettings.MobilePreviewWidth),
                () => responsive.MobilePreviewWidth, 200, 1000, hint: "Canvas width while editing Mobile"));
        // The folded groups follow the four open width editors in call order: sideways phones,
        // then text, then adaptive boxes.
        Folded(responsivePage, new PropertySection("Phones turned sideways", "resp.landscape")
            .Add(new BoolEditor("Landscape",
                () => [responsive.ShortLandscapeAsMobile],
                v => Set(doc, responsive, nameof(ResponsiveSettings.ShortLandscapeAsMobile), v, "Short Landscape As Mobile"))
            { Text = "Treat short landscape screens as Mobile" })
            .Add(Px(doc, responsive, "Short means under", nameof(ResponsiveSettings.ShortLandscapeMaxHeight),
                () => responsive.ShortLandscapeMaxHeight, 200, 1200,
                hint: "Landscape viewports shorter than this count as a phone")));

        // This is the only Px call that passes step: 1; the other calls leave step unset.
        Folded(responsivePage, new PropertySection("Text", "resp.text")
            .Add(Px(doc, responsive, "Smallest text", nameof(ResponsiveSettings.MinFontSize),
                () => responsive.MinFontSize, 6, 40, step: 1,
                hint: "Fluid text never goes below this; smaller text is flagged in Issues"))
            .Add(Px(doc, responsive, "Fluid min width", nameof(ResponsiveSettings.FluidMinWidth),
                () => responsive.FluidMinWidth, 200, 2000, hint: "Window width where fluid text is at its smallest"))
            .Add(Px(doc, responsive, "Fluid max width", nameof(ResponsiveSettings.FluidMaxWidth),
                () => responsive.FluidMaxWidth, 400, 4000, hint: "Window width where fluid text is at its largest")));

        // This Folded call also passes a third argument with a sentence describing the group.
        Folded(responsivePage, new PropertySection("Adaptive boxes", "resp.boxes")
            .Add(Px(doc, responsive, "Desktop from", nameof(ResponsiveSettings.ContainerDesktopMinWidth),
                () => responsive.ContainerDesktopMinWidth, 200, 4000))
            .Add(Px(doc, responsive, "Tablet from", nameof(ResponsiveSettings.ContainerTabletMinWidth),
                () => responsive.ContainerTabletMinWidth, 100, 2000)),
            "Containers that respond to their own width instead of the window.");

        // The Summary text is rebuilt on each read, so its slide, variable and asset counts match
        // the project at that moment; TrackingSummary supplies the reporting part.
        var publish = Page("Publish defaults", "proj.publish", "Icon.Publish")
            .Add(new HeadingEditor("Output", "Choose the format and folder when you publish (File > Publish or F10). The player options on the Player page are included in every format."))
            .Add(new ActionEditor("Summary")
            {
                ReadInfo = () => $"{project.AllSlides().Count()} slides, {project.Variables.Count} variables, {project.Assets.Count} assets. Reporting: {ProjectDialogs.TrackingSummary(project)}",
            })
            .Add(new ActionEditor("Where")
            {
                ReadInfo = () => "Use the Publish button on the Project tab or press F10.",
            });

        // The position in this list is the page order, and it follows the names in Categories one
        // by one.
        return [general, playerPage, navigation, quizPage, lmsPage, accessibility, responsivePage, publish,
            LanguagesPage(doc), PanelsPage(doc), CaptionsPage(doc), TextLabelsPage(doc), BackgroundAudioPage(doc)];
    }

    /// <summary>
    /// Labels for the direction choice. Any value other than the two explicit ones reads "By
    /// language".
    /// </summary>
    private static string DirectionName(LanguageDirection d) => d switch
    {
        LanguageDirection.LeftToRight => "Left to right",
        LanguageDirection.RightToLeft => "Right to left",
        _ => "By language",
    };

    /// <summary>
    /// The Languages page: display direction and font per language, and how several
    /// languages are published.
    /// </summary>
    private static PropertySection LanguagesPage(DocumentViewModel doc)
    {
        // Wraps the project's localization data. Its SetLanguageInfo and SetPublishMode methods
        // return commands, and this page runs those commands through doc.Execute.
        var store = new TranslationStore(doc.Project);
        var page = Page("Languages", "proj.languages", "Icon.Translate")
            .Add(new HeadingEditor("Languages", "The project language is set on the General page. Add languages and translate texts in the Translation tab (bottom)."));
        // Builds the direction and font editors for one language; a null code means the source
        // language.
        void Language(string title, string? code, LanguageInfo info)
        {
            // Each call adds a heading and then two editors, so each language shows as one block
            // on the page.
            page.Add(new HeadingEditor(title));
            page.Add(new ChoiceEditor("Direction", ChoiceEditor.EnumOptions<LanguageDirection>(DirectionName),
                    () => [info.Direction],
                    v =>
                    {
                        // Each editor passes the other field's current value through so only the
                        // changed field differs.
                        doc.Execute(store.SetLanguageInfo(code, (LanguageDirection)v, info.FontFamily));
                        doc.Undo.SealMerge();
                    })
                { Hint = "By language picks right to left for Arabic, Hebrew, Persian, Urdu and similar" });
            page.Add(new TextEditor("Font", () => [info.FontFamily],
                    v =>
                    {
                        // A font change passes the current direction through unchanged; e.g.
                        // typing a new font for one language sets only its FontFamily and keeps
                        // its Direction.
                        doc.Execute(store.SetLanguageInfo(code, info.Direction, v));
                        doc.Undo.SealMerge();
                    })
                { Placeholder = "Theme fonts",
                  Hint = "A font with the glyphs of this language; replaces the theme fonts in that language's output" });
        }

        // The source language comes first, then each added language in project order.
        Language($"Source language ({store.SourceLanguage})", null, doc.Project.Localization.Source);
        // One block for each added language, titled with its code, after the source language
        // block.
        foreach (var lang in doc.Project.Localization.Languages)
            Language($"Language {lang.Code}", lang.Code, lang);

        page.Add(new HeadingEditor("Publishing several languages"));
        page.Add(new ChoiceEditor("Package",
                new List<ChoiceOption>
                {
                    new("One package per language", LanguagePublishMode.SeparatePackages),
                    new("One package with a language picker", LanguagePublishMode.Combined),
                },
                () => [doc.Project.Localization.PublishMode],
                v =>
                {
                    // v arrives as object and holds one of the two LanguagePublishMode values from
                    // the option list above.
                    doc.Execute(store.SetPublishMode((LanguagePublishMode)v));
                    doc.Undo.SealMerge();
                })
            { Hint = "Separate packages are named like the project plus the language code" });
        return page;
    }

    /// <summary>
    /// Picture filter with SVG allowed, used by both the logo dialog and the cover photo dialog; it
    /// is computed again on each access.
    /// </summary>
    private static string LogoFilter => PictureImporter.DialogFilter(includeSvg: true);
    /// <summary>
    /// Sidebar reads as "Sidebar tab", and every other placement reads as "Title bar button".
    /// </summary>
    internal static string PlacementName(PanelPlacement v) => v == PanelPlacement.Sidebar ? "Sidebar tab" : "Title bar button";

    /// <summary>
    /// Builds the placement choice for one panel id. The getter asks PlayerPanelLayout for the
    /// current placement, and the setter asks it which PlayerSettings property holds that panel's
    /// placement.
    /// </summary>
    internal static ChoiceEditor PanelPlaceEditor(DocumentViewModel doc, string id)
    {
        var p = doc.Project.Player;
        // id is one of the panel ids used below ("glossary", "resources", "notes").
        var name = PlayerPanelLayout.DisplayName(id);
        // The setter ignores any value that is not a PanelPlacement. It names the undo step after
        // the panel's display name followed by " Placement", and uses the lower-case display name
        // inside the hint.
        return new ChoiceEditor("Place", ChoiceEditor.EnumOptions<PanelPlacement>(PlacementName),
                () => [PlayerPanelLayout.PlacementOf(p, id)],
                v => { if (v is PanelPlacement placement) Set(doc, p, PlayerPanelLayout.PlacementProperty(id), placement, name + " Placement"); })
            { Hint = "Where learners open the " + name.ToLowerInvariant() + ": a button in the title bar, or a tab in the sidebar next to the course menu" };
    }

    /// <summary>
    /// Offers every order from PlayerPanelLayout.AllOrders. The getter normalizes the stored
    /// PanelOrder first, so the box can select one of those options. The setter only accepts a
    /// string.
    /// </summary>
    internal static ChoiceEditor PanelOrderEditor(DocumentViewModel doc)
    {
        var p = doc.Project.Player;
        return new ChoiceEditor("Order",
                PlayerPanelLayout.AllOrders.Select(o => new ChoiceOption(PlayerPanelLayout.DisplayOrder(o), o)).ToList(),
                () => [PlayerPanelLayout.Normalize(p.PanelOrder)],
                v => { if (v is string s) Set(doc, p, nameof(PlayerSettings.PanelOrder), s, "Panel Order"); })
            { Hint = "Order of the panel buttons in the title bar and of the tabs after Menu in the sidebar" };
    }

    internal static PropertySection PanelsPage(DocumentViewModel doc)
    {
        var p = doc.Project;
        // Toggle builds a checkbox for one PlayerSettings boolean by property name. Its text is
        // used both as the checkbox caption and as the name of the undo step.
        BoolEditor Toggle(string label, string text, Func<bool> get, string prop) =>
            new(label, () => [get()], v => Set(doc, p.Player, prop, v, text)) { Text = text };
        // Each panel block is a heading, a show toggle and a placement choice, followed by extra
        // rows. The Terms and Items rows count on each read and use the singular for exactly one
        // item.
        var page = Page("Panels", "proj.panels", "Icon.SidebarContent")
            .Add(new HeadingEditor("Placement and order", "Glossary, resources and notes open from a title-bar button or as tabs in the sidebar next to the menu. On phones the sidebar slides over the course."))
            .Add(PanelOrderEditor(doc))
            .Add(new ActionEditor("Sidebar")
            {
                ReadInfo = () => PlayerPanelLayout.SidebarSummary(p),
            })
            .Add(new HeadingEditor("Glossary", "Terms and definitions in the player's Glossary tab."))
            .Add(Toggle("Glossary", "Show the Glossary tab (when there are terms)", () => p.Player.ShowGlossary, nameof(PlayerSettings.ShowGlossary)))
            .Add(PanelPlaceEditor(doc, "glossary"))
            .Add(Toggle("Inline", "Underline glossary terms in slide text and show the definition in a pop-up", () => p.Player.InlineGlossaryTerms, nameof(PlayerSettings.InlineGlossaryTerms)))
            .Add(new ActionEditor("Terms")
            {
                ReadInfo = () => p.Glossary.Count == 1 ? "1 term" : $"{p.Glossary.Count} terms",
                Buttons = [new ActionButton("Edit glossary...", new RelayCommand(() =>
                {
                    // The glossary window opens only when the application has a main window to own
                    // it; otherwise the click does nothing.
                    if (MainWindow() is { } owner) CourseContentWindows.ShowGlossary(owner, doc);
                }))],
            })
            .Add(new HeadingEditor("Resources", "Links and downloadable files in the player's Resources tab."))
            .Add(Toggle("Resources", "Show the Resources tab (when there are resources)", () => p.Player.ShowResources, nameof(PlayerSettings.ShowResources)))
            .Add(PanelPlaceEditor(doc, "resources"))
            .Add(new TextEditor("Intro", () => [PlayerLabels.Get(p.Player.Labels, "resourcesIntro")],
                v => SetLabel(doc, "resourcesIntro", v))
            { MultiLine = true, Placeholder = "No intro text",
              Hint = "A short text above the resources list (translated like the other player texts)" })
            .Add(new ActionEditor("Items")
            {
                ReadInfo = () => p.Resources.Count == 1 ? "1 resource" : $"{p.Resources.Count} resources",
                Buttons = [new ActionButton("Edit resources...", new RelayCommand(() =>
                {
                    // Same guard as for the glossary: without a main window the resources editor
                    // does not open.
                    if (MainWindow() is { } owner) CourseContentWindows.ShowResources(owner, doc);
                }))],
            })
            .Add(new HeadingEditor("Notes", "Slide notes written in the editor can be shown to learners."))
            .Add(Toggle("Notes", "Show slide notes to learners in a Notes tab", () => p.Player.ShowNotes, nameof(PlayerSettings.ShowNotes)))
            .Add(PanelPlaceEditor(doc, "notes"))
            .Add(new HeadingEditor("Search and display", "Learner tools in the player header."))
            .Add(Toggle("Search", "Show a Search tab that finds slides by title, text and shown notes", () => p.Player.ShowSearch, nameof(PlayerSettings.ShowSearch)))
            .Add(Toggle("Display", "Show a Display tab with text size and a high contrast switch", () => p.Player.ShowDisplayOptions, nameof(PlayerSettings.ShowDisplayOptions)));
        return page;
    }

    /// <summary>
    /// The Background audio page: tracks that play in order across slides, with volume,
    /// looping, fading and ducking under slide media.
    /// </summary>
    internal static PropertySection BackgroundAudioPage(DocumentViewModel doc)
    {
        var p = doc.Project;
        // bg is the project's background audio settings. Every editor below captures it, and its
        // setters write to it through Set.
        var bg = p.BackgroundAudio;
        // Percent editors show a 0..1 fraction as 0..100; e.g. 0.35 shows 35 and typing 140 stores
        // 1.0.
        NumberEditor Percent(string label, Func<double> get, string prop, string hint) =>
            new(label, () => [Math.Round(get() * 100)],
                v => Set(doc, bg, prop, Math.Clamp(v, 0, 100) / 100, label))
            { Unit = "%", Minimum = 0, Maximum = 100, Step = 5, Decimals = 0, Hint = hint };

        // Stores a whole new track list as one undo step. Both remove buttons use it.
        void SetTracks(IReadOnlyList<string> tracks, string what) =>
            Set(doc, bg, nameof(BackgroundAudioSettings.Tracks), tracks, what);
        // The Tracks row numbers the tracks from 1, e.g. "1. " followed by the asset's original
        // name. It shows "(missing file)" for an id that FindAsset does not resolve.
        return Page("Background audio", "proj.audio", "Icon.BackgroundMusic")
            .Add(new HeadingEditor("Background audio", "Music or ambience that keeps playing while learners move from slide to slide. A slide can pause it (Slide Properties, Player features)."))
            .Add(new ActionEditor("Tracks")
            {
                ReadInfo = () => bg.Tracks.Count == 0
                    ? "No background audio. Add one or more audio files; they play in order across all slides."
                    : string.Join(Environment.NewLine,
                        bg.Tracks.Select((id, i) => $"{i + 1}. {p.FindAsset(id)?.OriginalName ?? "(missing file)"}")),
                Buttons =
                [
                    new("Add audio file...", new RelayCommand(() =>
                    {
                        // A cancelled dialog returns null, and the command then ends with nothing
                        // changed.
                        var path = doc.Dialogs.ShowOpenFile(AudioFilter, "Add background audio");
                        if (path is null) return;
                        Asset asset;
                        // Only file, permission and bad-data errors are reported; any other
                        // exception propagates.
                        try { asset = doc.Document.Assets.Import(path); }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                        { doc.Dialogs.ShowError("The audio file could not be added: " + ex.Message); return; }
                        // Adding the asset and appending it to Tracks are one undo step, so undo
                        // removes both together.
                        doc.Execute(new CompositeCommand("Add Background Audio",
                        [
                            ModelCommands.AddAsset(p, asset),
                            SetPropertyCommand.Create(bg, nameof(BackgroundAudioSettings.Tracks),
                                new List<string>(bg.Tracks) { asset.Id }),
                        ]));
                        doc.Undo.SealMerge();
                    })),
                    new("Remove last", new RelayCommand(() =>
                    {
                        // Removes only the last track; the asset itself stays in the project.
                        if (bg.Tracks.Count > 0) SetTracks(bg.Tracks.Take(bg.Tracks.Count - 1).ToArray(), "Remove Background Audio");
                    })),
                    new("Remove all", new RelayCommand(() =>
                    {
                        // Both remove buttons do nothing on an empty list, so they record no empty
                        // undo step. With three tracks, Remove last keeps the first two.
                        if (bg.Tracks.Count > 0) SetTracks(Array.Empty<string>(), "Remove Background Audio");
                    })),
                ],
            })
            .Add(Percent("Volume", () => bg.Volume, nameof(BackgroundAudioSettings.Volume),
                "Relative to the learner's device volume; keep it low under narration"))
            .Add(new BoolEditor("Loop", () => [bg.Loop], v => Set(doc, bg, nameof(BackgroundAudioSettings.Loop), v, "Loop Background Audio")) { Text = "Start again after the last track" })
            .Add(new NumberEditor("Fade", () => [bg.FadeSeconds],
                v => Set(doc, bg, nameof(BackgroundAudioSettings.FadeSeconds), Math.Clamp(v, 0, 10), "Background Audio Fade"))
            { Unit = "s", Minimum = 0, Maximum = 10, Step = 0.5, Decimals = 1, Hint = "Fade in when it starts or resumes, fade out when a slide pauses it" })
            .Add(new BoolEditor("Ducking", () => [bg.DuckUnderMedia],
                    v => Set(doc, bg, nameof(BackgroundAudioSettings.DuckUnderMedia), v, "Background Audio Ducking")) { Text = "Lower it while a slide plays audio or video" })
            .Add(Percent("Ducked volume", () => bg.DuckLevel, nameof(BackgroundAudioSettings.DuckLevel),
                "Share of the volume left while ducked"))
            .Add(new BoolEditor("Player button", () => [bg.ShowToggle], v => Set(doc, bg, nameof(BackgroundAudioSettings.ShowToggle), v, "Background Audio Button")) { Text = "Let learners turn background audio on and off" });
    }

    /// <summary>
    /// Adds a heading, a logo row with choose and remove buttons, and an alt text box to the given
    /// page. Build calls it while filling the Player page.
    /// </summary>
    internal static void AddLogo(DocumentViewModel doc, PropertySection page)
    {
        var p = doc.Project;
        page.Add(new HeadingEditor("Logo", "A small picture in the player's title bar, before the course title."));
        page.Add(new ActionEditor("Logo")
        {
            ReadInfo = () => p.Player.LogoAssetId is { } id ? p.FindAsset(id)?.OriginalName ?? "(missing file)"
                : "No logo. The title bar shows only the course title.",
            Buttons =
            [
                new("Choose picture...", new RelayCommand(() =>
                {
                    var path = doc.Dialogs.ShowOpenFile(LogoFilter, "Choose the player logo");
                    if (path is null) return;
                    Asset asset;
                    try { asset = doc.Document.Assets.Import(path); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                    { doc.Dialogs.ShowError("The picture could not be added: " + ex.Message); return; }
                    // Importing and setting the logo are one composite command so one undo clears
                    // both.
                    doc.Execute(new CompositeCommand("Player Logo",
                    [
                        ModelCommands.AddAsset(p, asset),
                        SetPropertyCommand.Create(p.Player, nameof(PlayerSettings.LogoAssetId), asset.Id),
                    ]));
                    doc.Undo.SealMerge();
                })),
                new("Remove", new RelayCommand(() =>
                {
                    // Remove only acts when a logo is set, so clicking it with no logo records no
                    // undo step. It clears only the id, and the asset stays in the project.
                    if (p.Player.LogoAssetId is not null)
                        Set(doc, p.Player, nameof(PlayerSettings.LogoAssetId), null, "Remove Player Logo");
                })),
            ],
        });
        // The alt text is trimmed, and blank input stores null.
        page.Add(new TextEditor("Logo alt text", () => [p.Player.LogoAltText],
                v => Set(doc, p.Player, nameof(PlayerSettings.LogoAltText), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Logo Alt Text"))
            { Hint = "Read by screen readers. Leave empty when the logo is only decoration." });
    }

    /// <summary>
    /// Project-wide cover photo: used on the start screen (with the title and description,
    /// and a Start button) and optionally at the top of the sidebar.
    /// </summary>
    internal static void AddCoverPhoto(DocumentViewModel doc, PropertySection page)
    {
        var p = doc.Project;
        page.Add(new HeadingEditor("Cover photo", "A picture learners see before the course begins (with the title, description and a Start button) or at the top of the sidebar."));
        page.Add(new ActionEditor("Cover photo")
        {
            ReadInfo = () => p.Player.CoverAssetId is { } id ? p.FindAsset(id)?.OriginalName ?? "(missing file)"
                : "No cover photo. The course starts on its first slide.",
            Buttons =
            [
                new("Choose picture...", new RelayCommand(() =>
                {
                    // Uses the same picture filter as the logo. A cancelled dialog or a failed
                    // import leaves the project unchanged.
                    var path = doc.Dialogs.ShowOpenFile(LogoFilter, "Choose the cover photo");
                    if (path is null) return;
                    Asset asset;
                    try { asset = doc.Document.Assets.Import(path); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                    { doc.Dialogs.ShowError("The picture could not be added: " + ex.Message); return; }
                    // Same pattern as the logo: the asset and the cover id are added in one undo
                    // step.
                    doc.Execute(new CompositeCommand("Player Cover Photo",
                    [
                        ModelCommands.AddAsset(p, asset),
                        SetPropertyCommand.Create(p.Player, nameof(PlayerSettings.CoverAssetId), asset.Id),
                    ]));
                    doc.Undo.SealMerge();
                })),
                new("Remove", new RelayCommand(() =>
                {
                    // Clears only CoverAssetId, and only when it is set; the imported asset stays
                    // in the project.
                    if (p.Player.CoverAssetId is not null)
                        Set(doc, p.Player, nameof(PlayerSettings.CoverAssetId), null, "Remove Cover Photo");
                })),
            ],
        });
        // Three fixed placements shown as a segmented row; the selected value is stored in
        // CoverPlacement as the enum value.
        page.Add(new ChoiceEditor("Show on",
                new List<ChoiceOption>
                {
                    new("Start screen", PlayerCoverPlacement.StartScreen),
                    new("Sidebar", PlayerCoverPlacement.Sidebar),
                    new("Both", PlayerCoverPlacement.Both),
                },
                () => [p.Player.CoverPlacement],
                v => Set(doc, p.Player, nameof(PlayerSettings.CoverPlacement), v, "Cover Photo Placement"))
        { Segmented = true, Hint = "The start screen also shows the course title and description (Project > Info)" });
        page.Add(new TextEditor("Cover alt text", () => [p.Player.CoverAltText],
                v => Set(doc, p.Player, nameof(PlayerSettings.CoverAltText), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Cover Photo Alt Text"))
            { Hint = "Read by screen readers. Leave empty when the photo is only decoration." });
    }

    /// <summary>Fonts offered for the caption text; plus "Player font" (the player's theme font).</summary>
    private static readonly string[] s_captionFonts = ["Segoe UI", "Arial", "Verdana", "Tahoma", "Georgia", "Times New Roman", "Courier New"];

    /// <summary>
    /// Besides the style editors, the Reset row calls ResetCaptionStyle, which sets all five
    /// caption properties back in one step.
    /// </summary>
    internal static PropertySection CaptionsPage(DocumentViewModel doc)
    {
        var p = doc.Project;
        var player = p.Player;
        var theme = p.Theme;
        // The font list starts with a null option for the player's theme font. Each name from
        // s_captionFonts follows and is stored as the font name itself.
        var fonts = new List<ChoiceOption> { new("Player font (default)", null) };
        fonts.AddRange(s_captionFonts.Select(f => new ChoiceOption(f, f)));
        // Caption size is shown as a percentage of CaptionScale: a scale of 1.25 shows 125, and
        // typing 400 stores 3.0 because the input is clamped to 50..300 before it is divided by
        // 100.
        var page = Page("Captions", "proj.captions", "Icon.Captions")
            .Add(new HeadingEditor("Caption style", "How closed captions look in the player. Learners can still make them bigger or change the background in the player's Display tab."))
            .Add(new ChoiceEditor("Position",
                    new List<ChoiceOption> { new("Bottom", CaptionPosition.Bottom), new("Top", CaptionPosition.Top) },
                    () => [player.CaptionPosition],
                    v => Set(doc, player, nameof(PlayerSettings.CaptionPosition), v, "Caption Position"))
                { Segmented = true, Hint = "Over the bottom or the top of the slide or video" })
            .Add(new NumberEditor("Size", () => [Math.Round(player.CaptionScale * 100)],
                    v => Set(doc, player, nameof(PlayerSettings.CaptionScale), Math.Clamp(v, 50, 300) / 100, "Caption Size"))
                { Unit = "%", Minimum = 50, Maximum = 300, Step = 10, Decimals = 0, Hint = "100 % is the default size" })
            .Add(new ColorEditor("Text color", theme, () => [player.CaptionTextColor],
                    v => Set(doc, player, nameof(PlayerSettings.CaptionTextColor), v, "Caption Text Color"))
                { AllowNone = true })
            .Add(new ColorEditor("Background", theme, () => [player.CaptionBackground],
                    v => Set(doc, player, nameof(PlayerSettings.CaptionBackground), v, "Caption Background"))
                { AllowNone = true, AllowAlpha = true })
            .Add(new ChoiceEditor("Font", fonts, () => [player.CaptionFont],
                    v => Set(doc, player, nameof(PlayerSettings.CaptionFont), v, "Caption Font"))
                { Searchable = true })
            .Add(new ActionEditor("Reset")
            {
                ReadInfo = () => "Back to the default look: white text on translucent black, at the bottom.",
                Buttons = [new ActionButton("Reset caption style", new RelayCommand(() => ResetCaptionStyle(doc)))],
            });
        return page;
    }

    /// <summary>Resets every caption look property to its default, as one undo step.</summary>
    internal static void ResetCaptionStyle(DocumentViewModel doc)
    {
        // All five properties belong to the project's player settings, so a single composite
        // command covers them.
        var player = doc.Project.Player;
        // The five values here match the Reset text: bottom, scale 1, and null colors and font for
        // the player defaults.
        doc.Execute(new CompositeCommand("Reset Caption Style",
        [
            SetPropertyCommand.Create(player, nameof(PlayerSettings.CaptionPosition), CaptionPosition.Bottom),
            SetPropertyCommand.Create(player, nameof(PlayerSettings.CaptionScale), 1.0),
            SetPropertyCommand.Create(player, nameof(PlayerSettings.CaptionTextColor), null),
            SetPropertyCommand.Create(player, nameof(PlayerSettings.CaptionBackground), null),
            SetPropertyCommand.Create(player, nameof(PlayerSettings.CaptionFont), null),
        ]));
        doc.Undo.SealMerge();
    }

    /// <summary>Sets (or clears, when empty or equal to the built-in text) one player label.</summary>
    internal static void SetLabel(DocumentViewModel doc, string key, string? text)
    {
        // labels is the project's own dictionary, and the command below changes it in place.
        var labels = doc.Project.Player.Labels;
        // Blank text or text equal to the built-in default is stored as no entry at all, so the
        // label follows the default; Defaults[key] throws for an unknown key.
        var value = string.IsNullOrWhiteSpace(text) || text == PlayerLabels.Defaults[key] ? null : text;
        // old is null when the key has no entry. For example, if a key's default is "Next" and the
        // user types "Next", value becomes null; when there was no entry, value equals old and the
        // method returns without recording anything.
        labels.TryGetValue(key, out var old);
        // No command is pushed when nothing changes, which keeps the undo stack free of empty
        // steps.
        if (value == old) return;
        // Do and undo follow the same rule: they remove the key for null and assign it otherwise.
        // So undo puts this key back exactly as it was, whether it had an entry or not.
        doc.Execute(new DelegateCommand("Player Text " + key,
            () => { if (value is null) labels.Remove(key); else labels[key] = value; },
            () => { if (old is null) labels.Remove(key); else labels[key] = old; }));
        doc.Undo.SealMerge();
    }

    /// <summary>The groups and their keys for the label editor.</summary>
    private static readonly (string Name, string Key, string? Description)[] s_labelAreas =
    [
        ("Player buttons and menus", "labels.player", "Navigation buttons, the menu, the seek bar, captions and the display options."),
        ("Panels: glossary, resources, notes, search", "labels.panels", "The side panels and their empty-state messages."),
        ("Quiz, results and certificate", "labels.quiz", "Answer prompts, timers, drag-and-drop announcements, the results page, review and the certificate."),
        ("360° images, 3D and media", "labels.media", "Look and zoom buttons, panorama hints and media controls."),
        ("Messages", "labels.messages", "Resume prompt, errors, rotate-your-device, launch-window and end-of-course messages, the LRS sign-in form and a cancelled jump."),
        ("Other", "labels.other", null),
    ];

    /// <summary>Groups by key prefix, in the order of <see cref="s_labelAreas"/>.</summary>
    public static int LabelArea(string key) =>
        StartsWithAny(key, ["glossary", "resource", "notes", "search", "panels"]) ? 1
        : StartsWithAny(key, ["results", "review", "certificate", "printResults", "select", "typeAnswer", "submit", "tryAgain",
            "time", "secondsLeft", "noAttemptsLeft", "drag", "draggable", "placeObjects", "targetTaken", "hotspotArea", "hint"]) ? 2
        : StartsWithAny(key, ["look", "zoom", "viewControls", "rotateAutomatically", "panorama", "playItem", "video360",
            "motionControl", "resetView"]) ? 3
        : StartsWithAny(key, ["resume", "startOver", "loadError", "lightbox", "courseEnded", "noSlides", "pageUnavailable",
            "rotateTo", "launch", "signIn", "yourName", "yourEmail", "startCourse", "invalidEmail", "jumpCancelled"]) ? 4
        : StartsWithAny(key, ["menu", "skipToContent", "playbackSpeed", "previous", "next", "play", "pause", "seek", "close", "slideOf",
            "progress", "language", "display", "textSize", "highContrast", "textSpacing", "stopAnimations",
            "colorScheme", "scheme", "backgroundAudio", "captions", "closedCaptions", "captionSettings", "audioDescription",
            "transcript", "courseVolume", "courseMute", "replaySlide", "titleLinks", "opensNewTab", "sidebar"]) ? 0
        : 5;

    /// <summary>
    /// Ordinal, case-sensitive prefix match.
    /// </summary>
    internal static bool StartsWithAny(string k, string[] prefixes) => prefixes.Any(p => k.StartsWith(p, StringComparison.Ordinal));

    /// <summary>
    /// Counts ImageObject instances among every slide's AllObjects and the ones whose alt text is
    /// blank. For example, five pictures with two blank alt texts read "2 of 5 pictures have no alt
    /// text."
    /// </summary>
    private static string AltTextSummary(Project project)
    {
        var pictures = project.AllSlides().SelectMany(s => s.AllObjects()).Where(o => o is ImageObject).ToList();
        var missing = pictures.Count(o => string.IsNullOrWhiteSpace(o.Accessibility.AltText));
        // Checked before the summary so a project without pictures never reads "All 0 pictures".
        if (pictures.Count == 0) return "No pictures yet.";
        return missing == 0
            ? $"All {pictures.Count} pictures have alt text."
            : $"{missing} of {pictures.Count} pictures have no alt text.";
    }

    /// <summary>
    /// Builds a page with the preset picker and a reset row, then one fold per label area holding a
    /// text box for each built-in label. Each box writes through SetLabel.
    /// </summary>
    internal static PropertySection TextLabelsPage(DocumentViewModel doc)
    {
        var labels = doc.Project.Player.Labels;
        var page = Page("Text Labels", "proj.textlabels", "Icon.Text")
            .Add(new HeadingEditor("Player text labels", "The words the player uses for its own buttons, panels and messages. Clear a box to go back to the built-in wording. Other languages are translated in the Translation tab."));
        const string label = "Language";
        // null stands for the built-in English, string.Empty for "Custom wording", which Match
        // returns when the labels fit no preset.
        var language = new List<ChoiceOption> { new("English (built-in)", null) };
        // The presets come after built-in English and before Custom wording, in the order of
        // PlayerLabelPresets.All.
        language.AddRange(PlayerLabelPresets.All.Select(x => new ChoiceOption(x.Name, x.Code)));
        language.Add(new ChoiceOption("Custom wording", string.Empty));
        // Choosing an option calls LoadLabelPreset. For the empty code of Custom wording that call
        // returns at once, so choosing it changes nothing.
        page.Add(new ChoiceEditor(label, language, () => [PlayerLabelPresets.Match(labels)],
            v => LoadLabelPreset(doc, v as string))
            { Hint = "Loads the built-in player texts of a language (one undo step); edit any of them afterwards" });
        page.Add(new ActionEditor("Reset")
        {
            ReadInfo = () => labels.Count == 0 ? "All labels use the built-in wording." : $"{labels.Count} label(s) changed.",
            Buttons = [new ActionButton("Reset all labels", new RelayCommand(() =>
            {
                // An empty dictionary already means the built-in wording, so the button records
                // nothing then.
                if (labels.Count == 0) return;
                // Copy taken before Clear so undo can restore every override.
                var old = new Dictionary<string, string>(labels);
                // labels.Clear is passed as the do action, and undo writes each copied pair back.
                doc.Execute(new DelegateCommand("Reset Player Text Labels",
                    labels.Clear, () => { foreach (var kv in old) labels[kv.Key] = kv.Value; }));
                doc.Undo.SealMerge();
            }))],
        });

        // Groups come out in area order 0..5, so the folds follow s_labelAreas.
        foreach (var group in PlayerLabels.Defaults.GroupBy(kv => LabelArea(kv.Key)).OrderBy(g => g.Key))
        {
            // group.Key is LabelArea's result, 0 to 5, so it indexes one of the six areas.
            // LabelArea checks the prefix lists in order: a key starting with "playItem" lands in
            // area 3 before area 0's "play" prefix is tried, and a key that matches no prefix
            // lands in Other.
            var (name, groupKey, description) = s_labelAreas[group.Key];
            // A fold is only created for an area that has at least one default label, because the
            // groups come from PlayerLabels.Defaults.
            var area = new FoldEditor(name, groupKey, description);
            page.Add(area);
            foreach (var (key, english) in group)
            {
                // A default with empty English text is labelled by its key instead; labels over 40
                // characters are cut to 40 plus "...".
                var shown = english.Length == 0 ? key : english;
                // A 52-character default shows its first 40 characters plus "...", and the key is
                // given as the hint. The getter shows the project's override when there is one and
                // the English default otherwise.
                var editor = new TextEditor(shown.Length > 40 ? shown[..40] + "..." : shown,
                    () => [labels.TryGetValue(key, out var current) ? current : english],
                    v => SetLabel(doc, key, v)) { Hint = key };
                // The editor is owned by the fold and also added to the page, the same way Folded
                // does it.
                area.Own(editor);
                page.Add(editor);
            }
        }

        return page;
    }

    /// <summary>
    /// Replaces the project's labels with one language's built-in player wording (one undo
    /// step); null restores English. Does nothing for "Custom wording" (empty code) or when
    /// the labels already match.
    /// </summary>
    internal static void LoadLabelPreset(DocumentViewModel doc, string? code)
    {
        // Choosing "Custom wording" does nothing; it only shows that the labels fit no preset.
        if (code == string.Empty) return; // "Custom wording" placeholder
        // A non-null code is looked up with For. A null code leaves preset null, which stands for
        // built-in English.
        var preset = code is null ? null : PlayerLabelPresets.For(code);
        // An unknown code is ignored rather than treated as English.
        if (code is not null && preset is null) return;
        var labels = doc.Project.Player.Labels;
        // next is the whole dictionary that the labels should hold once the preset is loaded.
        var next = PlayerLabelPresets.Overrides(preset);
        // Same count and every value equal means the labels already match, so no undo step is
        // added.
        if (labels.Count == next.Count && next.All(kv => labels.TryGetValue(kv.Key, out var current) && current == kv.Value))
            return;
        // The copy is taken before the change, so undo can restore the overrides that were there
        // before.
        var old = new Dictionary<string, string>(labels);
        // Apply replaces the whole dictionary, so keys outside the preset are dropped too.
        void Apply(Dictionary<string, string> from) { labels.Clear(); foreach (var kv in from) labels[kv.Key] = kv.Value; }
        // The undo step is named after the preset, or ends in "English" when preset is null.
        doc.Execute(new DelegateCommand(preset is null ? "Player Text Labels: English" : "Player Text Labels: " + preset.Name,
            () => Apply(next), () => Apply(old)));
        doc.Undo.SealMerge();
    }

    /// <summary>
    /// Null when there is no current application or it has no main window; the panel buttons skip
    /// opening their windows in that case.
    /// </summary>
    internal static Window? MainWindow() => Application.Current?.MainWindow;

    /// <summary>A section of ready-made controls, completed by <see cref="Fill"/> or <see cref="Folded"/>.</summary>
    private static PropertySection Page(string title, string key, string icon) =>
        new(title, key) { Icon = icon };

    /// <summary>Sets one property as its own undo step.</summary>
    private static void Set(DocumentViewModel doc, object target, string prop, object? v, string d)
    {
        // SealMerge after each Execute keeps every setting change a separate undo step instead of
        // merging into the previous one.
        doc.Execute(SetPropertyCommand.Create(target, prop, v, d));
        doc.Undo.SealMerge();
    }

    /// <summary>The controls of each section, after a heading with the section's title.</summary>
    private static IEnumerable<PropertyEditor> EditorsOf(IEnumerable<PropertySection> sections, string headingPrefix = "")
    {
        // The iterator is lazy: the sections are walked only when Fill enumerates it, and each
        // heading is a new HeadingEditor built from the section's Header.
        foreach (var s in sections)
        {
            yield return new HeadingEditor(s.Header);
            foreach (var c in s.Editors) yield return c;
        }
    }

    private static PropertySection Fill(PropertySection page, IEnumerable<PropertyEditor> editors)
    {
        // Adds the editors in enumeration order and returns the same page, so calls can be chained
        // or nested.
        foreach (var e in editors) page.Add(e);
        return page;
    }
}
