namespace NortaRo.App.ViewModels.Design;

/// <summary>Where the Format Background pane writes: the slide, its layout, its master or a layer.</summary>
public enum BackgroundTarget
{
    Slide,
    Layout,
    Master,
    Layer,
}

/// <summary>The kind of fill a background gets.</summary>
public enum BackgroundKind
{
    Inherit,
    Solid,
    Gradient,
    Picture,
}

/// <summary>Which slides a theme is applied to.</summary>
public enum ThemeApplyMode
{
    All,
    Selected,
    NewMaster,
    DefaultForNew,
}

/// <summary>Which slides a design gallery pick (colors, fonts, effects, background) applies to.</summary>
public enum DesignApplyScope
{
    Default,
    Selected,
    All,
    Layer,
}
