using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 32, 34, 35: triggers, object states and layers.</summary>
public sealed class TriggerJobTests : CoreTestFiles
{
    [Fact]
    public async Task TriggerAddedDescribedCopiedToAnotherObjectAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        var feedback = new Layer { Name = "Feedback" };
        doc.Execute(ModelCommands.AddLayer(slide, feedback));
        var first = AddText(doc, "First");
        var second = AddText(doc, "Second");
        second.Name = "Text 2";

        var trigger = Trigger.Create(new ShowLayerAction { LayerId = feedback.Id }, new ClickEvent { ObjectId = first.Id });
        doc.Execute(ModelCommands.AddTrigger(slide.BaseLayer, trigger));
        var text = TriggerDescriber.Describe(trigger, doc.Project);
        // The description uses the layer's name and the clicked object's name.
        Assert.StartsWith("Show layer Feedback when the user clicks", text);
        Assert.Contains(first.Name, text);

        // Copy and paste onto the second object: the copy is retargeted and gets its own id.
        var clipboard = new TriggerClipboard();
        // Copy returns the number of triggers taken.
        Assert.Equal(1, clipboard.Copy(doc.Project, [trigger]));
        // Pasting onto the second object retargets the click event to it. The layer the action
        // shows stays the same.
        doc.Execute(clipboard.Paste(doc.Project, slide, slide.BaseLayer, [second], out var pasted)!);
        var copy = Assert.Single(pasted);
        Assert.Equal(second.Id, ((ClickEvent)copy.Event).ObjectId);
        Assert.NotEqual(trigger.Id, copy.Id);
        Assert.Equal(feedback.Id, ((ShowLayerAction)copy.Action).LayerId);

        var path = PathOf("triggers.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0];
        // The original and the pasted copy both survive the save.
        Assert.Equal(2, saved.AllTriggers().Count(t => t.Action is ShowLayerAction));

        Assert.True(doc.Undo.Undo());
        // Undo reverts only the paste and leaves the first trigger.
        Assert.Single(slide.BaseLayer.Triggers);
    }

