namespace NortaRo.Core.Templates { public enum TemplateSource { BuiltIn, Personal, Imported } }
