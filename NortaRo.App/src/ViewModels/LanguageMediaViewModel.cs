/*
 * Lists every media asset the project uses next to the variant one language has for it, and lets
 * the user either pick a replacement file for that language or go back to the original. Rows are
 * rebuilt from LanguageMedia.Items when the view-model is built and after each edit. Each edit
 * runs through the document's Execute, then the undo merge is sealed and the list is refreshed
 * with the same asset selected again. File picking and importing are delegates, so a test can
 * supply both without showing a dialog.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>One media file together with the variant a language currently has (if any).</summary>
public sealed record LanguageMediaRow(LanguageMediaItem Item)
{
    /// <summary>
    /// An empty original name falls back to the stored file name.
    /// </summary>
    public string Name => Item.Asset.OriginalName.Length > 0 ? Item.Asset.OriginalName : Item.Asset.FileName;
    public string KindText => Item.Asset.Kind switch
    {
        AssetKind.Image => "Picture",
        AssetKind.Model => "3D model",
        var kind => kind.ToString(),
    };
    /// <summary>
    /// Shows at most two locations; five locations A to E read "A; B and 3 more".
    /// </summary>
    public string Where => Item.Locations.Count <= 2
        ? string.Join("; ", Item.Locations)
        : $"{Item.Locations[0]}; {Item.Locations[1]} and {Item.Locations.Count - 2} more";
    public string VariantText => Item.Variant is { } variant
        ? variant.OriginalName.Length > 0 ? variant.OriginalName : variant.FileName
        : "(same as source)";
    public bool HasVariant => Item.Variant is not null;
}

/// <summary>
/// Replaces media with a localised version for one language — a translated subtitle track, a
/// narration in the right language, a picture with the words baked in — while every other
/// language keeps using the original file.
/// </summary>
public sealed partial class LanguageMediaViewModel : ObservableObject
{
    /// <summary>
    /// Used by FilterFor for kinds it has no case for, such as 3D models.
    /// </summary>
    private const string AnyMediaFilter = "Media|*.png;*.jpg;*.jpeg;*.gif;*.webp;*.svg;*.bmp;*.mp3;*.wav;*.m4a;*.aac;*.ogg;*.mp4;*.webm;*.mov;*.m4v;*.glb;*.gltf;*.json;*.pdf|All files|*.*";

    private readonly DocumentViewModel _doc;
    private readonly Func<string, Asset> _import;

    public LanguageMediaViewModel(DocumentViewModel doc, string language, Func<string, Asset>? import = null)
    {
        _doc = doc;
        Language = language;
        // With no importer given, the picked path is imported through AssetImport into the current
        // document.
        _import = import ?? (path => AssetImport.Import(doc.Document, path));
        // Passing null here means nothing is selected when the view-model opens.
        Refresh(null);
    }

    public ObservableCollection<LanguageMediaRow> Rows { get; } = new();
    public string Language { get; }
    public string Title => $"Language Media - {LanguageCatalog.DisplayName(Language)}";
    public string Summary => Rows.Count == 0
        ? "The project uses no pictures, audio or video yet."
        : $"{Rows.Count(r => r.HasVariant)} of {Rows.Count} media files have their own version " +
          $"in {LanguageCatalog.DisplayName(Language)}.";

    /// <summary>
    /// Picks a file for the shell. Receives the extension filter and a title; returns null on
    /// cancel. Injected so the view-model stays testable without a dialog.
    /// </summary>
    public Func<string, string, string?> PickFile { get; set; } = (_, _) => null;

    /// <summary>
    /// A selection change re-evaluates both commands, so they are enabled and disabled as rows are
    /// picked.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ChooseFileCommand), nameof(UseOriginalCommand))]
    private LanguageMediaRow? selectedRow;

    private bool HasSelection() => SelectedRow is not null;
    private bool HasSelectedVariant() => SelectedRow is { HasVariant: true };

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void ChooseFile()
    {
        var row = SelectedRow;
        if (row is null) return;
        var path = PickFile(FilterFor(row.Item.Asset.Kind), $"{row.Name} in {LanguageCatalog.DisplayName(Language)}");
        if (path is null) return;

        Asset imported;
        // Only read and access errors are shown to the user; any other exception propagates.
        try { imported = _import(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _doc.Dialogs.ShowError("The file could not be read: " + ex.Message);
            return;
        }

        // If the imported asset's Id is already in the project, only the variant is set. Otherwise
        // the asset is added too, and both go into one composite command, so a single undo reverts
        // them together.
        var existing = _doc.Project.FindAsset(imported.Id);
        var commands = new List<IModelCommand>();
        if (existing is null) commands.Add(ModelCommands.AddAsset(_doc.Project, imported));
        commands.Add(LanguageMedia.SetVariant(_doc.Project, Language, row.Item.Asset.Id, imported.Id));
        _doc.Execute(new CompositeCommand("Set Language Media", commands));
        _doc.Undo.SealMerge();
        Refresh(row.Item.Asset.Id);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedVariant))]
    private void UseOriginal()
    {
        var row = SelectedRow;
        if (row is null) return;
        // A null variant Id clears the language's variant, so the source file is used again.
        _doc.Execute(LanguageMedia.SetVariant(_doc.Project, Language, row.Item.Asset.Id, null));
        _doc.Undo.SealMerge();
        Refresh(row.Item.Asset.Id);
    }

    public void Refresh(string? selectId = null)
    {
        // Rows are recreated below, so the selection is carried over by asset Id rather than by
        // row object. If that asset is no longer listed, nothing is selected.
        selectId ??= SelectedRow?.Item.Asset.Id;
        Rows.Clear();
        foreach (var item in LanguageMedia.Items(_doc.Project, Language))
            Rows.Add(new LanguageMediaRow(item));
        SelectedRow = Rows.FirstOrDefault(r => r.Item.Asset.Id == selectId);
        // Summary is computed from Rows, so its change is raised here by hand.
        OnPropertyChanged(nameof(Summary));
    }

    /// <summary>
    /// Chooses the dialog filter from the source asset's kind, so a replacement is offered files of
    /// the same sort.
    /// </summary>
    private static string FilterFor(AssetKind kind) => kind switch
    {
        AssetKind.Image => "Pictures|" + ImageFormatSniffer.DialogPattern(includeSvg: true) + "|All files|*.*",
        AssetKind.Audio => "Audio|*.mp3;*.wav;*.m4a;*.aac;*.ogg;*.oga;*.opus|All files|*.*",
        AssetKind.Video => "Videos|*.mp4;*.webm;*.mov;*.m4v|All files|*.*",
        _ => AnyMediaFilter,
    };
}
