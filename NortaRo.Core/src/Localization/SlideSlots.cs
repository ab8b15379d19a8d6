using NortaRo.Core.Model;
using System.Collections.Generic;

namespace NortaRo.Core.Localization;

/// <summary>Scene name slots, and slide title / menu-title / notes slots for scene and bank slides. One
/// shard of the built-in providers, composed by <see cref="TextSlots.BuiltIn"/>, so no two modules
/// contend for one file.</summary>
internal sealed class SlideSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // The number runs on across scenes, without resetting, so the first slide of the second
        // scene continues the count. It appears only in labels; keys use ids, so reordering slides
        // changes labels, never keys.
        var number = 0; // authored player number
        foreach (var sc in p.Scenes)
        {
            yield return TextSlot.Plain("scene:" + sc.Id + ":name", TextSlotKind.Title,
                "Scene \"" + sc.Name + "\"", () => sc.Name, v => sc.Name = v);
            foreach (var s in sc.Slides)
            {
                // Incremented before use, so the first slide is Slide 1.
                number++;
                var where = $"Slide {number} \"{s.Name}\"";
                yield return TextSlot.Plain("slide:" + s.Id + ":name", TextSlotKind.Title, where + " title",
                    () => s.Name, v => s.Name = v);
                yield return TextSlot.Plain("slide:" + s.Id + ":menu", TextSlotKind.Title, where + " menu title",
                    () => s.MenuTitle, v => s.MenuTitle = v);
                yield return TextSlot.Plain("slide:" + s.Id + ":notes", TextSlotKind.Notes, where + " notes",
                    () => s.Notes, v => s.Notes = v);
            }
        }
        // Question-pool slides are not scenes — they have no authored player number, and they are what the
        // pool-driven question slides SHOW. Exported like scene slides, without a menu title: the
        // id keeps their session-attempt identity, so a second locale's keys line up slide for slide.
        foreach (var bank in p.Banks)
            foreach (var s in bank.Slides)
            {
                // Bank slides share the "slide:" key prefix with scene slides. If an id appeared
                // in both, the scene slide's slot is kept, because scenes are enumerated first and
                // Enumerate drops later duplicates.
                var where = $"Bank \"{bank.Name}\" slide \"{s.Name}\"";
                yield return TextSlot.Plain("slide:" + s.Id + ":name", TextSlotKind.Title, where + " title",
                    () => s.Name, v => s.Name = v);
                yield return TextSlot.Plain("slide:" + s.Id + ":notes", TextSlotKind.Notes, where + " notes",
                    () => s.Notes, v => s.Notes = v);
            }
    }
}
