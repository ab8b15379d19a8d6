using NortaRo.Core.Text;

namespace NortaRo.Wpf.Controls;

/// <summary>The app-wide spell checker and dictionary set, built lazily on
/// first use and shared by every surface that checks spelling.
/// <see cref="Enabled"/> is the "check spelling while you type" setting.</summary>
public static class SpellService
{
    private static SpellChecker? s_checker;
    private static SpellDictionaries? s_dictionaries;

    /// <summary>
    /// Created on first read and then reused; the lazy check is not guarded by a lock, so first
    /// access is expected on one thread.
    /// </summary>
    public static SpellChecker Checker => s_checker ??= new SpellChecker(SpellChecker.DefaultCustomPath);

    public static SpellDictionaries Dictionaries
    {
        // Built over the shared checker, so reading this also creates the checker if it does not
        // exist yet.
        get => s_dictionaries ??= new SpellDictionaries(Checker, SpellDictionaries.DefaultFolder);
        // Assigning replaces the shared set for every surface; assigning null makes the next read
        // build a default one again.
        set => s_dictionaries = value;
    }

    /// <summary>A run's own language tag, read from its element; null when there
    /// is no tag.</summary>
    public static string? RunLanguage(System.Windows.Documents.TextElement run) =>
        Editing.RichTextFlow.FromXmlLanguage(run.Language);

    /// <summary>Whether spell checking while typing is on. Defaults on.</summary>
    public static bool Enabled { get; set; } = true;
}
