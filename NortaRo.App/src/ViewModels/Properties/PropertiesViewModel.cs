/*
 * Builds the property inspector's sections for the selected slide objects: charts, timers,
 * progress meters and zoom regions each have their own builder. Every builder casts the selection
 * to its kind, opens a section through Section, and chains editor rows onto it. Each row reads one
 * value per selected object, so a multi-selection can show differing values. Writes go through
 * SetPlain, or through RunAll when each object needs its own computed value, as named undo steps.
 * Number rows pass the undo history's SealMerge as their EndGesture, and chart number formats are
 * translated to and from short dropdown keys by NumberKey and FromNumberKey.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Action = NortaRo.Core.Model.TriggerAction;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// The property inspector: takes a selection of slide objects and builds the
/// matching sections and rows.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>Button text of a ListItems editor that opens the Items editor.</summary>
    public const string ListItemsEditorLabel = "List items";

    /// <summary>The heading levels offered as choices.</summary>
    internal static readonly IReadOnlyList<ChoiceOption> HeadingOptions = System.Linq.Enumerable.Range(1, 6)
        .Select(n => new ChoiceOption("Heading " + n, "h" + n)).ToArray();

    /// <summary>Section key of the character editor.</summary>
    public const string CharacterEditorSection = "charactereditor";

    /// <summary>Button text of a Panorama editor that opens the full 3D editor.</summary>
    public const string PanoramaEditorLabel = "3D editor";

    public const string EquationSection = "equation";

    /// <summary>
    /// The document being edited: its Undo history supplies SealMerge for number rows, and it is
    /// handed to the shell's OpenChartData callback.
    /// </summary>
    private readonly DocumentViewModel _doc;
    private readonly bool _slideOnly;
    private readonly IDialogService _dialogs;
    private bool _rebuildQueued;

    /// <summary>Selection context, eg the slide a slide-property inspector edits.</summary>
    [ObservableProperty] private string? _contextBadge;

    private ObservableCollection<PropertySection>? _building;

    /// <summary>When true only sections and rows with an overridden value are shown.</summary>
    private bool _overriddenOnly;

    private int _variablesSignature;

    /// <summary>Shown in place of the sections when there is nothing to edit.</summary>
    [ObservableProperty] private string? _emptyMessage;

    /// <summary>Whether the header offers a filter to show only overridden values.</summary>
    private bool _canFilterOverrides;

    [ObservableProperty] private string? _hint;

    /// <summary>Opens a chart's data editor; set by the shell.</summary>
    public static Action<DocumentViewModel, ChartObject>? OpenChartData { get; set; }

    private const string NoButtonSet = "";
    private const string NewButtonSet = "\u0001new";

    /// <summary>Opens a dropdown's item list; set by the shell.</summary>
    public static Action<DocumentViewModel, DropdownObject>? OpenListItems { get; set; }

    /// <summary>The sentinel a variable editor offers as its "New variable…" row.</summary>
    public static readonly object NewVariableChoice;

    private const string AutoCursor = "Automatic";
    public const string HtmlCodeLabel = "HTML code";

    /// <summary>The label of the field that is offered to create a new variable.</summary>
    public const string NewVariableLabel = "New variable…";

    /// <summary>
    /// Fills the "chart" section for a selection that holds only charts. Rows that act on the whole
    /// selection work on every chart, while the data summary, Edit Data and the bound series and
    /// category rows depend on one chart being selected. Rows are added in a fixed order: type and
    /// data first, then texts, checkboxes and legend position, then axis range, number format,
    /// prefix, suffix and text size, then the variable binding.
    /// </summary>
    private void BuildChart(IReadOnlyList<SlideObject> objs)
    {
        // Cast throws InvalidCastException if any selected object is not a ChartObject, so callers
        // must pass a selection of charts only.
        var charts = objs.Cast<ChartObject>().ToList();
        // Set only when exactly one chart is selected, so with two or more charts this is null and
        // the single-chart rows stay empty or disabled.
        var single = charts.Count == 1 ? charts[0] : null;

        // The Data row's summary is built with Count. For a single chart with 3 categories and 2
        // series that is bound, it reads "3 categories, 2 series - bound to a variable". With
        // several charts ReadInfo gives null. The Edit Data command can only run when single is
        // set, and it does nothing if the shell has not assigned OpenChartData.
        var source = Section("Chart", "chart")
            .Add(new ChoiceEditor("Type", ChoiceEditor.EnumOptions<NortaRo.Core.Charts.ChartType>(NortaRo.Core.Charts.ChartFormat.TypeName),
                () => [.. charts.Select(c => (object)c.Type)],
                v => SetPlain(objs, o => o, nameof(ChartObject.Type), (NortaRo.Core.Charts.ChartType)v!, "Change Chart Type")) { Icon = "Icon.ChartColumn" })
            .Add(new ActionEditor("Data")
            {
                ReadInfo = () => single == null ? null : Count(single.Data.Categories.Count, "category") + ", "
                    + Count(single.Data.Series.Count, "series") + " - "
                    + (single.VariableName != null ? "bound to a variable" : "not bound"),
                Icon = "Icon.ChartData",
                Buttons = [new ActionButton("Edit Data…", new RelayCommand(
                    () => OpenChartData?.Invoke(_doc, single!), () => single != null), "Icon.ChartData", true)],
                Hint = "Categories, series names and values in a spreadsheet-like sheet; paste a block from Excel."
            });

        // These rows use the local helpers TextRow and BoolRow below, and each names its undo step
        // after its label, for example "Change Title" or "Change Legend".
        var appearance = source
            .Add(TextRow("Title", c => c.Title, nameof(ChartObject.Title), "No title"))
            .Add(TextRow("Category axis", c => c.CategoryAxisTitle, nameof(ChartObject.CategoryAxisTitle), "No axis title"))
            .Add(TextRow("Value axis", c => c.ValueAxisTitle, nameof(ChartObject.ValueAxisTitle), "No axis title"))
            .Add(BoolRow("Legend", c => c.ShowLegend, nameof(ChartObject.ShowLegend), "Show the legend"))
            .Add(BoolRow("Data labels", c => c.ShowValues, nameof(ChartObject.ShowValues), "Show the values"))
            .Add(BoolRow("Gridlines", c => c.ShowGridlines, nameof(ChartObject.ShowGridlines), "Value gridlines"))
            .Add(new ChoiceEditor("Legend position", ChoiceEditor.EnumOptions<NortaRo.Core.Charts.ChartLegendPosition>(),
                () => [.. charts.Select(c => (object)c.LegendPosition)],
                v => SetPlain(objs, o => o, nameof(ChartObject.LegendPosition), (NortaRo.Core.Charts.ChartLegendPosition)v!, "Change Legend Position"))
            {
                Hint = "Under the chart, under the title or at the right (Legend must be on)"
            });

        // Number, Prefix and Suffix all rewrite the one ValueFormat record. Each chart gets its
        // own SetPropertyCommand built from that chart's current format, so changing the number
        // key keeps each chart's own prefix and suffix. RunAll groups the commands under one
        // "Change Number Format" name. Setting Prefix to "$" copies the record with only Prefix
        // changed.
        appearance
            .Add(DoubleRow("Axis minimum", c => c.AxisMin, nameof(ChartObject.AxisMin)))
            .Add(DoubleRow("Axis maximum", c => c.AxisMax, nameof(ChartObject.AxisMax)))
            .Add(new ChoiceEditor("Number", NumberChoices,
                () => [.. charts.Select(c => (object)NumberKey(c.ValueFormat))],
                v => RunAll(charts.Select(c => SetPropertyCommand.Create(c, nameof(ChartObject.ValueFormat), FromNumberKey(c.ValueFormat, (string)v!), "Change Number Format")), "Change Number Format"))
            {
                Hint = "Decimals of the value axis and data labels; 1,234 adds a thousands separator"
            })
            .Add(new TextEditor("Prefix",
                () => [.. charts.Select(c => c.ValueFormat.Prefix)],
                v => RunAll(charts.Select(c => SetPropertyCommand.Create(c, nameof(ChartObject.ValueFormat), c.ValueFormat with { Prefix = v! }, "Change Number Format")), "Change Number Format")) { Placeholder = "e.g. $" })
            .Add(new TextEditor("Suffix",
                () => [.. charts.Select(c => c.ValueFormat.Suffix)],
                v => RunAll(charts.Select(c => SetPropertyCommand.Create(c, nameof(ChartObject.ValueFormat), c.ValueFormat with { Suffix = v! }, "Change Number Format")), "Change Number Format")) { Placeholder = "e.g. %" })
            .Add(new NumberEditor("Text size",
                () => [.. charts.Select(c => c.FontSize)],
                v => SetPlain(objs, o => o, nameof(ChartObject.FontSize), v, "Change Chart Text Size"))
            {
                // Text size is limited to whole pixels from 6 to 72.
                Unit = "px", Minimum = 6, Maximum = 72, Decimals = 0,
                EndGesture = _doc.Undo.SealMerge
            });

        // the number variable the chart follows
        appearance.Add(new ChoiceEditor("Variable", VariableOptions(NortaRo.Core.Model.VariableType.Number),
            () => [.. charts.Select(c => (object?)c.VariableName)],
            v => SetPlain(objs, o => o, nameof(ChartObject.VariableName), (string?)v, "Bind Chart Variable"))
        {
            // The choice list holds only Number variables. A null value stored through this row
            // leaves the chart unbound.
            Hint = "While the course runs, the value chosen below follows this number variable."
        });

        // a chart bound to a variable: which series and category the variable drives
        if (single?.VariableName is not null)
        {
            // These rows appear only when exactly one chart is selected and it has a VariableName.
            // The option values are zero-based indices into that chart's Series and Categories
            // lists, so choosing the second series stores BoundSeries = 1.
            appearance
                .Add(new ChoiceEditor("Bound series", single.Data.Series.Select((x, i) => new ChoiceOption(x.Name, i)).ToList(),
                    () => [.. charts.Select(c => (object?)c.BoundSeries)],
                    v => SetPlain(objs, o => o, nameof(ChartObject.BoundSeries), (int)v!, "Bind Chart Variable")))
                .Add(new ChoiceEditor("Bound category", single.Data.Categories.Select((x, i) => new ChoiceOption(x, i)).ToList(),
                    () => [.. charts.Select(c => (object?)c.BoundCategory)],
                    v => SetPlain(objs, o => o, nameof(ChartObject.BoundCategory), (int)v!, "Bind Chart Variable")));
        }

        // One text, checkbox or optional number row over the selected charts.
        TextEditor TextRow(string label, Func<ChartObject, string?> get, string prop, string placeholder) =>
            new(label, () => [.. charts.Select(get)], v => SetPlain(objs, o => o, prop, v, "Change " + label)) { Placeholder = placeholder };
        // Same pattern as TextRow, but for a bool property. Text is the caption shown beside the
        // checkbox.
        BoolEditor BoolRow(string label, Func<ChartObject, bool> get, string prop, string text) =>
            new(label, () => [.. charts.Select(get)], v => SetPlain(objs, o => o, prop, v, "Change " + label)) { Text = text };
        // An optional double is shown as NaN when it is null, and a NaN coming back from the
        // editor is stored as null. Clearing "Axis minimum" therefore sets AxisMin to null, and
        // typing 10 sets it to 10.
        NumberEditor DoubleRow(string label, Func<ChartObject, double?> get, string prop) =>
            new(label, () => [.. charts.Select(c => get(c) ?? double.NaN)],
                v => SetPlain(objs, o => o, prop, double.IsNaN(v) ? null : (double?)v, "Change " + label)) { EndGesture = _doc.Undo.SealMerge };
    }

    /// <summary>"1 category", "3 categories", "2 series".</summary>
    private static string Count(int n, string noun) =>
        n + " " + (n == 1 || noun.EndsWith('s') ? noun : noun.EndsWith('y') ? noun[..^1] + "ies" : noun + "s");

    /// <summary>The number format keys, in dropdown order.</summary>
    internal static IReadOnlyList<ChoiceOption> NumberChoices { get; } =
    [
        new("Automatic", "auto"),
        new("Integer", "d0"),
        new("1.2", "d1"),
        new("1.23", "d2"),
        new("1.234", "d3"),
        new("1,234", "g0"),
        new("1,234.5", "g1")
    ];

    /// <summary>The <see cref="NumberChoices"/> key of a format.</summary>
    internal static string NumberKey(NortaRo.Core.Charts.ChartValueFormat? f)
    {
        // A chart with no format maps to the first dropdown entry.
        if (f == null)
            return "auto";
        // Thousands takes precedence over Decimals. Thousands with 1 decimal gives "g1", 2
        // decimals without thousands gives "d2", and no decimals without thousands gives "auto".
        var prefix = f.Thousands ? "g" : f.Decimals == null ? "auto" : "d";
        // When Decimals is null, the ?. yields a null string and concatenation appends nothing, so
        // "auto" stays "auto" and a thousands format with no decimals becomes "g". The invariant
        // culture keeps the digit ASCII.
        return prefix + f.Decimals?.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The key decoded into settings, keeping the prefix and suffix.</summary>
    internal static NortaRo.Core.Charts.ChartValueFormat FromNumberKey(NortaRo.Core.Charts.ChartValueFormat f, string key)
    {
        // Maps a dropdown key back onto the existing format with a `with` copy, so Prefix and
        // Suffix are carried over unchanged.
        switch (key)
        {
            case null:
            // "auto" and null both clear the decimals and the thousands separator.
            case "auto":
                return f with { Decimals = null, Thousands = false };
            // "g" is the key NumberKey produces for a thousands format without fixed decimals, and
            // it decodes back to that format.
            case "g":
                return f with { Decimals = null, Thousands = true };
        }
        // Only two-character keys with a digit second are parsed. "g1" sets Decimals 1 with
        // Thousands on, and "d3" sets Decimals 3 with Thousands off, because any first letter
        // other than 'g' clears it. A key like "d10" does not match.
        if (key.Length == 2 && int.TryParse(key.AsSpan(1), out int n))
            return f with { Decimals = n, Thousands = key[0] == 'g' };
        // Any other key returns the format unchanged.
        return f;
    }

    // -- timer

    private void BuildTimer(IReadOnlyList<SlideObject> objs)
    {
        // Like the chart builder, this needs a selection of timers only, or Cast throws.
        var timers = objs.Cast<TimerObject>().ToList();
        // Fills the "timer" section in the order mode, duration, display, format, auto start,
        // value variable, run variable and colors. The two color rows do not allow "none", and if
        // the editor still writes null they store "#D0D5DD" for the track and the "@accent1" theme
        // reference for the value.
        var s = Section("Timer", "timer")
            .Add(new ChoiceEditor("Mode",
                new[] { new ChoiceOption("Countdown", NortaRo.Core.Interactions.TimerMode.Countdown, "Icon.Timer"),
                    new ChoiceOption("Stopwatch (count up)", NortaRo.Core.Interactions.TimerMode.CountUp, "Icon.Stopwatch") },
                () => timers.Select(t => (object?)t.Mode).ToList(),
                v => SetPlain(objs, o => o, nameof(TimerObject.Mode), (NortaRo.Core.Interactions.TimerMode)v!, "Change Timer Mode")) { Icon = "Icon.Timer" })
            .Add(new NumberEditor("Duration", () => [.. timers.Select(t => t.Duration)],
                v => SetPlain(objs, o => o, nameof(TimerObject.Duration), v, "Change Timer Duration"))
            {
                // Duration is whole seconds from 0 to 86400, and the hint gives 0 as running until
                // the slide ends.
                Unit = "s", Minimum = 0, Maximum = 86400, Decimals = 0, EndGesture = _doc.Undo.SealMerge,
                Hint = "A countdown starts here; a stopwatch stops here (0 = runs until the slide ends)."
            })
            .Add(new ChoiceEditor("Display", ChoiceEditor.EnumOptions<NortaRo.Core.Interactions.TimerDisplay>(),
                () => [.. timers.Select(t => (object?)t.Display)],
                v => SetPlain(objs, o => o, nameof(TimerObject.Display), (NortaRo.Core.Interactions.TimerDisplay)v!, "Change Timer Display")))
            .Add(new ChoiceEditor("Format", new[] { new ChoiceOption("1:05", NortaRo.Core.Interactions.TimerFormat.MinutesSeconds), new ChoiceOption("65", NortaRo.Core.Interactions.TimerFormat.Seconds), new ChoiceOption("0:01:05", NortaRo.Core.Interactions.TimerFormat.HoursMinutesSeconds) },
                () => [.. timers.Select(t => (object?)t.Format)],
                v => SetPlain(objs, o => o, nameof(TimerObject.Format), (NortaRo.Core.Interactions.TimerFormat)v!, "Change Timer Format")))
            .Add(new BoolEditor("Start", () => [.. timers.Select(t => t.AutoStart)],
                v => SetPlain(objs, o => o, nameof(TimerObject.AutoStart), v, "Timer Auto Start")) { Text = "When the slide starts" })
            .Add(new ChoiceEditor("Variable", VariableOptions(NortaRo.Core.Model.VariableType.Number),
                () => [.. timers.Select(t => (object?)t.VariableName)],
                v => SetPlain(objs, o => o, nameof(TimerObject.VariableName), (string?)v, "Bind Timer Variable"))
            {
                // Only Number variables are offered here, while the "Run while" row below lists
                // only True/False variables.
                Hint = "Receives the shown seconds every second: a trigger on \"variable changes\" with the condition = 0 reacts when time is up."
            })
            .Add(new ChoiceEditor("Run while", VariableOptions(NortaRo.Core.Model.VariableType.TrueFalse),
                () => [.. timers.Select(t => (object?)t.RunVariableName)],
                v => SetPlain(objs, o => o, nameof(TimerObject.RunVariableName), (string?)v, "Timer Run Variable"))
            {
                Hint = "Optional: the timer runs while this True/False variable is true (set it with triggers to start and pause) and sets it to false at the end."
            })
            .Add(new ColorEditor("Track", Project.Theme,
                () => [.. timers.Select(t => t.TrackColor)],
                v => SetPlain(objs, o => o, nameof(TimerObject.TrackColor), v ?? "#D0D5DD", "Change Track Color")) { AllowNone = false })
            .Add(new ColorEditor("Value color", Project.Theme,
                () => [.. timers.Select(t => t.ValueColor)],
                v => SetPlain(objs, o => o, nameof(TimerObject.ValueColor), v ?? "@accent1", "Change Value Color")) { AllowNone = false });
    }

    /// <summary>The project's number variables plus the built-in number variables.</summary>
    private List<ChoiceOption> NumberVariablesWithBuiltIns()
    {
        // Starts from the project's own Number variables and appends to that same list.
        var choices = VariableOptions(NortaRo.Core.Model.VariableType.Number);
        // Built-ins are shown with a " (built-in)" suffix, but the option value is the plain name,
        // so the stored VariableName carries no suffix.
        choices.AddRange(NortaRo.Core.Model.BuiltInVariables.All.Where(b => b.Type == NortaRo.Core.Model.VariableType.Number)
            .Select(b => new ChoiceOption(b.Name + " (built-in)", b.Name)));
        // Only the progress builder uses this list; the chart and timer variable rows list project
        // variables alone.
        return choices;
    }
    /// <summary>
    /// Fills the "progress" section for a selection of progress meters only. Min, Max, Preview
    /// value and Ring width are plain number rows made by the local Prop helper. Min and Max sit
    /// side by side in one PairEditor row labelled "Range".
    /// </summary>
    private void BuildProgress(IReadOnlyList<SlideObject> objs)
    {
        var meters = objs.Cast<ProgressObject>().ToList();
        // The shape and variable rows build their value lists with ToList, which gives the same
        // one-value-per-meter list as the collection expressions used by the other rows.
        var s = Section("Progress", "progress")
            .Add(new ChoiceEditor("Shape",
                new[] { new ChoiceOption("Bar", NortaRo.Core.Interactions.ProgressShape.Bar, "Icon.ProgressBar"),
                    new ChoiceOption("Ring", NortaRo.Core.Interactions.ProgressShape.Ring, "Icon.ProgressRing") },
                () => meters.Select(m => (object?)m.Shape).ToList(),
                v => SetPlain(objs, o => o, nameof(ProgressObject.Shape), (NortaRo.Core.Interactions.ProgressShape)v!, "Change Progress Shape")) { Icon = "Icon.ProgressBar" })
            .Add(new ChoiceEditor("Variable", NumberVariablesWithBuiltIns(),
                () => meters.Select(m => (object?)m.VariableName).ToList(),
                v => SetPlain(objs, o => o, nameof(ProgressObject.VariableName), (string?)v, "Bind Progress Variable"))
            {
                Hint = "Project.Progress is the share of slides visited (0 to 100); Quiz.ScorePercent is the quiz score."
            })
            .Add(new PairEditor("Range",
                "Min", Prop("Min", m => m.Minimum, nameof(ProgressObject.Minimum)),
                "Max", Prop("Max", m => m.Maximum, nameof(ProgressObject.Maximum))))
            .Add(Prop("Preview value", m => m.Value, nameof(ProgressObject.Value)))
            .Add(new ChoiceEditor("Label", ChoiceEditor.EnumOptions<NortaRo.Core.Interactions.ProgressLabel>(),
                () => [.. meters.Select(m => (object?)m.Label)],
                v => SetPlain(objs, o => o, nameof(ProgressObject.Label), (NortaRo.Core.Interactions.ProgressLabel)v!, "Change Progress Label")))
            .Add(new NumberEditor("Ring width", () => [.. meters.Select(m => m.Thickness)],
                v => SetPlain(objs, o => o, nameof(ProgressObject.Thickness), v, "Change Ring Width"))
            {
                // Ring width is whole pixels from 1 to 100. The value color's null fallback is the
                // theme's resolved Accent1 color, where the timer stores the "@accent1" reference.
                Unit = "px", Minimum = 1, Maximum = 100, Decimals = 0, EndGesture = _doc.Undo.SealMerge
            })
            .Add(new ColorEditor("Track", Project.Theme,
                () => [.. meters.Select(m => m.TrackColor)],
                v => SetPlain(objs, o => o, nameof(ProgressObject.TrackColor), v ?? "#E4E7EC", "Change Track Color")) { AllowNone = false })
            .Add(new ColorEditor("Value color", Project.Theme,
                () => [.. meters.Select(m => m.ValueColor)],
                v => SetPlain(objs, o => o, nameof(ProgressObject.ValueColor), v ?? Project.Theme.Colors.Accent1, "Change Value Color")) { AllowNone = false });

        // One number row over the selected meters.
        NumberEditor Prop(string label, Func<ProgressObject, double> get, string prop) =>
            new(label, () => [.. meters.Select(get)], v => SetPlain(objs, o => o, prop, v, "Change Progress " + label)) { EndGesture = _doc.Undo.SealMerge };
    }
    /// <summary>
    /// Adds a "zoomregion" section with a single row for the zoom duration of every selected zoom
    /// region.
    /// </summary>
    private void BuildZoomRegion(IReadOnlyList<SlideObject> objs)
    {
        // The selection must hold only zoom regions, or Cast throws.
        var zooms = objs.Cast<ZoomRegionObject>().ToList();
        // Zoom time allows 0 to 10 seconds with two decimals, and the hint gives 0 as a cut with
        // no zoom animation.
        Section("Zoom Region", "zoomregion").Add(new NumberEditor("Zoom time", () => [.. zooms.Select(z => z.ZoomSeconds)],
            v => SetPlain(objs, o => o, nameof(ZoomRegionObject.ZoomSeconds), v, "Change Zoom Time"))
        { Unit = "s", Minimum = 0, Maximum = 10, Decimals = 2, EndGesture = _doc.Undo.SealMerge,
          Hint = "While the region is on the timeline the published slide zooms so this frame fills the screen, then zooms back out. 0 = cut." });
    }

    private static readonly KindSectionProvider[] s_kindSections;

    private string? _model3dHotspotId;

    private ObservableCollection<Model3DHotspot>? _watchedModel3DHotspots;

    /// <summary>The fonts of this machine, read once.</summary>
    private static string[]? s_installed;

    private static readonly string[] s_fonts;

    private string? _hotspotId;
}
