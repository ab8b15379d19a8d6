using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.Services;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>Whether a layout is the title layout in its normal mode.</summary>
    internal static bool IsTitleLayout(SlideLayout l)
    {
        // Both checks must hold; a title-role layout in any other mode does not count.
        return l.Role is LayoutRole.Title && l.Mode == SlideLayoutMode.Fixed;
    }

    /// <summary>The first paragraph of an object's current text, if it has any text.</summary>
    private TextParagraph? FirstParagraphOf(SlideObject o)
    {
        // The text is read through the document's current state for the object, so it reflects the
        // object's present state rather than a fixed copy.
        RichText? t = RichTextEditing.TextOf(o, this.Document.StateFor(o));
        return t?.Paragraphs.FirstOrDefault();
    }

    /// <summary>Every text run in an object's current text; empty when it has no text.</summary>
    private IEnumerable<TextRun> RunsOf(SlideObject o)
    {
        RichText? t = RichTextEditing.TextOf(o, this.Document.StateFor(o));
        // A null text yields an empty sequence instead of null, so callers can enumerate the
        // result without a null check. Runs come in paragraph order, then run order within each
        // paragraph.
        return t?.Paragraphs.SelectMany(p => p.Runs) ?? [];
    }

    /// <summary>A cue the timeline can link a trigger to: its display header and the cue's stable id.</summary>
    public sealed record TimelineCueChoice(string Header, string Id);
}
