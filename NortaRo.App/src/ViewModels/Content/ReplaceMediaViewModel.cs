using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One row of the replace dialog's asset list: the asset and how many places
/// in the project refer to it.
/// </summary>
/// <param name="Asset">The asset.</param>
/// <param name="References">How many places refer to it.</param>
public sealed record AssetListItem(Asset Asset, int References)
{
	/// <summary>
	/// An asset can have an empty OriginalName; the stored file name is shown in its place.
	/// </summary>
	public string Name => Asset.OriginalName.Length > 0 ? Asset.OriginalName : Asset.FileName;

	/// <summary>
	/// For example, an asset referenced 3 times reads "&lt;Kind&gt;, used 3 times", and one
	/// referenced 0 times reads "&lt;Kind&gt;, unused".
	/// </summary>
	public string Description
		=> $"{Asset.Kind}, {References switch { 0 => "unused", 1 => "used once", _ => $"used {References} times" }}";
}

/// <summary>
/// Backs the Replace Media dialog: the user picks one of the project's assets,
/// then either another asset of the same kind or a newly imported file to take
/// its place, and may have the old asset removed.
/// </summary>
/// <remarks>
/// What can be replaced by what comes from <see cref="MediaReplacement"/>, and
/// is not restated here.
/// </remarks>
public sealed partial class ReplaceMediaViewModel: ObservableObject
{
	private readonly DocumentViewModel _doc;
	private readonly IDialogService _dialogs;
	private readonly Func<string, Asset> _import;

	/// <summary>
	/// Creates the view model over the open document's assets.
	/// </summary>
	/// <param name="doc">The open document.</param>
	/// <param name="dialogs">The dialog service.</param>
	/// <param name="import">Imports the chosen file; <c>null</c> uses the app's own.</param>
	public ReplaceMediaViewModel(DocumentViewModel doc, IDialogService dialogs,
		Func<string, Asset>? import = null)
	{
		_doc = doc;
		_dialogs = dialogs;
		_import = import ?? (path => AssetImport.Import(doc.Document, path));

		// The list is built once, so it does not follow changes made to the project while the
		// dialog is open.
		Items = new ObservableCollection<AssetListItem>(AssetReferenceScanner
			.Usage(doc.Project)
			.Select(u => new AssetListItem(u.Asset, u.References)));
	}

	/// <summary>All of the project's assets, used or not.</summary>
	public ObservableCollection<AssetListItem> Items { get; }

	/// <summary>
	/// The project's other assets of the same kind as the selection - the
	/// ones it can be replaced by.
	/// </summary>
	public IReadOnlyList<Asset> Candidates =>
		SelectedItem is null ? [] : _doc.Project.Assets.Where(
			a => a.Kind == SelectedItem.Asset.Kind && a.Id != SelectedItem.Asset.Id).ToList();

	/// <summary>
	/// The asset to replace. Changing it clears the chosen replacement and
	/// updates the summary, the choice list and the enabled state at once.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(Candidates))]
	private AssetListItem? _selectedItem;

	[ObservableProperty]
	private Asset? _selectedReplacement;

	/// <summary>
	/// Set by Browse when the imported file would replace the selection.
	/// Cleared when an asset is chosen instead, because the two intents offer
	/// different choice lists and the summary describes one at a time.
	/// </summary>
	public Asset? Pending { get; private set; }

	[ObservableProperty]
	private bool _removeOld;

	/// <summary>The file name beside the browse button, mostly to confirm the pick.</summary>
	[ObservableProperty]
	private string? _pendingFileName;

	/// <summary>The one line that answers "what will this do to my project".</summary>
	[ObservableProperty]
	private string _summary = "Choose the file to replace.";

	/// <summary><see cref="ApplyCommand"/>'s enabled state, for the window to mirror onto its own button.</summary>
	public bool CanApply => Evaluate().Plan is { CanApply: true } || Evaluate().PendingOk;

	/// <summary>Set by <see cref="ApplyCommand"/> when a replacement was made.</summary>
	public bool Applied { get; private set; }

