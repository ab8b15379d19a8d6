/*
 * Keeps one fixed table, s_all, that pairs each stored kind string with a display name, an exact
 * CLR type, a factory and an interactive-states flag. Every lookup scans that table in order. Get
 * and both Create overloads resolve a kind string or generic type to a fresh, named object, and Of
 * maps an object's runtime type back to its entry. The state helpers build on the flag: kinds that
 * carry it offer StateNames.BuiltIn, all others offer only Normal and Hidden, and each object's
 * declared states are merged in. NextName finds the first free numbered name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// Single source of truth for object kinds: the stable kind string stored in saved
    /// projects, the matching type, its palette display name, and how to construct one
    /// with good defaults.
    /// </summary>
    public static class ObjectKinds
    {
        /// <summary>
        /// These strings are matched by exact, case-sensitive comparison in Get, so a saved kind
        /// string that matches none of them makes Get throw.
        /// </summary>
        public const string Shape = "shape";
        public const string TextBox = "text";
        public const string Image = "image";
        public const string Video = "video";
        public const string Audio = "audio";
        public const string Button = "button";
        public const string Hotspot = "hotspot";
        public const string Marker = "marker";
        public const string Checkbox = "checkbox";
        public const string RadioButton = "radio";
        public const string TextEntry = "textEntry";
        public const string Slider = "slider";
        public const string Dial = "dial";
        public const string Quiz = "quiz";
        public const string Container = "container";
        public const string Table = "table";
        public const string Equation = "equation";
        public const string Diagram = "diagram";
        public const string Web = "web";
        public const string Panorama = "panorama";
        public const string Character = "character";
        public const string Model3D = "model3d";
        public const string Chart = "chart";
        public const string Timer = "timer";
        public const string Progress = "progress";
        public const string Dropdown = "dropdown";
        public const string Lottie = "lottie";
        public const string ZoomRegion = "zoomRegion";

        private const bool Interactive = true;

        /// <summary>
        /// One registered kind. <c>InteractiveStates</c> says whether an object of this kind
        /// offers the interactive built-in states in addition to Normal and Hidden.
        /// </summary>
        public sealed record KindInfo(
            string Kind,
            string DisplayName,
            Type ClrType,
            Func<SlideObject> Factory,
            bool InteractiveStates = false);

        /// <summary>
        /// Exposes the table in declaration order, which is also the order every lookup scans and
        /// so decides the first match.
        /// </summary>
        public static IReadOnlyList<KindInfo> All => s_all;

        /// <summary>The entry for a kind string. Unknown kinds are a data error, not a UI one.</summary>
        public static KindInfo Get(string kind) =>
            s_all.FirstOrDefault(k => k.Kind == kind)
            ?? throw new ArgumentException($"Unknown object kind '{kind}'.", nameof(kind));

        /// <summary>The entry whose CLR type matches, if any.</summary>
        public static KindInfo Of(SlideObject o) => s_all.FirstOrDefault(k => k.ClrType == o.GetType());

        /// <summary>
        /// Of matches on exact runtime type, so a type with no entry (including a subclass of a
        /// registered type) yields null, and this overload then answers false.
        /// </summary>
        public static bool OffersInteractiveStates(SlideObject o) => Of(o)?.InteractiveStates ?? false;

        /// <summary>
        /// Unlike the object overload, an unknown kind string throws from Get instead of yielding
        /// false.
        /// </summary>
        public static bool OffersInteractiveStates(string kind) => Get(kind).InteractiveStates;

        /// <summary>
        /// The built-in states an object may declare: Normal and Hidden for every object,
        /// the full built-in set for a kind that offers interactive states.
        /// </summary>
        public static IReadOnlyList<string> OfferedBuiltInStates(SlideObject o) =>
            OffersInteractiveStates(o) ? StateNames.BuiltIn : s_basicStates;

        /// <summary>
        /// Every state that may be picked on this object: the built-ins the object offers plus
        /// anything it has declared, without case-insensitive duplicates.
        /// </summary>
        public static IReadOnlyList<string> PickableStates(SlideObject o) =>
            OfferedBuiltInStates(o)
                .Concat(o.States.Select(s => s.Name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

        /// <summary>Offered built-ins other than Normal and Hidden that are not yet declared.</summary>
        public static IReadOnlyList<string> AddableBuiltInStates(SlideObject o) =>
            OfferedBuiltInStates(o).Where(n => n != StateNames.Normal && n != StateNames.Hidden && !o.HasState(n)).ToList();

        /// <summary>
        /// Whether this state name may be declared on this object: interactive state names
        /// only on an object that offers interactive states.
        /// </summary>
        public static bool CanAddState(SlideObject o, string name) =>
            !StateNames.IsInteractive(name) || OffersInteractiveStates(o);

        /// <summary>Creates a new object of the given kind with its default size and name.</summary>
        public static SlideObject Create(string kind, string name = null)
        {
            // Resolving first means an unknown kind throws ArgumentException before any object is
            // built.
            var info = Get(kind);
            // The table's lambda factories construct a new object on each call, so separate Create
            // calls do not share an instance.
            var o = info.Factory();
            // Only null falls back to the display name: Create(Shape) yields an object named
            // "Rectangle", while an empty string is kept as given.
            o.Name = name ?? info.DisplayName;
            return o;
        }

        /// <summary>
        /// The lookup compares the registered type for equality with typeof(T), so T must be the
        /// registered class itself; passing a base class such as SlideObject throws.
        /// </summary>
        public static T Create<T>(string name = null) where T : SlideObject
        {
            var info = s_all.FirstOrDefault(k => k.ClrType == typeof(T))
                       ?? throw new ArgumentException($"Unregistered type {typeof(T).Name}.");
            // The cast relies on the matched entry's factory producing an instance of T.
            var o = (T)info.Factory();
            o.Name = name ?? info.DisplayName;
            return o;
        }

        /// <summary>"Button 3", numbered past any existing object of that base name.</summary>
        public static string NextName(string baseName, IEnumerable<SlideObject> existing)
        {
            // Names are compared case-insensitively, so an existing "button 1" also blocks "Button
            // 1".
            var taken = existing.Select(o => o.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Counts up from 1 and returns the first number not taken, which fills gaps. For
            // example, with "Button 1" and "Button 3" taken, the loop returns "Button 2". The loop
            // always ends because a finite set of names cannot contain every candidate.
            for (int i = 1; ; i++)
            {
                var candidate = $"{baseName} {i}";
                if (!taken.Contains(candidate)) return candidate;
            }
        }

        /// <summary>
        /// Offered to kinds without the interactive flag, and to objects whose type has no table
        /// entry.
        /// </summary>
        private static readonly string[] s_basicStates = { StateNames.Normal, StateNames.Hidden };

        /// <summary>
        /// The trailing true on an entry sets InteractiveStates; entries that omit it, such as
        /// Video, Audio, Quiz and Container, get the default false. FirstOrDefault takes the
        /// earliest entry, so each kind string and each type should appear only once.
        /// </summary>
        private static readonly KindInfo[] s_all =
        {
            new(Shape, "Rectangle", typeof(ShapeObject), () => new ShapeObject
            {
                Width = 200, Height = 120,
                Fill = "@accent1", Stroke = null
            }, true),
            new(TextBox, "Text Box", typeof(TextBoxObject), () => new TextBoxObject
            {
                Width = 320, Height = 60,
                Text = RichText.FromPlain("Type your text here"),
                HeightMode = SizeMode.Hug
            }, true),
            new(Image, "Picture", typeof(ImageObject), () => new ImageObject
            {
                Width = 320, Height = 200
            }, true),
            new(Video, "Video", typeof(VideoObject), () => new VideoObject
            {
                Width = 480, Height = 270
            }),
            new(Audio, "Audio", typeof(AudioObject), () => new AudioObject
            {
                Width = 48, Height = 48
            }),
            new(Button, "Button", typeof(ButtonObject), () => new ButtonObject
            {
                Width = 160, Height = 48, Fill = "@accent1", CornerRadius = 6,
                Text = RichText.FromPlain("Button", 18, true, "#FFFFFF", TextAlign.Center, null, VerticalTextAlign.Middle)
            }, true),
            new(Hotspot, "Hotspot", typeof(HotspotObject), () => new HotspotObject
            {
                Width = 120, Height = 120
            }, true),
            new(Marker, "Marker", typeof(MarkerObject), () => new MarkerObject
            {
                Width = 32, Height = 32, Fill = "@accent2", Title = "Marker"
            }, true),
            new(Checkbox, "Checkbox", typeof(CheckboxObject), ChoiceGlyph.CreateDefault<CheckboxObject>, true),
            new(RadioButton, "Radio Button", typeof(RadioButtonObject), ChoiceGlyph.CreateDefault<RadioButtonObject>, true),
            new(TextEntry, "Text Entry", typeof(TextEntryObject), () => new TextEntryObject
            {
                Width = 300, Height = 40, Placeholder = "Type here", Stroke = "#888888", StrokeWidth = 1
            }, true),
            new(Slider, "Slider", typeof(SliderObject), () => new SliderObject { Width = 300, Height = 32 }, true),
            new(Dial, "Dial", typeof(DialObject), () => new DialObject
            {
                Width = 120, Height = 120, Fill = "#FFFFFF", Stroke = "#98A2B3", StrokeWidth = 2
            }, true),
            new(Quiz, "Question", typeof(QuizQuestionObject), CreateDefaultQuestion),
            new(Container, "Container", typeof(ContainerObject), () => new ContainerObject
            {
                Width = 100, WidthMode = SizeMode.Fill,
                Height = 200, HeightMode = SizeMode.Hug,
                Padding = Insets.Uniform(16), Gap = 16
            }),
            new(Table, "Table", typeof(TableObject), () => new TableObject
            {
                Width = 480, Height = 150
            }),
            new(Equation, "Equation", typeof(EquationObject), () => new EquationObject
            {
                Width = 320, Height = 80
            }),
            new(Diagram, "Diagram", typeof(DiagramObject), () => new DiagramObject
            {
                Width = 640, Height = 160
            }),
            new(Web, "Web Object", typeof(WebObject), () => new WebObject
            {
                Width = 640, Height = 400,
                Stroke = "#CBD5E1", StrokeWidth = 1
            }),
            new(Panorama, "360 Image", typeof(PanoramaObject), () => new PanoramaObject
            {
                Width = 640, Height = 360
            }),
            new(Character, "Character", typeof(CharacterObject), () => new CharacterObject
            {
                Width = 240, Height = 324,
                LockAspectRatio = true, AspectRatio = 0.74074074074074073
            }, true),
            // Square starting size with the aspect lock on, and both learner interaction
            // gates on by default.
            new(Model3D, "3D Model", typeof(Model3DObject), () => new Model3DObject
            {
                Width = 360, Height = 360,
                LockAspectRatio = true,
                LearnerRotate = true, LearnerPanZoom = true
            }),
            new(Chart, "Chart", typeof(ChartObject), () => new ChartObject
            {
                Width = 480, Height = 300
            }),
            new(Timer, "Timer", typeof(TimerObject), () => new TimerObject
            {
                Width = 120, Height = 120
            }),
            new(Progress, "Progress Meter", typeof(ProgressObject), () => new ProgressObject
            {
                Width = 320, Height = 24
            }),
            new(Dropdown, "Drop-down", typeof(DropdownObject), () => new DropdownObject
            {
                Width = 260, Height = 40, Fill = "#FFFFFF",
                Stroke = "#98A2B3", StrokeWidth = 1, CornerRadius = 6
            }, true),
            new(Lottie, "Animation", typeof(LottieObject), () => new LottieObject
            {
                Width = 320, Height = 320,
                LockAspectRatio = true
            }),
            new(ZoomRegion, "Zoom Region", typeof(ZoomRegionObject), () => new ZoomRegionObject
            {
                Width = 640, Height = 360
            })
        };

        /// <summary>
        /// Builds a question with two starting choices, of which only the first is marked correct.
        /// Choices is filled by a collection initializer, which calls Add on the list the object
        /// already holds instead of assigning a new list.
        /// </summary>
        private static QuizQuestionObject CreateDefaultQuestion() =>
            new()
            {
                Width = 640, Height = 360,
                Prompt = "Enter the question",
                HeightMode = SizeMode.Hug,
                Choices =
                {
                    new QuizChoice { Text = "Correct choice", IsCorrect = true },
                    new QuizChoice { Text = "Incorrect choice" }
                }
            };
    }
}
