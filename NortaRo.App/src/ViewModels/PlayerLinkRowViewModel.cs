/*
 * Lets the user edit one title-bar link, its title, type, address and slide, as undoable document
 * commands. Every setter goes through Set: if the value differs from the current one, Set runs a
 * SetPropertyCommand on the document, seals undo merging and then raises a change notification for
 * all properties. The owning editor calls Refresh to re-raise those notifications when the link
 * has changed outside this row.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>One title-bar link being edited.</summary>
public sealed class PlayerLinkRowViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public PlayerLinkRowViewModel(DocumentViewModel doc, PlayerLink link)
    {
        _doc = doc;
        Link = link;
    }

    public PlayerLink Link { get; }

    /// <summary>
    /// An empty property name signals that all properties changed, so IsWebPage, IsLightbox and
    /// Check are re-read too.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);

    private void Set(string property, object? value, string description)
    {
        // The property name must name a public PlayerLink property, or the null-forgiving lookup
        // throws. An equal value returns early, so no command is recorded.
        if (Equals(typeof(PlayerLink).GetProperty(property)!.GetValue(Link), value)) return;
        _doc.Execute(SetPropertyCommand.Create(Link, property, value, description));
        _doc.Undo.SealMerge();
        OnPropertyChanged(string.Empty);
    }

    public string Title
    {
        get => Link.Title;
        // A null title is stored as an empty string, and other titles are trimmed first.
        set => Set(nameof(PlayerLink.Title), value?.Trim() ?? string.Empty, "Edit Title Bar Link");
    }

    public PlayerLinkKind Kind
    {
        get => Link.Kind;
        set => Set(nameof(PlayerLink.Kind), value, "Change Title Bar Link Type");
    }

    public string? Url
    {
        get => Link.Url ?? string.Empty;
        // Blank input is stored as null, and the getter shows null as "". So clearing an already
        // empty address compares null with null and records nothing.
        set => Set(nameof(PlayerLink.Url), string.IsNullOrWhiteSpace(value) ? null : value.Trim(),
            "Edit Title Bar Link Address");
    }

    public string? SlideId
    {
        get => Link.SlideId;
        set => Set(nameof(PlayerLink.SlideId), value, "Change Title Bar Link Slide");
    }

    public bool IsWebPage => Link.Kind == PlayerLinkKind.WebPage;
    public bool IsLightbox => Link.Kind == PlayerLinkKind.Lightbox;

    /// <summary>The link's problem, if it has one; otherwise "OK".</summary>
    public string Check => PlayerLinkRules.Problem(Link, _doc.Project) ?? "OK";
}
