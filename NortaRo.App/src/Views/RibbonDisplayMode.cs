namespace NortaRo.App.Views;

/// <summary>How the ribbon is shown: tabs and commands, tabs only, or hidden until revealed.</summary>
public enum RibbonDisplayMode
{
    Full,
    TabsOnly,
    AutoHide,
}
