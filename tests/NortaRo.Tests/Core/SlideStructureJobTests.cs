using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 9: scenes and slides through ModelCommands, undone and redone, and saved.</summary>
public sealed class SlideStructureJobTests : CoreTestFiles
{
    [Fact]
    public async Task ScenesAndSlidesEditUndoRedoAndSave()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        var first = project.Scenes[0].Slides[0];

        // New scene (MainViewModel.NewScene), duplicate slide, move the copy into the new scene,
        // rename it, make it the start slide and hide the original.
        var scene = new Scene { Name = "Scene 2" };
        // A scene is added with one slide already inside it.
        scene.Slides.Add(Slide.CreateFixed("Untitled Slide"));
        doc.Execute(ModelCommands.AddScene(project, scene, 1));
        doc.Execute(ModelCommands.DuplicateSlide(project, first, out var copy));
        doc.Execute(ModelCommands.MoveSlide(project, copy, scene, 0));
        doc.Execute(SetPropertyCommand.Create(copy, nameof(Slide.Name), "Summary", "Rename Slide"));
        doc.Execute(SetPropertyCommand.Create(project, nameof(Project.StartSlideId), copy.Id, "Start Slide"));
        doc.Execute(SetPropertyCommand.Create(first, nameof(Slide.Hidden), true, "Hide Slide"));

        Assert.Equal(["Summary", "Untitled Slide"], scene.Slides.Select(s => s.Name));
        Assert.Same(copy, project.GetStartSlide());
        Assert.NotEqual(first.Id, copy.Id);

        // Six commands are undone: add scene, duplicate, move, rename, start slide and hide.
        for (var i = 0; i < 6; i++) Assert.True(doc.Undo.Undo());
        Assert.Single(project.Scenes);
        Assert.False(first.Hidden);
        Assert.Same(first, project.GetStartSlide());
        // Undoing every step returns the document to its clean state.
        Assert.False(doc.IsDirty);

        // Redo runs until it returns false, which restores all six steps before saving.
        while (doc.Undo.Redo()) { }
        var path = PathOf("story.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project;

        Assert.Equal(["Scene 1", "Scene 2"], saved.Scenes.Select(s => s.Name));
        Assert.Equal("Summary", saved.GetStartSlide()!.Name);
        // The original slide is still first in Scene 1 and was saved hidden.
        Assert.True(saved.Scenes[0].Slides[0].Hidden);
    }

    [Fact]
    public void DeletingASceneIsOneUndoStep()
    {
        using var doc = ProjectDocument.CreateNew();
        var scene = new Scene { Name = "Extra" };
        scene.Slides.Add(Slide.CreateFixed("A"));
        doc.Execute(ModelCommands.AddScene(doc.Project, scene));
        // Result-scope references to the scene's slides are dropped in the same composite, so one
        // undo restores both them and the scene.
        var commands = IntegrityCommands.DropFromResultScopes(doc.Project, scene.Slides.Select(s => s.Id).ToList()).ToList();
        commands.Add(ModelCommands.DeleteScene(doc.Project, scene));

        doc.Execute(new CompositeCommand("Delete Scene Extra", commands));
        Assert.Single(doc.Project.Scenes);
        doc.Undo.Undo();

        // Undo puts back the same scene instance at its old index.
        Assert.Same(scene, doc.Project.Scenes[1]);
        Assert.Equal("A", scene.Slides.Single().Name);
    }

    [Fact]
    public void DeletingASlideRemovesTriggersThatJumpToItAndUndoBringsThemBack()
    {
        using var doc = ProjectDocument.CreateNew();
        var first = doc.Project.Scenes[0].Slides[0];
        var second = Slide.CreateFixed("Second");
        doc.Execute(ModelCommands.AddSlide(doc.Project.Scenes[0], second));
        var jump = Trigger.Create(new JumpToSlideAction { SlideId = second.Id }, new TimelineEndsEvent());
        doc.Execute(ModelCommands.AddTrigger(first.BaseLayer, jump));

        // IntegrityCommands.DeleteSlide also removes triggers that jump to the deleted slide.
        doc.Execute(IntegrityCommands.DeleteSlide(doc.Project, second));
        Assert.Empty(first.BaseLayer.Triggers);
        Assert.Single(doc.Project.Scenes[0].Slides);

        doc.Undo.Undo();
        // Undo restores the same trigger instance, not a copy.
        Assert.Same(jump, Assert.Single(first.BaseLayer.Triggers));
        Assert.Same(second, doc.Project.Scenes[0].Slides[1]);
    }

    [Fact]
    public void MovingASlideWithinItsSceneReordersIt()
    {
        using var doc = ProjectDocument.CreateNew();
        var scene = doc.Project.Scenes[0];
        var second = Slide.CreateFixed("Second");
        doc.Execute(ModelCommands.AddSlide(scene, second));

        // Index 0 inside the same scene moves the slide to the front.
        doc.Execute(ModelCommands.MoveSlide(doc.Project, second, scene, 0));

        Assert.Equal(["Second", "Slide 1"], scene.Slides.Select(s => s.Name));
    }

    [Fact]
    public void DuplicatedSlideCopiesItsObjectsWithNewIds()
    {
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Copied text");

        doc.Execute(ModelCommands.DuplicateSlide(doc.Project, doc.Project.Scenes[0].Slides[0], out var copy));

        var copied = copy.AllObjects().OfType<TextBoxObject>().Single();
        Assert.Equal("Copied text", copied.Text.PlainText);
        Assert.NotEqual(box.Id, copied.Id);
        // The copy is named after its source with " (copy)" added.
        Assert.Equal("Slide 1 (copy)", copy.Name);
    }

    [Fact]
    public void ADuplicatedSlideWithAChartGetsItsVariablesWithoutFailing()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        doc.Execute(ModelCommands.AddObject(slide.BaseLayer, ObjectKinds.Create<ChartObject>("Chart 1")));

        doc.Execute(ModelCommands.DuplicateSlide(doc.Project, slide, out var copy));

        // The duplicated chart needs no fresh variables, and the call does not throw.
        Assert.Empty(VariableCommands.FreshVariablesForSlides(doc.Project, [copy]));
    }
}
