namespace NortaRo.Core.Localization;

/// <summary>
/// The player's standard, short language-pack labels (Resources / Menu / Help / Feedback and
/// the rest of the controls).  The defaults apply when the labels dictionary has no entry.
/// </summary>
internal sealed class PlayerLabelSlots : ITextSlotProvider
{
    /// <summary>
    /// One slot per default label key; the getter falls back to the default when the project holds
    /// no label for the key.
    /// </summary>
    public IEnumerable<TextSlot> GetSlots(Model.Project p)
    {
        foreach (var key in PlayerLabels.Defaults.Keys)
        {
            var k = key;
            yield return TextSlot.Plain($"player:{k}", TextSlotKind.PlayerLabel,
                $"Player text: {k}", () => PlayerLabels.Get(p.Player.Labels, k),
                v => p.Player.Labels[k] = v);
        }
    }
}
