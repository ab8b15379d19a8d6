using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>Player navigation buttons as triggers - one vocabulary shared by the exported player and the preview.</summary>
public static class PlayerTriggers
{
    /// <summary>
    /// Submit is left out here, so it gets no implied trigger; it is handled through UsesBuiltIn
    /// and MissingDefaults.
    /// </summary>
    public static IReadOnlyList<PlayerNavButton> NavButtons { get; } = new[] { PlayerNavButton.Next, PlayerNavButton.Previous };

    /// <summary>Enabled button triggers that apply to the current state, in layer order (base bar first).</summary>
    public static IReadOnlyList<Trigger> For(Slide slide, PlayerNavButton button, Func<Layer, bool>? layerVisible = null)
    {
        // Base layers always apply; other layers apply only when the callback says they are
        // visible, and without a callback none do.
        return slide.AllLayers()
            .Where(l => l.IsBase || (layerVisible?.Invoke(l) ?? false))
            .SelectMany(l => l.Triggers)
            .Where(t => t.Enabled && t.Event is PlayerButtonClickEvent c && c.Button == button)
            .ToList();
    }

    /// <summary>The button carries authored logic that replaces the default action.</summary>
    public static bool Overrides(Slide slide, PlayerNavButton button, Func<Layer, bool>? layerVisible = null) =>
        For(slide, button, layerVisible).Count > 0;

    /// <summary>The slide authors the button directly, enabled or not.</summary>
    public static bool HasOwn(Slide slide, PlayerNavButton button) =>
        slide.AllTriggers().Any(t => t.Event is PlayerButtonClickEvent c && c.Button == button);

    /// <summary>
    /// Whether the button should still do its factory job. Next and Previous keep it until the slide
    /// is converted or authors the button itself; Submit hands over as soon as an enabled trigger for
    /// it applies.
    /// </summary>
    public static bool UsesBuiltIn(Slide slide, PlayerNavButton button) => button switch
    {
        PlayerNavButton.Previous => !slide.ExplicitPlayerTriggers && !HasOwn(slide, button),
        PlayerNavButton.Submit => !Overrides(slide, button),
        _ => !slide.ExplicitPlayerTriggers && !HasOwn(slide, button),
    };

    /// <summary>The action a default button performs.</summary>
    public static TriggerAction DefaultAction(PlayerNavButton button) => button switch
    {
        PlayerNavButton.Previous => new PreviousSlideAction(),
        PlayerNavButton.Submit => new SubmitInteractionAction(),
        _ => new NextSlideAction(),
    };

    /// <summary>The stable id of the implied trigger for a button on a slide - id-referencing commands resolve through it.</summary>
    public static string ImpliedId(Slide slide, PlayerNavButton button) => "implied-" + button.ToString().ToLowerInvariant() + "-" + slide.Id;

    /// <summary>Whether a trigger is a designer-implied default rather than logic authored by anyone.</summary>
    public static bool IsImplied(Trigger trigger) => trigger.Id.StartsWith("implied-", StringComparison.Ordinal);

    /// <summary>The defaults implied for every active button the author has not handled themselves.</summary>
    public static IReadOnlyList<Trigger> ImpliedDefaults(Slide slide)
    {
        // A converted slide has no implied triggers; its own triggers are authoritative.
        return slide.ExplicitPlayerTriggers
            ? new List<Trigger>()
            : NavButtons.Where(b => !HasOwn(slide, b)).Select(b =>
            {
                var trigger = Trigger.Create(DefaultAction(b), new PlayerButtonClickEvent { Button = b });
                // A fixed id instead of a fresh one keeps the implied trigger addressable across
                // rebuilds.
                trigger.Id = ImpliedId(slide, b);
                return trigger;
            }).ToList();
    }

    /// <summary>
    /// Commands that lift a slide's defaults into its own base layer, letting it diverge from the
    /// account defaults, and mark the slide as converted. Each materialized trigger is a fresh copy of
    /// the default's action and event - unless <paramref name="replace"/> supplies a substitute for its
    /// implied id.
    /// </summary>
    public static IReadOnlyList<IModelCommand> Materialize(Slide slide, IReadOnlyDictionary<string, Trigger>? replace = null)
    {
        // Converting twice would add duplicate triggers, so an already-converted slide yields no
        // commands.
        if (slide.ExplicitPlayerTriggers)
        {
            return Array.Empty<IModelCommand>();
        }
        var commands = new List<IModelCommand>();
        foreach (var implied in ImpliedDefaults(slide))
        {
            // A replacement mapped to null drops that default entirely and adds no trigger.
            Trigger? copy = replace is { } map && map.TryGetValue(implied.Id, out var substituted)
                ? substituted
                : Trigger.Create(implied.Action, implied.Event);
            if (copy is not null)
            {
                commands.Add(ModelCommands.AddTrigger(slide.BaseLayer, copy));
            }
        }
        // The flag is set last, after the triggers, so that undo restores the triggers and the
        // flag in order.
        commands.Add(SetPropertyCommand.Create(slide, nameof(Slide.ExplicitPlayerTriggers), true, "Player Triggers"));
        return commands;
    }

    /// <summary>Default triggers for every button the slide does not author itself.</summary>
    public static IReadOnlyList<Trigger> MissingDefaults(Slide slide)
    {
        // Unlike ImpliedDefaults, this includes Submit and ignores ExplicitPlayerTriggers.
        return Enum.GetValues<PlayerNavButton>()
            .Where(b => !HasOwn(slide, b))
            .Select(b => Trigger.Create(DefaultAction(b), new PlayerButtonClickEvent { Button = b })).ToList();
    }
}
