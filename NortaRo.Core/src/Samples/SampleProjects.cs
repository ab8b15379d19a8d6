/*
 * Builds whole sample courses in memory. One routine serves both a small starter and a larger
 * tour, chosen by a showcase flag. Build creates the project, its variables and its scenes, and
 * adds every slide to its scene. Only then does it call the per-slide builders, which fill base
 * layers, responsive roots, extra layers and triggers. Objects refer to one another by Id and to
 * variables by Name, so an object must exist before a trigger that names it is created.
 * Media-dependent slides and the Lottie clip appear only when an asset store was supplied and the
 * import produced media.
 */
using NortaRo.Core.Animation;
using NortaRo.Core.Characters;
using NortaRo.Core.Charts;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Lottie;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Shapes.Icons;
using static NortaRo.Core.Model.AnimationDirection;
using static NortaRo.Core.Animation.EmphasisKind;
using static NortaRo.Core.Model.ObjectKinds;
using static NortaRo.Core.Model.QuestionType;
using static NortaRo.Core.Model.RichText;
using static NortaRo.Core.Model.SizeMode;
using static NortaRo.Core.Model.TextAlign;
using static NortaRo.Core.Model.TransitionKind;
using static NortaRo.Core.Model.VariableType;

namespace NortaRo.Core.Samples;

/// <summary>
/// Sample projects used to evaluate authoring and playback. They exercise
/// everything modelled: fixed and responsive slides, layers, objects, states,
/// triggers, conditions, variables, a scored quiz and the interactive inputs.
///
/// <para>
/// <see cref="CreateDemo"/> is the small starter;
/// <see cref="CreateShowcase"/> expands it into a guided tour of every feature
/// (including the richer kinds such as characters, panoramas, charts and
/// equations — assets those need are imported into the supplied store, and the
/// project builds without them when none is given).
/// </para>
/// </summary>
public static class SampleProjects
{
    /// <summary>
    /// Canvas size in pixels for fixed slides. Every fixed-slide coordinate below assumes this 1280
    /// by 720 area. The media, sphere and motion-path factories receive the same pair as their
    /// bounds.
    /// </summary>
    private const double SlideW = 1280, SlideH = 720;

    /// <summary>Small starter project.</summary>
    public static Project CreateDemo() => Build(null, showcase: false);

    /// <summary>
    /// The full tour: several scenes of slides, a responsive tour of the
    /// authoring environment, and a scored quiz with every question type.
    /// The Media scene is skipped when the store cannot import the bundled
    /// demo media.
    /// </summary>
    public static Project CreateShowcase(IAssetStore assets) => Build(assets, showcase: true);

    /// <summary>
    /// Single builder behind both public entry points. When showcase is false, assets is ignored:
    /// there is no media import, no extra variables, no Rich Content or Interactive Inputs scenes,
    /// and only two quiz questions. Every Trans call then returns SlideTransition.None. All slides
    /// are created and added to their scenes before any content is built. That fixes the scene
    /// order here and lets BuildResults refer to the Welcome slide by Id.
    /// </summary>
    private static Project Build(IAssetStore? assets, bool showcase)
    {
        var project = new Project
        {
            Title = "NortaRo Demo Course",
            Description = showcase
                ? "A guided tour of NortaRo: fixed and responsive slides, every kind of object on the Insert tab, triggers, states, layers, variables, animations and a scored quiz."
                : "A short tour of fixed slides, responsive layouts, layers, states, triggers, variables and quizzes.",
            Author = "NortaRo"
        };
        // With 10 points per question, the demo quiz holds 20 points and the showcase quiz 60. A
        // passing percent of 50 puts the pass mark at half of either total.
        project.Theme.Name = "Ocean";
        project.Quiz.PassingPercent = 50;

        // Import runs only for a showcase that has a store. When media stays null, the Media That
        // Adapts slide, both 360° slides and the Lottie clip are all left out.
        var media = assets != null && showcase ? DemoMedia.Import(project, assets) : null;

        // These three variables exist in every build. LearnerName starts as the text Learner, so
        // the %LearnerName% references on Explore and Results have a value even if nothing is
        // typed. The Number and TrueFalse variables take whatever default Variable.Create gives
        // when no initial value is passed.
        var learnerName = Variable.Create("LearnerName", VariableType.Text, VarValue.FromText("Learner"));
        var topics = Variable.Create("TopicsVisited", VariableType.Number);
        var hint = Variable.Create("HintShown", VariableType.TrueFalse);
        project.Variables.Add(learnerName);
        project.Variables.Add(topics);
        project.Variables.Add(hint);
        // The showcase-only input variables stay null in the demo. They are read only inside the
        // later showcase branch, where they have been assigned, which is what makes the
        // null-forgiving operators in the BuildInputs call hold.
        Variable? confidence = null, rating = null, wantsTips = null, favourite = null;
        if (showcase)
        {
            // The initial values match the controls bound to them in BuildInputs: the slider and
            // meter start at 50 and the dial starts at 3. The live chart's second bar is also
            // seeded from 3 times 20.
            confidence = Variable.Create("Confidence", VariableType.Number, VarValue.FromNumber(50));
            rating = Variable.Create("Rating", VariableType.Number, VarValue.FromNumber(3));
            wantsTips = Variable.Create("WantsTips", VariableType.TrueFalse);
            favourite = Variable.Create("FavouriteFeature", VariableType.Text, VarValue.FromText("nothing yet"));
            // The variables are added in the order Confidence, Rating, WantsTips,
            // FavouriteFeature, after the three shared ones.
            foreach (var v in new[] { confidence, rating, wantsTips, favourite }) project.Variables.Add(v);
        }

        // --- Scene 1: fixed slides ------------------------------------------
        var intro = new Scene { Name = "Introduction" };
        project.Scenes.Add(intro);

        // Welcome's base layer runs for four seconds. Its Start button enters at 1.0 second,
        // inside that span.
        var welcome = Slide.CreateFixed("Welcome");
        welcome.BaseLayer.Duration = 4;
        intro.Slides.Add(welcome);

        var explore = Slide.CreateFixed("Explore the Topics");
        // A push from the right over 0.6 seconds in the showcase. In the demo, Trans discards
        // these arguments and returns no transition.
        explore.Transition = Trans(TransitionKind.Push, 0.6, FromRight);
        intro.Slides.Add(explore);

        // --- Scene 2: responsive slides --------------------------------------
        var layouts = new Scene { Name = "Responsive Layouts" };
        project.Scenes.Add(layouts);

        var overview = Slide.CreateResponsive("Responsive Overview");
        overview.Transition = Trans(TransitionKind.Fade, 0.5, AnimationDirection.None);
        layouts.Slides.Add(overview);

        var staticBox = Slide.CreateResponsive("Static Box");
        layouts.Slides.Add(staticBox);

        // The media slide exists only when media was imported. It sits in Responsive Layouts after
        // Static Box. Unlike the other slides, its content is built at once, because its builder
        // needs the media object.
        Slide? mediaSlide = null;
        if (media != null)
        {
            mediaSlide = Slide.CreateResponsive("Media That Adapts");
            mediaSlide.Transition = Trans(TransitionKind.Wipe, 0.5, FromRight);
            layouts.Slides.Add(mediaSlide);
            BuildResponsiveMedia(mediaSlide, media);
        }

        // --- Scene 3: rich content (charts, tables, equations, diagrams) -----
        if (showcase)
        {
            var content = new Scene { Name = "Rich Content" };
            project.Scenes.Add(content);

            // Rich Content holds two fixed slides that never need media. The data slide's content
            // is built immediately, since it depends on no other slide.
            var data = Slide.CreateFixed("Charts, Tables and Equations");
            data.Transition = Trans(TransitionKind.Cover, 0.6, AnimationDirection.FromBottom);
            content.Slides.Add(data);
            BuildDataSlide(data);

            var motion = Slide.CreateFixed("Icons, Characters and Motion");
            motion.Transition = Trans(TransitionKind.Zoom, 0.6, AnimationDirection.None);
            content.Slides.Add(motion);
            // The motion slide is built even when media is null; BuildMotionSlide then omits only
            // the Lottie clip.
            BuildMotionSlide(motion, media);

            // The panorama and 360° video slides read assets from media, so both are skipped
            // together when the import produced nothing.
            if (media != null)
            {
                var panorama = Slide.CreateFixed("360° Image");
                panorama.Transition = Trans(TransitionKind.Circle, 0.7, AnimationDirection.None);
                content.Slides.Add(panorama);
                BuildPanoramaSlide(panorama, media);

                var video360 = Slide.CreateFixed("360° Video");
                video360.Transition = Trans(TransitionKind.Dissolve, 0.6, AnimationDirection.None);
                content.Slides.Add(video360);
                BuildVideo360Slide(video360, media);
            }

            var inputs = new Scene { Name = "Interactive Inputs" };
            project.Scenes.Add(inputs);

            var inputsSlide = Slide.CreateFixed("Try the Inputs");
            inputsSlide.Transition = Trans(TransitionKind.Split, 0.5, AnimationDirection.None);
            inputs.Slides.Add(inputsSlide);
            // All four variables were assigned in the earlier showcase branch under the same flag,
            // so none of them is null here.
            BuildInputs(inputsSlide, confidence!, rating!, wantsTips!, favourite!);
        }

        // --- Scene: quiz with multiple questions -----------------------------
        var quizScene = new Scene { Name = "Knowledge Check" };
        project.Scenes.Add(quizScene);

        // Question 1 is fixed, question 2 responsive.
        var q1Slide = Slide.CreateFixed("Question 1");
        q1Slide.Transition = Trans(TransitionKind.Fade, 0.4, AnimationDirection.None);
        quizScene.Slides.Add(q1Slide);

        var q2Slide = Slide.CreateResponsive("Question 2");
        quizScene.Slides.Add(q2Slide);

        // The extra question objects are built before their slides. Each one's Name, Question 3 to
        // Question 6, becomes its slide title. The demo gets an empty array, so no extra slides
        // are made.
        var extraQuestions = showcase
            ? new[] { MultipleResponse(), Matching(), Sequence(), Numeric() }
            : Array.Empty<QuizQuestionObject>();
        // ToList runs the Select immediately. The extra slides are therefore appended to Knowledge
        // Check in question order, after Question 2 and before Results. The list also allows
        // indexed access in the build loop.
        var extraSlides = extraQuestions.Select(q =>
        {
            var s = Slide.CreateFixed(q.Name);
            quizScene.Slides.Add(s);
            return s;
        }).ToList();

        // Results is added last in the quiz scene, and its Id becomes the quiz's result slide. It
        // must exist before BuildResults and before ResultSlideId is read.
        var results = Slide.CreateFixed("Results");
        results.Transition = Trans(TransitionKind.Zoom, 0.6, AnimationDirection.None);
        quizScene.Slides.Add(results);
        project.Quiz.ResultSlideId = results.Id;

        // --- Content ----------------------------------------------------------
        BuildWelcome(welcome, learnerName, showcase);
        BuildExplore(explore, topics, hint);

        BuildOverview(overview);
        BuildStaticBox(staticBox);

        BuildQuestion1(q1Slide);
        BuildQuestion2(q2Slide);
        // Slides and questions are paired by index. Both come from the same array, so their
        // lengths are equal. In the demo the loop does not run.
        for (var i = 0; i < extraQuestions.Length; i++) BuildQuestion(extraSlides[i], extraQuestions[i]);

        // Welcome is passed so the Start Over button can jump back to the first slide by its Id.
        BuildResults(results, welcome);

        // New interactions live as real objects on authored slides rather than
        // as inert per-question settings.
        if (showcase) AnswerObjectsMigration.Upgrade(project);
        return project;

        // Local helper that captures showcase. It builds a transition from kind, seconds and
        // direction in the tour, and returns SlideTransition.None in the demo whatever is passed.
        SlideTransition Trans(TransitionKind kind, double seconds = 0.5, AnimationDirection dir = AnimationDirection.None)
            => showcase ? new SlideTransition { Kind = kind, Duration = seconds, Direction = dir } : SlideTransition.None;
    }

