using NortaRo.Core.Animation;
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Core.Validation;

namespace NortaRo.Core.Accessibility;

/// <summary>
/// WCAG-style checks: alt text, contrast, link text, heading order, focus order, target size, flashing.
/// Issues carry an <see cref="A11yFix"/> where a safe repair exists.
/// </summary>
public static class AccessibilityChecker
{
    public const double MinFontSize = 12;      // px at 100%
    public const double MinTargetSize = 24;    // px, WCAG 2.5.8
    public const string PlayerLocation = "Player";
    public const double MaxFlashesPerSecond = 3;

    public static IReadOnlyList<A11yIssue> Check(Project project)
    {
        var issues = new List<A11yIssue>();
        foreach (var scene in project.Scenes)
        foreach (var slide in scene.Slides)
        {
            var ctx = new Ctx(project, scene, slide);
            foreach (var layer in slide.AllLayers())
            {
                var objs = layer.AllObjects().ToList();
                foreach (var o in objs)
                {
                    CheckObject(ctx, o, issues);
                    CheckLinkText(ctx, o, issues);
                    CheckFlashing(ctx, o, issues);
                    CheckStateAlt(ctx, o, issues);
                }
                CheckFocusOrder(ctx, layer, objs, issues);
                CheckHeadingOrder(ctx, layer, objs, issues);
            }
        }
        CheckSlideTitles(project, issues);
        CheckPlayer(project, issues);
        return issues;
    }

    /// <summary>Contrast of the player's own chrome and accent, against the colours learners actually see.</summary>
    static void CheckPlayer(Project p, List<A11yIssue> issues)
    {
        var s = p.Player;
        var background = PlayerColors.Background(p);

        // Text contrast is only checked once the author overrides a chrome colour; the default
        // pair is not checked.
        if ((s.ChromeBackground is not null || s.ChromeText is not null)
            && PlayerColors.Contrast(p, PlayerColors.Text(p), background) is { } text
            && text < 4.5)
        {
            issues.Add(new A11yIssue(A11yRule.LowContrast, IssueSeverity.Error,
                $"Player text contrast is {text:0.0}:1 on the player background; WCAG needs 4.5:1. Change the player colours (Player settings > Colors).",
                "", null, PlayerLocation,
                new A11yFix("Use the default player colours", () => new CompositeCommand("Default Player Colors",
                    [SetPropertyCommand.Create(s, nameof(PlayerSettings.ChromeBackground), null, null),
                    SetPropertyCommand.Create(s, nameof(PlayerSettings.ChromeText), null, null)]))));
        }

        if (s.PhoneOrientation != PhoneOrientation.Any)
        {
            issues.Add(new A11yIssue(A11yRule.PointerAlternative, IssueSeverity.Info,
                $"Phones are asked to turn to {s.PhoneOrientation.ToString().ToLowerInvariant()}. WCAG 1.3.4 allows a fixed orientation only when it is essential; learners with a mounted device cannot turn it.",
                "", null, PlayerLocation,
                new A11yFix("Allow any orientation", () => SetPropertyCommand.Create(s, nameof(PlayerSettings.PhoneOrientation), PhoneOrientation.Any, "Phone Orientation"))));
        }

        // A timed quiz that cannot be extended breaks 2.2.1; the author may have meant "essential", so this is Info.
        if (p.Quiz.TimerEnabled && !TimeExtension.Adjustable(p.Quiz))
        {
            issues.Add(new A11yIssue(A11yRule.MediaControl, IssueSeverity.Info,
                "The quiz has a time limit and learners cannot extend it. WCAG 2.2.1 allows this only when the timing is essential; otherwise let learners extend the time (Quiz settings > Extra time) or turn it off.",
                "", null, PlayerLocation, ExtendTimeFix(p)));
        }

        if (PlayerColors.Contrast(p, PlayerColors.Accent(p), background) is { } accent && accent < 3)
        {
            // Resetting the accent is offered only when the author has set one and the theme
            // accent (#2563EB when unresolved) would itself reach 3:1.
            bool themeAccentHelps = s.AccentColor is not null
                && PlayerColors.Contrast(p, p.Theme.ResolveColor("@accent1") ?? "#2563EB", background) >= 3;
            issues.Add(new A11yIssue(A11yRule.LowContrast, IssueSeverity.Warning,
                $"Player accent colour is {accent:0.0}:1 against the player background; focus outlines and selected items need 3:1. Pick a darker or stronger accent.",
                "", null, PlayerLocation,
                themeAccentHelps
                    ? new A11yFix("Use the theme accent colour", () => SetPropertyCommand.Create(s, nameof(PlayerSettings.AccentColor), null, "Player Accent"))
                    : null));
        }
    }

    static A11yFix ExtendTimeFix(Project p)
        => new A11yFix("Let learners extend the time",
            () => SetPropertyCommand.Create(p.Quiz, nameof(QuizSettings.ExtendTimeAllowed), true, "Extend Time"));

    static bool HasAlt(SlideObject o) => !string.IsNullOrWhiteSpace(o.Accessibility.AltText);

    static bool HasMediaAlternative(MediaObject media, Slide slide) =>
        media.CaptionTracks.Any(t => t.Cues.Count > 0)
        || !string.IsNullOrWhiteSpace(media.Transcript)
        || !string.IsNullOrWhiteSpace(slide.Transcript);

