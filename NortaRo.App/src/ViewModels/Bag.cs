namespace NortaRo.App.ViewModels;

/// <summary>Exposes a getter and an optional setter as item[key] get/set.</summary>
public sealed class Bag<T>
{
    private readonly System.Func<string, T> get;
    private readonly System.Action<string, T>? set;
    public Bag(System.Func<string, T> get, System.Action<string, T>? set = null)
    {
        this.get = get; this.set = set;
    }
    public T this[string key]
    {
        get => get(key);
        // With no setter supplied, assignments are silently dropped and later reads still come
        // from the getter.
        set => set?.Invoke(key, value);
    }
}
