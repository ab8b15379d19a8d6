using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Theming;

/// <summary>
/// The named-style set — shared styles that elements link to and may
/// override. Styles inherit through basedOn; the defaults are the built-in
/// catalog.
/// </summary>
public sealed class TextStyleSet
{
    /// <summary>
    /// A new set starts from the built-in catalog; assigning Styles replaces it wholesale.
    /// </summary>
    public List<TextStyle> Styles { get; set; } = Defaults();

    public TextStyle Find(string id) =>
        id == null ? null : Styles.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>The basedOn chain from child to root, cycle-safe: a cycle yields
    /// the chain up to its break point, never a hang.</summary>
    public IReadOnlyList<TextStyle> Chain(string id)
    {
        var chain = new List<TextStyle>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // seen.Add fails on the first repeated id, which stops a basedOn cycle after each style
        // appears once.
        for (var s = Find(id); s != null && seen.Add(s.Id); s = Find(s.BasedOn))
            chain.Add(s);
        return chain;
    }

    /// <summary>basedOn cycle?</summary>
    public bool HasCycle(string id)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Unlike Chain, this returns true at the first id visited twice; a dangling basedOn ends
        // the walk and reports no cycle.
        for (var s = Find(id); s != null; s = Find(s.BasedOn))
            if (!seen.Add(s.Id)) return true;
        return false;
    }

    /// <summary>reparent a style, refusing a dangling parent or a cycle.</summary>
    public bool TrySetBasedOn(string id, string parentId)
    {
        var s = Find(id);
        if (s == null) return false;
        if (parentId != null)
        {
            // A parent id that names no style would silently end the chain, so it is refused.
            if (Find(parentId) == null) return false;
            // the new parent's chain must not already pass through this style
            if (Chain(parentId).Any(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase)))
                return false;
        }
        // A null parentId always succeeds and makes the style a root.
        s.BasedOn = parentId;
        return true;
    }

    /// <summary>size multiplier for a responsive breakpoint along the basedOn
    /// chain; the first style declaring one wins.</summary>
    public double? SizeMultiplier(string id, string breakpoint)
    {
        // Chain runs child to root, so the nearest declaration wins; a breakpoint key no style
        // declares gives null.
        foreach (var s in Chain(id))
            if (s.SizeByBreakpoint != null && s.SizeByBreakpoint.TryGetValue(breakpoint, out var m))
                return m;
        return null;
    }

    /// <summary>resolve a style against the theme's font scheme: an explicit
    /// size wins, else the size step resolves through the scheme. basedOn
    /// chains compose child-wins; an unknown id resolves as the body style.</summary>
    public ResolvedTextStyle Resolve(string id, FontScheme fonts)
    {
        // An unknown or null id falls back to "body", so callers always get a resolved style.
        var chain = Chain(Find(id) == null ? "body" : id);

        // defaults with the theme's base size, then each style from root to child
        var r = ResolvedTextStyle.Default with { SizePx = fonts.BaseSize };

        // Walking from the root down lets each child overwrite its ancestors. An explicit SizePx
        // beats a SizeStep on the same style, and a child's step replaces the parent's size
        // outright; heading2 takes step 4, not heading1's 5.
        for (var ci = chain.Count - 1; ci >= 0; ci--)
        {
            var s = chain[ci];
            r = r with
            {
                Font = s.Font ?? r.Font,
                SizePx = s.SizePx ?? (s.SizeStep is { } step ? fonts.SizeForStep(step) : r.SizePx),
                Weight = s.Weight ?? r.Weight,
                Italic = s.Italic ?? r.Italic,
                Color = s.Color ?? r.Color,
                LineHeight = s.LineHeight ?? r.LineHeight,
                LetterSpacing = s.LetterSpacing ?? r.LetterSpacing,
                SpaceBefore = s.SpaceBefore ?? r.SpaceBefore,
                SpaceAfter = s.SpaceAfter ?? r.SpaceAfter,
                Case = s.Case ?? r.Case,
            };
        }
        return r;
    }

    /// <summary>
    /// Each style is cloned, so editing the copy leaves this set's styles untouched.
    /// </summary>
    public TextStyleSet Clone() => new() { Styles = Styles.Select(s => s.Clone()).ToList() };

    public static List<TextStyle> Defaults() => new()
    {
        new() { Id = "body", Name = "Body", Font = "+minor", SizeStep = 0, Weight = 400,
                Color = "@text", LineHeight = 1.5, SpaceAfter = 8 },
        new() { Id = "title", Name = "Title", BasedOn = "body", Font = "+major", SizeStep = 6,
                Weight = 700, LineHeight = 1.15, SpaceAfter = 16 },
        new() { Id = "subtitle", Name = "Subtitle", BasedOn = "body", Font = "+major", SizeStep = 3,
                Weight = 400, Color = "@muted", LineHeight = 1.3 },
        new() { Id = "heading1", Name = "Heading 1", BasedOn = "body", Font = "+major", SizeStep = 5,
                Weight = 700, LineHeight = 1.2, SpaceAfter = 12 },
        new() { Id = "heading2", Name = "Heading 2", BasedOn = "heading1", SizeStep = 4, SpaceAfter = 10 },
        new() { Id = "heading3", Name = "Heading 3", BasedOn = "heading1", SizeStep = 3, Weight = 600, SpaceAfter = 8 },
        new() { Id = "heading4", Name = "Heading 4", BasedOn = "heading1", SizeStep = 2, Weight = 600, SpaceAfter = 6 },
        new() { Id = "caption", Name = "Caption", BasedOn = "body", SizeStep = -2, Color = "@muted", LineHeight = 1.3 },
        new() { Id = "quote", Name = "Quote", BasedOn = "body", SizeStep = 2, Italic = true, LineHeight = 1.4 },
        new() { Id = "label", Name = "Label", BasedOn = "body", SizeStep = -1, Weight = 600, LetterSpacing = 0.02, LineHeight = 1.2 },
        new() { Id = "button", Name = "Button", BasedOn = "body", Weight = 600, LineHeight = 1.2, SpaceAfter = 0 },
        new() { Id = "code", Name = "Code", BasedOn = "body", Font = "Consolas", SizeStep = -1, LineHeight = 1.4 },
        new() { Id = "quizquestion", Name = "Quiz Question", BasedOn = "heading3", SizeStep = 2 },
        new() { Id = "quizchoice", Name = "Quiz Choice", BasedOn = "body", LineHeight = 1.3, SpaceAfter = 0 },
        new() { Id = "feedback", Name = "Feedback", BasedOn = "body", SizeStep = 1, Weight = 500 },
    };
}
