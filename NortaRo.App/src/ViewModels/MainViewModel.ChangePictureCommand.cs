/*
 * Backs a toolkit-generated command that, when the open document's selection holds an ImageObject,
 * asks for a picture file and passes its path to ChangePictureAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    [RelayCommand]
    private async Task ChangePicture()
    {
        // Reading Document once means the null check and the selection test see the same instance.
        var doc = Document;
        if (doc is null || !doc.Selection.Items.OfType<ImageObject>().Any())
        {
            return;
        }

        var path = _dialogs.ShowOpenFile(PictureFileFilter, "Change Picture");
        if (path is null)
        {
            return;
        }

        await ChangePictureAsync(path);
    }
}
