using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Commands;

/// <summary>
/// Whether an object is a hyperlink — and the one command that changes it.
///
/// <para>
/// A link is a <see cref="ClickEvent"/> trigger on an object with no conditions, whose action
/// means "go somewhere": a URL (opened in a new window unless the link says otherwise), a slide
/// jump, an email or a file download.
/// </para>
///
/// <para>
/// The representation is the text's — one vocabulary for a URL, an email, a slide jump and a file
/// download — so the Text style bar's Hyperlink button, which has no target object, and this, which
/// does, can't disagree about what a link is. A link is one with a recognisable action — see
/// <see cref="ToLink"/> — so a JumpToSlide-built trigger round-trips too, not just a URL one.
/// </para>
/// </summary>
public static class ObjectLinks
{
    /// <summary>
    /// The layer an object sits on — found by <em>searching</em> the layers' own lists, because an
    /// object holds no back-reference to its owner. A loose object is in none of them.
    /// </summary>
    public static Layer? OwnerLayer(Slide slide, SlideObject obj) =>
        slide.AllLayers().FirstOrDefault(l => l.AllObjects().Contains(obj));

    /// <summary>
    /// The link trigger for <paramref name="obj"/> in <paramref name="layer"/>, or <c>null</c>:
    /// a click on the object with no conditions, whose action is a recognisable link.
    /// </summary>
    public static Trigger? FindTrigger(Layer layer, SlideObject obj) =>
        layer.Triggers.FirstOrDefault(t =>
            t.Event is ClickEvent { ObjectId: var id } && id == obj.Id
            && t.Conditions.Count == 0
            && ToLink(t.Action) is not null);

    /// <summary>
    /// The link on <paramref name="obj"/>, reported as the same <see cref="HyperlinkSpec"/> the
    /// Text style bar edits — its <c>Tooltip</c> is the object's, when set.
    /// </summary>
    public static HyperlinkSpec? Find(Layer layer, SlideObject obj) =>
        FindTrigger(layer, obj) is { } trigger
            ? ToLink(trigger.Action)! with
                { Tooltip = string.IsNullOrEmpty(obj.Tooltip?.Text) ? null : obj.Tooltip.Text }
            : null;

    /// <summary>
    /// Make <paramref name="obj"/> a link to <paramref name="spec"/>, or remove its link with
    /// <c>null</c> — in <b>one</b> undo step, through the one removal primitive.
    ///
    /// <para>
    /// With a spec, the link trigger is <em>replaced</em> in place (one action per trigger). The
    /// trigger gets no conditions, and a tooltip rides along as a <see cref="SetPropertyCommand"/>
    /// on the object.
    /// </para>
    /// </summary>
    public static IModelCommand Set(Layer layer, SlideObject obj, HyperlinkSpec? spec)
    {
        var commands = new List<IModelCommand>();
        // The index is read before removal so the replacement goes back into the same slot,
        // keeping the trigger order unchanged.
        var existingIndex = FindTrigger(layer, obj) is { } old ? layer.Triggers.IndexOf(old) : -1;

        // Also runs when spec is null; that removal is the whole "Remove Hyperlink" step.
        if (FindTrigger(layer, obj) is { } existing)
            commands.Add(ModelCommands.RemoveTrigger(layer, existing));

        // A spec whose link fails to parse still removes the old trigger but adds nothing, so it
        // acts as a removal under the "Insert Hyperlink" name.
        if (spec is not null && ToAction(spec) is { } action)
        {
            var created = Trigger.Create(
                action,
                new ClickEvent { ObjectId = obj.Id },
                Array.Empty<TriggerCondition>());
            commands.Add(ModelCommands.AddTrigger(layer, created, existingIndex));
            // Null and empty tooltips count as equal, so no tooltip command is added when neither
            // side has text.
            if ((obj.Tooltip?.Text ?? "") != (spec.Tooltip ?? ""))
                commands.Add(SetPropertyCommand.Create(obj, nameof(SlideObject.Tooltip),
                    string.IsNullOrEmpty(spec.Tooltip)
                        ? null : (obj.Tooltip ?? new TooltipSpec()) with { Text = spec.Tooltip },
                    "Hyperlink Tooltip"));
        }
        // Everything goes in one composite, so a single Ctrl+Z restores the old trigger, its
        // position and the tooltip together.
        return new CompositeCommand(spec is null ? "Remove Hyperlink" : "Insert Hyperlink", commands);
    }

    /// <summary>
    /// The trigger action a link spec means — <c>null</c> when the link can't be parsed.
    /// </summary>
    public static TriggerAction? ToAction(HyperlinkSpec spec)
    {
        // Any kind not named below (including a plain URL) becomes a JumpToUrlAction; only a
        // failed parse gives null.
        var link = HyperlinkTarget.Parse(spec.Link);
        return link?.Kind switch
        {
            LinkKind.Slide => new JumpToSlideAction { SlideId = link.Value },
            LinkKind.Email => new SendEmailAction { To = link.Value },
            LinkKind.Resource => new DownloadFileAction { ResourceId = link.Value },
            _ => link is null ? null : new JumpToUrlAction { Url = link.Value, NewWindow = !spec.SameWindow },
        };
    }

    /// <summary>The text representation a link trigger's action means, for <see cref="Find"/>.</summary>
    private static HyperlinkSpec? ToLink(TriggerAction action) => action switch
    {
        JumpToUrlAction u => new HyperlinkSpec(u.Url, null, !u.NewWindow),
        // Round-trips with no tooltip and stays in the window.
        JumpToSlideAction j => new HyperlinkSpec("slide:" + j.SlideId),
        // No subject/body in the text form, so only a bare email round-trips as a link.
        SendEmailAction e when e.Subject == "" && e.Body == "" => new HyperlinkSpec($"mailto:{e.To}"),
        DownloadFileAction d => new HyperlinkSpec("resource:" + d.ResourceId),
        _ => null,
    };
}
