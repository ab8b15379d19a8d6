using NortaRo.Core.Text;

namespace NortaRo.Wpf.Controls;

/// <summary>The overlay's answer to <c>HyperlinkRequested</c>: the text a new link
/// should display and the link the selection already has, or null.</summary>
public sealed record HyperlinkSelection(
    string Text,
    HyperlinkSpec? Existing);
