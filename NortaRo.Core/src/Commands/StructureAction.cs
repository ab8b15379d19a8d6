namespace NortaRo.Core.Commands;

/// <summary>A structure edit on the selected row, column or grid (<see cref="StructureEditing"/>).</summary>
public enum StructureAction
{
    AddColumnLeft,
    AddColumnRight,
    AddRowAbove,
    AddRowBelow,
    Duplicate,
    Delete,
    MoveLeft,
    MoveRight,
    MoveUp,
    MoveDown,
    /// <summary>The canvas's Shift shortcuts; <see cref="StructureEditing.CanRun"/> offers none of them.</summary>
    RemoveColumnBefore,
    RemoveColumnAfter,
    RemoveRowBefore,
    RemoveRowAfter,
    AddColumnBefore = AddColumnLeft,
    AddColumnAfter = AddColumnRight,
    AddRowBefore = AddRowAbove,
    AddRowAfter = AddRowBelow,
    DeleteObject = Delete,
}