    // ---- Fixed slide content -------------------------------------------

    private static void BuildWelcome(Slide s, Variable learnerName, bool showcase)
    {
        // Everything on Welcome lives on the base layer, including the two advance triggers.
        var layer = s.BaseLayer;

        // A full-width banner 260 pixels tall. The @-prefixed fill names a theme colour rather
        // than a literal hex value, as the other @accent and @text values in this file do.
        layer.Objects.Add(new ShapeObject
        {
            Name = "Banner", X = 0, Y = 0, Width = SlideW, Height = 260,
            Fill = "@accent1"
        });

        // The title flies in from the left over 0.6 seconds at time 0. The subtitle starts at 0.5
        // and fades, and the Start button follows at 1.0, giving a staggered entrance.
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Title", X = 80, Y = 80, Width = 1120, Height = 80,
            Text = FromPlain("Welcome to NortaRo", 48, true, "#FFFFFF"),
            Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Fly, Direction = FromLeft, Duration = 0.6 } }
        });

        // The subtitle wording depends on the showcase flag. Size 24 and the colour are passed by
        // name, leaving bold at its default.
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Subtitle", X = 80, Y = 170, Width = 1120, Height = 50,
            Text = FromPlain(showcase
                ? "A tour of fixed and responsive slides and everything on the Insert tab"
                : "A five-minute tour of the authoring features", 24, color: "#E0EAFF"),
            Timeline = { Start = 0.5, Entrance = new AnimationSpec { Effect = AnimationEffect.Fade } }
        });

        layer.Objects.Add(new TextBoxObject
        {
            Name = "Name Prompt", X = 80, Y = 320, Width = 600, Height = 40,
            Text = FromPlain("What should we call you?", 22)
        });

        // The text entry is bound to LearnerName by its Name string, not by object. Renaming the
        // variable would silently unbind the entry.
        var entry = new TextEntryObject
        {
            Name = "Name Entry", X = 80, Y = 370, Width = 420, Height = 44,
            Placeholder = "Your name", VariableName = learnerName.Name,
            Stroke = "#94A3B8", StrokeWidth = 1, CornerRadius = 4, Fill = "#FFFFFF"
        };
        entry.Accessibility.AltText = "Your name";
        layer.Objects.Add(entry);

        // Button supplies the label text, Hover and Down states and alt text. The timeline start
        // and Grow entrance are set afterwards.
        var startBtn = Button("Start Button", "Start", 80, 470);
        startBtn.Timeline.Start = 1.0;
        startBtn.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.4 };
        layer.Objects.Add(startBtn);

        // Pressing Start goes to the next slide — and so does Enter.
        layer.Triggers.Add(Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = startBtn.Id }));
        layer.Triggers.Add(Trigger.Create(new NextSlideAction(), new KeyPressEvent { Key = "Enter" }));
    }

    private static void BuildExplore(Slide s, Variable topics, Variable hint)
    {
        // Three topic tabs, each with its own details layer. A counter variable is bumped once per
        // tab, and a Next button unlocks when the count reaches three.
        var layer = s.BaseLayer;

        layer.Objects.Add(new TextBoxObject
        {
            Name = "Heading", X = 60, Y = 40, Width = 1160, Height = 60,
            Text = FromPlain("Hi %LearnerName%! Explore all three topics", 36, true, "@text")
        });

        // Each tuple is a tab title and the detail text shown on that tab's layer. The loop below
        // uses the array index for x positions and accent colours.
        var tabs = new[]
        {
            ("Layers", "Layers stack content on top of the base layer and are shown by triggers."),
            ("States", "States change how an object looks: hover, down, selected, visited and custom states."),
            ("Triggers", "Triggers perform actions when events happen, optionally guarded by conditions.")
        };

        // Next is created before the loop so its Id exists for the unlock triggers. It is added to
        // the layer after the hint objects.
        var nextBtn = Button("Next Button", "Next", 1060, 620);
        // The button starts in Disabled, a state at 0.4 opacity. The click trigger below refuses
        // to advance while it is in that state.
        nextBtn.InitialState = "Disabled";
        nextBtn.States.Add(new ObjectState { Name = "Disabled", Props = { Opacity = 0.4 } });

        for (var i = 0; i < tabs.Length; i++)
        {
            var (name, detail) = tabs[i];

            // Tabs sit at x = 60 + i × 400, giving 60, 460 and 860. At 360 wide they leave
            // 40-pixel gaps, and the last ends at 1220, a 60-pixel margin from the 1280 edge.
            // Fills are @accent2 to @accent4.
            var tab = Button(name + " Tab", name, 60 + i * 400, 160);
            tab.Width = 360; tab.Height = 140;
            tab.Fill = "@accent" + (i + 2);
            // The counting trigger below tests this state by the name Visited, so the two names
            // must match exactly.
            tab.States.Add(new ObjectState { Name = "Visited", Props = { Stroke = "#111827", StrokeWidth = 4 } });
            layer.Objects.Add(tab);

            // One layer per tab. HideOtherLayers is set so that showing one details layer is
            // flagged to hide the others. CreateLayer returns the layer; it joins s.Layers only at
            // the Add below.
            var details = s.CreateLayer(name + " Details");
            details.HideOtherLayers = true;
            details.Objects.Add(new ShapeObject
            {
                Name = "Panel", X = 60, Y = 340, Width = 1160, Height = 240,
                Fill = "#F1F5F9", Stroke = "#CBD5E1", StrokeWidth = 1, CornerRadius = 12,
                Shape = ShapeKind.RoundedRectangle
            });
            details.Objects.Add(new TextBoxObject
            {
                Name = "Detail Text", X = 90, Y = 370, Width = 1000, Height = 160,
                Text = FromPlain(detail, 24)
            });
            var close = Button("Close", "Close", 1080, 520);
            close.Width = 120; close.Height = 40;
            details.Objects.Add(close);
            // The Close trigger sits on the details layer itself and gives HideLayerAction no
            // LayerId.
            details.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = close.Id }));
            s.Layers.Add(details);

            // The tab click shows its own details layer, referenced by the layer's Id.
            layer.Triggers.Add(Trigger.Create(
                new ShowLayerAction { LayerId = details.Id },
                new ClickEvent { ObjectId = tab.Id }));

            // Each tab counts a topic, but only once per tab.
            layer.Triggers.Add(Trigger.Create(
                new AdjustVariableAction { VariableName = topics.Name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
                new ClickEvent { ObjectId = tab.Id },
                new TriggerCondition[] { new ObjectStateCondition { ObjectId = tab.Id, StateName = "Visited", Negate = true } }));
        }

        // Pressing the ? marker at the corner of the heading shows a hint.
        var hintSpot = new HotspotObject { Name = "Hint Hotspot", X = 1180, Y = 40, Width = 60, Height = 60 };
        // The hint starts in the Hidden state; the hotspot trigger moves it to Normal.
        var hintText = new TextBoxObject
        {
            Name = "Hint", X = 860, Y = 100, Width = 360, Height = 50, InitialState = "Hidden",
            Fill = "#FEF3C7",
            Text = FromPlain("Tip: visit every tab to unlock Next.", 18)
        };
        layer.Objects.Add(hintSpot);
        layer.Objects.Add(hintText);
        layer.Objects.Add(new MarkerObject
        {
            Name = "Hint Marker", X = 1194, Y = 54, Width = 32, Height = 32,
            Fill = "@accent2", Icon = "question", Title = "Need a hint?"
        });
        layer.Objects.Add(nextBtn);

        // One hotspot click fires two triggers: one reveals the hint and one sets HintShown to the
        // literal true.
        layer.Triggers.Add(Trigger.Create(
            new ChangeStateAction { ObjectId = hintText.Id, StateName = "Normal" },
            new ClickEvent { ObjectId = hintSpot.Id }));
        layer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = hint.Name, Value = ValueOperand.Literal(VarValue.FromBool(true)) },
            new ClickEvent { ObjectId = hintSpot.Id }));

        // Next unlocks once every topic has been visited.
        layer.Triggers.Add(Trigger.Create(
            new ChangeStateAction { ObjectId = nextBtn.Id, StateName = "Normal" },
            new VariableChangeEvent { VariableName = topics.Name },
            new TriggerCondition[]
            {
                new VariableCondition { VariableName = topics.Name, Operator = CompareOperator.GreaterOrEqual, Value = ValueOperand.Literal(VarValue.FromNumber(3)) }
            }));
        // The advance is guarded by Next not being Disabled. Clicks before the unlock match the
        // event but fail the condition.
        layer.Triggers.Add(Trigger.Create(
            new NextSlideAction(),
            new ClickEvent { ObjectId = nextBtn.Id },
            new TriggerCondition[]
            {
                new ObjectStateCondition { ObjectId = nextBtn.Id, StateName = "Disabled", Negate = true }
            }));
    }

    // ---- Responsive slides ----------------------------------------------

    private static void BuildOverview(Slide s)
    {
        // Responsive slides place content in ResponsiveRoot, a flow container, so most children
        // set size modes rather than X and Y.
        var root = s.ResponsiveRoot;
        root.Fill = "#F8FAFC";

        // Hero area.
        var hero = ContainerPresets.Create("hero");
        // A fixed width of 720 (the SlideH constant), capped by MaxWidth 720. On phones the width
        // switches to Fill and text scales by 0.7, so the 44-point title becomes 30.8.
        hero.Children.Add(new TextBoxObject
        {
            Name = "Hero Title", Width = SlideH, Height = 64, WidthMode = Fixed, HeightMode = SizeMode.Hug, MaxWidth = SlideH,
            Text = FromPlain("Layouts that adapt", 44, true, "#FFFFFF", Center),
            Overrides = { Mobile = { FontScale = 0.7, WidthMode = SizeMode.Fill } }
        });
        // The subtitle uses 720 on desktop, a 560 override on tablet, and Fill on phones. The
        // Tablet value also shows the cascade the column text describes.
        hero.Children.Add(new TextBoxObject
        {
            Name = "Hero Subtitle", Width = SlideH, Height = 40, HeightMode = SizeMode.Hug,
            Text = FromPlain("Resize the preview: columns stack on phones.", 22, color: "#E0EAFF", align: Center),
            Overrides = { Tablet = { Width = 560 }, Mobile = { WidthMode = SizeMode.Fill } }
        });
        root.Children.Add(hero);

        // Three equal columns.
        var columns = ContainerPresets.Create("3-columns");
        var headings = new[] { "Flow containers", "Static boxes", "Breakpoints" };
        var bodies = new[]
        {
            "Children flow in rows or columns with gap, padding, justify and align — like flexbox.",
            "Children keep percentage positions inside a box that scales with its aspect ratio.",
            "Desktop values cascade to Tablet and Mobile; override only what changes."
        };
        for (var i = 0; i < 3; i++)
        {
            var column = (ContainerObject)columns.Children[i];
            column.Fill = "#FFFFFF"; column.Stroke = "#E2E8F0"; column.StrokeWidth = 1; column.CornerRadius = 12;

            // A 48-pixel circle per column, filled with @accent1 to @accent3. Each is hidden by a
            // Mobile override, so stacked phone columns show only text.
            column.Children.Add(new ShapeObject
            {
                Name = "Icon " + (i + 1), Shape = ShapeKind.Ellipse, Width = 48, Height = 48,
                Fill = "@accent" + (i + 1),
                Overrides = { Mobile = { Hidden = true } }
            });
            column.Children.Add(new TextBoxObject
            {
                Name = "Card Title " + (i + 1), WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 32,
                Text = FromPlain(headings[i], 22, true)
            });
            column.Children.Add(new TextBoxObject
            {
                Name = "Card Body " + (i + 1), WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 80,
                Text = FromPlain(bodies[i], 16)
            });
        }
        root.Children.Add(columns);

        // Footer bar: a button at the end; centred on phones.
        var footer = new ContainerObject
        {
            Name = "Footer", Direction = LayoutDirection.Row, Justify = JustifyContent.End,
            WidthMode = Fill, HeightMode = SizeMode.Hug, Width = 100, Height = 0.0,
            Overrides = { Mobile = { Justify = JustifyContent.Center } }
        };
        var next = Button("Next Button", "Next", 0, 0);
        next.Overrides.Mobile.WidthMode = SizeMode.Fill;
        footer.Children.Add(next);
        root.Children.Add(footer);

        // The trigger lives on the base layer's trigger list although the button sits inside the
        // responsive tree. The link is only the button's Id.
        s.BaseLayer.Triggers.Add(Trigger.Create(new NextSlideAction(),
            new ClickEvent { ObjectId = next.Id }));
    }

    private static void BuildStaticBox(Slide s)
    {
        // Title followed by a static-box diagram whose children use percentage geometry, plus a
        // Note layer opened from a marker.
        var root = s.ResponsiveRoot;

        root.Children.Add(new TextBoxObject
        {
            Name = "Diagram Title", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 48,
            Text = FromPlain("A static box keeps its composition", 32, true)
        });

        // Static box used as a diagram: the positions inside are percentages.
        var diagram = ContainerPresets.Create("static-box");
        diagram.Fill = "#E0F2FE"; diagram.CornerRadius = 8;
        // The Sun is 15% wide and 26.7% tall. In a box with a 16:9 shape such as 1280 by 720, that
        // is 192 by about 192 pixels, a circle.
        diagram.Children.Add(new ShapeObject
        {
            Name = "Sun", Shape = ShapeKind.Ellipse, X = 70, Y = 10, Width = 15, Height = 26.7,
            WidthMode = Percent, HeightMode = Percent, Fill = "@accent2"
        });
        // The Ground starts at 75% and is 25% tall, so it ends exactly at 100%, the bottom edge,
        // and spans the full width.
        diagram.Children.Add(new ShapeObject
        {
            Name = "Ground", X = 0, Y = 75, Width = 100, Height = 25,
            WidthMode = Percent, HeightMode = Percent, Fill = "@accent3"
        });
        // Marker at 20% across and 55% down. Its Content is the note text attached to the marker
        // itself.
        var marker = new MarkerObject
        {
            Name = "Info Marker", X = 20, Y = 55, Width = 32, Height = 32,
            Fill = "@accent1", Title = "Percent positions",
            Content = FromPlain("Everything here is positioned in % of the box.", 16)
        };
        diagram.Children.Add(marker);
        root.Children.Add(diagram);

        // Pressing the marker opens a layer; the slide moves on when its timeline ends.
        var noteLayer = s.CreateLayer("Note");
        noteLayer.ResponsiveRoot.Children.Add(new TextBoxObject
        {
            Name = "Note Text", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 40,
            Fill = "#FEF3C7", Text = FromPlain("Layers work on responsive slides too.", 18)
        });
        s.Layers.Add(noteLayer);

        s.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = noteLayer.Id },
            new ClickEvent { ObjectId = marker.Id }));
        // When the base timeline ends, the slide runs NextSlideAction through a trigger. Advance
        // is set to ByUser, so the move forward comes from that trigger rather than from the
        // slide's advance setting.
        s.BaseLayer.Triggers.Add(Trigger.Create(new NextSlideAction(),
            new TimelineEndsEvent()));
        s.Advance = SlideAdvance.ByUser;
    }

    // ---- Quiz -------------------------------------------------------------

    private static void BuildQuestion1(Slide s)
    {
        var layer = s.BaseLayer;

        // A multiple-choice question worth 10 points with exactly one choice flagged correct. The
        // other two choices are distractors.
        var question = new QuizQuestionObject
        {
            Name = "Question 1", X = 140, Y = 80, Width = 1000, Height = 440,
            QuestionType = MultipleChoice,
            Prompt = "Which object kind changes how something looks when the learner hovers or clicks?",
            Points = 10
        };
        question.Choices.Add(new QuizChoice { Text = "Layers" });
        question.Choices.Add(new QuizChoice { Text = "States", IsCorrect = true });
        question.Choices.Add(new QuizChoice { Text = "Variables" });
        layer.Objects.Add(question);

        var submit = Button("Submit Button", "Submit", 980, 580);
        layer.Objects.Add(submit);
        // The Submit click evaluates the question by its Id.
        layer.Triggers.Add(Trigger.Create(
            new SubmitInteractionAction { ObjectId = question.Id },
            new ClickEvent { ObjectId = submit.Id }));

        // Called after the question and its submit trigger are in place, so MakeNative sees the
        // populated choices on the slide.
        ChoiceObjects.MakeNative(s, question);
    }

    private static void BuildQuestion2(Slide s)
    {
        // A responsive question: the submit button aligns to the end, stretched on phones.
        var root = s.ResponsiveRoot;

        // Fills the width of the root and hugs its height, starting from 300. True is the correct
        // choice.
        var question = new QuizQuestionObject
        {
            Name = "Question 2",
            WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 300,
            QuestionType = QuestionType.TrueFalse,
            Prompt = "Tablet values are inherited from Desktop unless they are overridden.",
            Points = 10
        };
        question.Choices.Add(new QuizChoice { Text = "True", IsCorrect = true });
        question.Choices.Add(new QuizChoice { Text = "False" });
        root.Children.Add(question);

        var submit = Button("Submit Button", "Submit", 0, 0);
        // Submit aligns to the end of the flow on larger screens. On phones an override stretches
        // it across the width.
        submit.AlignSelf = AlignSelf.End;
        submit.Overrides.Mobile.AlignSelf = AlignSelf.Stretch;
        root.Children.Add(submit);

        s.BaseLayer.Triggers.Add(Trigger.Create(
            new SubmitInteractionAction { ObjectId = question.Id },
            new ClickEvent { ObjectId = submit.Id }));
    }

    private static void BuildResults(Slide s, Slide welcome)
    {
        var layer = s.BaseLayer;

        // All results text sits on the base layer, at fixed positions under a 1280-wide canvas.
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Results Title", X = 80, Y = 80, Width = 1120, Height = 60,
            Text = FromPlain("Your results", 40, true)
        });

        // The text mixes the learner's name with the quiz score percentage reference.
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Score", X = 80, Y = 170, Width = 1120, Height = 50,
            Text = FromPlain("%LearnerName%, you scored %Quiz.ScorePercent%%.", 26)
        });

        // The default look is the failing verdict. The Passed state swaps in both a green fill and
        // new text, so only one state change is needed.
        var verdict = new TextBoxObject
        {
            Name = "Verdict", X = 80, Y = 250, Width = 600, Height = 50,
            Fill = "#FEE2E2",
            Text = FromPlain("Not quite — review and try again.", 22)
        };
        verdict.States.Add(new ObjectState { Name = "Passed", Props = { Fill = "#DCFCE7" }, Text = FromPlain("Well done — you passed!", 22) });
        layer.Objects.Add(verdict);

        var retry = Button("Retry Button", "Start Over", 80, 360);
        retry.Width = 200;
        layer.Objects.Add(retry);

        // When the timeline starts, the verdict moves to Passed if the variable Quiz.Passed equals
        // true. Otherwise it keeps the default failing look.
        layer.Triggers.Add(Trigger.Create(
            new ChangeStateAction { ObjectId = verdict.Id, StateName = "Passed" },
            new TimelineStartsEvent(),
            new TriggerCondition[]
            {
                new VariableCondition { VariableName = "Quiz.Passed", Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromBool(true)) }
            }));
        // Start Over jumps to the Welcome slide by Id, the reason BuildResults receives that
        // slide.
        layer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = welcome.Id },
            new ClickEvent { ObjectId = retry.Id }));
    }

    /// <summary>
    /// Shared factory for every button in the file. It sets bold white size-18 text centred both
    /// ways, a Hover state at 0.9 opacity, a Down state with a darker fill, and alt text equal to
    /// the label. Width and height keep the defaults from ObjectKinds.Create unless the caller
    /// changes them.
    /// </summary>
    private static ButtonObject Button(string name, string label, double x, double y)
    {
        var button = ObjectKinds.Create<ButtonObject>(name);
        button.X = x; button.Y = y;
        button.Text = FromPlain(label, 18, true, "#FFFFFF", Center, verticalAlign: VerticalTextAlign.Middle);
        button.States.Add(new ObjectState { Name = "Hover", Props = { Opacity = 0.9 } });
        button.States.Add(new ObjectState { Name = "Down", Props = { Fill = "#1E40AF" } });
        button.Accessibility.AltText = label;
        return button;
    }


    // ---- Showcase media slides -------------------------------------------

    /// <summary>
    /// A picture, a captioned video, audio, a 3D model and an HTML widget on a
    /// responsive slide, laid out in two rows of two columns.
    /// </summary>
    private static void BuildResponsiveMedia(Slide s, DemoMedia media)
    {
        // Two rows built from two separate 2-columns presets. Each takes Children[0] and
        // Children[1] as containers, so the preset must supply at least two.
        var root = s.ResponsiveRoot;
        root.Fill = "#F8FAFC";

        root.Children.Add(new TextBoxObject
        {
            Name = "Media Title", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 48,
            Text = FromPlain("Pictures, video, sound, 3D and HTML", 32, true, "@text"),
            Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 0.5 } }
        });

        var columns = ContainerPresets.Create("2-columns");
        var left = (ContainerObject)columns.Children[0];
        var right = (ContainerObject)columns.Children[1];

        // Aspect ratio is width over height, as in the character sizing below: at 400 pixels wide
        // the picture would be 250 tall. It fills its column and hugs that height.
        var picture = new ImageObject
        {
            Name = "Lake Picture", AssetId = media.Picture.Id,
            WidthMode = Fill, HeightMode = SizeMode.Hug, Width = 100, AspectRatio = 1.6,
            CornerRadius = 12,
            Accessibility = { AltText = "A calm lake with mountains behind a turquoise railing" }
        };
        left.Children.Add(picture);
        left.Children.Add(new TextBoxObject
        {
            Name = "Picture Caption", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 30,
            Text = FromPlain("Insert > Picture: the picture keeps its shape at every width.", 16, color: "@text")
        });

        // Arguments go asset, slide, width, name, height. The width and height are the 1280 by 720
        // constants.
        var video = RecordedVideo.Create(media.Video, s, SlideW, "Field Video", SlideH);
        video.Accessibility.AltText = "A dog runs through a green field towards its owner";
        // Captions ride along as a sidecar track — press CC in the player.
        video.CaptionTracks.Add(new CaptionTrack
        {
            Language = "en", Label = "English",
            Cues =
            {
                new CaptionCue { Start = 0, End = 3.0, Text = "A sunny afternoon in the field." },
                new CaptionCue { Start = 3.0, End = 6.5, Text = "The dog runs ahead through the crops..." },
                new CaptionCue { Start = 6.5, End = 9.3, Text = "...and checks that everyone is following." }
            }
        });
        video.Transcript = "A dog runs ahead of its owner through a green field on a sunny afternoon.";
        right.Children.Add(video);
        right.Children.Add(new TextBoxObject
        {
            Name = "Video Caption", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 30,
            Text = FromPlain("Insert > Video, with closed captions (CC in the player).", 16, color: "@text")
        });

        // Audio with visible controls, full column width and 48 pixels tall, placed under the
        // video in the right column.
        var audio = new AudioObject
        {
            Name = "Chime", AssetId = media.Chime.Id, ShowControls = true,
            WidthMode = Fill, Width = 100, Height = 48,
            Accessibility = { AltText = "A short three-note chime" }
        };
        right.Children.Add(audio);

        root.Children.Add(columns);

        // Second row: 3D model and an HTML widget.
        var row2 = ContainerPresets.Create("2-columns");
        var left2 = (ContainerObject)row2.Children[0];
        var right2 = (ContainerObject)row2.Children[1];

        var globe = new Model3DObject
        {
            Name = "Globe", AssetId = media.Globe.Id,
            WidthMode = Fill, HeightMode = SizeMode.Hug, Width = 100, Height = 300, AspectRatio = 1.6,
            LearnerRotate = true, LearnerPanZoom = true, RotationX = 15,
            Accessibility = { AltText = "A 3D globe you can turn with the mouse or a finger" }
        };
        // The collection expression replaces any existing emphasis list with this single spec.
        // Turntable starts at 0.5 seconds, lasts 6 and loops.
        globe.Timeline.Emphasis = [new EmphasisSpec
        {
            Kind = Turntable, Start = 0.5, Duration = 6, Loop = true
        }];
        left2.Children.Add(globe);
        left2.Children.Add(new TextBoxObject
        {
            Name = "Globe Caption", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 30,
            Text = FromPlain("Insert > 3D Model: drag to turn the globe.", 16, color: "@text")
        });

        // The web object shows imported HTML by asset Id. It has a stroke and rounded corners
        // matching the picture.
        var widget = new WebObject
        {
            Name = "HTML Code", Source = WebSourceKind.Html, HtmlAssetId = media.Html.Id, Title = "Course facts",
            WidthMode = Fill, HeightMode = SizeMode.Hug, Width = 100, Height = 240, AspectRatio = 1.6,
            Stroke = "#CBD5E1", StrokeWidth = 1, CornerRadius = 12
        };
        right2.Children.Add(widget);
        right2.Children.Add(new TextBoxObject
        {
            Name = "Web Caption", WidthMode = Fill, HeightMode = SizeMode.Hug, Height = 30,
            Text = FromPlain("Insert > Web Object > HTML Code: your own markup and script.", 16, color: "@text")
        });

        root.Children.Add(row2);
    }

    /// <summary>Charts, tables, equations and a diagram.</summary>
    private static void BuildDataSlide(Slide s)
    {
        // Four objects on the base layer with staggered entrances: the chart at 0, the table at
        // 0.4, the equation at 0.8 and the diagram at 1.2 seconds.
        var layer = s.BaseLayer;

        layer.Objects.Add(Heading("Data Title", "Charts, tables, equations and diagrams"));

        var chart = ObjectKinds.Create<ChartObject>("Study Chart");
        chart.Type = ChartType.Column;
        chart.X = 60; chart.Y = 120; chart.Width = 560; chart.Height = 300;
        chart.Title = "Hours spent by activity";
        // Four categories and two series, each holding four values in category order. A series
        // with a different count would not line up with the categories.
        chart.Data = new ChartData
        {
            Categories = new[] { "Video", "Reading", "Practice", "Quiz" },
            Series = new[]
            {
                new ChartSeries { Name = "Week 1", Values = new[] { 3d, 2, 4, 1 } },
                new ChartSeries { Name = "Week 2", Values = new[] { 2d, 3, 5, 2 } }
            }
        };
        chart.ValueAxisTitle = "Hours"; chart.ShowValues = true;
        // Alt text is derived from the chart type and title, so it is set after both are assigned.
        chart.Accessibility.AltText = ChartAltText.For(chart.Type, chart.Title);
        chart.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Wipe, Direction = FromBottom, Duration = 0.7 };
        layer.Objects.Add(chart);

        // The table is 4 by 3 with a 560 by 200 size. The loop reads Grid[r, c] for r below 4 and
        // c below 3, matching the cells array, so both sizes must change together.
        var table = TableCommands.Create(4, 3, 560, 200);
        table.Name = "Feature Table"; table.X = 660; table.Y = 120;
        var cells = new[,]
        {
            { "Insert", "Object", "Try it on" },
            { "Media", "Picture, video, audio", "Media That Adapts" },
            { "Media", "360° image and video", "360° slides" },
            { "Interactive", "Slider, dial, drop-down", "Try the Inputs" }
        };
        for (var r = 0; r < 4; r++)
            for (var c = 0; c < 3; c++)
            {
                var cell = table.Grid[r, c];
                // Row 0 is the header: bold, white text, an @accent1 fill. Other rows use @text.
                cell.Text = FromPlain(cells[r, c], 15, bold: r == 0, color: r == 0 ? "#FFFFFF" : "@text");
                // Below the header, even rows get the light grey fill and odd rows white. Row 1 is
                // white, row 2 grey and row 3 white.
                cell.Fill = r == 0 ? "@accent1" : r % 2 == 0 ? "#F1F5F9" : "#FFFFFF";
            }
        table.Timeline.Start = 0.4;
        table.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 0.6 };
        layer.Objects.Add(table);

        var equation = ObjectKinds.Create<EquationObject>("Quadratic Formula");
        // A verbatim string, so the LaTeX backslashes reach the equation unescaped. The alt text
        // spells the formula out in words.
        equation.Latex = @"x = \frac{-b \pm \sqrt{b^2 - 4ac}}{2a}";
        equation.FontSize = 30; equation.X = 660; equation.Y = 350; equation.Width = 560; equation.Height = 90;
        equation.Accessibility.AltText = "x equals minus b plus or minus the square root of b squared minus 4 a c, all over 2 a";
        equation.Timeline.Start = 0.8;
        equation.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Zoom, Duration = 0.5 };
        layer.Objects.Add(equation);

        var diagram = ObjectKinds.Create<DiagramObject>("Course Process");
        // The diagram outline is one step per newline-separated line, four chevrons here.
        diagram.Type = DiagramType.ProcessChevron; diagram.Outline = "Plan\nBuild\nPreview\nPublish";
        diagram.X = 60; diagram.Y = 470; diagram.Width = 1160; diagram.Height = 150;
        diagram.Timeline.Start = 1.2;
        diagram.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Fly, Direction = FromLeft, Duration = 0.6 };
        layer.Objects.Add(diagram);
    }

    /// <summary>Icons, a standing character with speech, and motion paths.</summary>
    private static void BuildMotionSlide(Slide s, DemoMedia? media)
    {
        // The base layer lasts six seconds, long enough for the staggered entrances and emphasis
        // starts up to 2.4 seconds.
        var layer = s.BaseLayer;
        layer.Duration = 6;

        layer.Objects.Add(Heading("Motion Title", "Icons, characters and motion"));

        // A row of outline icons from the bundled pack.
        var icons = new[] { ("rocket", "Launch"), ("lightbulb", "Idea"), ("trophy", "Win"), ("heart", "Care") };
        for (var i = 0; i < icons.Length; i++)
        {
            var (iconName, label) = icons[i];
            var icon = new ShapeObject { Name = label + " Icon" };
            IconInsertion.Apply(icon, NortaRo.Core.Shapes.Icons.IconOutline.Resolve(iconName));
            // Icons sit at x = 80 + i × 110: 80, 190, 300 and 410. Each is 72 pixels square, with
            // a stroke width from ProportionalStroke(72) so the outline stays in proportion.
            icon.X = 80 + i * 110; icon.Y = 140; icon.Width = icon.Height = 72;
            icon.Stroke = "@accent" + (i + 1); icon.StrokeWidth = NortaRo.Core.Shapes.Icons.IconOutline.ProportionalStroke(72);
            // Entrances start 0, 0.2, 0.4 and 0.6 seconds. Emphasis alternates Pulse for even
            // indexes and Wave for odd ones, starting at 1.5, 1.8, 2.1 and 2.4.
            icon.Timeline.Start = 0.2 * i;
            icon.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.4 };
            icon.Timeline.Emphasis = [new EmphasisSpec
                { Kind = i % 2 == 0 ? EmphasisKind.Pulse : EmphasisKind.Wave, Start = 1.5 + 0.3 * i }];
            layer.Objects.Add(icon);
        }
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Icons Note", X = 80, Y = 230, Width = 440, Height = 60,
            Text = FromPlain("Insert > Icons: outline icons take the theme colours and emphasis effects.", 16, color: "@text")
        });

        // Motion path: a ball arcs across the bottom of the slide.
        var ball = new ShapeObject
        {
            Name = "Ball", Shape = ShapeKind.Ellipse, X = 80, Y = 330, Width = 56, Height = 56, Fill = "@accent2",
            Timeline = { Start = 1, Entrance = new AnimationSpec { Effect = AnimationEffect.Bounce, Duration = 0.6 } }
        };
        // One arc motion path, replacing any existing list. It is created with 380 and 0 inside
        // the slide bounds.
        ball.Timeline.Paths = [MotionPathFactory.Create(MotionPathKind.Arc, 380, 0, SlideW, SlideH)];
        layer.Objects.Add(ball);
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Motion Note", X = 80, Y = 410, Width = 440, Height = 60, Timeline = { Start = 2, Entrance = new AnimationSpec { Effect = AnimationEffect.Fade } },
            Text = FromPlain("Animations tab: entrance, emphasis and exit effects, plus motion paths.", 16, color: "@text")
        });

        // A standing character with speech bubbles and mood buttons (the
        // buttons switch the character's own states rather than a face layer).
        var figures = OpenPeeps.Default.Presets.Where(p => p.Figure == CharacterFigure.Standing).ToList();
        var guy = CharacterCommands.Create(OpenPeeps.Default, figures.Count > 0 ? figures[0].Id : null, "Guide");
        guy.Height = 420;
        // Width follows height times aspect ratio, rounded to one decimal. With an aspect of 0.5,
        // 420 tall gives 210 wide.
        guy.Width = Math.Round(guy.Height * guy.AspectRatio, 1);
        // The bottom edge sits 40 pixels above the slide bottom: y = 720 − 420 − 40 = 260.
        guy.X = 900; guy.Y = SlideH - guy.Height - 40;
        guy.Accessibility.AltText = "Your guide";
        // Only the Happy and Concerned expressions are offered. The ?. means nothing executes when
        // AddExpressionStates returns null.
        CharacterCommands.AddExpressionStates(guy,
            OpenPeeps.Default.Expressions.Where(e => e.StateName is "Happy" or "Concerned"))?.Execute();
        guy.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Fly, Direction = FromRight, Duration = 0.7 };
        layer.Objects.Add(guy);

        var speech = new TextBoxObject
        {
            Name = "Speech", X = 600, Y = 150, Width = 280, Height = 110,
            Fill = "#FFFFFF", Stroke = "#CBD5E1", StrokeWidth = 1, CornerRadius = 16,
            Text = FromPlain("Insert > Character. Click a mood and watch my face change.", 18),
            Timeline = { Start = 0.8, Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.4 } }
        };
        layer.Objects.Add(speech);

        // Happy switches the character to Happy, and Worried switches it to the state named
        // Concerned. Both buttons are resized to 140 by 44.
        var happy = Button("Happy Button", "Happy", 600, 290);
        var worried = Button("Worried Button", "Worried", 600, 350);
        happy.Width = worried.Width = 140; happy.Height = worried.Height = 44;
        worried.Fill = "@accent3";
        layer.Objects.Add(happy); layer.Objects.Add(worried);
        layer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = guy.Id, StateName = "Happy" },
            new ClickEvent { ObjectId = happy.Id }));
        layer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = guy.Id, StateName = "Concerned" },
            new ClickEvent { ObjectId = worried.Id }));

        // A looping Lottie animation next to the character.
        if (media != null)
        {
            // The Lottie info comes from parsing DemoMedia.LottieJson. The clip is the imported
            // media.Lottie asset, placed at 240 by 120 and set to autoplay and loop.
            var lottieInfo = LottieImport.Parse(DemoMedia.LottieJson);
            var dots = LottieInsert.Create("Bouncing Dots", media.Lottie, lottieInfo, SlideW, SlideH, false);
            dots.X = 80; dots.Y = 520; dots.Width = 240; dots.Height = 120;
            dots.AutoPlay = true; dots.Loop = true;
            dots.Accessibility.AltText = "Three bouncing dots";
            layer.Objects.Add(dots);
            layer.Objects.Add(new TextBoxObject
            {
                Name = "Lottie Note", X = 340, Y = 555, Width = 240, Height = 60,
                Text = FromPlain("Insert > Animation: Lottie files play as crisp vectors.", 16, color: "@text")
            });
        }
    }

    /// <summary>A 360° image with hotspots, reacted to by a trigger.</summary>
    private static void BuildPanoramaSlide(Slide s, DemoMedia media)
    {
        var layer = s.BaseLayer;
        // The panorama covers the whole 1280 by 720 slide. Other objects on the layer draw over
        // it.
        var panorama = ObjectKinds.Create<PanoramaObject>("Lake Panorama");
        panorama.AssetId = media.Panorama.Id;
        panorama.X = 0; panorama.Y = 0; panorama.Width = SlideW; panorama.Height = SlideH;
        panorama.Accessibility.AltText = "A 360 degree view of a lake shore with mountains";

        // Hotspots are placed by yaw and pitch rather than X and Y. The Mountains hotspot only
        // opens its note; no trigger watches it.
        var mountains = new PanoramaHotspot
        {
            Label = "Mountains", Yaw = 0, Pitch = 8, Icon = PanoramaHotspotIcon.Info,
            Body = FromPlain("Drag to look around. Hotspots open notes like this one.", 16)
        };
        var town = new PanoramaHotspot
        {
            Label = "Town", Yaw = 70, Pitch = 2, Icon = PanoramaHotspotIcon.Pin,
            Body = FromPlain("Hotspots can also fire triggers: this one counts your discoveries.", 16)
        };
        panorama.Hotspots.Add(mountains);
        panorama.Hotspots.Add(town);
        layer.Objects.Add(panorama);

        var status = new TextBoxObject
        {
            Name = "Panorama Hint", X = 40, Y = 30, Width = 560, Height = 56,
            Fill = "#0F172ACC", CornerRadius = 10,
            Text = FromPlain("Insert > 360° Image: drag to look around, then open the hotspots.", 18,
                color: "#FFFFFF", align: Left, verticalAlign: VerticalTextAlign.Middle)
        };
        // The Found state swaps the hint's fill and text together. The fill stays translucent by
        // its eight-digit colour like the default.
        status.States.Add(new ObjectState
        {
            Name = "Found", Props = { Fill = "#15803DCC" },
            Text = FromPlain("You found the town hotspot!", 18, color: "#FFFFFF", verticalAlign: VerticalTextAlign.Middle)
        });
        layer.Objects.Add(status);

        // Opening the Town hotspot, identified by panorama Id and hotspot Id, moves the hint to
        // Found.
        layer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = status.Id, StateName = "Found" },
            new PanoramaHotspotEvent { ObjectId = panorama.Id, HotspotId = town.Id }));
    }

    /// <summary>A video played on the inside of a sphere, with a timed hotspot.</summary>
    private static void BuildVideo360Slide(Slide s, DemoMedia media)
    {
        var layer = s.BaseLayer;
        // The video is created as a normal recorded video, then turned into a mono sphere video.
        // It loops.
        var video = RecordedVideo.Create(media.Video360, s, SlideW, "Field 360 Video", SlideH);
        Video360.MakeSphere(video, s, SlideW, SlideH, VideoStereoLayout.Mono);
        video.Loop = true;
        video.Accessibility.AltText = "A 360 degree video of a dog running through a field";
        // The hotspot is shown only from 2 to 8 seconds of playback.
        video.Hotspots.Add(new PanoramaHotspot
        {
            Label = "Follow the dog", Yaw = 0, Pitch = -10, Icon = PanoramaHotspotIcon.Star,
            ShowFrom = 2, ShowUntil = 8,
            Body = FromPlain("Timed hotspots appear only while their part of the video plays.", 16)
        });
        layer.Objects.Add(video);

        var status = new TextBoxObject
        {
            Name = "Video 360 Hint", X = 40, Y = 30, Width = 600, Height = 56,
            Fill = "#0F172ACC", CornerRadius = 10,
            Text = FromPlain("Insert > 360° Video: press play, then drag to look all around.", 18,
                color: "#FFFFFF", align: Left, verticalAlign: VerticalTextAlign.Middle)
        };
        layer.Objects.Add(status);
    }

    /// <summary>Each new input drives a variable; a chart reads the confidence live.</summary>
    private static void BuildInputs(Slide s, Variable confidence, Variable rating, Variable wantsTips, Variable favourite)
    {
        // Each control is bound to a variable by Name. The slider and the meter share Confidence,
        // so moving one updates what the other reads.
        var layer = s.BaseLayer;
        layer.Objects.Add(Heading("Inputs Title", "Try the inputs: each one sets a variable"));

        layer.Objects.Add(Label("Slider Label", "How confident do you feel? (slider)", 60, 120));
        var slider = ObjectKinds.Create<SliderObject>("Confidence Slider");
        slider.X = 60; slider.Y = 160; slider.Width = 420; slider.Height = 36;
        // The slider runs 0 to 100 in steps of 10, starting at 50, the Confidence initial value.
        slider.Minimum = 0; slider.Maximum = 100; slider.Step = 10; slider.Value = 50;
        slider.VariableName = confidence.Name;
        slider.Accessibility.AltText = "Confidence from 0 to 100";
        layer.Objects.Add(slider);

        var meter = ObjectKinds.Create<ProgressObject>("Confidence Meter");
        meter.X = 60; meter.Y = 210; meter.Width = 420; meter.Height = 20;
        meter.Minimum = 0; meter.Maximum = 100; meter.Value = 50;
        meter.Label = ProgressLabel.Percent;
        meter.VariableName = confidence.Name;
        layer.Objects.Add(meter);

        layer.Objects.Add(Label("Dial Label", "Rate the course from 1 to 5 (dial)", 60, 260));
        var dial = ObjectKinds.Create<DialObject>("Rating Dial");
        dial.X = 60; dial.Y = 300; dial.Width = 130; dial.Height = 130;
        // The dial runs 1 to 5 in steps of 1, starting at 3, the Rating initial value.
        dial.Minimum = 1; dial.Maximum = 5; dial.Step = 1; dial.Value = 3;
        dial.ShowValue = true;
        dial.VariableName = rating.Name;
        dial.Accessibility.AltText = "Course rating from 1 to 5";
        layer.Objects.Add(dial);

        var checkbox = ObjectKinds.Create<CheckboxObject>("Tips Checkbox");
        checkbox.X = 230; checkbox.Y = 320; checkbox.Width = 260; checkbox.Height = 36;
        checkbox.Text = FromPlain("Send me tips (checkbox)", 18);
        checkbox.VariableName = wantsTips.Name;
        layer.Objects.Add(checkbox);

        layer.Objects.Add(Label("Drop-down Label", "Favourite feature (drop-down)", 230, 370));
        var dropdown = ObjectKinds.Create<DropdownObject>("Feature Drop-down");
        dropdown.X = 230; dropdown.Y = 405; dropdown.Width = 260; dropdown.Height = 40;
        // Drop-down items are plain strings. The chosen one goes into the FavouriteFeature text
        // variable, which starts as nothing yet.
        dropdown.Items = new List<string> { "responsive slides", "360° media", "triggers", "quizzes" };
        dropdown.Placeholder = "Choose one";
        dropdown.VariableName = favourite.Name;
        dropdown.Accessibility.AltText = "Favourite feature";
        layer.Objects.Add(dropdown);

        // A live bar chart bound to the Confidence variable.
        var live = ObjectKinds.Create<ChartObject>("Live Chart");
        live.Type = ChartType.Bar; live.X = 560; live.Y = 110; live.Width = 660; live.Height = 230;
        live.Title = "Your answers, live";
        // The first value mirrors the initial Confidence of 50. The second, 60, is the initial
        // rating 3 times 20, to fit the 0 to 100 axis. Only series 0, category 0 is bound to
        // Confidence below.
        live.Data = new ChartData
        {
            Categories = new[] { "Confidence", "Rating x 20" },
            Series = new[] { new ChartSeries { Name = "You", Values = new[] { 50d, 60 } } }
        };
        live.ShowLegend = false; live.ShowValues = true;
        live.AxisMin = 0; live.AxisMax = 100;
        live.VariableName = confidence.Name; live.BoundSeries = 0; live.BoundCategory = 0;
        live.Accessibility.AltText = "Bar chart of your confidence";
        layer.Objects.Add(live);

        // The summary reads all four showcase variables through % references, on two lines split
        // by the newline.
        var summary = new TextBoxObject
        {
            Name = "Summary", X = 560, Y = 360, Width = 660, Height = 130, Fill = "#F1F5F9", CornerRadius = 12,
            Text = FromPlain("Confidence: %Confidence%  •  Rating: %Rating%\nTips: %WantsTips%  •  Favourite: %FavouriteFeature%", 20)
        };
        layer.Objects.Add(summary);

        // A five-star rating reveals a congratulations note (a condition plus a state).
        var compliment = new TextBoxObject
        {
            Name = "Top Rating", X = 560, Y = 505, Width = 660, Height = 48, Fill = "#FEF3C7", CornerRadius = 10,
            Text = FromPlain("Five stars, thank you!", 20, true, align: Left, verticalAlign: VerticalTextAlign.Middle),
            InitialState = "Hidden",
            Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.3 } }
        };
        layer.Objects.Add(compliment);
        // Two triggers on each Rating change cover every dial value from 1 to 5. A value of 5
        // shows the note (Normal), and anything below 5 hides it again.
        layer.Triggers.Add(Trigger.Create(
            new ChangeStateAction { ObjectId = compliment.Id, StateName = "Normal" },
            new VariableChangeEvent { VariableName = rating.Name },
            new TriggerCondition[] { new VariableCondition { VariableName = rating.Name, Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromNumber(5)) } }));
        layer.Triggers.Add(Trigger.Create(
            new ChangeStateAction { ObjectId = compliment.Id, StateName = "Hidden" },
            new VariableChangeEvent { VariableName = rating.Name },
            new TriggerCondition[] { new VariableCondition { VariableName = rating.Name, Operator = CompareOperator.LessThan, Value = ValueOperand.Literal(VarValue.FromNumber(5)) } }));

        // Timer counting up while the learner is on this slide.
        var timer = ObjectKinds.Create<TimerObject>("Slide Timer");
        timer.X = 60; timer.Y = 470; timer.Width = 110; timer.Height = 110;
        timer.Mode = TimerMode.CountUp; timer.Display = TimerDisplay.Dial; timer.Duration = 120;
        layer.Objects.Add(timer);
        layer.Objects.Add(Label("Timer Label", "A timer counts the time you spend here.", 190, 510));
    }

    // ---- More question types ---------------------------------------------

    private static QuizQuestionObject MultipleResponse()
    {
        // The default question is created first, and its choices are cleared before the four
        // replacements. Three are correct, so all three must be picked.
        var q = QuestionTypes.CreateDefault(QuestionType.MultipleResponse);
        q.Name = "Question 3";
        q.Prompt = "Which of these can a trigger do? Select all that apply.";
        q.Choices.Clear();
        q.Choices.Add(new QuizChoice { Text = "Show a layer", IsCorrect = true });
        q.Choices.Add(new QuizChoice { Text = "Change an object's state", IsCorrect = true });
        q.Choices.Add(new QuizChoice { Text = "Adjust a variable", IsCorrect = true });
        q.Choices.Add(new QuizChoice { Text = "Rename the course file" });
        return q;
    }

    private static QuizQuestionObject Matching()
    {
        // Default matching spec with its pairs cleared. Each pair is a prompt and the answer that
        // belongs with it.
        var q = QuestionTypes.CreateDefault(MatchingDragDrop);
        q.Name = "Question 4"; q.Prompt = "Match each Insert-tab object with what it does.";
        var spec = q.EnsureSpec();
        spec.Pairs.Clear();
        spec.Pairs.Add(new MatchPair { Prompt = "Slider", Answer = "Picks a number in a range" });
        spec.Pairs.Add(new MatchPair { Prompt = "Marker", Answer = "Opens a note on the slide" });
        spec.Pairs.Add(new MatchPair { Prompt = "360° image", Answer = "Lets you look all around" });
        return q;
    }

    private static QuizQuestionObject Sequence()
    {
        // Default sequence spec with its items cleared and refilled, one QuizChoice per step, in
        // listed order.
        var q = QuestionTypes.CreateDefault(SequenceDragDrop);
        q.Name = "Question 5"; q.Prompt = "Put the steps of making a course in order.";
        var spec = q.EnsureSpec();
        spec.Items.Clear();
        foreach (var item in new[] { "Plan the topics", "Build the slides", "Preview and test", "Publish" })
            spec.Items.Add(new QuizChoice { Text = item });
        return q;
    }

    private static QuizQuestionObject Numeric()
    {
        // The numeric spec compares for equality against 3.
        var q = QuestionTypes.CreateDefault(QuestionType.Numeric);
        q.Name = "Question 6"; q.Prompt = "How many breakpoints does a responsive slide have (Desktop, Tablet and Mobile)?";
        var spec = q.EnsureSpec();
        spec.Comparison = NumericComparison.Equal;
        spec.NumberValue = 3;
        return q;
    }

    /// <summary>
    /// Gives every extra question the same frame: 1000 by 480 at (140, 60) with fixed height, 10
    /// points, and a Submit button at (980, 600) wired to evaluate it. Only multiple-response
    /// questions get native choice objects here.
    /// </summary>
    private static void BuildQuestion(Slide s, QuizQuestionObject q)
    {
        q.X = 140; q.Y = 60; q.Width = 1000; q.Height = 480; q.HeightMode = SizeMode.Fixed;
        q.Points = 10;
        s.BaseLayer.Objects.Add(q);
        var submit = Button("Submit Button", "Submit", 980, 600);
        s.BaseLayer.Objects.Add(submit);
        s.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction { ObjectId = q.Id },
            new ClickEvent { ObjectId = submit.Id }));
        if (q.QuestionType is QuestionType.MultipleResponse) ChoiceObjects.MakeNative(s, q);
    }

    private static TextBoxObject Heading(string name, string text) => new()
    {
        Name = name, X = 60, Y = 36, Width = 1160, Height = 60,
        Text = FromPlain(text, 34, true, "@text"),
        Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 0.5 } }
    };

    private static TextBoxObject Label(string name, string text, double x, double y) => new()
    {
        Name = name, X = x, Y = y, Width = 440, Height = 32,
        Text = FromPlain(text, 18, color: "@text")
    };
}
