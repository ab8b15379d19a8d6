namespace NortaRo.Wpf.Controls;

/// <summary>The ruler marker a text-ruler drag moves.</summary>
public enum RulerTextPart
{
    None,
    FirstLine,
    Hanging,
    LeftIndent,
    Tab,
}
