namespace NortaRo.App.ViewModels.Properties;

/// <summary>Remembers which property sections were expanded, by section key. Until a
/// persisted store is attached, the memory lives in an in-process dictionary; Attach
/// swaps in the store and the action that saves it after each change.</summary>
public static class SectionMemory
{
    /// <summary>
    /// Entries held before Attach stay in the old dictionary and are not copied into the attached
    /// store.
    /// </summary>
    private static IDictionary<string, bool> s_store = new Dictionary<string, bool>();     private static Action? s_save;

    public static void Attach(IDictionary<string, bool> store, Action save)
    {
        s_store = store;
        s_save = save;
    }

    public static bool? TryGet(string key)
        => s_store.TryGetValue(key, out var v) ? v : null;

    public static void Set(string key, bool expanded)
    {
        // An unchanged state returns before saving, so repeated expand events don't trigger a save
        // each time.
        if (s_store.TryGetValue(key, out var cur) && cur == expanded)
            return;

        s_store[key] = expanded;
        s_save?.Invoke();
    }
}
