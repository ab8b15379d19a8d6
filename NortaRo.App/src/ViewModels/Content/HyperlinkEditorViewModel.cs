using CommunityToolkit.Mvvm.ComponentModel;

using NortaRo.Core.Model;
using NortaRo.Core.Text;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels.Content;

/// <summary>One item a link can point at, named the way a learner would read it.</summary>
public sealed record LinkChoice(string Label, string Value);

/// <summary>
/// The editor behind Insert > Hyperlink: what to call the clicked text, where it goes, and
/// how it opens. The same dialog also removes a link that is already set.
/// </summary>
public sealed partial class HyperlinkEditorViewModel : ObservableObject
{
    /// <summary>The kind of link being edited.</summary>
    [ObservableProperty]
    private LinkKind _kind = LinkKind.Web;

    [ObservableProperty]
    private string? _slideId;

    [ObservableProperty]
    private string? _resourceId;

    [ObservableProperty]
    private string _address = "https://";

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _tooltip = string.Empty;

    [ObservableProperty]
    private bool _newWindow = true;

    [ObservableProperty]
    private string _text = string.Empty;

    /// <summary>Every slide, scene by scene, each with the name a learner sees.</summary>
    public IReadOnlyList<LinkChoice> Slides { get; }

    /// <summary>Every resource, with its title.</summary>
    public IReadOnlyList<LinkChoice> Resources { get; }

    /// <summary>True when the clicked object has no text of its own and a hyperlink can take one.</summary>
    public bool CanEditText { get; }

    /// <summary>True when there is already a link to remove.</summary>
    public bool CanRemove { get; }

    /// <summary>Set by the view when the person asked to remove the link.</summary>
    public bool RemoveRequested { get; set; }

    /// <summary>The kind as text, because the dialog binds it.</summary>
    public string KindValue
    {
        get => Kind.ToString();
        set
        {
            // Text that names no LinkKind is ignored, so Kind and the dependent properties stay as
            // they were.
            if (Enum.TryParse(value, out LinkKind chosen))
            {
                Kind = chosen;
                // Setting Kind already raises Error and IsValid through OnKindChanged, but
                // KindValue and CanChooseWindow are only raised here. A change of Kind made
                // elsewhere, such as in Load, does not refresh them.
                OnPropertyChanged(nameof(KindValue));
                OnPropertyChanged(nameof(CanChooseWindow));
                OnPropertyChanged(nameof(Error));
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    /// <summary>True when there is a choice to make between opening here or in a new window.</summary>
    public bool CanChooseWindow => Kind is LinkKind.Web or LinkKind.Resource;

    /// <summary>Why the link cannot be saved; null when it can.</summary>
    public string? Error
    {
        get
        {
            // Only the chosen kind is checked, so a bad address left over from another kind does
            // not block saving.
            string? problem = Kind switch
            {
                LinkKind.Web => HyperlinkTarget.FromInput(LinkKind.Web, Address) is null
                    ? "Enter a web address such as https://example.com. Addresses like javascript: are not allowed." : null,
                LinkKind.Email => HyperlinkTarget.FromInput(LinkKind.Email, Email) is null
                    ? "Enter an e-mail address such as name@example.com." : null,
                LinkKind.Slide => SlideId is null ? "The course has no slides." : null,
                _ => ResourceId is null ? "The course has no resources yet (Project > Resources)." : null
            };

            if (problem is not null)
            {
                return problem;
            }

            // The text is required only when the clicked object has no text of its own.
            return CanEditText && string.IsNullOrWhiteSpace(Text) ? "Type the text to show." : null;
        }
    }

    /// <summary>True when the link can be saved.</summary>
    public bool IsValid => Error is null;

    /// <summary>The link as it will be written, or null when it cannot be written.</summary>
    public HyperlinkSpec? Spec
    {
        get
        {
            string input = Kind switch
            {
                LinkKind.Web => Address,
                LinkKind.Email => Email,
                LinkKind.Slide => SlideId!,
                _ => ResourceId!
            };

            HyperlinkTarget? target = HyperlinkTarget.FromInput(Kind, input);

            if (target is null)
            {
                return null;
            }

            // SameWindow can only be true for kinds that offer the choice. An e-mail or slide link
            // never records it, whatever NewWindow holds.
            return new HyperlinkSpec(target.ToLink(), string.IsNullOrWhiteSpace(Tooltip) ? null : Tooltip.Trim(),
                CanChooseWindow && !NewWindow);
        }
    }

    /// <summary>Every kind of link that can be made from the editor.</summary>
    public static IReadOnlyList<LinkChoice> Kinds { get; } =
    [
        new("Web address", "Web"),
        new("Slide in this course", "Slide"),
        new("E-mail address", "Email"),
        new("Course resource", "Resource")
    ];

    /// <param name="project">The course being edited; supplies the slides and resources to choose from.</param>
    /// <param name="selection">The clicked object: its current text and its current hyperlink.</param>
    /// <param name="wholeObject">True when the hyperlink is for the whole object rather than for chosen text.</param>
    public HyperlinkEditorViewModel(Project project, HyperlinkSelection? selection, bool wholeObject = false)
    {
        // Scene names are added only when there are several scenes. With scenes "Intro" and
        // "Quiz", a slide reads "Quiz / Q1", and with one scene it reads "Q1".
        Slides = [.. project.Scenes.SelectMany(sc => sc.Slides.Select(s => new LinkChoice(
            (project.Scenes.Count > 1 ? sc.Name + " / " : string.Empty) + s.Name, s.Id)))];
        Resources = [.. project.Resources.Select(r => new LinkChoice(r.Title, r.Id))];
        // The first slide and the first resource are preselected, so switching Kind gives a valid
        // target straight away.
        SlideId = Slides.FirstOrDefault()?.Value;
        ResourceId = Resources.FirstOrDefault()?.Value;

        Text = selection?.Text ?? string.Empty;
        // CanEditText is decided from the incoming text before Load runs, and it never changes
        // afterwards.
        CanEditText = !wholeObject && string.IsNullOrEmpty(Text);

        HyperlinkSpec? existing = selection?.Existing;

        if (existing is not null)
        {
            // A link that Parse cannot read leaves every default in place, so the dialog opens as
            // a fresh web link while CanRemove is still true.
            Load(existing);
        }

        CanRemove = selection?.Existing is not null;
    }

    private void Changed()
    {
        OnPropertyChanged(nameof(Error));
        OnPropertyChanged(nameof(IsValid));
    }

    private void Load(HyperlinkSpec spec)
    {
        HyperlinkTarget? target = HyperlinkTarget.Parse(spec.Link);

        if (target is null)
        {
            return;
        }

        Kind = target.Kind;

        switch (target.Kind)
        {
            case LinkKind.Web:
                Address = target.Value;
                break;

            case LinkKind.Email:
                Email = target.Value;
                break;

            case LinkKind.Slide:
                SlideId = target.Value;
                break;

            default:
                // Resource is the fallback for every kind that is not named, matching the default
                // arms of Error and Spec.
                ResourceId = target.Value;
                break;
        }

        Tooltip = spec.Tooltip ?? string.Empty;
        // NewWindow stores the opposite of SameWindow. A stored same-window link loads with
        // NewWindow false.
        NewWindow = !spec.SameWindow;
    }

    partial void OnKindChanged(LinkKind value) => Changed();

    partial void OnAddressChanged(string value) => Changed();

    partial void OnEmailChanged(string value) => Changed();

    partial void OnSlideIdChanged(string? value) => Changed();

    partial void OnResourceIdChanged(string? value) => Changed();

    partial void OnTextChanged(string value) => Changed();
}
