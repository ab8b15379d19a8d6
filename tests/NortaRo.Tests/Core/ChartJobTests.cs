using NortaRo.Core;
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 16: a chart inserted, its data edited and its type changed, laid out and saved.</summary>
public sealed class ChartJobTests : CoreTestFiles
{
    [Fact]
    public async Task ChartDataAndTypeEditedSaveAndLayOut()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        // Insert Chart (MainViewModel.InsertChart): a column chart with its generated alt text.
        var chart = ObjectKinds.Create<ChartObject>("Column Chart 1");
        chart.Type = ChartType.Column;
        chart.Title = "Scores";
        chart.Accessibility.AltText = ChartAltText.For(chart.Type, chart.Title);
        doc.Execute(ModelCommands.AddObject(slide.BaseLayer, chart));

        // Edit Data: a pasted grid, then Change Chart Type with the alt text refreshed.
        var data = ChartData.FromDelimited("\tMath\tArt\nAnna\t8\t6\nBen\t5\t9");
        doc.Execute(SetPropertyCommand.Create(chart, nameof(ChartObject.Data), data, "Edit Chart Data"));
        // Begin is called before the type changes and its command is run after, so the alt text
        // follows the new type.
        var refresh = ChartAltText.Begin(slide)!;
        doc.Execute(SetPropertyCommand.Create(chart, nameof(ChartObject.Type), ChartType.StackedBar, "Change Chart Type"));
        doc.Execute(refresh()!);
        Assert.Equal("Stacked bar chart: Scores", chart.Accessibility.AltText);

        var scene = ChartLayout.Compute(chart.ToSpec(), 600, 400);
        // Two categories (Anna, Ben) times two series (Math, Art) make four bars; Series >= 0
        // leaves out rectangles not tied to a series.
        Assert.Equal(4, scene.Marks.Count(m => m.Kind == ChartMarkKind.Rect && m.Series >= 0));
        Assert.Contains(scene.Marks, m => m.Kind == ChartMarkKind.Text && m.Text == "Scores");

        var path = PathOf("chart.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<ChartObject>().Single();
        Assert.Equal(ChartType.StackedBar, saved.Type);
        Assert.Equal(["Anna", "Ben"], saved.Data.Categories);
        // The blank first header cell makes the columns the series, so Series[1] is Art: Anna 6,
        // Ben 9.
        Assert.Equal([6.0, 9.0], saved.Data.Series[1].Values);
    }

    [Fact]
    public void SwitchRowColumnTransposesTheData()
    {
        var data = ChartData.FromDelimited("x,A,B\nQ1,1,2\nQ2,3,4");
        var switched = data.SwitchRowColumn();
        Assert.Equal(["A", "B"], switched.Categories);
        Assert.Equal(["Q1", "Q2"], switched.Series.Select(s => s.Name));
        // After the switch Q1 holds [1, 2] and Q2 holds [3, 4], so ValueAt(1) reads the old B
        // column: 2 and 4.
        Assert.Equal([2.0, 4.0], switched.Series.Select(s => s.ValueAt(1)));
    }

    [Fact]
    public void PastedValuesReadLeniently()
    {
        var data = ChartData.FromDelimited("x;;\nA;45%;\nB;oops;\n;;");
        Assert.Equal(["A", "B"], data.Categories);
        var series = Assert.Single(data.Series);
        Assert.Equal("Series 1", series.Name);
        // "45%" reads as 45 and "oops" as 0. The all-blank last row and the all-blank third column
        // drop out, and the blank series header becomes "Series 1".
        Assert.Equal([45.0, 0.0], series.Values);
    }

    [Fact]
    public void AltTextTheAuthorEditedIsNotRefreshed()
    {
        var slide = Slide.CreateFixed("S");
        var chart = new ChartObject { Type = ChartType.Pie, Title = "Share" };
        chart.Accessibility.AltText = "My own description";
        slide.BaseLayer.Objects.Add(chart);
        var refresh = ChartAltText.Begin(slide)!;
        chart.Type = ChartType.Doughnut;
        // The alt text no longer matches the generated one, so Begin's function returns null
        // rather than a command.
        Assert.Null(refresh());
    }

    [Fact]
    public void StackedAreaChartsDrawOneAreaForEachSeries()
    {
        var spec = new ChartSpec(ChartType.StackedArea, ChartData.FromDelimited("x,A,B\nP,1,2\nQ,3,4"),
            "", "", "", ShowLegend: false, ShowValues: false, ShowGridlines: false, FontSize: 14);
        var marks = ChartLayout.Compute(spec, 400, 300).Marks;
        Assert.DoesNotContain(marks, m => m.Kind == ChartMarkKind.Rect && m.Series >= 0);
        // Stacked areas draw no bars, only one filled path for each of the two series.
        Assert.Equal(2, marks.Count(m => m.Kind == ChartMarkKind.Path && m.Fill is not null && m.Series >= 0));
    }

    [Fact]
    public void StackedColumnsSitOnTopOfEachOtherInOneBand()
    {
        var spec = new ChartSpec(ChartType.StackedColumn, ChartData.FromDelimited("x,A,B\nP,1,2"),
            "", "", "", ShowLegend: false, ShowValues: false, ShowGridlines: false, FontSize: 14);
        var bars = ChartLayout.Compute(spec, 400, 300).Marks.Where(m => m.Kind == ChartMarkKind.Rect && m.Series >= 0).ToList();
        Assert.Equal(2, bars.Count);
        Assert.Equal(bars[0].X, bars[1].X);
        // Both bars share one X. The first bar's top meets the second bar's bottom, to three
        // decimals.
        Assert.Equal(bars[0].Y, bars[1].Y + bars[1].H, 3);
    }

    [Fact]
    public void PieChartsDrawOneSliceForEachCategoryOfTheFirstSeries()
    {
        var spec = new ChartSpec(ChartType.Pie, ChartData.FromDelimited("x,A,B\nP,1,9\nQ,3,9\nR,6,9"),
            "", "", "", ShowLegend: true, ShowValues: false, ShowGridlines: false, FontSize: 14);
        var marks = ChartLayout.Compute(spec, 400, 300).Marks;
        // Only the first series (1, 3, 6) makes slices; the second series, all 9s, is ignored.
        Assert.Equal([0, 1, 2], marks.Where(m => m.Kind == ChartMarkKind.Path).Select(m => m.Category));
        // The legend lists the three category names.
        Assert.Equal(3, marks.Count(m => m.Kind == ChartMarkKind.Text && m.Text is "P" or "Q" or "R"));
    }
}
