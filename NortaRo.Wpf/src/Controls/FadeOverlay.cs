/*
 * Immutable argument types that carry the result of an edit: a fade edge with its new length in
 * seconds, a selection's new start and end, and a cue point with its new time.
 */
using System.Windows;
using NortaRo.Core.Media.Editing;

namespace NortaRo.Wpf.Controls;

public sealed class FadeEditedEventArgs : EventArgs
{
    public FadeEditedEventArgs(FadeEdge edge, double seconds) { Edge = edge; Seconds = seconds; }
    public FadeEdge Edge { get; }
    public double Seconds { get; }
}

public sealed class SelectionEditedEventArgs : EventArgs
{
    public SelectionEditedEventArgs(double start, double end) { Start = start; End = end; }
    public double Start { get; }
    public double End { get; }
}

public sealed class MarkerEditedEventArgs : EventArgs
{
    public MarkerEditedEventArgs(NortaRo.Core.Model.CuePoint marker, double time)
    {
        Marker = marker; Time = time;
    }
    public NortaRo.Core.Model.CuePoint Marker { get; }
    public double Time { get; }
}
