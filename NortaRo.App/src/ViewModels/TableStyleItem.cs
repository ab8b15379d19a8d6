namespace NortaRo.App.ViewModels;

/// <summary>One table style in the preset gallery: a name, the palette to preview it, and
/// the command that applies it.</summary>
public sealed record TableStyleItem(string Id, string Name, string HeaderFill, string BandFill, string Border, System.Windows.Input.ICommand Apply);