    static void CheckObject(Ctx c, SlideObject o, List<A11yIssue> issues)
    {
        var hidden = o.Accessibility.HiddenFromScreenReaders;
        void Add(A11yRule rule, IssueSeverity sev, string msg, A11yFix fix = null)
            => issues.Add(new A11yIssue(rule, sev, msg, c.Slide.Id, o.Id, c.Where(o), fix));

        if (o is ImageObject img && !hidden && !HasAlt(o))
            Add(A11yRule.MissingAltText, IssueSeverity.Error,
                "Picture has no alt text. Describe it, or hide decorative pictures from screen readers.",
                new A11yFix("Use the file name as alt text", () => SetAlt(o, DefaultAlt(c.Project, img))));

        if (o is MediaObject media && !hidden && !HasAlt(o) && !HasMediaAlternative(media, c.Slide))
            Add(A11yRule.MediaAlternative, IssueSeverity.Warning,
                "Video or audio has no captions, transcript or alt text. Add captions or a transcript (best), or alt text that summarizes the content.",
                new A11yFix("Use the object name as alt text", () => SetAlt(o, o.Name)));

        if (o is ButtonObject && !hidden)
        {
            var label = o.Text?.PlainText;
            if (string.IsNullOrWhiteSpace(label) && !HasAlt(o))
                Add(A11yRule.EmptyControl, IssueSeverity.Error,
                    "Button has no label. Add text or alt text so screen reader users know what it does.",
                    new A11yFix("Use the button name as its alt text", () => SetAlt(o, o.Name)));
        }

        if (o is MarkerObject mk && !hidden && string.IsNullOrWhiteSpace(mk.Title) && !HasAlt(o))
            Add(A11yRule.EmptyControl, IssueSeverity.Warning,
                "Marker has no title or alt text.",
                new A11yFix("Use the marker name as alt text", () => SetAlt(o, o.Name)));
        // A hotspot needs alt text only when some trigger on the slide fires from it.
        if (o is HotspotObject && !hidden && !HasAlt(o)
            && c.Slide.AllTriggers().Any(t => t.Event.GetSourceObjectId() == o.Id))
            Add(A11yRule.EmptyControl, IssueSeverity.Warning,
                "Clickable hotspot has no alt text.",
                new A11yFix("Use the hotspot name as alt text", () => SetAlt(o, o.Name)));

        // form controls must say what they are for
        if (!hidden && !HasAlt(o) && o is (TextEntryObject or DropdownObject or SliderObject or DialObject or CheckboxObject or RadioButtonObject))
        {
            // Sliders and dials have no visible label of their own, so only alt text can label
            // them.
            var labelled = o switch
            {
                TextEntryObject te => !string.IsNullOrWhiteSpace(te.Placeholder),
                DropdownObject dd => !string.IsNullOrWhiteSpace(dd.Placeholder),
                CheckboxObject => !string.IsNullOrWhiteSpace(o.Text?.PlainText),
                RadioButtonObject => !string.IsNullOrWhiteSpace(o.Text?.PlainText),
                _ => false,
            };
            if (!labelled)
                Add(A11yRule.EmptyControl, IssueSeverity.Warning,
                    $"Form field has no label; screen readers only read its object name \"{o.Name}\". Add alt text that says what to enter or choose.");
        }

        // A question with its own time limit is timed even when the quiz-wide limit is off.
        if (o is QuizQuestionObject q && q.TimeLimitSeconds > 0 && !TimeExtension.Adjustable(c.Project.Quiz))
            Add(A11yRule.MediaControl, IssueSeverity.Info,
                $"Question has a {q.TimeLimitSeconds:0} s time limit and learners cannot extend it. WCAG 2.2.1 allows this only when the timing is essential; otherwise let learners extend the time (Quiz settings > Extra time).",
                ExtendTimeFix(c.Project));

        // WCAG 2.2.2: auto-starting media must be pausable. Controls, muting, or a pause or stop
        // trigger on the same slide each provide a way.
        if (o is MediaObject { AutoPlay: true, ShowControls: false, Muted: false } am
            && !c.Slide.AllTriggers().Any(t =>
                (t.Action is PauseMediaAction pa && pa.ObjectId == o.Id)
                || (t.Action is StopMediaAction sa && sa.ObjectId == o.Id)))
            Add(A11yRule.MediaControl, IssueSeverity.Warning,
                "Media starts by itself and learners have no way to pause or stop it. Show the media controls or add a pause button.",
                new A11yFix("Show the media controls",
                    () => SetPropertyCommand.Create(am, nameof(MediaObject.ShowControls), true, "Show Media Controls")));

        if (o is TableObject table)
        {
            if (!table.HeaderRow && table.Grid.Rows > 1)
                Add(A11yRule.TableHeader, IssueSeverity.Warning,
                    "Table has no header row; screen readers cannot announce column titles.",
                    new A11yFix("Turn on the header row", () => SetPropertyCommand.Create(table, nameof(TableObject.HeaderRow), true, "Header Row")));
            CheckTable(c, table, issues);
        }

        if (o.Text is { } txt && o.SupportsText && !hidden)
        {
            CheckText(c, o, txt, issues);
        }

        // The target-size check applies to responsive slides only. Zero-sized objects are skipped.
        if (c.Slide.Mode == SlideLayoutMode.Responsive && Clickable(c, o) && (o.Width < MinTargetSize || o.Height < MinTargetSize) && o.Width > 0 && o.Height > 0)
            Add(A11yRule.TargetSize, IssueSeverity.Warning,
                $"Clickable object is {o.Width:0} x {o.Height:0} px; make it at least {MinTargetSize:0} x {MinTargetSize:0} px so it is easy to hit with a finger or an unsteady hand.",
                new A11yFix($"Enlarge to at least {MinTargetSize:0} x {MinTargetSize:0} px around its center", () => EnlargeCommand(o)));

        // Reachable only by dragging over another object (Intersect): no single tap, swipe or key does it.
        var events = c.Slide.AllTriggers().Select(t => t.Event).ToList();
        // A drop trigger from the same object is accepted as the non-drag alternative.
        if (!hidden && events.OfType<IntersectEvent>().Any(e => e.ObjectId == o.Id)
            && !events.OfType<DropEvent>().Any(e => e.GetSourceObjectId() == o.Id))
            Add(A11yRule.PointerAlternative, IssueSeverity.Warning,
                "Object reacts only to being dragged over other objects (intersection), which needs a mouse or a finger. Use a drop trigger (learners can then tap or use the keyboard) or add a button that does the same.");

        // A swipe needs a path gesture; learners who can only tap need another way to do the same.
        if (events.OfType<SwipeEvent>().Any(e => e.GetSourceObjectId() == o.Id))
            Add(A11yRule.PointerAlternative, IssueSeverity.Warning,
                "A swipe on this object has no single-tap alternative. Add a button or a click trigger that does the same.");

        foreach (var st in o.States)
        {
            // Built-in interaction states are skipped here. Only author-made states are checked
            // for colour-only meaning.
            if (st.Name is "Normal" or "Hidden" or "Disabled" or "Hover" or "Down") continue;
            if (st.Text is null && st.ImageAssetId is null && ColorOnly(st.Props))
            {
                // Name the colour vision that cannot tell the state from Normal, when there is one.
                var confusion = InvisibleChange(c, o, st.Props);
                if (confusion is { } kind)
                    Add(A11yRule.ColorOnly, IssueSeverity.Warning,
                        $"State \"{st.Name}\" only changes colors, and with {ColorVision.Describe(kind)} it looks the same as Normal. Add a text, icon, outline-width or shape change, or pick colors that differ in lightness.");
                else
                    Add(A11yRule.ColorOnly, IssueSeverity.Info,
                        $"State \"{st.Name}\" only changes colors. Add a text, icon, outline-width or shape change so it is not conveyed by color alone.");
            }
        }

        if (o is ChartObject chart && !hidden)
            CheckChartColors(c, chart, issues);
    }

