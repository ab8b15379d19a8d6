using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Commands;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Text;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

partial class MainViewModel
{
    /// <summary>The selected objects that can be edited as objects of the
    /// current slide: those found on it, excluding the root of a responsive
    /// layer.</summary>
    private (Slide Slide, List<SlideObject> Objects)? EditableSelection()
    {
        var slide = Document?.CurrentSlide;
        if (slide == null || Document!.Selection.IsEmpty) return null;

        // Objects that are not on the current slide drop out, and so does a responsive layer's
        // root, which cannot be copied or deleted like an ordinary object.
        var items = Document.Selection.Items
            .Where(o => ObjectLocation.Find(slide, o) != null
                && (slide.Mode != SlideLayoutMode.Responsive
                    || !slide.AllLayers().Any(l => ReferenceEquals(l.ResponsiveRoot, o))))
            .ToList();
        // A selection holding both a parent and its own descendant would clone the
        // whole tree *and* the descendants separately, ending up doubled. Identity,
        // not equality: SlideObject's record equality compares the entire subtree.
        items = items.Where(o => !items.Any(c => !ReferenceEquals(c, o) && c.SelfAndDescendants().Contains(o))).ToList();
        // A state travels together with its members.
        items = StateObjects.WithMembers(slide, items);
        // Null means nothing usable is selected, so callers treat an empty list the same as no
        // selection.
        return items.Count == 0 ? null : (slide, items);
    }

    /// <summary>
    /// While text is being edited, Delete belongs to the text editor and not to the objects.
    /// </summary>
    private bool CanDeleteSelection() => !Editing && HasEditableSelection();

    private bool CanCutOrCopy() => Editing ? TextTarget.HasSelectedText : HasEditableSelection();

