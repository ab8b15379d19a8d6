using NortaRo.Core.Charts;

namespace NortaRo.Core.Model;

/// <summary>A native vector chart whose labels and data stay editable in NortaRo.</summary>
public sealed class ChartObject : SlideObject, IVariableBound
{
    protected override string KindCore => "chart";

    private ChartType _type;
    public ChartType Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    private ChartData _data = ChartData.Sample;
    public ChartData Data
    {
        get => _data;
        // Null becomes an empty ChartData rather than the sample data the field starts with.
        set => SetProperty(ref _data, value ?? new ChartData());
    }

    private string _title = "Chart Title";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private string? _categoryAxisTitle;
    public string? CategoryAxisTitle
    {
        get => _categoryAxisTitle;
        set => SetProperty(ref _categoryAxisTitle, value);
    }

    private string? _valueAxisTitle;
    public string? ValueAxisTitle
    {
        get => _valueAxisTitle;
        set => SetProperty(ref _valueAxisTitle, value);
    }

    private bool _showLegend = true;
    public bool ShowLegend
    {
        get => _showLegend;
        set => SetProperty(ref _showLegend, value);
    }

    private ChartLegendPosition _legendPosition;
    public ChartLegendPosition LegendPosition
    {
        get => _legendPosition;
        set => SetProperty(ref _legendPosition, value);
    }

    private double? _axisMin;
    /// <summary>The value axis' lower bound; null lets the chart derive it from the data.</summary>
    public double? AxisMin
    {
        get => _axisMin;
        // A NaN or infinite bound means "no bound".
        set => SetProperty(ref _axisMin, value is { } v && double.IsFinite(v) ? v : null);
    }

    private ChartValueFormat? _valueFormat;
    /// <summary>How the value axis scale labels are written; the general format is stored as null.</summary>
    public ChartValueFormat? ValueFormat
    {
        get => _valueFormat;
        // General is the absence of a format, so it lands on the same stored value as null.
        set => SetProperty(ref _valueFormat, value is { IsGeneral: true } ? null : value);
    }

    private double? _axisMax;
    /// <summary>The value axis' forced top; null lets it derive from the data.</summary>
    public double? AxisMax
    {
        get => _axisMax;
        // A NaN or infinite bound means "no bound", like AxisMin.
        set => SetProperty(ref _axisMax, value is { } v && double.IsFinite(v) ? v : null);
    }

    private bool _showValues;
    public bool ShowValues
    {
        get => _showValues;
        set => SetProperty(ref _showValues, value);
    }

    private bool _showGridlines = true;
    public bool ShowGridlines
    {
        get => _showGridlines;
        set => SetProperty(ref _showGridlines, value);
    }

    private double _fontSize = 14;
    public double FontSize
    {
        get => _fontSize;
        // Font size is held between 6 and 72; 4 becomes 6 and 100 becomes 72.
        set => SetProperty(ref _fontSize, Math.Clamp(value, 6, 72));
    }

    private string? _variableName;
    /// <summary>The <see cref="ProjectVariable"/> whose value this chart displays.</summary>
    public string? VariableName
    {
        get => _variableName;
        set => SetProperty(ref _variableName, value);
    }

    private int _boundSeries;
    public int BoundSeries
    {
        get => _boundSeries;
        // Negative indexes are raised to 0, so BoundSeries and BoundCategory always point at the
        // first entry or beyond.
        set => SetProperty(ref _boundSeries, Math.Max(0, value));
    }

    private int _boundCategory;
    public int BoundCategory
    {
        get => _boundCategory;
        set => SetProperty(ref _boundCategory, Math.Max(0, value));
    }

    /// <summary>The immutable rendering request for this chart.</summary>
    public ChartSpec ToSpec() => new(
        Type, Data, Title, CategoryAxisTitle, ValueAxisTitle,
        ShowLegend, ShowValues, ShowGridlines, FontSize, LegendPosition, AxisMin, AxisMax, ValueFormat);

    public string Describe()
    {
        // Lead with the kind: "Bar chart, Score, Advanced: 72 …", not a bare title.
        string kind = ChartFormat.TypeName(Type) + " chart" + (string.IsNullOrWhiteSpace(Title) ? string.Empty : ", " + Title.Trim());
        // A pie or doughnut describes only its first series; every other kind lists all of them.
        IEnumerable<ChartSeries> bits = Type is ChartType.Pie or ChartType.Doughnut ? Data.Series.Take(1) : Data.Series;
        // The series name prefix only appears when there are several series, so a single series
        // reads as "Q1 10, Q2 12".
        IEnumerable<string> series = bits.Select(s => (Data.Series.Count > 1 ? s.Name + ": " : string.Empty)
            + string.Join(", ", Data.Categories.Select((c, i) => $"{c} {ChartFormat.Number(s.ValueAt(i))}")));
        // Parts are joined with ". ", so the kind comes first and each series follows as its own
        // sentence.
        return string.Join(". ", new[] { kind }.Concat(series));
    }
}
