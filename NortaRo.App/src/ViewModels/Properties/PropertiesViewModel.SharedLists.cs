/*
 * Static constructor fills the shared, read-only choice lists that the properties view model
 * offers: number formats, heading levels, a marker for creating a variable, per-kind section
 * builders, kinds without their own section, marker open modes and font names. Every instance
 * reads these same lists, so they are built once per process. ParseCursor turns a stored choice
 * value back into an ObjectCursor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel : ObservableObject
{
    static PropertiesViewModel()
    {
        // Each entry pairs a display label with a format key; the first uses the AutoCursor label
        // with the key "auto".
        NumberChoices =
        [
            new ChoiceOption(AutoCursor, "auto", null),
            new ChoiceOption("0", "d0", null),
            new ChoiceOption("0.0", "d1", null),
            new ChoiceOption("0.00", "d2", null),
            new ChoiceOption("1,234", "g0", null),
            new ChoiceOption("1,234.5", "g1", null),
            new ChoiceOption("1,234.56", "g2", null),
            new ChoiceOption("1,234 (automatic decimals)", "g", null),
        ];

        // The first entry carries a null value, while "Not a heading" is 0. The range adds
        // "Heading 1" through "Heading 6" with values 1 to 6.
        HeadingOptions =
        [
            new ChoiceOption(AutoCursor, null, null),
            new ChoiceOption("Not a heading", 0, null),
            .. Enumerable.Range(1, 6).Select(i => new ChoiceOption($"Heading {i}", i, null)),
        ];

        // A single marker instance stands for the "create a new variable" choice. Because
        // NewVariableMarker does not override Equals, it only matches itself by reference.
        NewVariableChoice = new NewVariableMarker();

        // Maps each object type to the method that builds its section. Only the quiz entry sets
        // the flag to true, and its builder receives just the first item of the argument, cast to
        // QuizQuestionObject.
        s_kindSections =
        [
            new KindSectionProvider(typeof(ShapeObject), (vm, o) => vm.BuildShape(o), false),
            new KindSectionProvider(typeof(HotspotObject), (vm, o) => vm.BuildHotspot(o), false),
            new KindSectionProvider(typeof(ImageObject), (vm, o) => vm.BuildPicture(o), false),
            new KindSectionProvider(typeof(MediaObject), (vm, o) => vm.BuildMedia(o), false),
            new KindSectionProvider(typeof(VideoObject), (vm, o) => vm.BuildVideo(o), false),
            new KindSectionProvider(typeof(CheckboxObject), (vm, o) => vm.BuildCheckbox(o), false),
            new KindSectionProvider(typeof(RadioButtonObject), (vm, o) => vm.BuildRadioButton(o), false),
            new KindSectionProvider(typeof(TextEntryObject), (vm, o) => vm.BuildTextEntry(o), false),
            new KindSectionProvider(typeof(SliderObject), (vm, o) => vm.BuildSlider(o), false),
            new KindSectionProvider(typeof(ChartObject), (vm, o) => vm.BuildChart(o), false),
            new KindSectionProvider(typeof(TimerObject), (vm, o) => vm.BuildTimer(o), false),
            new KindSectionProvider(typeof(ProgressObject), (vm, o) => vm.BuildProgress(o), false),
            new KindSectionProvider(typeof(DropdownObject), (vm, o) => vm.BuildDropdown(o), false),
            new KindSectionProvider(typeof(ZoomRegionObject), (vm, o) => vm.BuildZoomRegion(o), false),
            new KindSectionProvider(typeof(DialObject), (vm, o) => vm.BuildDial(o), false),
            new KindSectionProvider(typeof(WebObject), (vm, o) => vm.BuildWeb(o), false),
            new KindSectionProvider(typeof(PanoramaObject), (vm, o) => vm.BuildPanorama(o), false),
            new KindSectionProvider(typeof(Model3DObject), (vm, o) => vm.BuildModel3D(o), false),
            new KindSectionProvider(typeof(LottieObject), (vm, o) => vm.BuildLottie(o), false),
            new KindSectionProvider(typeof(MarkerObject), (vm, o) => vm.BuildMarker(o), false),
            new KindSectionProvider(typeof(CharacterObject), (vm, o) => vm.BuildCharacter(o), false),
            new KindSectionProvider(typeof(EquationObject), (vm, o) => vm.BuildEquation(o), false),
            new KindSectionProvider(typeof(QuizQuestionObject), (vm, o) => vm.BuildQuiz((QuizQuestionObject) o[0]), true),
        ];

        // These types get no entry in s_kindSections.
        KindsWithoutOwnSection =
        [
            typeof(TextBoxObject),
            typeof(ButtonObject),
            typeof(ContainerObject),
            typeof(TableObject),
            typeof(DiagramObject),
        ];

        // MarkerOpenOn.Hover is labelled "On hover"; every other value is labelled "On click".
        OpenOnOptions = ChoiceEditor.EnumOptions<MarkerOpenOn>(
            o => o == MarkerOpenOn.Hover ? "On hover" : "On click");

        // Font family names offered as choices, in display order.
        s_fonts =
        [
            "Segoe UI", "Segoe UI Semibold", "Arial", "Calibri", "Cambria", "Georgia",
            "Times New Roman", "Verdana", "Tahoma", "Trebuchet MS", "Courier New", "Consolas",
        ];
    }

    /// <summary>Reads an <see cref="ObjectCursor"/> from a choice value; anything that is not
    /// the name of a cursor gives <c>null</c>.</summary>
    internal static ObjectCursor? ParseCursor(object? v)
        => v is string s && Enum.TryParse<ObjectCursor>(s, out var cursor) ? cursor : null;

    /// <summary>
    /// Its only behaviour is the display text, so the list shows "New variable" for this entry.
    /// </summary>
    private sealed class NewVariableMarker
    {
        public override string ToString()
            => "New variable";
    }
}
