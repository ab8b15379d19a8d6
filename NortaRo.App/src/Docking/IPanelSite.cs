using System.Windows;

namespace NortaRo.App.Docking;

/// <summary>
/// A place in the window where a panel's content can be shown (a panel host or a tab); the
/// workspace controller moves the content between sites and floating windows.
/// </summary>
public interface IPanelSite
{
    /// <summary>The id of the panel this site shows.</summary>
    string PanelId { get; }

    /// <summary>The element that stands for the site in the window.</summary>
    FrameworkElement Element { get; }

    /// <summary>Takes the content out of the site and hands it to the caller.</summary>
    object? DetachContent();

    /// <summary>Puts the content into the site.</summary>
    void AttachContent(object? content);
}
