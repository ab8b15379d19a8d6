using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Extensions.Logging;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Media;
using NortaRo.Core.Commands;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core;
using NortaRo.Core.Export;
using NortaRo.Core.Export.Pdf;
using NortaRo.Core.IO;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Packaging;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Templates;
using NortaRo.Core.Tools;
using NortaRo.Core.Versioning;
using NortaRo.Wpf.Export;
using Microsoft.Win32;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Application-level state shell: commands that span documents, the active
/// document, and domain-level command execution.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
	/// <summary>Makes the selected object the default: a text box becomes the
	/// project's default text box, and a text-holding shape becomes the default
	/// shape.</summary>
	[RelayCommand]
	private void SetAsDefault()
	{
		var doc = Document;
		if (doc == null) return;
		switch (doc.Selection.Primary)
		{
			case TextBoxObject box:
				// The default is a clone with a fresh identity, so it never shares an id with the
				// object on the slide and later edits to that object do not change the default.
				doc.Execute(SetPropertyCommand.Create(doc.Project, nameof(Project.DefaultTextBox),
					ModelCloner.Clone(box, newIds: true), "Set as Default Text Box"));
				StatusText = "New text boxes will look like this one";
				break;
			case ShapeObject shape when shape.SupportsText:
				doc.Execute(SetPropertyCommand.Create(doc.Project, nameof(Project.DefaultShape),
					ModelCloner.Clone(shape, newIds: true), "Set as Default Shape"));
				StatusText = "New shapes will look like this one";
				break;
		}
		// Sealed even when nothing matched, so the next edit never merges into an earlier undo
		// step.
		doc.Undo.SealMerge();
	}

	/// <summary>Applies the project's object defaults — the default text box or
	/// the default shape for a text-holding shape — to a new object through the
	/// format painter. Without a default, applies nothing.</summary>
	internal static void ApplyObjectDefaults(Project project, SlideObject obj)
	{
		// Only text boxes and text-holding shapes have a default; any other object gets no source
		// and is left as created.
		SlideObject? source = obj switch
		{
			TextBoxObject => project.DefaultTextBox,
			ShapeObject s when s.SupportsText => project.DefaultShape,
			_ => null,
		};
		if (source != null)
		{
			// The format painter is applied at the desktop breakpoint only, and the resolver
			// returns null for every lookup; a null painter result means nothing to apply.
			var apply = FormatPainting.Apply(source, new[] { obj }, Breakpoint.Desktop,
				_ => null);
			apply?.Execute();
		}
	}

	public Func<string, Func<string, string>, string?>? EditOutline { get; set; }
	/// <summary>The presentation's slide outline as text; empty without a document.</summary>
	public string OutlineText => Document == null ? string.Empty : SlideOutline.Format(SlideOutline.Read(Document.Project));

	[RelayCommand]
	private void ShowOutline()
	{
		// Outline editing is blocked in master view and when the host supplies no editor; a null
		// editor result means the edit was cancelled.
		if (Document is not { IsMasterView: false } || EditOutline is not { } edit) return;
		var result = edit(OutlineText, text => PreviewOutline(text));
		if (result != null) ApplyOutline(result);
	}

	/// <summary>What an outline edit would change, without applying it.</summary>
	public string PreviewOutline(string text)
	{
		if (Document == null) return string.Empty;
		// The preview applies with no layout, so its summary may differ from the real apply, which
		// passes the outline layout.
		return SlideOutline.Apply(Document.Project, SlideOutline.Parse(text)).Summary;
	}

	public OutlineApplyResult? ApplyOutline(string text)
	{
		var doc = Document;
		if (doc == null) return null;
		var entries = SlideOutline.Parse(text);
		var result = SlideOutline.Apply(doc.Project, entries, OutlineLayout());
		if (result.Command is { } cmd)
		{
			// Executed as a theme command; the first added slide, if any, is selected so the user
			// lands on new content.
			doc.ExecuteTheme(cmd);
			if (result.Added.Count > 0) doc.Select(result.Added[0]);
		}
		StatusText = "Outline: " + result.Summary;
		return result;
	}

	/// <summary>The layout new outline slides take: a layout of the last slide's
	/// mode, looked up in that slide's master first.</summary>
	private SlideLayout? OutlineLayout()
	{
		var doc = Document!.Project;
		var slide = doc.AllSlides().LastOrDefault();
		// With no slides at all the outline falls back to fixed mode.
		var mode = slide?.Mode ?? SlideLayoutMode.Fixed;
		var layout = doc.FindLayout(slide?.LayoutId);
		var layouts = layout != null ? doc.FindMasterOf(layout)?.Layouts : null;
		// The last slide's own master comes first in the list, so its layouts beat equal matches
		// from the other normal masters, which may repeat them.
		var candidates = (layouts ?? Enumerable.Empty<SlideLayout>())
			.Concat(doc.Masters.Where(m => m.Kind == MasterKind.Content).SelectMany(m => m.Layouts)).ToList();
		// Content or section layouts of the last slide's mode win, then title layouts of that
		// mode, then the project default layout only if its mode matches; otherwise null is passed
		// on to the outline apply.
		return candidates.FirstOrDefault(l => l.Mode == mode && l.Role is LayoutRole.Content or LayoutRole.Section)
			?? candidates.FirstOrDefault(l => l.Mode == mode && l.Role == LayoutRole.Title)
			?? (doc.FindLayout(doc.DefaultLayoutId) is { } def && def.Mode == mode ? def : null);
	}

	[RelayCommand(CanExecute = nameof(HasDocument))]
	private async Task PackageProjectAsync()
	{
		var doc = Document?.Document;
		if (doc == null) return;
		// The snapshot is taken once, before any dialog, so the inspection and the package both
		// see the project as it was when the command started.
		var snapshot = VersionSnapshot.Capture(doc.Project);
		var inventory = Packager.Inspect(snapshot, doc.Assets);
		if (!inventory.IsClean)
		{
			var notes = new List<string>();
			if (inventory.MissingAssets.Count > 0)
				notes.Add($"{inventory.MissingAssets.Count} media file(s) are missing (use File > Info > Find Missing Media).");
			// Only external files that still exist are counted as copied; missing ones are
			// reported separately.
			var external = inventory.ExternalFiles.Count(f => f.Exists);
			if (external > 0) notes.Add($"{external} file(s) outside the project will be copied into the package.");
			if (inventory.MissingExternal.Any()) notes.Add($"{inventory.MissingExternal.Count()} file(s) outside the project cannot be found and will not be included.");
			if (!_dialogs.AskYesNo(string.Join("\n", notes) + "\n\nCreate the package anyway?", "Package Project")) return;
		}
		var name = doc.FilePath == null ? doc.Project.Title : Path.GetFileNameWithoutExtension(doc.FilePath);
		var output = _dialogs.ShowSaveFile(PackageFilter, name + ".zip", "Package Project");
		if (output == null) return;
		string? published = null;
		// The last publish folder is offered only when it still exists on disk.
		if (_settings.Current.LastPublishFolder is { } folder && Directory.Exists(folder)
			&& _dialogs.AskYesNo("Include the published course from\n" + folder + "\nin the package?", "Package Project"))
			published = folder;
		try
		{
			var manifest = await HistoryJobs.RunAsync("Packaging project",
				ctx => Packager.PackageAsync(new PackageRequest(snapshot, doc.Assets, output, name, published), ctx, ctx.Token));
			StatusText = $"Packaged {manifest.Files.Count} file(s) to {output}";
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			_log.LogError(ex, "Packaging failed");
			_dialogs.ShowError("Could not create the package:\n" + ex.Message, "Package Project");
		}
	}

	[RelayCommand]
	private async Task OpenPackagedProjectAsync()
	{
		// The current document must be closed or saved before unpacking, since the unpacked
		// project replaces it.
		if (!await ConfirmCloseAsync()) return;
		var package = _dialogs.ShowOpenFile(PackageFilter, "Open Packaged Project");
		if (package == null) return;
		var folder = _dialogs.ShowFolder(null, "Choose a folder to unpack the project into");
		if (folder == null) return;
		try
		{
			var result = await HistoryJobs.RunAsync("Unpacking project",
				ctx => Packager.UnpackAsync(package, folder, ctx, ctx.Token));
			// Corrupt files are reported but the project is still opened.
			if (result.CorruptFiles.Count > 0)
				_dialogs.ShowMessage("These files do not match the package checksums and may be damaged:\n" + string.Join("\n", result.CorruptFiles), "Open Packaged Project");
			await OpenPathAsync(result.ProjectPath);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ProjectFormatException or InvalidDataException)
		{
			_log.LogError(ex, "Unpacking failed");
			_dialogs.ShowError("Could not open the package:\n" + ex.Message, "Open Packaged Project");
		}
	}

	/// <summary>Find Missing Media: opens the relink gallery.</summary>
	[RelayCommand(CanExecute = nameof(HasDocument))]
	private void FindMissingMedia() => ViewRequested?.Invoke(this, "Relink");

	/// <summary>The VM the missing-media gallery binds.</summary>
	public NortaRo.App.ViewModels.Packaging.MissingMediaViewModel? CreateMissingMedia()
		=> Document == null ? null : new NortaRo.App.ViewModels.Packaging.MissingMediaViewModel(Document, _dialogs);

	private void OfferRelinkIfMediaMissing()
	{
		if (Document is not { } doc) return;
		// The relink gallery opens only when at least one asset is missing.
		if (ProjectPackager.MissingAssets(doc.Project, doc.Document.Assets).Count > 0)
			ViewRequested?.Invoke(this, "Relink");
	}

	/// <summary>Paste Special: pastes the in-app clipboard in the chosen mode — as
	/// a picture, as text only, or as copies.</summary>
	[RelayCommand]
	private void PasteSpecial(string mode)
	{
		var slide = Document?.CurrentSlide;
		if (slide == null || Document!.IsMasterView) return;
		if (!Enum.TryParse<PasteMode>(mode, out var paste)) return;
		// Paste as Text doesn't need objects — system text alone is something to paste.
		if (paste != PasteMode.KeepTextOnly && !Clipboard.HasContent) { StatusText = "Copy objects in NortaRo first"; return; }
		if (paste == PasteMode.Picture) { PasteAsPicture(slide); return; }
		if (paste == PasteMode.KeepTextOnly) { PasteTextOnly(slide); return; }
		var materialized = Clipboard.Materialize(shift: paste == PasteMode.KeepSourceFormatting);
		if (materialized == null) return;
		var (copies, triggers) = materialized.Value;
		InsertCopies(slide, copies, triggers, Clipboard.NextPasteOffset(slide.Id),
			"Paste", null, null, 2);
		StatusText = "Pasted (" + NortaRo.Core.Tools.PasteSpecial.Caption(paste) + ")";
	}

	/// <summary>The clipboard's text only — our own objects' text when nothing
	/// outside the app is newer, else the system clipboard's text.</summary>
	private void PasteTextOnly(Slide slide)
	{
		// In-app objects are used only when nothing newer sits on the system clipboard; otherwise
		// the system text is taken, and a null system text becomes empty.
		var text = Clipboard.HasContent && !HasNewerSystemClipboard() &&
			Clipboard.Materialize(shift: false) is var mine && mine != null
			? NortaRo.Core.Tools.PasteSpecial.PlainText(mine.Value.Item1)
			: SystemClipboard.Text() ?? string.Empty;
		// Whitespace-only text counts as nothing to paste.
		if (text.Trim().Length == 0) { StatusText = "There is no text to paste"; return; }
		InsertPlainTextBox(slide, text, "Paste Text Only");
	}

	/// <summary>Inserts the text as a new text box in one undo step and selects it.</summary>
	private void InsertPlainTextBox(Slide slide, string text, string description,
		RichText? formatted = null)
	{
		// The box is 80% of the slide width, e.g. 768 for a 960-wide slide.
		var box = NortaRo.Core.Tools.PasteSpecial.TextBox(text, ObjectKinds.NextName("Text Box", slide.AllObjects()),
			Document!.Project.SlideWidth * 0.8);
		if (formatted != null) box.Text = formatted;
		using (Document.Undo.BeginTransaction(description)) Insert(slide, box);
		Document.Selection.Select(box);
		StatusText = description == "Paste Text Only" ? "Pasted text only" : "Pasted text as a text box";
	}

	/// <summary>Draws the copied objects as the app's own pixels and inserts them as an
	/// image on the slide.</summary>
	private void PasteAsPicture(Slide slide)
	{
		var doc = Document;
		if (doc == null || Clipboard.Materialize(shift: false) is not { } materialized) return;
		var (copies, _) = materialized;
		// Objects copied from flow slides have no fixed geometry to draw, so they are refused.
		if (Clipboard.SourceMode != SlideLayoutMode.Fixed)
		{
			StatusText = "Paste as Picture works for objects copied from a fixed slide";
			return;
		}
		var sourceSlide = Clipboard.SourceSlideId is { } srcId ? doc.Project.FindSlide(srcId) : null;
		// Drawn in the source slide's context when it still exists, else the target slide; scale 2
		// gives twice the pixels of the bounds.
		var rendered = ObjectPictureRenderer.Render(doc.Project, sourceSlide ?? slide, copies, doc.AssetPath, 2);
		if (rendered is not { } drawn) { StatusText = "Nothing to draw as a picture"; return; }
		var (png, bounds, pixelWidth, pixelHeight) = drawn;
		using var stream = new MemoryStream(png);
		var asset = doc.Document.Assets.Import(stream, "Pasted picture.png");
		asset.Kind = AssetKind.Image;
		asset.PixelWidth = pixelWidth;
		asset.PixelHeight = pixelHeight;
		var picture = (ImageObject)ObjectKinds.Create("image",
			ObjectKinds.NextName("Picture", slide.AllObjects()))!;
		picture.AssetId = asset.Id;
		picture.Stretch = ImageStretch.Fill;
		// Width and height stay in slide units from the bounds, not pixels, so the image shows at
		// the copied size.
		picture.Width = Math.Round(bounds.Width, 2);
		picture.Height = Math.Round(bounds.Height, 2);
		picture.LockAspectRatio = true;
		var alt = NortaRo.Core.Tools.PasteSpecial.PlainText(copies);
		// Line breaks are flattened so the alt text is one line; with no text a fixed label is
		// used.
		picture.Accessibility.AltText = alt.Length > 0 ? alt.Replace('\n', ' ') : "Pasted picture";
		var shift = Clipboard.NextPasteOffset(slide.Id);
		using (doc.Undo.BeginTransaction("Paste as Picture"))
		{
			// The asset is added inside the same transaction, so one undo removes both picture and
			// asset.
			doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
			// The active layer when it belongs to this slide, else the base layer.
			var layer = doc.ActiveLayer is { } l && slide.AllLayers().Contains(l) ? l : slide.BaseLayer;
			// Flow slides place the picture by their own insert path, ignoring the bounds and
			// layer.
			if (slide.Mode == SlideLayoutMode.Responsive) Insert(slide, picture);
			else
			{
				// Offset by the paste shift so repeated pastes do not stack exactly on the source.
				picture.X = Math.Round(bounds.X + shift, 2);
				picture.Y = Math.Round(bounds.Y + shift, 2);
				// A picture attached to an edited state goes on that object's layer.
				if (doc.AttachToEditedState(picture) is { } attachedTo
					&& ObjectLocation.Find(slide, attachedTo) is { } location)
					layer = location.Layer;
				doc.Execute(ModelCommands.AddObject(layer, picture));
			}
		}
		doc.Selection.Select(picture);
		StatusText = "Pasted as picture";
	}

	/// <summary>Whether the system clipboard changed since the last in-app copy.</summary>
	private bool HasNewerSystemClipboard()
		=> ClipboardSequence() != _inAppCopySequence;

	[RelayCommand(CanExecute = nameof(HasDocument))]
	private void ExportPdfHandout()
	{
		ViewRequested?.Invoke(this, "Pdf");
	}

	/// <summary>The PDF handout panel's VM, or null without a document. The exporter
	/// defaults to the Chromium one.</summary>
	public NortaRo.App.ViewModels.Content.PdfHandoutViewModel?
		CreatePdfHandout(IExportTarget<PdfHandoutOptions>? exporter = null) => Document is { } doc
			? new NortaRo.App.ViewModels.Content.PdfHandoutViewModel(doc, _dialogs,
				exporter ?? new PdfHandoutExporter(new ChromiumPdfExporter()))
			: null;

	/// <summary>The host's photo album picker.</summary>
	public Func<PhotoAlbumRequest?>? PickPhotoAlbum { get; set; }

	[RelayCommand(CanExecute = nameof(HasDocument))]
	private async Task InsertPhotoAlbum()
	{
		if (PickPhotoAlbum?.Invoke() is { } request)
			await CreatePhotoAlbumAsync(request);
	}

	/// <summary>Imports the files, then appends the generated slides in one undo step.
	/// Returns the number of slides added (0 when nothing could be imported).</summary>
	public Task<int> CreatePhotoAlbumAsync(PhotoAlbumRequest request) => Busy.RunAsync(
		"Creating the photo album…", (progress, _) => CreatePhotoAlbumCoreAsync(request, progress));

	private async Task<int> CreatePhotoAlbumCoreAsync(PhotoAlbumRequest request,
		IProgress<BusyProgress> progress)
	{
		var doc = Document;
		if (doc == null || doc.IsMasterView) return 0;
		// Without a selected slide the album goes into the first scene; that throws if the project
		// has no scenes.
		var scene = doc.SelectedSlide?.Scene ?? doc.Project.Scenes.First();
		// SVG files and missing files are skipped and reported.
		var pictures = new List<PhotoAlbumPicture>();
		var skipped = new List<string>();
		// Captured here, used on the worker thread.
		var imaging = this.Imaging;
		int done = 0;
		foreach (var path in request.Files)
		{
			// Progress is the fraction done before this file, e.g. the third of four files reports
			// 0.5.
			progress.Report(new BusyProgress(request.Files.Count == 0 ? null : (double)done++ / request.Files.Count,
				System.IO.Path.GetFileName(path)));
			// SVG is skipped by extension, case-insensitively, before any import is tried.
			if (Path.GetExtension(path).Equals(".svg", StringComparison.OrdinalIgnoreCase)
				|| !File.Exists(path))
			{
				skipped.Add(Path.GetFileName(path));
				continue;
			}
			try
			{
				var imported = await Task.Run(() => NortaRo.App.Services.Imaging.PictureImporter
					.Import(doc.Document, path, ImageImportPurpose.Display, _ => null, imaging));
				pictures.Add(new PhotoAlbumPicture(imported.Asset, Path.GetFileNameWithoutExtension(path)));
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
				or InvalidDataException or NotSupportedException or ArgumentException)
			{
				skipped.Add(Path.GetFileName(path));
			}
		}
		// When nothing imported, an error is shown only if files were skipped; an empty request
		// returns 0 silently.
		if (pictures.Count == 0)
		{
			if (skipped.Count > 0)
				_dialogs.ShowError("None of the pictures could be imported: " + string.Join(", ", skipped), "Photo Album");
			return 0;
		}

		// Slides are built at the project's own slide size.
		var built = PhotoAlbum.BuildSlides(pictures, request.Options,
			doc.Project.SlideWidth, doc.Project.SlideHeight,
			scene.Slides.Count + 1);
		var layout = BlankFixedLayout();
		// New slides go right after the selected slide; -1 appends them to the scene end.
		var after = doc.SelectedSlide is { } sel ? scene.Slides.IndexOf(sel.Slide) + 1 : -1;
		using (doc.Undo.BeginTransaction("Photo Album"))
		{
			// All assets are added before any slide that refers to them, in the same undo step.
			foreach (var picture in pictures)
				doc.Execute(ModelCommands.AddAsset(doc.Project, picture.Asset));
			foreach (var slide in built)
			{
				doc.Execute(AddSlideCommand(scene, slide,
					after, layout));
				// The index advances so the slides keep their built order after the selection.
				if (after >= 0) after++;
			}
		}
		doc.Select(built[0]);
		StatusText = $"Photo Album: added {built.Count} slide(s) with {pictures.Count} picture(s)"
			+ (skipped.Count > 0 ? "; skipped " + string.Join(", ", skipped) : "");
		return built.Count;
	}

	/// <summary>The picture adjustment steps, built once on first use.</summary>
	public IReadOnlyList<PictureAdjustStep> PictureAdjustSteps
		=> _adjustSteps ??= BuildAdjustSteps();

	/// <summary>A blank fixed layout: from the selected slide's master first, else
	/// from the other masters.</summary>
	private SlideLayout? BlankFixedLayout()
	{
		if (Document is not { } doc) return null;
		var project = doc.Project;
		var current = project.FindLayout(doc.SelectedSlide?.Slide.LayoutId);
		var layouts = current != null ? project.FindMasterOf(current)?.Layouts : null;
		// Falls back to the selected slide's own layout, or null, when no blank fixed layout
		// exists.
		return (layouts ?? Enumerable.Empty<SlideLayout>())
				.Concat(project.Masters.Where(m => m.Kind == MasterKind.Content).SelectMany(m => m.Layouts))
				.FirstOrDefault(l => l.Role == LayoutRole.Blank && l.Mode == SlideLayoutMode.Fixed)
			?? current;
	}
}