    /// <summary>The kind of colour vision under which a state's colour change cannot be seen, or
    /// <c>null</c> when it stays visibly different, or when the colours are not RGB
    /// and so cannot be compared.</summary>
    static ColorVisionKind? InvisibleChange(Ctx c, SlideObject o, PropOverrides p)
    {
        ColorVisionKind? result = null;
        // Fill and stroke are checked as a pair. Both overridden colours must be confusable for
        // the state to count as invisible.
        foreach (var (baseColor, overridden) in new (string, string)[] { (o.Fill, p.Fill), (o.Stroke, p.Stroke) })
        {
            if (overridden is null) continue;
            // If either colour of an overridden pair cannot be resolved, the result is null,
            // meaning "cannot say", even when the other pair was confusable.
            if (baseColor is null || !TryRgb(baseColor, c.Project.Theme, out var a) || !TryRgb(overridden, c.Project.Theme, out var b))
                return null;
            // One visibly different pair is enough for the state to be told apart, so the result
            // is null.
            if (ColorVision.ConfusedBy(a, b) is not { } kind) return null;
            // When both pairs are confused, the kind from fill is reported.
            result ??= kind;
        }
        return result;
    }

    /// <summary>Color-blind-safe palette pick for a chart whose series are too close together
    /// (WCAG 1.4.1 — colour must not be the only way to tell series apart).</summary>
    static void CheckChartColors(Ctx c, ChartObject chart, List<A11yIssue> issues)
    {
        // A pie or doughnut colours its slices, not its series, from the theme accents; everything else
        // is told apart per series.
        bool circular = chart.Type is ChartType.Pie or ChartType.Doughnut;
        // Only the first six categories are compared, matching the accent slots the slices are
        // coloured from.
        var entries = circular
            ? chart.Data.Categories.Select((n, i) => (Name: n, Color: ChartData.Accent(i))).Take(6).ToList()
            : chart.Data.Series.Select((s, i) => (Name: s.Name, Color: chart.Data.SeriesColor(i))).ToList();
        for (int i = 0; i < entries.Count; i++)
            for (int j = i + 1; j < entries.Count; j++)
            {
                if (!TryRgb(entries[i].Color, c.Project.Theme, out var a) || !TryRgb(entries[j].Color, c.Project.Theme, out var b))
                    continue;
                if (ColorVision.ConfusedBy(a, b) is not { } kind) continue;
                string kindWord = circular ? "Slices" : "Series";
                string fixWord = circular ? "Show the values and name the slices in the text, or change the theme accents." : "Use colors that differ in lightness, or show the values.";
                // Circular charts take their colours from the theme accents, so recolouring the series
                // would change nothing there.
                var fix = circular ? null : new A11yFix("Use color-blind-safe series colors", () =>
                    SetPropertyCommand.Create(chart, nameof(ChartObject.Data),
                        chart.Data with { Series = chart.Data.Series.Select((s, k) => s with { Color = ColorVision.SafePalette[k % ColorVision.SafePalette.Count] }).ToList() },
                        "Color-Blind Safe Colors"));
                issues.Add(new A11yIssue(A11yRule.ColorOnly, IssueSeverity.Warning,
                    $"{kindWord} \"{entries[i].Name}\" and \"{entries[j].Name}\" look alike with {ColorVision.Describe(kind)}. {fixWord}",
                    c.Slide.Id, chart.Id, c.Where(chart), fix));
                // Only the first confused pair is reported, so each chart produces at most one
                // issue.
                return;
            }
    }