    [Fact]
    public void ConditionsPickTheBranchThatRuns()
    {
        var trigger = Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = "b" },
            new ObjectStateCondition { ObjectId = "b", StateName = "Visited" });
        trigger.ElseActions = [new PreviousSlideAction()];
        var state = new RuntimeState();
        state.ObjectStates["b"] = "Visited";
        // The condition holds, so the Then branch is chosen.
        Assert.Equal(TriggerRunResult.Then, TriggerSemantics.SelectBranch(trigger, state).Branch);
        state.ObjectStates["b"] = "Normal";
        // Once the condition fails, the Else actions run instead.
        Assert.IsType<PreviousSlideAction>(Assert.Single(TriggerSemantics.SelectActions(trigger, state)));
        trigger.Enabled = false;
        // A disabled trigger runs neither branch.
        Assert.Empty(TriggerSemantics.SelectActions(trigger, state));
    }

    [Fact]
    public void EventRulesMatchKeysDragsAndDrops()
    {
        var key = new KeyPressEvent { Key = "a", Ctrl = true };
        // Letter case is ignored when matching keys, but the modifiers must match exactly.
        Assert.True(TriggerSemantics.KeyMatches(key, "A", shift: false, ctrl: true, alt: false));
        Assert.False(TriggerSemantics.KeyMatches(key, "A", shift: false, ctrl: false, alt: false));
        // AnyKey still does not match Tab.
        Assert.False(TriggerSemantics.KeyMatches(new KeyPressEvent { Key = KeyPressEvent.AnyKey }, "Tab", false, false, false));

        // Moving from t1 to t2 reports leaving t1 before entering t2.
        Assert.Equal([(DragOverKind.DraggedOut, "t1"), (DragOverKind.DraggedOver, "t2")], TriggerSemantics.DragOverStep("t1", "t2"));
        var drop = new DropEvent { ObjectId = "d", TargetIds = ["t1"], Kind = DropKind.DroppedOn };
        Assert.True(TriggerSemantics.DropFires(drop, "d", "t1"));
        // The same drop no longer fires when the event wants a drop outside the target.
        Assert.False(TriggerSemantics.DropFires(drop with { Kind = DropKind.DroppedOutside }, "d", "t1"));
    }

    [Fact]
    public void PlayerButtonsKeepTheirBuiltInActionUntilTheSlideHandlesThem()
    {
        var slide = Slide.CreateFixed("S");
        Assert.True(PlayerTriggers.UsesBuiltIn(slide, PlayerNavButton.Next));
        // A slide without triggers has one implied default per player button.
        Assert.Equal(PlayerTriggers.NavButtons.Count, PlayerTriggers.ImpliedDefaults(slide).Count);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = "x" }, new PlayerButtonClickEvent { Button = PlayerNavButton.Next }));
        // A slide trigger for Next replaces only Next; Previous keeps its built-in action.
        Assert.False(PlayerTriggers.UsesBuiltIn(slide, PlayerNavButton.Next));
        Assert.True(PlayerTriggers.UsesBuiltIn(slide, PlayerNavButton.Previous));
    }

    [Fact]
    public async Task ObjectStateWithItsTransitionSaves()
    {
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Button");
        var visited = new ObjectState { Name = "Visited", Transition = StateTransition.Create(StateTransitionKind.Fade, 0.5) };
        doc.Execute(ModelCommands.AddState(box, visited));
        Assert.Equal(StateTransitionKind.Fade, StateTransition.For(box, "Normal", "Visited")!.Kind);
        // No transition is returned for this pair of names.
        Assert.Null(StateTransition.For(box, "normal", "Normal"));

        var path = PathOf("states.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<TextBoxObject>().Single();
        // The transition survives the save and is described as "Fade, 0.5 s".
        Assert.Equal("Fade, 0.5 s", StateTransition.Describe(Assert.Single(saved.States, s => s.Name == "Visited").Transition));

        Assert.True(doc.Undo.Undo());
        Assert.DoesNotContain(box.States, s => s.Name == "Visited");
    }

    [Fact]
    public void DeletingAStateOwnerLeavesNoConditionOnItsMember()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        var owner = AddText(doc, "Card");
        var member = AddText(doc, "Tip");
        // The member belongs to the owner's Normal state, so both conditions depend on the owner.
        member.StateOf = new StateMembership { ObjectId = owner.Id, State = "Normal" };
        var trigger = Trigger.Create(new NextSlideAction(), new TimelineEndsEvent(),
            new ObjectStateCondition { ObjectId = owner.Id, StateName = "Normal" },
            new ObjectStateCondition { ObjectId = member.Id, StateName = "Normal" });
        doc.Execute(ModelCommands.AddTrigger(slide.BaseLayer, trigger));

        // Deleting the owner also removes its member and both conditions, leaving no objects and
        // no dangling references.
        doc.Execute(IntegrityCommands.DeleteObject(doc.Project, slide, owner));

        Assert.Empty(slide.AllObjects());
        Assert.Empty(ReferenceIndex.Build(doc.Project).FindDangling(doc.Project));
    }

    [Fact]
    public void LayersCopyToAnotherSlideWithFreshIdsAndNames()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        var slide = project.Scenes[0].Slides[0];
        var layer = new Layer { Name = "Intro" };
        layer.Objects.Add(new TextBoxObject { Name = "Hint", Text = RichText.FromPlain("Hint") });
        doc.Execute(ModelCommands.AddLayer(slide, layer));

        var clipboard = new LayerClipboard();
        Assert.Equal(1, clipboard.Copy(project, slide, [layer]));
        doc.Execute(clipboard.Paste(project, slide, -1, out var pasted)!);
        var copy = Assert.Single(pasted);
        // "Intro" is already taken on the slide, so the copy is named "Intro 2".
        Assert.Equal("Intro 2", copy.Name);
        Assert.NotEqual(layer.Id, copy.Id);
        // Objects inside the copied layer get new ids too.
        Assert.NotEqual(layer.Objects[0].Id, copy.Objects[0].Id);
        Assert.Equal(2, slide.Layers.Count);

        // Revisit rules: reset always, resume never, automatic once the visit completed.
        Assert.True(LayerSemantics.ShouldReset(LayerRevisit.ResetToInitialState, false));
        Assert.False(LayerSemantics.ShouldReset(LayerRevisit.ResumeSavedState, true));
        // Automatic resets when the previous visit completed.
        Assert.True(LayerSemantics.ShouldReset(LayerRevisit.Automatic, true));
    }
}
