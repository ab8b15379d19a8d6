namespace NortaRo.Core.Accessibility;

/// <summary>The rules the accessibility audit checks; each finding names one.</summary>
public enum A11yRule
{
    MissingAltText,
    LowContrast,
    EmptyControl,
    TabOrder,
    FocusGap,
    MediaAlternative,
    SmallFont,
    ColorOnly,
    TableHeader,
    TargetSize,
    PointerAlternative,
    MediaControl,
    SlideTitle,
    LinkText,
    HeadingOrder,
    Flashing,
    StateAltText,
}
