using System.Windows;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Services;

/// <summary>
/// Lets picture and sphere files be dragged from the desktop straight onto the editor; they go
/// in as the Insert tab's pictures do.
/// </summary>
public static class PictureDropTarget
{
    /// <summary>Accepts dropped picture files on <paramref name="target"/> for <paramref name="vm"/>.</summary>
    public static void Attach(UIElement target, MainViewModel vm)
    {
        target.AllowDrop = true;
        target.DragOver += (_, e) =>
        {
            e.Effects = Pictures(e.Data).Count > 0 && vm.Document is not null ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        };
        target.Drop += async (_, e) =>
        {
            var files = Pictures(e.Data);
            if (files.Count == 0 || vm.Document is null) return;
            e.Handled = true;
            await vm.InsertPictureFilesAsync(files);
        };
    }

    private static List<string> Pictures(IDataObject data)
        => data.GetData(DataFormats.FileDrop) is string[] paths
            ? paths.Where(p => File.Exists(p) && MainViewModel.IsInsertablePicture(p)).ToList()
            : [];
}
