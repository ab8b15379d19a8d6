using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Search;
using NortaRo.Core.Tools;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 25, 27 and 28: a shape filled and given effects, objects grouped and matched in
/// size, and text found and replaced across the project.</summary>
public sealed class FormatAndEditJobTests : CoreTestFiles
{
    private static ShapeObject AddShape(ProjectDocument doc, string name, double width, double height)
    {
        var shape = ObjectKinds.Create<ShapeObject>(name);
        (shape.X, shape.Y, shape.Width, shape.Height) = (20, 20, width, height);
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer, shape));
        return shape;
    }

    [Fact]
    public async Task GradientFillAndShadowPresetSaveAndUndo()
    {
        using var doc = ProjectDocument.CreateNew();
        var shape = AddShape(doc, "Rectangle 1", 120, 80);
        var fill = GradientPaint.Linear(180d, "#FFFFFF", "@accent1");
        doc.Execute(new PropertyBatchCommand("Gradient fill", EditorCommands.Write(shape, "Fill", fill)));
        var look = EffectPresets.Shadow("outer")!;
        doc.Execute(new CompositeCommand("Shadow", [
            .. StateLook.SetEffect([shape], _ => null!, nameof(ObjectEffects.Shadow), true),
            .. StateLook.SetEffect([shape], _ => null!, nameof(ObjectEffects.ShadowBlur), look.Blur)]));

        var path = PathOf("effects.cfproj");
        await doc.SaveAsync(path);
        var saved = (await ProjectDocument.OpenAsync(path)).Project.Scenes[0].Slides[0].AllObjects().OfType<ShapeObject>().Single();
        Assert.True(GradientPaint.TryParse(saved.Fill!, out var gradient));
        // The gradient's last stop keeps the theme colour reference rather than a fixed colour.
        Assert.Equal("@accent1", gradient!.Stops[^1].Color);
        Assert.Equal((true, look.Blur), (saved.Effects.Shadow, saved.Effects.ShadowBlur));

        Assert.True(doc.Undo.Undo());
        Assert.False(shape.Effects.Shadow);
        // An unknown preset name gives null.
        Assert.Null(EffectPresets.Shadow("Soft"));
    }

    [Fact]
    public void GroupedObjectsUngroupAndMatchTheKeySize()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        var key = AddShape(doc, "Key", 200, 100);
        var other = AddShape(doc, "Other", 50, 40);

        var sizes = MatchSize.Compute(key, [key, other], MatchSizeMode.Width);
        doc.Execute(EditorCommands.SetBoundsMany(sizes, MatchSize.Caption(MatchSizeMode.Width)));
        // Width mode copies only the key's width, 200; the height stays 40.
        Assert.Equal((200d, 40d), (other.Width, other.Height));

        Assert.True(GroupCommands.CanGroup(slide, [key, other]));
        doc.Execute(GroupCommands.Group(slide, [key, other], out var group));
        Assert.True(group.IsGroup);
        Assert.Equal(2, group.Children.Count);
        // Grouping moves the objects off the base layer and into the group.
        Assert.DoesNotContain(key, slide.BaseLayer.Objects);

        doc.Execute(GroupCommands.Ungroup(slide, group, out var children));
        Assert.Equal(2, children.Count);
        Assert.DoesNotContain(group, slide.BaseLayer.Objects);
        Assert.True(doc.Undo.Undo());
        Assert.Contains(group, slide.BaseLayer.Objects);
    }

    [Fact]
    public void FindListsEveryMatchAndReplaceIsOneUndoStep()
    {
        using var doc = ProjectDocument.CreateNew();
        var first = AddText(doc, "Safety first. Safety always.");
        var options = new SearchOptions("safety");

        // Matching ignores case by default, so both "Safety" occurrences are found.
        Assert.Equal(2, ProjectSearch.Find(doc.Project, options).Count);
        Assert.Empty(ProjectSearch.Find(doc.Project, options with { MatchCase = true }));
        // The dot is matched literally, so "a.b" finds nothing in this text.
        Assert.Empty(ProjectSearch.Find(doc.Project, new SearchOptions("a.b")));

        doc.Execute(ProjectSearch.Replace(doc.Project, options, "Care $1")!);
        // "$1" is inserted as plain text, not read as a group reference.
        Assert.Equal("Care $1 first. Care $1 always.", first.Text.PlainText);
        // With no matches left, Replace returns null instead of an empty command.
        Assert.Null(ProjectSearch.Replace(doc.Project, options, "x"));
        Assert.True(doc.Undo.Undo());
        Assert.Equal("Safety first. Safety always.", FirstText(doc.Project));

        var seen = 0;
        // The filter sees each match in turn, and seen++ == 1 accepts only the second one.
        doc.Execute(ProjectSearch.Replace(doc.Project, options, "Care", _ => seen++ == 1)!);
        Assert.Equal("Safety first. Care always.", FirstText(doc.Project));
    }

    [Fact]
    public void ReplaceNeverGivesTwoVariablesOneName()
    {
        using var doc = ProjectDocument.CreateNew();
        doc.Project.Variables.Add(Variable.Create("TempScore", VariableType.Number, VarValue.FromNumber(0)));
        doc.Project.Variables.Add(Variable.Create("ScoreTemp", VariableType.Number, VarValue.FromNumber(0)));
        // Removing "Temp" would leave two variables named "Score"; names must stay distinct when
        // case is ignored.
        doc.Execute(ProjectSearch.Replace(doc.Project, new SearchOptions("Temp", VariableNames: true), "")!);
        Assert.Equal(doc.Project.Variables.Count,
            doc.Project.Variables.Select(v => v.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
    }
}
