namespace NortaRo.App.ViewModels;

/// <summary>A 3D enumeration property offered as a dropdown: the name shown and the value it stands for.</summary>
public sealed record Model3DChoice(string Name, object Value);
