using System;
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>A request for a content picker on an empty container.
/// <see cref="Container"/> is the container clicked; <see cref="ScreenPoint"/>
/// is where the click landed, the picker's anchor.</summary>
public sealed class AddContentEventArgs : EventArgs
{
    /// <summary>
    /// The click point is kept as given so the picker can be anchored where the user clicked.
    /// </summary>
    public AddContentEventArgs(ContainerObject container, Point screenPoint)
    {
        Container = container;
        ScreenPoint = screenPoint;
    }

    public ContainerObject Container { get; }
    public Point ScreenPoint { get; }
}
