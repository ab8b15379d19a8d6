/*
 * Groups two NumberEditors under one row label. Each child keeps its own read and write, and
 * refreshing the pair refreshes both.
 */
namespace NortaRo.App.ViewModels.Properties;

/// <summary>Two independent number fields (position/size X-Y pairs).</summary>
public sealed class PairEditor(
    string label,
    string firstLabel, NumberEditor first,
    string secondLabel, NumberEditor second) : PropertyEditor(label)
{
    public string FirstLabel { get; } = firstLabel;
    public NumberEditor First { get; } = first;
    public string SecondLabel { get; } = secondLabel;
    public NumberEditor Second { get; } = second;

    protected override void RefreshValue()
    {
        // Each child's Refresh also runs that child's own probes.
        First.Refresh();
        Second.Refresh();
    }
}
