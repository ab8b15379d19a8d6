using NortaRo.Core.Commands;

namespace NortaRo.App.ViewModels;

/// <summary>
/// One dialog's edit session: an open transaction the dialog mutates live that commits on
/// OK and rolls back on Cancel. Sealing pending merge tracking first keeps the edit from
/// coalescing with earlier typing.
/// </summary>
public sealed class DialogEditSession
{
    private readonly UndoManager.Transaction _tx;
    private bool _done;

    /// <summary>
    /// Opens the session; <paramref name="description"/> names the eventual undo entry.
    /// </summary>
    public DialogEditSession(DocumentViewModel doc, string description)
    {
        // Sealing before the transaction opens keeps earlier typing out of the dialog's undo
        // entry.
        doc.Undo.SealMerge();
        _tx = doc.Undo.BeginTransaction(description);
    }

    /// <summary>OK: the edit commits as one undo entry. A second call is a no-op.</summary>
    public void Ok()
    {
        // The guard makes Ok and Cancel mutually exclusive, so a Cancel after Ok cannot roll back
        // a committed edit.
        if (_done) return;
        _done = true;
        _tx.Commit();
    }

    /// <summary>Cancel: every live edit rolls back. A second call is a no-op.</summary>
    public void Cancel()
    {
        if (_done) return;
        _done = true;
        _tx.Rollback();
    }
}