    /// <summary>A state that changes an object's appearance *to describe what it is* — its character, its
    /// text — while its object-level alt text still names the original. A screen reader announces the
    /// label in force when focus arrives, which is not necessarily the state in view, so where the two
    /// could disagree the state needs its own alt text for the announcement to be right.</summary>
    static void CheckStateAlt(Ctx c, SlideObject o, List<A11yIssue> issues)
    {
        // Without object-level alt text there is no stale label to contradict. That case is left
        // to the other alt-text checks.
        if (o.Accessibility.HiddenFromScreenReaders || !HasAlt(o)) return;
        foreach (var st in o.States)
        {
            // States that already have alt text, even an empty one, are not reported again.
            if (StateNames.IsBuiltIn(st.Name) || st.AltText is not null) continue;
            // What the state says is what it shows: text or a picture. A colour or size change does not
            // change the state's name, so it cannot leave the screen reader describing the wrong thing.
            if (st.ImageAssetId is null && st.Text is null && st.Character is null) continue;
            // The suggested alt text is the object's alt text plus the lower-cased state name, for
            // example "Submit, selected".
            var alt = o.Accessibility.AltText.Trim() + ", " + st.Name.ToLowerInvariant();
            issues.Add(new A11yIssue(A11yRule.MissingAltText, IssueSeverity.Warning,
                $"State \"{st.Name}\" changes the {(st.ImageAssetId is not null || st.Character is not null ? "picture" : "text")} but screen readers still hear \"{o.Accessibility.AltText.Trim()}\". Give the state its own alt text (Edit States, then Alt text).",
                c.Slide.Id, o.Id, c.Where(o),
                new A11yFix($"Use \"{alt}\" in this state", () => SetPropertyCommand.Create(st, nameof(ObjectState.AltText), alt, "State Alt Text"))));
        }
    }

    /// <summary>State props that only change color (no text/image) are conveyed by color alone.</summary>
    static bool ColorOnly(PropOverrides p)
    {
        // Reflection makes any property added to PropOverrides count automatically. A non-null
        // class-typed or Nullable override means something besides colour changed.
        foreach (var pr in typeof(PropOverrides).GetProperties())
        {
            if (pr.GetIndexParameters().Length > 0 || pr.GetMethod is null) continue;
            if (pr.Name is nameof(PropOverrides.Fill) or nameof(PropOverrides.Stroke)) continue;
            // Strings are excluded here, so a string-typed override other than Fill or Stroke does
            // not stop a state from counting as colour-only.
            if (pr.PropertyType.IsClass && pr.PropertyType != typeof(string)
                && pr.GetValue(p) is not null) return false;
            if (Nullable.GetUnderlyingType(pr.PropertyType) is not null && pr.GetValue(p) is not null) return false;
        }
        // A state with no overrides at all is not colour-only. It changes nothing to report.
        return p.Fill is not null || p.Stroke is not null;
    }

