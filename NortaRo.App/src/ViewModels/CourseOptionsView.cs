using System.Windows;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Core.Validation;
using NortaRo.Publish;

namespace NortaRo.App.ViewModels;

/// <summary>A publish language shown in the bar's picker: the code plus its human name.</summary>
/// <param name="Code">The language code to publish for.</param>
/// <param name="Label">The human-readable name shown in the picker.</param>
public sealed record LanguageItem(string? Code, string Label);

/// <summary>A publish-language pick and its reading direction.</summary>
/// <param name="Code">The language code to publish for.</param>
/// <param name="Direction">The reading direction (left-to-right or right-to-left).</param>
public sealed record LanguagePick(string Code, LanguageDirection Direction);
