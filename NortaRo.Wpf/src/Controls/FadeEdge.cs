namespace NortaRo.Wpf.Controls;

/// <summary>Which end of a clip a fade handle belongs to.</summary>
public enum FadeEdge
{
    In,
    Out,
}