    static IModelCommand SetAlt(SlideObject o, string alt)
        => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.AltText), alt, "Set Alt Text");

    /// <summary>Alt text from a picture's file name: <c>warehouse-forklift.JPG</c> becomes "warehouse forklift".
    /// A name the user never chose is a far better starting point than the object's generic "Picture".</summary>
    static string DefaultAlt(Project p, ImageObject img)
    {
        var file = p.FindAsset(img.AssetId ?? "")?.FileName;
        if (string.IsNullOrEmpty(file)) return img.Name;
        // Separators are replaced before the extension is stripped. A name that becomes blank
        // after trimming falls back to the object name.
        var words = Path.GetFileNameWithoutExtension(file.Replace('-', ' ').Replace('_', ' ')).Trim();
        return words.Length > 0 ? words : img.Name;
    }

    static void CheckText(Ctx c, SlideObject o, RichText text, List<A11yIssue> issues)
    {
        var theme = c.Project.Theme;
        var backgrounds = Backgrounds(c, o);
        bool loContrast = false, loFont = false, badUnderlineLink = false, emptyLink = false;
        // worst records the lowest ratio of all measured runs, including passing ones, so the
        // message can quote a ratio from a run other than the one that failed.
        double worst = double.MaxValue;
        foreach (var para in text.Paragraphs)
        foreach (var run in para.Runs)
        {
            if (run.Link is not null)
            {
                // A link run with blank text is reported as an empty link and is not also checked
                // for an underline.
                if (run.Text.Trim().Length == 0) emptyLink = true;
                else if (!run.Underline) badUnderlineLink = true;
            }
            if (run.Text.Trim().Length == 0) continue;
            // Sizes are compared after the object's FontScale, so 10 px text at scale 1.25 becomes
            // 12.5 px and passes.
            double size = run.FontSize * o.FontScale;
            if (size < MinFontSize) loFont = true;

            // A picture or pattern underneath leaves nothing to measure against.
            if (backgrounds is null) continue;
            // Link runs without their own colour are measured in the theme's hyperlink colour,
            // other runs in the text colour.
            string txt = run.Color ?? (run.Link is not null ? "@hyperlink" : "@text");
            if (!TryRgb(txt, theme, out var fgBase)) continue;
            // Large text is 24 px and up, or 18.66 px and up when bold; the larger size reuses
            // MinTargetSize (24) as the threshold. Large text needs 3:1, everything else 4.5:1.
            double need = size >= MinTargetSize || (size >= 18.66 && run.Bold) ? 3.0 : 4.5; // large text
            foreach (var bg in backgrounds)
            {
                var fg = Over(fgBase, bg);
                double cr = ColorMath.ContrastRatio(fg, bg);
                worst = Math.Min(worst, cr);
                if (cr < need) loContrast = true;
            }
        }
        void Add(A11yRule rule, IssueSeverity sev, string msg, A11yFix fix = null)
            => issues.Add(new A11yIssue(rule, sev, msg, c.Slide.Id, o.Id, c.Where(o), fix));
        // Only genuine failures are listed. A run we cannot measure (no theme entry behind it, or an
        // image under the text) is passed over rather than reported as failing.
        if (loContrast && backgrounds is not null)
            Add(A11yRule.LowContrast, IssueSeverity.Error,
                $"Text contrast is {worst:0.0}:1; WCAG needs 4.5:1 (3:1 for large text).",
                new A11yFix("Switch the failing text to black or white", () => FixContrast(c, o, backgrounds)));
        if (loFont)
            Add(A11yRule.SmallFont, IssueSeverity.Warning,
                $"Text smaller than {MinFontSize:0} px is hard to read.",
                new A11yFix($"Raise small text to {MinFontSize:0} px", () => MapText(o, "Raise Font Size",
                    r => r.FontSize * o.FontScale < MinFontSize ? r with {FontSize = Math.Ceiling(MinFontSize / o.FontScale)} : r)));
        if (emptyLink)
            Add(A11yRule.EmptyControl, IssueSeverity.Warning, "A link has no text.");
        if (badUnderlineLink)
            Add(A11yRule.ColorOnly, IssueSeverity.Warning,
                "Links are set apart by color alone; underline them.",
                new A11yFix("Underline links", () => MapText(o, "Underline Links",
                    r => r.Link is null || r.Underline ? r : r with {Underline = true})));
    }

    /// <summary>Applies one function to every run of an object's text, on a fresh copy so the
    /// model is never edited in place.</summary>
    static IModelCommand MapText(SlideObject o, string description, Func<TextRun, TextRun> f)
    {
        // Only the listed RichText properties are copied over. Each paragraph keeps its own
        // settings through WithRuns.
        var copy = new RichText
        {
            VerticalAlign = o.Text.VerticalAlign, Direction = o.Text.Direction,
            ReadingDirection = o.Text.ReadingDirection, Padding = o.Text.Padding,
            Paragraphs = o.Text.Paragraphs.Select(p => p.WithRuns(p.Runs.Select(f).ToList())).ToList(),
        };
        return SetPropertyCommand.Create(o, nameof(SlideObject.Text), copy, description);
    }

    static IModelCommand FixContrast(Ctx c, SlideObject o, IReadOnlyList<(byte, byte, byte)> backgrounds)
    {
        var theme = c.Project.Theme;
        return MapText(o, "Fix Text Contrast", r =>
        {
            // Runs the check skipped are left untouched: blank runs, and colours that do not
            // resolve. A link run without its own colour is measured here as @hyperlink, as in
            // CheckText.
            if (r.Text.Trim().Length == 0 || !TryRgb(r.Color ?? (r.Link is not null ? "@hyperlink" : "@text"), theme, out var fg)) return r;
            double size = r.FontSize * o.FontScale;
            // Same large-text rule as CheckText, so the repair targets the ratio the check
            // demanded: a 20 px bold run needs 3:1, a 20 px regular run 4.5:1.
            double need = size >= MinTargetSize || (size >= 18.66 && r.Bold) ? 3.0 : 4.5;
            if (backgrounds.All(bg => ColorMath.ContrastRatio(Over(fg, bg), bg) >= need)) return r;
            // black or white, whichever stays readable on the worst background underneath
            double light = backgrounds.Min(bg => ColorMath.ContrastRatio((255, 255, 255), bg));
            double dark = backgrounds.Min(bg => ColorMath.ContrastRatio((0, 0, 0), bg));
            // Ties go to black. Each candidate is scored by its weakest background, so the choice
            // holds on every layer underneath, not just the first one.
            return r with {Color = dark >= light ? "#000000" : "#FFFFFF"};
        });
    }

    static void CheckTable(Ctx c, TableObject t, List<A11yIssue> issues)
    {
        var style = TableStyles.Resolve(TableStyles.Get(t.StyleId), c.Project.Theme);
        var slideBg = SlideBackground(c);
        double worst = double.MaxValue;
        for (int row = 0; row < t.Grid.Rows; row++)
        for (int col = 0; col < t.Grid.Columns; col++)
        {
            var cell = t.Grid[row, col];
            if (cell.Covered || cell.Text is not { } text || text.PlainText.Trim().Length == 0) continue;
            string? fillSpec = TableStyles.CellFill(t, style, row, col);
            // a cell fill is laid over the slide background (or white) at its own opacity
            (byte, byte, byte)? under =
                fillSpec is null ? slideBg
                : TryRgbA(fillSpec, c.Project.Theme, out var fc, out var fa) && fa > 0
                    ? Over(fc, slideBg ?? (255, 255, 255), fa)
                    : null;
            if (under is not { } bg) continue;
            foreach (var run in text.Paragraphs.SelectMany(p => p.Runs).Where(x => x.Text.Trim().Length > 0))
            {
                if (!TryRgb(run.Color ?? TableStyles.CellTextColor(t, style, row), c.Project.Theme, out var fg)) continue;
                // Table runs are measured at their own FontSize, with no object FontScale applied.
                double size = run.FontSize;
                bool large = size >= MinTargetSize || (size >= 18.66 && (run.Bold || TableStyles.CellBold(t, row, col)));
                double ratio = ColorMath.ContrastRatio(fg, bg);
                // worst only ever holds failing ratios, so any value below MaxValue means at least
                // one cell failed.
                if (ratio < (large ? 3.0 : 4.5)) worst = Math.Min(worst, ratio);
            }
        }
        if (worst < double.MaxValue)
            issues.Add(new A11yIssue(A11yRule.LowContrast, IssueSeverity.Error,
                $"Table text contrast is {worst:0.0}:1; WCAG needs 4.5:1. Change the table style or shading.",
                c.Slide.Id, t.Id, c.Where(t), null));
    }

    /// <summary>Opaque text paints over its background unchanged.</summary>
    static (byte R, byte G, byte B) Over((byte R, byte G, byte B) fg, (byte R, byte G, byte B) bg)
        => fg;

    static (byte R, byte G, byte B) Over((byte R, byte G, byte B) fg, (byte R, byte G, byte B) bg, byte alpha)
        => ColorMath.Over(fg.R, fg.G, fg.B, alpha, bg);

    static bool TryRgb(string color, Theme theme, out (byte, byte, byte) rgb)
        => TryRgbA(color, theme, out rgb, out _);

    static bool TryRgbA(string color, Theme theme, out (byte R, byte G, byte B) rgb, out byte alpha)
    {
        rgb = default;
        alpha = 255;
        // Theme references such as @text resolve first. A value the theme does not know is parsed
        // as a literal colour.
        if (!ColorValue.TryParse(theme.ResolveColor(color) ?? color, out byte r, out byte g, out byte b, out byte a))
            return false;
        rgb = (r, g, b);
        alpha = a;
        return true;
    }

    static (byte R, byte G, byte B)? SlideBackground(Ctx c)
    {
        // An image fills the slide; its colours are not known from here.
        if (c.Slide.BackgroundAssetId is not null) return null;
        // Slide.Background is a plain colour; anything unrecognized falls through to white, which is
        // what the renderer does with it too.
        return TryRgb(c.Slide.Background ?? "@background", c.Project.Theme, out var rgb) ? rgb : ((byte)255, (byte)255, (byte)255);
    }

    /// <summary>Every colour the text may sit on: the object's own fill, then each enclosing container's, under the slide;
    /// <c>null</c> when a picture or pattern lies underneath.</summary>
    static IReadOnlyList<(byte, byte, byte)>? Backgrounds(Ctx c, SlideObject o)
    {
        var theme = c.Project.Theme;
        var chain = new List<SlideObject?> { o };
        // Walks outward from the object to the slide through ObjectLocation parents. chain[0] is
        // the object itself.
        for (var parent = ObjectLocation.Find(c.Slide, o)?.Parent; parent is not null; parent = ObjectLocation.Find(c.Slide, parent)?.Parent)
            chain.Add(parent);
        if (SlideBackground(c) is not { } backdrop) return null;
        List<(byte, byte, byte)> stack = [backdrop];
        // Layers are applied from the outermost container inward, ending with the object's own
        // fill on top.
        for (int k = chain.Count - 1; k >= 0; k--)
        {
            var fill = chain[k]!.Fill;
            if (string.IsNullOrEmpty(fill)) continue;
            // An image or a pattern behind the text is pixels, and the text area of a pattern need not be
            // its dominant tone, so there is nothing to measure against.
            if (Model.PicturePaint.IsPicture(fill) || Model.PatternPaint.IsPattern(fill)) return null;
            // Each gradient stop is treated as its own possible backdrop. Contrast is then checked
            // against every stop, not the blend between them.
            var layered = GradientPaint.TryParse(fill, out var g)
                ? g.Stops.Select(s => s.Color).ToList()
                : new List<string> { fill };
            var next = new List<(byte, byte, byte)>();
            foreach (var spec in layered)
            {
                if (!TryRgbA(spec, theme, out var col, out byte a)) continue;
                // A fully transparent layer carries the colours below it through unchanged.
                if (a == 0) next.AddRange(stack); // invisible layer
                else next.AddRange(stack.Select(under => Over(col, under, a)));
            }
            // If no spec in a fill resolves, that layer is ignored and the colours below stand.
            // Distinct keeps repeated layers from multiplying the list.
            if (next.Count > 0) stack = next.Distinct().ToList();
        }
        return stack;
    }

    static bool Clickable(Ctx c, SlideObject o)
        => !o.Accessibility.HiddenFromScreenReaders && !o.Hidden
           && (o is ButtonObject or CheckboxObject or RadioButtonObject or MarkerObject
               || c.Slide.AllTriggers().Any(t => t.Event is ClickEvent or DoubleClickEvent && t.Event.GetSourceObjectId() == o.Id));

    static IModelCommand EnlargeCommand(SlideObject o)
    {
        // Only a side that is too small grows; a larger side keeps its size.
        double w = Math.Max(o.Width, MinTargetSize), h = Math.Max(o.Height, MinTargetSize);
        return new CompositeCommand("Enlarge Target",
        [
            SetPropertyCommand.Create(o, nameof(SlideObject.X), o.X - (w - o.Width) / 2),
            SetPropertyCommand.Create(o, nameof(SlideObject.Y), o.Y - (h - o.Height) / 2),
            SetPropertyCommand.Create(o, nameof(SlideObject.Width), w),
            SetPropertyCommand.Create(o, nameof(SlideObject.Height), h),
        ]);
    }

    /// <summary>Interactive objects that participate in the slide's focus order.</summary>
    static bool Interactive(SlideObject o)
        => o is ButtonObject or CheckboxObject or RadioButtonObject or TextEntryObject
            or SliderObject or DialObject or DropdownObject or MarkerObject;

    static void CheckFocusOrder(Ctx c, Layer layer, List<SlideObject> objs, List<A11yIssue> issues)
    {
        void Add(A11yRule rule, IssueSeverity sev, string msg, SlideObject o, A11yFix fix)
            => issues.Add(new A11yIssue(rule, sev, msg, c.Slide.Id, o?.Id, c.Where(o), fix));
        // Every fix on this layer renumbers the same object list captured here, whichever issue it
        // is offered from.
        A11yFix Renumber() => new A11yFix("Renumber the focus order top to bottom, left to right",
            () => RenumberCommand(objs));
        // Only positive TabIndex values count as numbered. 0, negatives and null all mean "no
        // number".
        var ordered = objs.Where(o => o.Accessibility.TabIndex is > 0 && !o.Accessibility.HiddenFromScreenReaders).ToList();
        // With no numbered objects, the default order applies and there is nothing to compare
        // against.
        if (ordered.Count == 0) return;

        // duplicate numbers produce an arbitrary, non-deterministic focus order (WCAG 2.4.3)
        foreach (var g in ordered.GroupBy(o => o.Accessibility.TabIndex!.Value).Where(g => g.Count() > 1))
            Add(A11yRule.TabOrder, IssueSeverity.Warning,
                $"{g.Count()} objects share focus order {g.Key}: {string.Join(", ", g.Select(o => o.Name))}.",
                g.First(), Renumber());

        // Interactive objects with no number are reached last, after every numbered object.
        foreach (var o in objs.Where(o => Interactive(o) && o.Accessibility.TabIndex is not > 0
                     && !o.Accessibility.HiddenFromScreenReaders).ToList())
            Add(A11yRule.TabOrder, IssueSeverity.Warning,
                o.Name + " has no focus order but other objects on this slide do, so it is reached last.", o, Renumber());

        // gaps: 1,3,5
        var distinct = ordered.Select(o => o.Accessibility.TabIndex!.Value).Distinct().OrderBy(i => i).ToList();
        // A sequence that does not start at 1 also counts as a gap. For example, 2, 3, 4 is
        // reported the same way as 1, 3, 5.
        if (distinct.Count > 0 && (distinct[0] != 1 || distinct.Zip(distinct.Skip(1), (a, b) => b - a).Any(d => d != 1)))
            Add(A11yRule.FocusGap, IssueSeverity.Info,
                "Focus order has gaps (" + string.Join(", ", distinct) + "); numbers should run 1, 2, 3 without skipping.", ordered[0], Renumber());
    }

    /// <summary>Renumbers the slide 1, 2, 3 … in reading order (top to bottom, then left to right).</summary>
    static IModelCommand RenumberCommand(List<SlideObject> objs)
    {
        // The renumber set includes unnumbered interactive objects, so after it runs they get
        // numbers too. Hidden objects keep whatever number they had.
        var ordered = objs.Where(o => o.Accessibility.TabIndex is > 0 || Interactive(o))
                          .Where(o => !o.Accessibility.HiddenFromScreenReaders)
                          .OrderBy(o => Math.Round(o.Y / 20)).ThenBy(o => o.X).ToList();
        int n = 0;
        // n is captured by the lambda and incremented as ToList enumerates, which numbers the
        // objects 1..N in sorted order. The ToList must stay so the numbering happens once.
        return new CompositeCommand("Renumber Focus Order",
            ordered.Select(o => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.TabIndex), ++n)).ToList());
    }

    /// <summary>Every slide needs a title of its own: a screen reader announces each slide by its title
    /// (WCAG 2.4.2). Warning rather than error: navigation still works without it.</summary>
    static void CheckSlideTitles(Project project, List<A11yIssue> issues)
    {
        var slides = project.Scenes.SelectMany(sc => sc.Slides.Select(s => (Scene: sc, Slide: s))).ToList();

        foreach (var (scene, slide) in slides.Where(x => string.IsNullOrWhiteSpace(x.Slide.Name)))
            issues.Add(new A11yIssue(A11yRule.SlideTitle, IssueSeverity.Warning,
                "Slide has no title. Screen readers announce each slide by its title; give it one that says what the slide is about.",
                slide.Id, null, $"{scene.Name} › (untitled)", null));

        // Matched ignoring case and surrounding space: "Title Slide" beside "title slide" is the same
        // announcement to a screen reader, and the name is what the outline menu displays.
        foreach (var group in slides.Where(x => !string.IsNullOrWhiteSpace(x.Slide.Name))
                     .GroupBy(x => x.Slide.Name.Trim(), StringComparer.CurrentCultureIgnoreCase)
                     .Where(g => g.Count() > 1))
        {
            foreach (var (scene, slide) in group)
                issues.Add(new A11yIssue(A11yRule.SlideTitle, IssueSeverity.Warning,
                    $"{group.Count()} slides are titled \"{group.Key}\". Give each slide its own title so learners can tell them apart in the menu and by heading.",
                    slide.Id, null, $"{scene.Name} › {slide.Name}", null));
        }
    }

    /// <summary>A link whose own text says nothing about the target ("click here", "read more") fails
    /// WCAG 2.4.4 for anyone navigating by links, which is how a screen reader user jumps page to page.</summary>
    static void CheckLinkText(Ctx c, SlideObject o, List<A11yIssue> issues)
    {
        if (!o.SupportsText || o.Text is null) return;
        foreach (var link in RichTextLinks.Find(o.Text))
        {
            // Trailing punctuation and arrows are dropped before lookup, so "Read more »" matches
            // "read more".
            var word = link.Text.Trim().TrimEnd('.', '!', ':', '…', '>', '»').Trim();
            if (word.Length == 0 || !VagueLinkTexts.Contains(word)) continue;
            issues.Add(new A11yIssue(A11yRule.LinkText, IssueSeverity.Warning,
                $"Link text \"{link.Text.Trim()}\" does not say where the link goes. Use words that name the target, such as \"Download the safety checklist\".",
                c.Slide.Id, o.Id, c.Where(o), null));
        }
    }

    /// <summary>Link text a learner cannot act on once it is heard out of context.</summary>
    public static IReadOnlySet<string> VagueLinkTexts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "click here", "click", "here", "this", "this link", "link", "more", "read more", "learn more",
        "more info", "more information", "details", "go", "continue", "click this", "tap here", "press here",
        "see more", "info",
    };

    /// <summary>Headings in reading order must not skip a level; objects without a heading level are exempt.</summary>
    static void CheckHeadingOrder(Ctx c, Layer layer, IReadOnlyList<SlideObject> objs, List<A11yIssue> issues)
    {
        var headings = objs.Select(o => (Obj: o, Level: Headings.LevelOf(c.Project, c.Slide, o)))
                           .Where(x => x.Level > 0).ToList();
        if (headings.Count == 0) return;

        // Reading order, not z-order: a screen reader steps through headings in the order a learner
        // meets them, by focus order, then top to bottom, then left to right.
        if (c.Slide.Mode == SlideLayoutMode.Responsive)
            headings = headings.OrderBy(x => x.Obj.Accessibility.TabIndex ?? int.MaxValue)
                               .ThenBy(x => Math.Round(x.Obj.Y)).ThenBy(x => x.Obj.X).ToList();
        // On the base layer, headings are measured from an assumed level 2, so a first heading at
        // level 4 is flagged. On other layers, the first heading sets the baseline and is never
        // flagged.
        int prev = layer.IsBase ? 2 : headings[0].Level; // base layer starts fresh at under-slide level 2
        foreach (var (o, level) in headings)
        {
            if (level > prev + 1)
            {
                int fixedLevel = prev + 1;
                issues.Add(new A11yIssue(A11yRule.HeadingOrder, IssueSeverity.Warning,
                    $"Heading level {level} follows level {prev}: a level is skipped. Use level {fixedLevel}, or change the levels so they go down one at a time.",
                    c.Slide.Id, o.Id, c.Where(o),
                    new A11yFix($"Make it a level {fixedLevel} heading", () => SetPropertyCommand.Create(o.Accessibility, nameof(AccessibilityInfo.HeadingLevel), fixedLevel, "Heading Level"))));
            }
            // prev follows the actual level, not the suggested one. After one skip, the following
            // headings are judged against the skipped level.
            prev = level;
        }
    }

    /// <summary>Effects that flash more than three times a second can trigger seizures (WCAG 2.3.1).</summary>
    static void CheckFlashing(Ctx c, SlideObject o, List<A11yIssue> issues)
    {
        foreach (var spec in o.Timeline.Emphasis)
        {
            int perCycle = FlashesPerCycle(spec);
            // Effects with no opacity change, and zero or negative durations, are skipped before
            // the division below.
            if (perCycle == 0 || spec.Duration <= 0) continue;
            double perSec = perCycle / spec.Duration;
            // Repeat values below 1 count as a single play.
            double total = spec.Loop ? double.PositiveInfinity : perCycle * Math.Max(1, spec.Repeat);
            // Either condition passes the effect: three flashes a second or fewer, or three
            // flashes or fewer in all. A looping effect has no total, so only its rate can pass
            // it.
            if (perSec <= MaxFlashesPerSecond || total <= MaxFlashesPerSecond) continue;
            // Cycle length, rounded up to the hundredth, at which this effect makes exactly three
            // flashes a second. Two flashes per cycle gives ceil(2/3*100)/100 = 0.67 s, which is
            // 2.99 flashes a second.
            double safe = Math.Ceiling(perCycle / MaxFlashesPerSecond * 100) / 100;
            issues.Add(new A11yIssue(A11yRule.Flashing, IssueSeverity.Error,
                $"The {spec.Kind} effect flashes {perSec:0.#} times a second; more than {MaxFlashesPerSecond:0} flashes a second can cause seizures (WCAG 2.3.1). Slow it down or play it fewer times.",
                c.Slide.Id, o.Id, c.Where(o),
                new A11yFix($"Slow the effect to {safe:0.##} s a cycle",
                    () => SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Emphasis),
                        o.Timeline.Emphasis.Select(e => ReferenceEquals(e, spec) ? e with { Duration = safe } : e).ToList(), "Emphasis Speed"))));
        }
    }

    /// <summary>Number of flashes in one cycle of the effect, read from its frames: opacity falling by at
    /// least 0.5 from its highest point and then rising by at least 0.5 from its lowest counts as one.
    /// Frames without an opacity (Shake) are skipped, so such effects count 0.</summary>
    public static int FlashesPerCycle(EmphasisSpec spec)
    {
        ArgumentNullException.ThrowIfNull(spec);
        IReadOnlyList<EffectFrame> frames;
        // An effect kind with no frame table counts as not flashing.
        try { frames = EmphasisEffects.FramesFor(spec); }
        catch (KeyNotFoundException) { return 0; }

        int flashes = 0;
        // prev is the running peak. stable, once set, marks that opacity has already fallen at
        // least 0.5 below the peak; from then on it tracks the lowest point reached.
        double? prev = null, stable = null; // highest opacity so far, and the lowest point of a fall
        foreach (var f in frames)
        {
            double? raw = f.Opacity;
            if (raw is not double op) continue; // no opacity in this frame
            if (stable is null)
            {
                // track the highest opacity until it drops by at least 0.5
                prev = Math.Max(prev ?? op, op);
                // Example: 1.0 then 0.4 is a fall of 0.6, so the fall is armed at 0.4. A later 0.9
                // is a rise of 0.5 and counts one flash.
                if (prev - op >= 0.5) stable = op;
            }
            else if (op - stable >= 0.5) { flashes++; prev = op; stable = null; } // risen back: one flash
            else stable = Math.Min(stable.Value, op); // falling away: the lowest point so far is the floor
        }
        return flashes; // a fade ending short of its peak is not a flash
    }

    sealed record Ctx(Project Project, Scene Scene, Slide Slide)
    {
        public string Where(SlideObject o)
            => Scene.Name + " › " + Slide.Name + (o is null ? "" : " › " + o.Name);
    }
}
