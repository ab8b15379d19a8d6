/*
 * Text fields a search can look in, with SlideText first.
 */
namespace NortaRo.Core.Search;

public enum SearchField { SlideText, Notes, AltText, TriggerScript, VariableName }
