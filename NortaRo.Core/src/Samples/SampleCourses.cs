/*
 * Builds five ready-made sample courses as in-memory Project objects and lists them in a static
 * catalogue that can be searched by id. Each catalogue entry holds a builder delegate, and the
 * project is built only when that delegate is invoked. Four builders start from NewProject, which
 * sets the title and description, adds a built-in theme and runs ProjectThemes.EnsureSetup; the
 * tour builder starts from SampleProjects.CreateShowcase instead. The builders add scenes, slides,
 * layers, objects, variables and triggers through the shared helpers Banner, Bubble, Text and
 * Button, which hold the common sizes and styling. Triggers refer to objects, layers, slides and
 * variables by Id or Name, so each target is created before the trigger that points at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Animation;
using NortaRo.Core.Characters;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Samples;

public static class SampleCourses
{
    /// <summary>
    /// Created once when the type is initialised and kept in this order. The tour entry passes both
    /// a parameterless lambda that calls Tour with no asset store and Tour itself, which takes a
    /// store; each other entry passes one parameterless builder.
    /// </summary>
    public static IReadOnlyList<SampleCourse> All { get; } =
    [
        new SampleCourse("tour", "NortaRo Tour",
            "A guided tour of the Insert tab on fixed and responsive slides: pictures, video, 360° media, 3D, charts, inputs, triggers, variables and a six-question quiz.",
            ["Responsive", "Media", "360°", "3D", "Charts", "Inputs", "Triggers", "Quiz"],
            () => Tour(null), Tour),
        new SampleCourse("safety-quiz", "Workplace Safety Quiz",
            "A scored knowledge check: multiple choice, multiple response and true / false questions with a results slide.",
            ["Quiz", "Scoring", "Results slide"],
            SafetyQuiz),
        new SampleCourse("branching", "Difficult Conversation",
            "A branching scenario: the learner picks what to say, the character reacts and a rapport score decides the ending.",
            ["Branching", "Characters", "Variables", "Conditions"],
            Branching),
        new SampleCourse("explore", "Explore the Workshop",
            "Click-and-reveal exploration: hotspots and markers open dialog layers, visited states track progress and unlock Next.",
            ["Hotspots", "Markers", "Dialog layers", "Visited states"],
            Explore),
        new SampleCourse("animated", "Animated Story",
            "Entrance, exit and emphasis effects, a motion path and slide transitions telling a small story.",
            ["Animations", "Motion paths", "Transitions"],
            Animated),
    ];

    /// <summary>
    /// Compares ids with ordinary case-sensitive string equality and returns null when no entry
    /// matches. If two entries ever shared an id, the one earlier in All would win.
    /// </summary>
    public static SampleCourse? Find(string id) => All.FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// This takes an optional asset store. The catalogue's Build passes null, and BuildWithMedia passes
    /// a real store.
    /// </summary>
    private static Project Tour(IAssetStore? assets)
    {
        // Theme setup runs on the showcase project here as well, so the tour gets the same
        // EnsureSetup step as the projects made by NewProject.
        var project = SampleProjects.CreateShowcase(assets);
        ProjectThemes.EnsureSetup(project);
        return project;
    }

    private static Project NewProject(string title, string description, string themeId)
    {
        // The Author string is fixed, so every sample built through this helper shows the same
        // author.
        var project = new Project { Title = title, Description = description, Author = "NortaRo samples" };
        var theme = BuiltInThemes.ById(themeId);
        // An unknown themeId is not an error: ById returning null just means no theme is added.
        // EnsureSetup still runs in both cases.
        if (theme is not null)
        {
            project.ThemeLibrary.Themes.Add(theme);
        }
        ProjectThemes.EnsureSetup(project);
        return project;
    }

    private static Project SafetyQuiz()
    {
        var project = NewProject("Workplace Safety Quiz", "A short scored check on everyday workplace safety.", "builtin-forest");
        // The four questions below are worth 10 points each, 40 in all. At 75 percent the learner
        // needs 30 points, so three correct answers pass and two do not.
        project.Quiz.PassingPercent = 75;

        var scene = new Scene { Name = "Safety Quiz" };
        project.Scenes.Add(scene);

        var startSlide = Slide.CreateFixed("Introduction");
        scene.Slides.Add(startSlide);
        Banner(startSlide.BaseLayer, "Workplace Safety Quiz", "Four questions. You need 75% to pass.");
        var start = Button("Start Button", "Start the quiz", 80, 520, 260);
        startSlide.BaseLayer.Objects.Add(start);
        // The only way off the intro slide is this click trigger, which advances to the first
        // question slide.
        startSlide.BaseLayer.Triggers.Add(Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = start.Id }));

        // Each tuple holds the question type, the prompt and the choices with a correctness flag.
        // MultipleResponse marks several choices correct, and TrueFalse is built as two ordinary
        // choices.
        var questions = new (QuestionType Type, string Prompt, (string Text, bool Correct)[] Choices)[]
        {
            (QuestionType.MultipleChoice, "You smell smoke in the corridor. What do you do first?",
                new[] { ("Raise the alarm and leave by the nearest exit", true), ("Look for the source of the smoke", false), ("Finish your task, then decide", false) }),
            (QuestionType.MultipleResponse, "Which of these belong in a first aid kit? Select all that apply.",
                new[] { ("Sterile dressings", true), ("Disposable gloves", true), ("Painkillers for everyone", false), ("Adhesive plasters", true) }),
            (QuestionType.TrueFalse, "It is fine to prop a fire door open on a hot day.",
                new[] { ("True", false), ("False", true) }),
            (QuestionType.MultipleChoice, "A colleague slips on a wet floor and hurts their wrist. Who should record the accident?",
                new[] { ("Nobody, if it is minor", false), ("The person in charge, in the accident book", true), ("Only the injured person's doctor", false) }),
        };

        for (var i = 0; i < questions.Length; i++)
        {
            var (type, prompt, choices) = questions[i];
            // Slide and object names count from 1, so i = 0 gives "Question 1".
            var slide = Slide.CreateFixed($"Question {i + 1}");
            scene.Slides.Add(slide);
            var question = new QuizQuestionObject
            {
                Name = $"Question {i + 1}",
                X = 140,
                Y = 60,
                Width = 1000,
                Height = 480,
                QuestionType = type,
                Prompt = prompt,
                Points = 10,
            };
            foreach (var (text, correct) in choices)
            {
                question.Choices.Add(new QuizChoice { Text = text, IsCorrect = correct });
            }
            slide.BaseLayer.Objects.Add(question);
            var submit = Button("Submit Button", "Submit", 980, 600, 160);
            slide.BaseLayer.Objects.Add(submit);
            // Clicking Submit submits this slide's question object, found by question.Id. The
            // button and the question are created before the trigger so both Ids exist.
            slide.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction { ObjectId = question.Id },
                new ClickEvent { ObjectId = submit.Id }));
            // Runs after the question, its choices, the Submit button and its trigger are all on
            // the slide.
            ChoiceObjects.MakeNative(slide, question);
        }

        var results = Slide.CreateFixed("Results");
        scene.Slides.Add(results);
        // The results slide is registered by Id on project.Quiz, in addition to being the last
        // slide in the scene.
        project.Quiz.ResultSlideId = results.Id;
        var layer = results.BaseLayer;
        layer.Objects.Add(Text("Results Title", "Your result", 80, 80, 1120, 60, 40, bold: true));
        layer.Objects.Add(Text("Score", "You scored %Quiz.ScorePercent%% (pass mark %Quiz.PassPercent%%).", 80, 170, 1120, 50, 26));
        // The verdict starts in its failing look, with a red fill and the try-again text. The
        // Passed state swaps both the fill and the text.
        var verdict = new TextBoxObject
        {
            Name = "Verdict", X = 80, Y = 250, Width = 640, Height = 56,
            Fill = "#FEE2E2", CornerRadius = 8,
            Text = RichText.FromPlain("Not yet: review the questions and try again.", 22),
        };
        verdict.States.Add(new ObjectState { Name = "Passed", Props = { Fill = "#DCFCE7" }, Text = RichText.FromPlain("Well done: you passed the safety quiz.", 22) });
        layer.Objects.Add(verdict);
        var retry = Button("Retry Button", "Retry quiz", 80, 360, 200);
        layer.Objects.Add(retry);
        // When the results timeline starts, the trigger checks the Quiz.Passed variable against
        // literal true and switches the verdict to Passed only on a match. Otherwise the failing
        // text stays.
        layer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = verdict.Id, StateName = "Passed" },
            new TimelineStartsEvent(),
            new TriggerCondition[] { new VariableCondition { VariableName = "Quiz.Passed", Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromBool(true)) } }));
        layer.Triggers.Add(Trigger.Create(new RetryQuizAction(), new ClickEvent { ObjectId = retry.Id }));
        return project;
    }

    private static Project Branching()
    {
        var project = NewProject("Difficult Conversation", "Practise a tricky conversation with a customer.", "builtin-sunset");
        // Rapport starts at 0. The option buttons add to it, each reply adds 1, and the ending
        // compares the total with 3.
        var rapport = Variable.Create("Rapport", VariableType.Number, VarValue.FromNumber(0));
        project.Variables.Add(rapport);

        var scene = new Scene { Name = "Conversation" };
        project.Scenes.Add(scene);

        // Takes the Id of the first standing figure preset. If there is none, presetId is null and
        // CharacterCommands.Create receives that null.
        var presetId = OpenPeeps.Default.Presets.Where(x => x.Figure == CharacterFigure.Standing)
            .Select(x => (string?)x.Id).FirstOrDefault();
        // Each call builds a separate customer character on the given slide, so each slide has its
        // own copy with its own Id. All copies share the one presetId chosen above.
        CharacterObject Customer(Slide slide)
        {
            var peep = CharacterCommands.Create(OpenPeeps.Default, presetId, "Customer");
            peep.X = 860;
            // Keeps the figure's bottom edge 20 above y = 720. For example, a figure 500 high gets
            // Y = 720 - 500 - 20 = 200.
            peep.Y = 720 - peep.Height - 20;
            peep.Accessibility.AltText = "The customer";
            // Adds only the Happy, Concerned, Angry and Calm expression states. The
            // null-conditional call runs Execute only when AddExpressionStates returns a command,
            // and the ChangeStateAction triggers below name these states.
            CharacterCommands.AddExpressionStates(peep, OpenPeeps.Default.Expressions.Where(item => item.StateName is "Happy" or "Concerned" or "Angry" or "Calm"))?.Execute();
            slide.BaseLayer.Objects.Add(peep);
            return peep;
        }

        var complaint = Slide.CreateFixed("The Complaint");
        var listening = Slide.CreateFixed("Listening");
        var defending = Slide.CreateFixed("Defending");
        var ending = Slide.CreateFixed("Ending");
        // All four slides are created and added first, so the option and reply triggers can jump
        // to any of them by Id.
        foreach (var slide in new[] { complaint, listening, defending, ending })
        {
            scene.Slides.Add(slide);
        }

        var customer = Customer(complaint);
        complaint.BaseLayer.Objects.Add(Bubble("I ordered this a week ago and it arrived broken. This is the second time!", 360, 80));
        complaint.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = customer.Id, StateName = "Angry" }, new TimelineStartsEvent()));
        complaint.BaseLayer.Objects.Add(Text("Prompt", "What do you say?", 60, 360, 700, 40, 24, bold: true));
        // Each option sets the next slide and the rapport change. Choosing the apology and then
        // replying gives 2 + 1 = 3, which reaches the good ending. Choosing the deflection and
        // then replying gives -1 + 1 = 0, which does not.
        var options = new (string Text, NortaRo.Core.Model.Slide Target, double Rapport)[]
        {
            ("\"I'm sorry, that's frustrating. Let's sort it out now.\"", listening, 2),
            ("\"Deliveries are handled by another company.\"", defending, -1),
        };
        for (var i = 0; i < options.Length; i++)
        {
            var (text, target, score) = options[i];
            // Buttons stack down the slide: Y is 420 for the first option and 510 for the second.
            // With height 70, that leaves a gap of 20 between them.
            var option = Button($"Option {i + 1}", text, 60, 420 + i * 90, 720);
            option.Height = 70;
            // Gives each option its own theme accent, "@accent2" for the first and "@accent3" for
            // the second.
            option.Fill = "@accent" + (i + 2);
            complaint.BaseLayer.Objects.Add(option);
            // The score trigger is added before the jump trigger for the same click, so the
            // variable change is listed first.
            complaint.BaseLayer.Triggers.Add(Trigger.Create(
                new AdjustVariableAction { VariableName = rapport.Name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(score)) },
                new ClickEvent { ObjectId = option.Id }));
            complaint.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = target.Id }, new ClickEvent { ObjectId = option.Id }));
        }

        // Both middle slides share one layout: a customer in the given expression, a speech bubble
        // with the remark, and one reply button. The reply adds 1 and jumps to the ending.
        foreach (var (slide, expression, remark, reply) in new[]
        {
            (listening, "Calm", "Thank you. I just want a replacement that arrives in one piece.", "\"I'll send a new one today with tracked delivery.\""),
            (defending, "Concerned", "That's not my problem. I bought it from you.", "\"You're right. I'll take care of it myself.\""),
        })
        {
            var responder = Customer(slide);
            slide.BaseLayer.Objects.Add(Bubble(remark, 360, 80));
            slide.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = responder.Id, StateName = expression }, new TimelineStartsEvent()));
            var reply1 = Button("Reply", reply, 60, 420, 720);
            reply1.Height = 70;
            slide.BaseLayer.Objects.Add(reply1);
            slide.BaseLayer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = rapport.Name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
                new ClickEvent { ObjectId = reply1.Id }));
            slide.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = ending.Id }, new ClickEvent { ObjectId = reply1.Id }));
        }

        var finalCustomer = Customer(ending);
        var outcome = new TextBoxObject
        {
            Name = "Outcome", X = 60, Y = 120, Width = 720, Height = 160, Fill = "#FEF3C7", CornerRadius = 10,
            Text = RichText.FromPlain("The customer leaves unhappy. Rapport: %Rapport%. Acknowledge feelings before explaining.", 24),
        };
        outcome.States.Add(new ObjectState { Name = "Good", Props = { Fill = "#DCFCE7" }, Text = RichText.FromPlain("The customer thanks you. Rapport: %Rapport%. Listening first made the difference.", 24) });
        ending.BaseLayer.Objects.Add(outcome);
        // One condition object is reused by both triggers below, so the outcome text and the
        // customer's Happy state switch together when Rapport is 3 or more.
        var good = new VariableCondition { VariableName = rapport.Name, Operator = CompareOperator.GreaterOrEqual, Value = ValueOperand.Literal(VarValue.FromNumber(3)) };
        ending.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = outcome.Id, StateName = "Good" }, new TimelineStartsEvent(), good));
        ending.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = finalCustomer.Id, StateName = "Happy" }, new TimelineStartsEvent(), good));

        var again = Button("Try Again", "Try again", 60, 340, 200);
        ending.BaseLayer.Objects.Add(again);
        // Try Again resets variables before jumping back, so Rapport starts over from its initial
        // value and the earlier score does not carry into the next attempt.
        ending.BaseLayer.Triggers.Add(Trigger.Create(new ResetVariablesAction(), new ClickEvent { ObjectId = again.Id }));
        ending.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = complaint.Id }, new ClickEvent { ObjectId = again.Id }));
        return project;
    }

    private static Project Explore()
    {
        var project = NewProject("Explore the Workshop", "Find the three hazards in the workshop.", "builtin-ocean");
        // HazardsFound is created without an explicit initial value. It counts hotspot clicks and
        // drives the heading text and the Next button.
        var found = Variable.Create("HazardsFound", VariableType.Number);
        project.Variables.Add(found);

        var scene = new Scene { Name = "Workshop" };
        project.Scenes.Add(scene);
        var mainSlide = Slide.CreateFixed("Find the Hazards");
        var doneSlide = Slide.CreateFixed("Well Done");
        scene.Slides.Add(mainSlide);
        scene.Slides.Add(doneSlide);
        var layer = mainSlide.BaseLayer;

        // The heading embeds %HazardsFound%, the same name as the variable created above.
        layer.Objects.Add(Text("Heading", "Find the three hazards in the workshop (%HazardsFound% of 3 found)", 40, 24, 1200, 50, 28, bold: true));
        layer.Objects.Add(new ShapeObject { Name = "Floor", X = 40, Y = 90, Width = 1200, Height = 520, Fill = "#F1F5F9", Stroke = "#94A3B8", StrokeWidth = 2 });
        layer.Objects.Add(new ShapeObject { Name = "Workbench", X = 120, Y = 160, Width = 380, Height = 120, Fill = "#D6B98C", Stroke = "#8B6B3E", StrokeWidth = 2, Shape = ShapeKind.RoundedRectangle });
        layer.Objects.Add(new ShapeObject { Name = "Shelves", X = 980, Y = 120, Width = 200, Height = 440, Fill = "#CBD5E1", Stroke = "#64748B", StrokeWidth = 2 });
        layer.Objects.Add(new ShapeObject { Name = "Spill", X = 560, Y = 430, Width = 220, Height = 110, Fill = "#7DD3FC", Shape = ShapeKind.Ellipse, Opacity = 0.8 });
        layer.Objects.Add(new ShapeObject { Name = "Cable", X = 180, Y = 420, Width = 300, Height = 16, Fill = "#111827", Shape = ShapeKind.RoundedRectangle, Rotation = -12 });
        layer.Objects.Add(new ShapeObject { Name = "Box Stack", X = 1000, Y = 70, Width = 160, Height = 90, Fill = "#F59E0B", Stroke = "#B45309", StrokeWidth = 2 });

        // Each hotspot rectangle covers the hazard shape drawn above. The spill matches its shape
        // exactly. The box stack grows by 10 on every side: the shape is 1000,70 at 160x90, and
        // the hotspot is 990,60 at 180x110. The cable hotspot is 320x70, taller than the 16-high
        // bar, so it still covers the bar after the -12 degree rotation.
        var hazards = new[]
        {
            ("Spill", 560d, 430d, 220d, 110d, "Liquid spill", "Wet floors cause slips. Mop it up and put out a warning sign."),
            ("Cable", 170d, 395d, 320d, 70d, "Trailing cable", "Cables across walkways trip people up. Route them along the wall or cover them."),
            ("Box Stack", 990d, 60d, 180d, 110d, "Boxes stacked too high", "Heavy boxes on top of tall shelves can fall. Store heavy items low."),
        };
        var next = Button("Next Button", "Next", 1080, 640, 160);
        // Next starts in Disabled, at 40 percent opacity. It is added to the layer only after the
        // hotspots, so it is drawn later in the object list.
        next.InitialState = "Disabled";
        next.States.Add(new ObjectState { Name = "Disabled", Props = { Opacity = 0.4 } });

        foreach (var (name, x, y, width, height, title, content) in hazards)
        {
            // The clickable area over the hazard.
            var hotspot = new HotspotObject { Name = name + " Hotspot", X = x, Y = y, Width = width, Height = height };
            hotspot.Accessibility.AltText = title;
            // The Visited state gives a green outline, and the hazard-count trigger below checks
            // this state by name.
            hotspot.States.Add(new ObjectState { Name = "Visited", Props = { Stroke = "#16A34A", StrokeWidth = 3 } });
            layer.Objects.Add(hotspot);

            // A dialog layer revealed when the learner clicks.
            var dialog = mainSlide.CreateLayer(title);
            // Each hazard gets its own layer, named after the hazard title and shown as a dialog.
            // The Got it button hides it.
            dialog.Presentation = LayerPresentation.Dialog;
            dialog.Objects.Add(new ShapeObject { Name = "Card", X = 340, Y = 200, Width = 600, Height = 280, Fill = "#FFFFFF", Stroke = "#CBD5E1", StrokeWidth = 1, CornerRadius = 14, Shape = ShapeKind.RoundedRectangle });
            dialog.Objects.Add(Text("Card Title", title, 370, 225, 540, 44, 28, bold: true));
            dialog.Objects.Add(Text("Card Body", content, 370, 280, 540, 110, 20));
            var close = Button("Close", "Got it", 780, 410, 130);
            dialog.Objects.Add(close);
            dialog.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = close.Id }));
            mainSlide.Layers.Add(dialog);

            // Clicking the hotspot counts the hazard once and shows the dialog.
            layer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = found.Name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
                new ClickEvent { ObjectId = hotspot.Id },
                new TriggerCondition[] { new ObjectStateCondition { ObjectId = hotspot.Id, StateName = "Visited", Negate = true } }));
            // This trigger has no condition, so the dialog opens on every click, even when the
            // count is not raised again.
            layer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = dialog.Id }, new ClickEvent { ObjectId = hotspot.Id }));
        }

        layer.Objects.Add(new MarkerObject
        {
            Name = "Tip Marker", X = 60, Y = 560, Width = 36, Height = 36, Fill = "@accent2", Icon = "question",
            Title = "Tip", Content = RichText.FromPlain("Look at the floor and up high."),
        });
        layer.Objects.Add(next);
        // Re-checked whenever HazardsFound changes. For example, after the third new hazard the
        // count is 3, the condition 3 >= 3 holds, and Next switches to the Normal state.
        layer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = next.Id, StateName = "Normal" },
            new VariableChangeEvent { VariableName = found.Name },
            new TriggerCondition[] { new VariableCondition { VariableName = found.Name, Operator = CompareOperator.GreaterOrEqual, Value = ValueOperand.Literal(VarValue.FromNumber(3)) } }));
        // The negated state condition stops the Next click while the button is still Disabled, so
        // it does nothing until all three hazards are found.
        layer.Triggers.Add(Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = next.Id },
            new TriggerCondition[] { new ObjectStateCondition { ObjectId = next.Id, StateName = "Disabled", Negate = true } }));

        Banner(doneSlide.BaseLayer, "All hazards found", "Report hazards as soon as you see them.");
        return project;
    }

    private static Project Animated()
    {
        var project = NewProject("Animated Story", "A seed grows into a tree: animation effects in action.", "builtin-aurora");
        var scene = new Scene { Name = "Story" };
        project.Scenes.Add(scene);
        // Taken from the project instead of fixed numbers, so the full-width ground and the motion
        // path use the project's own slide size.
        var width = project.SlideWidth;
        var height = project.SlideHeight;

        var startSlide = Slide.CreateFixed("A Seed");
        // A 6-second timeline leaves room for the last start time on this slide, the caption at 3
        // seconds.
        startSlide.BaseLayer.Duration = 6;
        scene.Slides.Add(startSlide);
        var begin = startSlide.BaseLayer;
        begin.Objects.Add(new ShapeObject
        {
            Name = "Ground", X = 0, Y = 560, Width = width, Height = 160, Fill = "#7C5A3A",
            Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Wipe, Direction = AnimationDirection.FromBottom, Duration = 0.6 } },
        });
        begin.Objects.Add(Text("Title", "Every tree starts small", 80, 60, 900, 70, 44, bold: true,
            entrance: new AnimationSpec { Effect = AnimationEffect.Float, Duration = 0.8 }, start: 0.4));
        var seed = new ShapeObject { Name = "Seed", X = 200, Y = 140, Width = 40, Height = 56, Fill = "#F59E0B", Shape = ShapeKind.Ellipse };
        // The seed appears 1 second in, bounces on entrance and follows an arc path built from a
        // 400 by 400 start and the slide size.
        seed.Timeline.Start = 1;
        seed.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Bounce, Duration = 0.9 };
        seed.Timeline.Paths = [MotionPathFactory.Create(MotionPathKind.Arc, 400, 400, width, height)];
        begin.Objects.Add(seed);
        begin.Objects.Add(Text("Caption", "A seed falls to the ground...", 80, 640, 900, 50, 26, color: "#FFFFFF",
            entrance: new AnimationSpec { Effect = AnimationEffect.Split, Duration = 0.6 }, start: 3));

        var growSlide = Slide.CreateFixed("It Grows");
        growSlide.Transition = new SlideTransition { Kind = TransitionKind.Fade, Duration = 0.8 };
        growSlide.BaseLayer.Duration = 6;
        scene.Slides.Add(growSlide);
        var layer = growSlide.BaseLayer;

        // Has no animation, so the ground is already visible when this slide fades in. It repeats
        // the first slide's ground at the same position.
        layer.Objects.Add(new ShapeObject { Name = "Ground", X = 0, Y = 560, Width = width, Height = 160, Fill = "#7C5A3A" });
        // The start times chain one after another. The trunk runs from 0.3 to 1.3, the crown
        // starts at 1.3 and ends at 2.2, and the sun starts at 2.2 and ends at 2.9. The sun then
        // pulses from 3.2.
        layer.Objects.Add(new ShapeObject
        {
            Name = "Trunk", X = 600, Y = 330, Width = 80, Height = 240, Fill = "#8B5E34",
            Timeline = { Start = 0.3, Entrance = new AnimationSpec { Effect = AnimationEffect.Wipe, Direction = AnimationDirection.FromBottom, Duration = 1.0 } },
        });
        layer.Objects.Add(new ShapeObject
        {
            Name = "Crown", X = 470, Y = 110, Width = 340, Height = 260, Fill = "#22C55E", Shape = ShapeKind.Ellipse,
            Timeline = { Start = 1.3, Entrance = new AnimationSpec { Effect = AnimationEffect.Circle, Duration = 0.9 } },
        });
        var sun = new ShapeObject
        {
            Name = "Sun", X = 1040, Y = 60, Width = 140, Height = 140, Fill = "#FACC15", Shape = ShapeKind.Ellipse,
            Timeline = { Start = 2.2, Entrance = new AnimationSpec { Effect = AnimationEffect.Swivel, Duration = 0.7 } },
        };
        sun.Timeline.Emphasis = [new EmphasisSpec { Kind = EmphasisKind.Pulse, Start = 3.2 }];
        layer.Objects.Add(sun);
        layer.Objects.Add(Text("Caption", "...and with sun and rain it becomes a tree.", 80, 640, 1000, 50, 26, color: "#FFFFFF",
            entrance: new AnimationSpec { Effect = AnimationEffect.Fade }, start: 3));

        var endSlide = Slide.CreateFixed("The End");
        endSlide.Transition = new SlideTransition { Kind = TransitionKind.Zoom, Duration = 0.6 };
        scene.Slides.Add(endSlide);
        Banner(endSlide.BaseLayer, "The end", "Open the Animations tab to see how each effect was made.");
        var replay = Button("Replay", "Watch again", 80, 520, 220);
        endSlide.BaseLayer.Objects.Add(replay);
        // Replay jumps straight to the first slide by Id, which brings back the seed animations.
        endSlide.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = startSlide.Id }, new ClickEvent { ObjectId = replay.Id }));
        return project;
    }

    /// <summary>
    /// Draws a 1280 by 300 band across the top in accent1. It then adds a white title that fades in
    /// at time 0 and a white subtitle with no entrance effect.
    /// </summary>
    private static void Banner(Layer layer, string title, string subtitle)
    {
        layer.Objects.Add(new ShapeObject { Name = "Banner", X = 0, Y = 0, Width = 1280, Height = 300, Fill = "@accent1" });
        layer.Objects.Add(Text("Title", title, 80, 90, 1120, 80, 48, bold: true, color: "#FFFFFF",
            entrance: new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 0.6 }, start: 0));
        layer.Objects.Add(Text("Subtitle", subtitle, 80, 190, 1120, 50, 24, color: "#FFFFFF"));
    }

    /// <summary>
    /// Speech bubbles have a fixed size of 460 by 150, and callers set only the text and position.
    /// Each one grows in over 0.4 seconds.
    /// </summary>
    private static TextBoxObject Bubble(string text, double x, double y) => new()
    {
        Name = "Speech", X = x, Y = y, Width = 460, Height = 150, Fill = "#FFFFFF", Stroke = "#CBD5E1",
        StrokeWidth = 1, CornerRadius = 16, Text = RichText.FromPlain(text, 22),
        Timeline = { Entrance = new AnimationSpec { Effect = AnimationEffect.Grow, Duration = 0.4 } },
    };

    private static TextBoxObject Text(string name, string text, double x, double y, double w, double h, double size,
        bool bold = false, string? color = null, AnimationSpec? entrance = null, double start = 0)
    {
        var result = new TextBoxObject
        {
            Name = name, X = x, Y = y, Width = w, Height = h,
            Text = RichText.FromPlain(text, size, bold, color ?? "@text"),
        };
        result.Timeline.Start = start;
        if (entrance is not null)
        {
            result.Timeline.Entrance = entrance;
        }
        return result;
    }

    /// <summary>
    /// Only X, Y and width are set here, and the height comes from ObjectKinds.Create. Callers that
    /// need taller buttons, such as the branching options and replies, set Height afterwards. The
    /// label doubles as the button's alt text.
    /// </summary>
    private static ButtonObject Button(string name, string label, double x, double y, double width = 160)
    {
        var button = ObjectKinds.Create<ButtonObject>(name);
        button.X = x;
        button.Y = y;
        button.Width = width;
        button.Text = RichText.FromPlain(label, 18, bold: true, color: "#FFFFFF", align: TextAlign.Center, verticalAlign: VerticalTextAlign.Middle);
        // Every button gets a Hover state at 0.9 opacity. Buttons that also need Disabled, such as
        // the workshop's Next, add that state themselves.
        button.States.Add(new ObjectState { Name = "Hover", Props = { Opacity = 0.9 } });
        button.Accessibility.AltText = label;
        return button;
    }
}
