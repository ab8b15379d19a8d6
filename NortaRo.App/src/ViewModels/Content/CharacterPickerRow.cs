namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One wrapped row in the picker's grid: its header and its tiles.
/// </summary>
public sealed record CharacterPickerRow(string Header, IReadOnlyList<CharacterPickerTile> Tiles);