	/// <summary>
	/// The plan for replacing the selection with the chosen asset, or, for a
	/// pending file, whether it may replace the selection.
	/// </summary>
	private (MediaReplacementPlan? Plan, bool PendingOk) Evaluate()
	{
		if (SelectedItem is null) return (null, false);

		// A pending file takes precedence over SelectedReplacement. The change handlers and Browse
		// keep the two from both being set.
		if (Pending is { } pending)
		{
			// A pending file must be of the same kind, and the selection must be in use.
			return (null, pending.Kind == SelectedItem.Asset.Kind && SelectedItem.References > 0);
		}

		// Plan is non-null whenever a replacement is chosen, which Refresh relies on when it uses
		// plan!.
		return SelectedReplacement is null ? (null, false) :
			(MediaReplacement.Plan(_doc.Project, SelectedItem.Asset.Id, SelectedReplacement.Id), false);
	}

	/// <summary>
	/// Rewrites the summary line and the enabled state of the apply command.
	/// </summary>
	private void Refresh()
	{
		var (plan, pendingOk) = Evaluate();

		Summary = SelectedItem is null
			? "Choose the file to replace."
			: Pending is not null
				? pendingOk
					? $"{PendingFileName} will replace {SelectedItem.Name} in {SelectedItem.References} place(s)."
					: $"{PendingFileName} cannot replace {SelectedItem.Name} ({(SelectedItem.References == 0 ? "it is not used" : "different kind of file")})."
				: SelectedReplacement is null
					? $"{SelectedItem.Name} is used in {SelectedItem.References} place(s). Choose the replacement."
					: plan!.CanApply
						? $"{SelectedReplacement.OriginalName} will replace {SelectedItem.Name} in {plan.Count} place(s)."
						: plan.Problem;

		// CanApply is computed, so nothing raises its change on its own. Both the window and the
		// command have to be told.
		OnPropertyChanged(nameof(CanApply));
		ApplyCommand.NotifyCanExecuteChanged();
	}

	partial void OnSelectedItemChanged(AssetListItem? value)
	{
		// Its change handler refreshes while the old Pending is still set. The Refresh below
		// corrects that once all three are cleared.
		SelectedReplacement = null;
		Pending = null;
		PendingFileName = null;
		Refresh();
	}

	partial void OnSelectedReplacementChanged(Asset? value)
	{
		// Setting this to null, as OnSelectedItemChanged and Browse do, must not drop a pending
		// file.
		if (value is not null)
		{
			Pending = null;
			PendingFileName = null;
		}
		Refresh();
	}

	partial void OnRemoveOldChanged(bool value) => Refresh();

	/// <summary>
	/// Imports the chosen file as the pending replacement. A file that cannot
	/// be read is reported as a message rather than an exception out of the dialog.
	/// </summary>
	[RelayCommand]
	private void Browse()
	{
		if (SelectedItem is null) return;

		var path = _dialogs.ShowOpenFile(MediaFilter, "Replacement file");
		if (path is null) return;

		try
		{
			// The file is imported as soon as it is picked, so Pending is not part of the project
			// until Apply adds it.
			Pending = _import(path);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// Only read and access failures are caught here; any other exception leaves the
			// dialog.
			_dialogs.ShowError($"Could not read the file:\n{ex.Message}");
			return;
		}

		// This runs after Pending is set. The handler's null check therefore keeps the new pending
		// file.
		SelectedReplacement = null;
		PendingFileName = Path.GetFileName(path);

		Refresh();
	}

	/// <summary>
	/// Replaces the selection inside one undo transaction: the pending file is
	/// added first, so the rewrite never sees an unknown id.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanApply))]
	private void Apply()
	{
		if (SelectedItem is null) return;
		var replacedId = SelectedItem.Asset.Id;
		// A pending file wins over a chosen asset, which matches Evaluate.
		var newId = Pending?.Id ?? SelectedReplacement?.Id;
		if (newId is null) return;

		// The add and the rewrite share one transaction, so a single undo reverts both.
		using (_doc.Undo.BeginTransaction("Replace Media"))
		{
			if (Pending is not null)
			{
				_doc.Execute(ModelCommands.AddAsset(_doc.Project, Pending));
			}
			var removed = MediaReplacement.Replace(_doc.Project, replacedId, newId, RemoveOld);
			// A null result means there is no removal to execute.
			if (removed is not null) _doc.Execute(removed);
		}

		Applied = true;
		// Applied is a plain property, so its change is raised by hand.
		OnPropertyChanged(nameof(Applied));
	}

	private static readonly string MediaFilter = "Media|"
		+ ImageFormatSniffer.DialogPattern(true)
		+ ";*.mp4;*.webm;*.mp3;*.wav;*.ogg;*.m4a;*.woff;*.woff2;*.ttf|All files|*.*";
}
