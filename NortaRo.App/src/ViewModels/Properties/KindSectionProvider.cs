namespace NortaRo.App.ViewModels.Properties;

/// <summary>One pluggable section: <see cref="Build"/> adds the section for a
/// selection of objects of <see cref="Kind"/>; <see cref="SingleOnly"/> limits
/// it to single selections.</summary>
public sealed record KindSectionProvider(
	System.Type Kind,
	System.Action<PropertiesViewModel, System.Collections.Generic.IReadOnlyList<NortaRo.Core.Model.SlideObject>> Build,
	bool SingleOnly = false);
