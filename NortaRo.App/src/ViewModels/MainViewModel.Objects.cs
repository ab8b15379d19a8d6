using NortaRo.Core.Characters;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel
{
    // The selected character, if any.
    public CharacterObject? SelectedCharacter =>
        Document?.Selection.Primary as CharacterObject;

    /// <summary>
    /// Adds an Open Peeps character to the current slide.
    /// </summary>
    /// <param name="presetId">A character preset id.</param>
    [RelayCommand]
    private void InsertCharacter(string? presetId)
    {
        // Nothing is inserted when there is no current slide.
        if (Document?.CurrentSlide is not { } slide) return;
        var character = CharacterCommands.Create(
            OpenPeeps.Default,
            presetId,
            ObjectKinds.NextName("Character", slide.AllObjects()));
        Insert(slide, character);
    }
}
