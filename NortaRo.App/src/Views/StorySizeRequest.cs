/*
 * Immutable record pairing a requested width and height with a resize mode and anchor.
 */
using NortaRo.Core.Commands;

namespace NortaRo.App.Views;

public sealed record StorySizeRequest(double Width, double Height, StoryResizeMode Mode, StoryAnchor Anchor);