    /// <summary>Re-checks the slide-object commands after an edit or selection
    /// change.</summary>
    private void NotifySelectionCommands()
    {
        CopyCommand.NotifyCanExecuteChanged();
        CutCommand.NotifyCanExecuteChanged();
        DuplicateCommand.NotifyCanExecuteChanged();
        DeleteSelectionCommand.NotifyCanExecuteChanged();
        AlignCommand.NotifyCanExecuteChanged();
        GroupCommand.NotifyCanExecuteChanged();
        UngroupCommand.NotifyCanExecuteChanged();
        RegroupCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Copies the selection (or the focused text editor's selection).</summary>
    [RelayCommand(CanExecute = nameof(CanCutOrCopy))]
    private void Copy()
    {
        if (Editing && TextTarget is { HasSelectedText: true } t)
        {
            // The system clipboard can be held by another process; the copy is then lost, but the
            // command still finishes.
            try { System.Windows.Clipboard.SetText(t.SelectedText); }
            catch (COMException) { }  // clipboard busy — the text stays in the editor
            StatusText = "Copied text";
        }
        else if (EditableSelection() is var (slide, objects))
        {
            Clipboard.Copy(
                slide, objects, ProjectThemes.ResolverFor(Document!.Project, slide), Document.Project);
            // The copy is marked here so a later paste can tell whether the system clipboard
            // changed after it.
            MarkInAppCopy();
            PasteCommand.NotifyCanExecuteChanged();
            StatusText = objects.Count == 1 ? "Copied " + objects[0].Name : $"Copied {objects.Count} objects";
        }
    }

    /// <summary>Cuts the selection (or the focused text editor's selection).</summary>
    [RelayCommand(CanExecute = nameof(CanCutOrCopy))]
    private void Cut()
    {
        if (Editing && TextTarget is { HasSelectedText: true } t)
        {
            try { System.Windows.Clipboard.SetText(t.SelectedText); }
            catch (COMException) { }  // clipboard busy
            // The text is deleted even when the clipboard write failed.
            t.DeleteSelectedText();
            StatusText = "Cut text";
        }
        else if (EditableSelection() is var (slide, objects) && Document is not null)
        {
            Clipboard.Copy(
                slide, objects, ProjectThemes.ResolverFor(Document.Project, slide), Document.Project);
            MarkInAppCopy();
            PasteCommand.NotifyCanExecuteChanged();
            // The objects are copied before they are deleted, and their states are not passed on
            // to other objects, so the cut ones can come back whole.
            DeleteObjects(slide, objects, "Cut", transferStates: false);
            Document.Selection.Clear();
            StatusText = "Cut to clipboard";
        }
    }

    private bool CanPaste() => Document?.CurrentSlide != null;

    /// <summary>
    /// Pastes onto the current slide: pictures, a file list of pictures, rich or
    /// plain text put on the system clipboard by another app, otherwise the
    /// objects copied inside the editor.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPaste))]
    private void Paste()
    {
        var slide = Document?.CurrentSlide;
        if (slide == null) return;

        // The clipboard's content decides, not the copy order: when something else
        // (a browser, a file manager, a screenshot tool) put content there, that
        // wins — otherwise an object copied earlier in the editor would shadow
        // the newer content and paste the old object back.
        if (!Clipboard.HasContent || HasNewerSystemClipboard())
        {
            // A file of pictures (Explorer's copy) → one picture box each.
            if (ClipboardPictureFiles() is { Count: > 0 } files)
            { _ = InsertPictureFilesAsync(files); return; }

            // Rich text first (`<a>` links, bold) — then plain text.
            if (SystemClipboard.Html() is { Length: > 0 } html
                && RichTextImport.FromHtml(html, 18) is { } rich
                && rich.PlainText.Trim().Length > 0)
            {
                InsertPlainTextBox(slide, rich.PlainText, "Paste Text", rich);
                return;
            }
            if (SystemClipboard.Text() is { } text)
            {
                InsertPlainTextBox(slide, text, "Paste Text");
                return;
            }
            // Text wins over a picture accompanying it (tools that put both);
            // otherwise an image goes in as a picture box.
            if (SystemClipboard.ImagePng() is { } png)
            { _ = InsertClipboardPictureAsync(png); return; }
        }

        // If nothing usable was found on the system clipboard, the paste uses the editor's own
        // copied objects.
        if (Clipboard.Materialize() is not (var objects, var triggers)) { StatusText = "Nothing to paste: copy objects, text or a picture first"; return; }

        foreach (var o in objects)
        {
            // An object whose state did not come along joins the state being edited.
            var member = o.StateOf;
            // An object keeps its state only when the state object was pasted along with it.
            if (member == null || !objects.Any(p => p.Id == member.ObjectId)) Document!.AttachToEditedState(o);
        }
        // The offset comes from the clipboard for this slide, so repeated pastes do not stack
        // exactly on top of each other.
        InsertCopies(slide, objects, triggers, Clipboard.NextPasteOffset(slide.Id), "Paste");
    }

    /// <summary>Inserts a clipboard image as a picture box, by way of a
    /// temporary file.</summary>
    private async Task InsertClipboardPictureAsync(byte[] png)
    {
        // An unnamed per-paste folder, removed afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "NortaRo", $"paste-{Guid.NewGuid():N}");
        var path = Path.Combine(dir, "Pasted picture.png");
        try
        {
            // Any I/O failure is shown in the status text; the folder is always deleted
            // afterwards, and a failure to delete it is ignored.
            Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(path, png);
            await InsertPictureFilesAsync(new[] { path });
        }
        catch (IOException e) { StatusText = "Could not paste the picture: " + e.Message; }
        finally { try { Directory.Delete(dir, true); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { } }
    }

    [RelayCommand(CanExecute = nameof(HasEditableSelection))]
    private void Duplicate()
    {
        if (EditableSelection() is not (var slide, var objects)) return;
        // By default each copy is moved right and down by one glyph height.
        double step = GlyphHeight;  // repeated duplicates walk diagonally down the slide
        double sideStep = GlyphHeight;  // repeated duplicates of a single object walk diagonally

        // A repeated duplicate continues the stack from the previous copy's spot,
        // PowerPoint-style, so duplicating the same selection again walks it
        // along the same offset. A copy of a different selection starts from the
        // object itself.
        if (_lastDuplicate is var (foot, fx, fy)
            && foot.Count == objects.Count
            && foot.Zip(objects).All(t => ReferenceEquals(t.First, t.Second))
            && ObjectLocation.Find(slide, objects[0])?.Parent == null)
        {
            // The distance between the original and the previous copy becomes the new step. A step
            // of under 0.01 is ignored so a copy that was never moved still gets the default
            // offset.
            double dx = objects[0].X - fx, dy = objects[0].Y - fy;
            if (Math.Abs(dx) + Math.Abs(dy) > 0.01) { step = dx; sideStep = dy; }
        }

        var (clones, triggers) = EditorClipboard.CloneWithTriggers(slide, objects);
        // The origin is recorded before the insert so the next duplicate can measure how far the
        // copy was moved.
        var origin = (objects[0].X, objects[0].Y);
        InsertCopies(slide, clones, triggers, step, "Duplicate",
            sourceObjects: objects, sideStep: sideStep);
        _lastDuplicate = (clones, origin.X, origin.Y);
    }

    /// <summary>Duplicates objects in place (no offset) for alt+drag copying,
    /// and returns the copies for the drag gesture to move.</summary>
    public IReadOnlyList<SlideObject>? DuplicateInPlace(IReadOnlyList<SlideObject> objects)
    {
        var slide = Document?.CurrentSlide;
        if (slide == null || objects.Count == 0
            || objects.Any(o => ObjectLocation.Find(slide, o) == null)) return null;
        var (clones, triggers) = EditorClipboard.CloneWithTriggers(slide, objects);
        InsertCopies(slide, clones, triggers, 0, "Copy by Drag",
            sourceObjects: objects, offsetPerStep: 0, sideStep: 0);
        // Recording this lets a later Duplicate continue by the distance the drag moved the
        // copies.
        _lastDuplicate = (clones, objects[0].X, objects[0].Y);
        return clones;
    }
}
