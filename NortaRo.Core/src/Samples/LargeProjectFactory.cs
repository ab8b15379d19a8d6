/*
 * Builds a synthetic course in memory with the requested number of slides spread across scenes.
 * Create registers a Score number variable and a LearnerName text variable and sets up a theme. It
 * then builds each slide, alternating between fixed-canvas and responsive builders, and appends it
 * to the newest scene. A second pass runs over the flat list of built slides and wires each
 * slide's button to navigate and to increment Score. Both builders must add a ButtonObject,
 * because that wiring pass looks one up on every slide.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Samples;

/// <summary>
/// Large synthetic courses for benchmarks and the memory-budget tests.
///
/// Produces a representative mix of fixed-canvas and responsive-layout slides with extra
/// layers, wired navigation between consecutive slides and speaker notes —
/// i.e. the shapes of data the editor and player must stay responsive with, without ever
/// loading 500 real .md files from disk.
/// </summary>
public static class LargeProjectFactory
{
    public const int DefaultSlides = 500;
    public const int DefaultScenes = 30;

    public static Project Create(int slides = DefaultSlides, int scenes = DefaultScenes)
    {
        // Both counts must be at least 1, which also keeps the division by scenes below away from
        // zero.
        ArgumentOutOfRangeException.ThrowIfLessThan(slides, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(scenes, 1);

        var p = new Project { Title = $"Large course ({slides} slides)", Author = "Benchmark" };

        var scoreVar = Variable.Create("Score", VariableType.Number, null);
        var nameVar = Variable.Create("LearnerName", VariableType.Text, VarValue.FromText("Learner"));
        p.Variables.Add(scoreVar);
        p.Variables.Add(nameVar);

        // Designed theme so theme-aware fills (@accent1 etc.) resolve.
        ProjectThemes.EnsureSetup(p);

        // Rounding up can produce fewer scenes than requested. For example, slides=10 and scenes=6
        // gives perScene=2, so only 5 scenes are created; 500/30 gives 17 per scene and exactly 30
        // scenes.
        int perScene = (int)Math.Ceiling((double)slides / scenes);
        var built = new List<Slide>(slides);
        for (int i = 0; i < slides; i++)
        {
            // At i=0 this always adds a scene, so Scenes[^1] below always exists.
            if (i % perScene == 0) p.Scenes.Add(new Scene { Name = $"Scene {p.Scenes.Count + 1}" });

            // ~2/3 fixed canvas, ~1/3 responsive — exercises both layout paths.
            var slide = (i % 3 == 2) ? BuildResponsive(i) : BuildFixed(i, nameVar);
            // The flat list keeps slide order across scene boundaries, so the next pass can target
            // slide i+1 even when it sits in another scene.
            p.Scenes[^1].Slides.Add(slide);
            built.Add(slide);
        }

        // Wire each slide's Next button to the following slide plus a variable increment,
        // and terminate the final slide's chain with NextSlide.
        for (int i = 0; i < built.Count; i++)
        {
            var s = built[i];
            // First throws if a slide has no button.
            var button = s.AllObjects().First(o => o is ButtonObject);
            var layer = s.BaseLayer;
            if (i + 1 < built.Count)
            {
                layer.Triggers.Add(Trigger.Create(
                    new JumpToSlideAction { SlideId = built[i + 1].Id },
                    new ClickEvent { ObjectId = button.Id }));
            }
            else
            {
                layer.Triggers.Add(Trigger.Create(
                    new NextSlideAction(),
                    new ClickEvent { ObjectId = button.Id }));
            }
            // Every button gets a second click trigger, added after the navigation one, that adds
            // the literal 1 to Score.
            layer.Triggers.Add(Trigger.Create(
                new AdjustVariableAction { VariableName = scoreVar.Name, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
                new ClickEvent { ObjectId = button.Id }));
        }

        return p;
    }

    private static Slide BuildFixed(int i, Variable name)
    {
        var s = Slide.CreateFixed($"Slide {i + 1}");
        s.Notes = $"Speaker notes for slide {i + 1}. " + string.Join(' ', Enumerable.Repeat("Lorem ipsum dolor sit amet.", 6));
        var layer = s.BaseLayer;

        layer.Objects.Add(new ShapeObject { Name = "Banner", X = 0, Y = 0, Width = 1280, Height = 140, Fill = "@accent1" });
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Title",
            X = 60, Y = 30, Width = 1100, Height = 80,
            Text = RichText.FromPlain($"Topic {i + 1}: a reasonably long slide title", fontSize: 40, bold: true, color: "#FFFFFF"),
        });
        // The %LearnerName% placeholder is written into the text.
        layer.Objects.Add(new TextBoxObject
        {
            Name = "Body",
            X = 60, Y = 180, Width = 700, Height = 300,
            Text = RichText.FromPlain("Hello %" + name.Name + "%. " + string.Join(' ', Enumerable.Repeat("This paragraph is filler text for benchmarking.", 8)), fontSize: 20),
        });
        // Four 90×90 dots sit 110 apart at x=800, 910, 1020 and 1130. Their corner radius of 45 is
        // half their size, and they alternate @accent2 and @accent3.
        for (int d = 0; d < 4; d++)
            layer.Objects.Add(new ShapeObject { Name = $"Dot {d}", X = 800 + d * 110, Y = 220, Width = 90, Height = 90, Fill = d % 2 == 0 ? "@accent2" : "@accent3", CornerRadius = 45 });
        layer.Objects.Add(new ButtonObject { Name = "Next", X = 1060, Y = 600, Width = 160, Height = 56, Text = RichText.FromPlain("Next", fontSize: 20, color: "#FFFFFF"), Fill = "@accent1" });

        // An extra layer holding an overlay panel.
        var overlay = s.CreateLayer("Popup");
        overlay.Objects.Add(new TextBoxObject { Name = "Popup text", X = 300, Y = 200, Width = 600, Height = 200, Text = RichText.FromPlain("A layer", fontSize: 24) });
        // The new layer is appended to the slide's layers explicitly after it is filled.
        s.Layers.Add(overlay);
        return s;
    }

    private static Slide BuildResponsive(int i)
    {
        var s = Slide.CreateResponsive($"Slide {i + 1}");
        s.Notes = $"Notes {i + 1}";
        var root = s.ResponsiveRoot;
        var grid = ContainerPresets.Create("3-columns");
        // Only children of the preset that are ContainerObjects get a text box; any other child is
        // left unchanged.
        for (int c = 0; c < grid.Children.Count; c++)
        {
            if (grid.Children[c] is ContainerObject col)
            {
                col.Children.Add(new TextBoxObject
                {
                    Name = $"Column {c + 1}",
                    Width = 300, Height = 60, HeightMode = SizeMode.Hug,
                    Text = RichText.FromPlain($"Column {c + 1} of slide {i + 1}. " + string.Join(' ', Enumerable.Repeat("Adaptive text.", 6)), fontSize: 18),
                });
            }
        }
        root.Children.Add(grid);
        // The button goes on the root after the grid, which gives the wiring pass in Create its
        // click target.
        root.Children.Add(new ButtonObject { Name = "Next", Width = 160, Height = 56, Text = RichText.FromPlain("Next", fontSize: 20, color: "#FFFFFF"), Fill = "@accent1" });
        return s;
    }
}
