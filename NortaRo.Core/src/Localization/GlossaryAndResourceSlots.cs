/*
 * Lazily yields one translation slot per glossary field, resource title, title bar link, titled
 * menu entry and player title text, in that order. Each slot's key joins a kind, the item's id and
 * a field, and its setter writes straight back to the model object its getter reads.
 */
namespace NortaRo.Core.Localization;

/// <summary>
/// Glossary terms and the plain texts of the player: resource titles, title bar links, menu
/// entry titles and the player's own title text.  Empty for a minimal project.
/// </summary>
internal sealed class GlossaryAndResourceSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Model.Project p)
    {
        foreach (var g in p.Glossary)
        {
            var term = g;
            // A term with Id 7 gets keys such as "glossary:7:term", "glossary:7:short" and
            // "glossary:7:definition".
            yield return TextSlot.Plain($"glossary:{term.Id}:term", TextSlotKind.Glossary,
                "Glossary term", () => term.Term, v => term.Term = v);
            // The label reads the term's wording when the slot is yielded, so a later write to the
            // term does not change it.
            yield return TextSlot.Plain($"glossary:{term.Id}:short", TextSlotKind.Glossary,
                $"Glossary short name of \"{term.Term}\"", () => term.ShortName, v => term.ShortName = v);
            yield return TextSlot.Plain($"glossary:{term.Id}:definition", TextSlotKind.Glossary,
                $"Glossary definition of \"{term.Term}\"", () => term.Definition, v => term.Definition = v);
        }

        foreach (var r in p.Resources)
        {
            var res = r;
            yield return TextSlot.Plain($"resource:{res.Id}:title", TextSlotKind.Resource,
                "Resource title", () => res.Title, v => res.Title = v);
        }

        foreach (var link in p.Player.Links)
        {
            var l = link;
            yield return TextSlot.Plain($"playerlink:{l.Id}:title", TextSlotKind.PlayerLabel,
                "Title bar link", () => l.Title, v => l.Title = v);
        }

        // A project with no custom menu yields no menu entry slots.
        foreach (var e in p.Player.CustomMenu?.Entries ?? [])
        {
            // An entry without a title has nothing to translate.
            if (e.Title is null)
                continue;

            var me = e;
            yield return TextSlot.Plain($"menuentry:{me.Id}:title", TextSlotKind.Title,
                "Menu entry", () => me.Title ?? string.Empty, v => me.Title = v);
        }

        // The getter still maps null to empty, since the setter can store null after the slot
        // exists.
        if (p.Player.TitleText is not null)
        {
            yield return TextSlot.Plain("playertitle", TextSlotKind.PlayerLabel,
                "Player title text", () => p.Player.TitleText ?? string.Empty,
                v => p.Player.TitleText = v);
        }
    }
}
