using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Linking;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 15 and 23: tables and linked (reusable) objects.</summary>
public sealed class ContentJobTests : CoreTestFiles
{
    [Fact]
    public async Task TableRowsAddedCellsMergedAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var table = TableCommands.Create(2, 3, 600, 120);
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer, table));
        // A row below row 1 of a two-row table makes three rows, and the table width stays 600.
        doc.Execute(TableCommands.InsertRow(table, 1, below: true));
        Assert.Equal(3, table.Grid.Rows);
        Assert.Equal(600, table.Width, 1);

        doc.Execute(TableCommands.Merge(table, new CellRange(0, 0, 0, 1)));
        Assert.True(table.Grid[0, 1].Covered);
        // A covered cell reports the cell at the range's corner as its owner.
        Assert.Equal((0, 0), table.Grid.OwnerOf(0, 1));
        doc.Execute(TableCommands.DeleteColumns(table, CellRange.Of(0, 2)));
        Assert.Equal(2, table.Grid.Columns);

        var path = PathOf("table.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<TableObject>().Single();
        Assert.Equal((3, 2), (saved.Grid.Rows, saved.Grid.Columns));
        Assert.True(saved.Grid[0, 1].Covered);

        // One undo reverts only the last step, the column delete, so three columns come back.
        Assert.True(doc.Undo.Undo());
        Assert.Equal(3, table.Grid.Columns);
    }

    [Fact]
    public async Task LinkedObjectReusedOnAnotherSlideAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        var box = AddText(doc, "Shared note");
        Assert.True(SymbolCommands.CanLink(box));
        var (command, def) = SymbolCommands.Create(project, box);
        doc.Execute(command);
        Assert.Equal(def.Id, box.SymbolId);

        var second = Slide.CreateFixed("Second");
        doc.Execute(ModelCommands.AddSlide(project.Scenes[0], second));
        var instance = SymbolCommands.NewInstance(def)!;
        doc.Execute(ModelCommands.AddObject(second.BaseLayer, instance));
        Assert.Equal(2, SymbolSync.InstancesOf(project, def).Count());
        Assert.NotEqual(box.Id, instance.Id);
        // The symbol's name is already taken, so UniqueName appends " 2".
        Assert.Equal(def.Name + " 2", SymbolCommands.UniqueName(project, def.Name));

        var path = PathOf("linked.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project;
        // The saved project keeps a single symbol, and both of its instances are still linked to
        // it.
        Assert.Equal(2, SymbolSync.InstancesOf(saved, Assert.Single(saved.Symbols)).Count());

        // Unlinking leaves an ordinary object behind.
        doc.Execute(SymbolCommands.Unlink(project, instance));
        Assert.Null(instance.SymbolId);
        // After the unlink only the original box is still an instance.
        Assert.Single(SymbolSync.InstancesOf(project, def));
    }
}
