using System.Text;

using NortaRo.Core.Localization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Search;

/// <summary>
/// The per-slide word index: the text slots of the objects on each slide, collapsed and concatenated per slide,
/// keyed by slide id—no renderer needed. Bounded per slide for memory; returned unsorted, caller sorts.
/// </summary>
public static class SlideSearchText
{
    /// <summary>The per-slide cap in chars that keeps the index bounded on text-dense slides.</summary>
    public const int MaxLength = 4000;

    private const string ObjPrefix = "obj:";

    /// <summary>Slide id → collapsed searchable text. Owning slide resolved per key id ("obj:&lt;id&gt;:text" etc.). Values longer than <see cref="MaxLength"/> are clipped.</summary>
    public static IReadOnlyDictionary<string, string> Build(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var owner = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (Slide s in project.AllSlides())
            foreach (SlideObject o in s.AllObjects()) owner.TryAdd(o.Id, s.Id);
        var per = new Dictionary<string, StringBuilder>(StringComparer.Ordinal);
        foreach (TextSlot slot in TextSlots.Enumerate(project))
        {
            if (!slot.Key.StartsWith(ObjPrefix, StringComparison.Ordinal)) continue;
            // The object id runs up to the next colon after "obj:", or to the end of the key if
            // there is no colon, so "obj:abc:text" gives "abc".
            int sep = slot.Key.IndexOf(':', ObjPrefix.Length);
            string oid = sep < 0 ? slot.Key[ObjPrefix.Length..] : slot.Key[ObjPrefix.Length..sep];
            // Slots whose object is not on any slide in AllSlides are skipped.
            if (!owner.TryGetValue(oid, out string? slideId)) continue;
            string t = Collapse(InlineMarkup.ToPlainText(slot.Source));
            if (t.Length == 0) continue;
            if (!per.TryGetValue(slideId, out StringBuilder? b)) per[slideId] = b = new StringBuilder();
            // Appending stops once the cap is reached, but the last piece added can push past it,
            // so the value is clipped again when the dictionary is built.
            if (b.Length >= MaxLength) continue;
            if (b.Length > 0) b.Append(' ');
            b.Append(t);
        }
        // Example: if the builder reaches 4,250 chars, the stored value is its first 4,000 chars.
        return per.ToDictionary(p => p.Key, p => p.Value.Length > MaxLength ? p.Value.ToString(0, MaxLength) : p.Value.ToString(), StringComparer.Ordinal);
    }

    /// <summary>Whitespace runs (spaces/newlines/tabs/NBSP) → single spaces, trimmed.</summary>
    public static string Collapse(string s)
    {
        ArgumentNullException.ThrowIfNull(s);
        var b = new StringBuilder(s.Length);
        bool pendingSpace = false;
        foreach (char c in s)
        {
            // Leading whitespace never sets the flag, and trailing whitespace leaves it set
            // without appending, so the result comes out trimmed with single spaces between words.
            if (char.IsWhiteSpace(c)) { pendingSpace = b.Length > 0; continue; }
            if (pendingSpace) { b.Append(' '); pendingSpace = false; }
            b.Append(c);
        }
        return b.ToString();
    }
}
