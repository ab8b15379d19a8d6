using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>The undo rules the editing jobs rest on: merging, transactions, the saved marker and depth.</summary>
public sealed class UndoManagerTests
{
    /// <summary>
    /// Depth 500 unless a test passes a smaller one to see old steps fall out.
    /// </summary>
    private static (UndoManager Undo, Slide Slide) Setup(int depth = 500) => (new UndoManager(depth), Slide.CreateFixed("S"));

    [Fact]
    public void RepeatedWritesOfOnePropertyMergeIntoOneStep()
    {
        var (undo, slide) = Setup();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "A"));
        // A second write to the same property of the same object merges, so undo returns to "S",
        // the value before the first write.
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "AB"));

        Assert.Equal(1, undo.UndoCount);
        undo.Undo();
        Assert.Equal("S", slide.Name);
    }

    [Fact]
    public void SealedMergeStartsANewStep()
    {
        var (undo, slide) = Setup();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "A"));
        // Sealing ends the merge even for the same property.
        undo.SealMerge();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "B"));

        Assert.Equal(2, undo.UndoCount);
    }

    [Fact]
    public void ATransactionIsOneStepAndRollbackUndoesIt()
    {
        var (undo, slide) = Setup();
        using (undo.BeginTransaction("Both"))
        {
            undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "T"));
            undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Hidden), true));
        }
        Assert.Equal(1, undo.UndoCount);
        // A transaction counts as one step, labelled with the transaction's name.
        Assert.Equal("Both", undo.UndoDescription);

        var tx = undo.BeginTransaction("Dropped");
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "X"));
        // Rollback reverts what ran since the transaction began and records no step.
        tx.Rollback();
        Assert.Equal("T", slide.Name);
        Assert.Equal(1, undo.UndoCount);
    }

    [Fact]
    public void RollingBackANestedTransactionKeepsTheOuterWork()
    {
        var (undo, slide) = Setup();
        using (undo.BeginTransaction("Outer"))
        {
            undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "Outer"));
            var inner = undo.BeginTransaction("Inner");
            undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Hidden), true));
            // Only the inner change is reverted; the outer transaction still ends as one step.
            inner.Rollback();
        }
        Assert.Equal("Outer", slide.Name);
        Assert.False(slide.Hidden);
        Assert.Equal(1, undo.UndoCount);
    }

    [Fact]
    public void NewCommandClearsRedoAndUndoingToTheSavedStepIsClean()
    {
        var (undo, slide) = Setup();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "Saved"));
        undo.MarkSaved();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Hidden), true));
        Assert.True(undo.IsDirty);

        undo.Undo();
        // Dirtiness follows the saved marker, so undoing back to the saved step is clean.
        Assert.False(undo.IsDirty);
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "Other"));
        // Executing after an undo drops the redo history.
        Assert.False(undo.CanRedo);
    }

    [Fact]
    public void HistoryKeepsOnlyTheNewestStepsAndStaysDirtyWhenTheSavedOneDropsOut()
    {
        // With depth 2 the three steps push out the saved "1" step. Both remaining steps can be
        // undone, but the saved state cannot be reached, so the document stays dirty.
        var (undo, slide) = Setup(depth: 2);
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "1"));
        undo.MarkSaved();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Hidden), true));
        undo.SealMerge();
        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "3"));

        Assert.Equal(2, undo.UndoCount);
        undo.Undo();
        undo.Undo();
        Assert.False(undo.Undo());
        Assert.True(undo.IsDirty);
    }

    [Fact]
    public void ExecutingFromInsideACommandIsRefused()
    {
        var undo = new UndoManager();
        // The inner Execute runs while the outer command is executing.
        var nested = new DelegateCommand("Outer", () => undo.Execute(new DelegateCommand("Inner", () => { }, () => { })), () => { });

        Assert.Throws<InvalidOperationException>(() => undo.Execute(nested));
    }

    [Fact]
    public void UndoAndRedoAreReportedToListeners()
    {
        var (undo, slide) = Setup();
        var kinds = new List<UndoChangeKind>();
        undo.Changed += (_, e) => kinds.Add(e.Kind);

        undo.Execute(SetPropertyCommand.Create(slide, nameof(Slide.Name), "A"));
        undo.Undo();
        undo.Redo();

        // Listeners see one event per operation, in order.
        Assert.Equal([UndoChangeKind.Executed, UndoChangeKind.Undone, UndoChangeKind.Redone], kinds);
    }
}
