using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>Deleting slide objects: the Delete key, Cut and the editing commands that replace objects.</summary>
public sealed partial class MainViewModel
{
    /// <summary>Deletes the selected objects of the current slide as one undo step.</summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
    private void DeleteSelection()
    {
        if (EditableSelection() is not var (slide, objects)) return;
        DeleteObjects(slide, objects, objects.Count == 1 ? "Delete " + objects[0].Name : $"Delete {objects.Count} Objects");
    }

    /// <summary>
    /// Deletes <paramref name="objects"/> from <paramref name="slide"/> as one undo step named
    /// <paramref name="description"/>. With <paramref name="transferStates"/> each object goes with
    /// its state members and what points at it is cleaned up; without it only the objects given are
    /// removed, so they can come back as they were. <paramref name="notify"/> false leaves the
    /// selection and the status line to the caller.
    /// </summary>
    private void DeleteObjects(Slide slide, IReadOnlyList<SlideObject> objects, string description,
        bool notify = true, bool transferStates = true)
    {
        if (Document is not { } doc || objects.Count == 0) return;
        // Each step is built when it runs: an object that went with an earlier one is skipped.
        doc.ExecuteSequence(description, objects.Select(o => (Func<IModelCommand?>)(() =>
            ObjectLocation.Find(slide, o) is null ? null
            : transferStates ? IntegrityCommands.DeleteObject(doc.Project, slide, o)
            : ModelCommands.DeleteObject(slide, o))));
        if (!notify) return;
        doc.Selection.Clear();
        StatusText = objects.Count == 1 ? "Deleted " + objects[0].Name : $"Deleted {objects.Count} objects";
    }
}
