using NortaRo.Core.Model;
using NortaRo.Layout;
using Xunit;

namespace NortaRo.Tests.Layout;

public class ResponsiveLayoutTests
{
    /// <summary>A project with one responsive slide whose root holds a row of boxes of the given widths.</summary>
    private static (Project Project, Slide Slide, ContainerObject Row, List<ShapeObject> Boxes) RowSlide(params double[] widths)
    {
        var project = Project.CreateNew();
        var slide = Slide.CreateResponsive("Row slide");
        project.Scenes[0].Slides.Add(slide);
        // The row fills the available width, hugs its children's height and puts 10 between
        // children.
        var row = new ContainerObject { Name = "Row", Mode = ContainerMode.Flow, Direction = LayoutDirection.Row, Gap = 10, WidthMode = SizeMode.Fill, Width = 100, HeightMode = SizeMode.Hug };
        var boxes = widths.Select((w, i) => new ShapeObject { Name = "Box " + (i + 1), WidthMode = SizeMode.Fixed, Width = w, HeightMode = SizeMode.Fixed, Height = 50 }).ToList();
        foreach (var box in boxes) row.Children.Add(box);
        slide.BaseLayer.ResponsiveRoot!.Children.Add(row);
        return (project, slide, row, boxes);
    }

    [Fact]
    public void A_responsive_slide_is_laid_out_and_styled_as_a_flex_row()
    {
        var (project, slide, row, boxes) = RowSlide(200, 300);

        var layout = LayoutEngine.ComputeSlideLayout(slide, 1000, project.Responsive, Breakpoint.Desktop);

        var first = layout[boxes[0].Id];
        var second = layout[boxes[1].Id];
        Assert.Equal((200, 50), (first.Width, first.Height));
        // The second box starts after the first box's right edge plus the gap of 10.
        Assert.Equal(first.Right + 10, second.X, 3);
        Assert.Equal(first.Y, second.Y, 3);
        // 1000 minus 24 on each side leaves 952 for the filling row.
        Assert.Equal(1000 - 2 * 24, layout[row.Id].Width, 3);

        var css = CssGenerator.GenerateCss(project);
        var rowRule = css.Split('\n').First(l => l.StartsWith("." + CssGenerator.ClassName(row.Id) + " {", StringComparison.Ordinal));
        Assert.Contains("display: flex;", rowRule);
        Assert.Contains("flex-direction: row;", rowRule);
        Assert.Contains("." + CssGenerator.ClassName(boxes[1].Id) + " {", css);
    }

    [Fact]
    public void Layout_lint_reports_a_row_that_overflows_its_box()
    {
        // Three 500-wide boxes plus two gaps of 10 need 1520 in one unwrapped row.
        var (project, slide, row, _) = RowSlide(500, 500, 500);

        var issues = LayoutLint.Check(project, slide);

        Assert.Contains(issues, i => i.ElementId == row.Id && i.Message.Contains("overflows the box horizontally"));
        // The new project's first slide has no such row, so lint reports nothing for it.
        Assert.Empty(LayoutLint.Check(project, project.Scenes[0].Slides[0]));
    }

    [Fact]
    public void A_row_that_wraps_does_not_overflow()
    {
        var (project, slide, row, boxes) = RowSlide(300, 300, 300);
        row.WrapMode = WrapMode.Wrap;

        // 700 minus 48 leaves 652. Two boxes and a gap take 610, so the third box wraps onto a
        // second line.
        var layout = LayoutEngine.ComputeSlideLayout(slide, 700, project.Responsive, Breakpoint.Desktop);

        Assert.True(layout[boxes[2].Id].Y > layout[boxes[0].Id].Y);
        Assert.DoesNotContain(LayoutLint.Check(project, slide), i => i.ElementId == row.Id && i.Message.Contains("overflows"));
    }
}
