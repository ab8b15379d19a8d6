using NortaRo.Core.Media.Editing;

namespace NortaRo.App.ViewModels.Media;

// The cuts of the time line as the strip's right-click menu sees them: which ones are near a
// point, their names, and the transition and length set on each one.
public sealed partial class VideoEditorViewModel
{
    /// <summary>The cuts (piece indexes) whose joint lies within <paramref name="zone"/> seconds of
    /// <paramref name="time"/> on the time line.</summary>
    public IReadOnlyList<int> CutsNear(double time, double zone)
    {
        var pieces = Spec.Cuts.Pieces;
        var speed = Spec.Speed > 0 ? Spec.Speed : 1;
        var found = new List<int>();
        double at = 0;
        for (var i = 1; i < pieces.Count; i++)
        {
            at += pieces[i - 1].Length;
            if (VideoEditArgs.IsCut(pieces, i) && Math.Abs(at / speed - time) <= zone) found.Add(i);
        }
        return found;
    }

    /// <summary>The menu name of a cut: where it falls on the time line.</summary>
    public string CutName(int cut)
    {
        var pieces = Spec.Cuts.Pieces;
        var speed = Spec.Speed > 0 ? Spec.Speed : 1;
        var at = pieces.Take(Math.Clamp(cut, 0, pieces.Count)).Sum(p => p.Length) / speed;
        return $"Cut at {at:0.0} s";
    }

    /// <summary>The transition chosen for this cut alone; null when it uses the one for all cuts.</summary>
    public CutTransitionKind? CutChoiceAt(int cut) => CutAt(cut)?.Kind;

    /// <summary>The transition length set for this cut alone; null when it uses the At cuts length.</summary>
    public double? CutLengthAt(int cut) => CutAt(cut)?.Seconds;

    private CutTransitionAt? CutAt(int cut)
    {
        var pieces = Spec.Cuts.Pieces;
        if (cut <= 0 || cut >= pieces.Count || !VideoEditArgs.IsCut(pieces, cut)) return null;
        var (time, order) = VideoEditArgs.CutKey(pieces, cut);
        return Spec.CutTransitions.FirstOrDefault(c => c.Order == order && Math.Abs(c.SourceTime - time) < 1e-6);
    }
}
