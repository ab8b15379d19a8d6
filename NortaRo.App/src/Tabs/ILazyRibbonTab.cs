namespace NortaRo.App.Tabs;

/// <summary>
/// A ribbon tab whose XAML content is built on first use: <see cref="LazyRibbonTabs"/> calls
/// <see cref="LoadContent"/> when the tab is first selected or shown.
/// </summary>
public interface ILazyRibbonTab
{
    /// <summary>True once the tab's content has been built.</summary>
    bool IsContentLoaded { get; }

    /// <summary>Raised after <see cref="LoadContent"/> has built the content.</summary>
    event EventHandler? ContentLoaded;

    /// <summary>Builds the content; a second call does nothing.</summary>
    void LoadContent();
}
