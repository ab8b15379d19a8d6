using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// Which way a course's text runs. There is no separate setting for this.
/// The source language's stored direction decides, and when no direction is
/// stored, the project language does.
/// </summary>
public static class CourseDirection
{
    public static bool IsRightToLeft(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        LanguageInfo source = project.Localization.Source;
        // && binds tighter than ||, so the project language decides only when the source's
        // direction is Unspecified; a stored Ltr always wins.
        return source.Direction == LanguageDirection.RightToLeft
            || source.Direction == LanguageDirection.Unspecified
                && LanguageCatalog.IsRightToLeft(project.Language);
    }
}
