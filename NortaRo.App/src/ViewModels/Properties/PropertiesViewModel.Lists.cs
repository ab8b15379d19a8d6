using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels.Properties;

// In-place editor reuse: a section reconfigured for a new selection keeps its editors
// instead of being replaced by freshly built ones.
public static class EditorReuse
{
    /// <summary>
    /// True when <paramref name="shown"/> and <paramref name="built"/> are the same
    /// section — same key, header and icon, same editors in the same order with the same
    /// labels. Then the shown section's editors can be reconfigured in place instead of
    /// the section being replaced. A ChoicesEditor never matches.
    /// </summary>
    public static bool SameShape(PropertySection shown, PropertySection built)
    {
        if (shown.Key != built.Key || shown.Header != built.Header || shown.Icon != built.Icon
            || shown.Editors.Count != built.Editors.Count)
            return false;
        for (int i = 0; i < shown.Editors.Count; i++)
        {
            var s = shown.Editors[i];
            var b = built.Editors[i];
            if (s.GetType() != b.GetType() || s.Label != b.Label || s is ChoicesEditor)
                return false;
        }
        return true;
    }

    /// <summary>Upper bound on sections parked across navigations, so a long session of
    /// distinct selections cannot retain them all.</summary>
    public const int MaxParked = 40;

    /// <summary>
    /// Brings <paramref name="shown"/> in line with a freshly built sequence without
    /// disturbing anything that did not change — see <see cref="SameShape"/> for what
    /// counts as unchanged.
    /// </summary>
    /// <remarks>
    /// Sections are matched in order, by key and shape: a kept section is moved to its new
    /// position and its editors are retargeted in place; a parked section of the same shape
    /// is revived; any other section is inserted. Trailing sections are removed, and kept in
    /// <paramref name="parked"/> when it is given and they can be parked. Returns true when
    /// any section was reused.
    /// </remarks>
    public static bool Merge(
        ObservableCollection<PropertySection> shown,
        IReadOnlyList<PropertySection> built,
        List<PropertySection>? parked = null)
    {
        bool replaced = false;
        for (int i = 0; i < built.Count; i++)
        {
            int m = -1;
            for (int j = i; j < shown.Count; j++)
                if (shown[j].Key == built[i].Key && SameShape(shown[j], built[i]))
                {
                    m = j;
                    break;
                }

            // No match among the shown sections: a parked twin is revived when it still has
            // the same shape, and dropped otherwise.
            if (m < 0 && parked is not null)
            {
                int p = parked.FindIndex(s => s.Key == built[i].Key);
                if (p >= 0)
                {
                    var revived = parked[p];
                    parked.RemoveAt(p);
                    if (SameShape(revived, built[i]))
                    {
                        revived.IsVisible = true;
                        shown.Insert(i, revived);
                        m = i;
                    }
                }
            }

            if (m < 0)
            {
                shown.Insert(i, built[i]);
            }
            else
            {
                if (m != i)
                    // shift, not swap
                    shown.Move(m, i);
                for (int k = 0; k < built[i].Editors.Count; k++)
                    Retarget(shown[i].Editors[k], built[i].Editors[k]);
                replaced = true;
            }
        }

        while (shown.Count > built.Count)
        {
            var gone = shown[^1];
            shown.RemoveAt(shown.Count - 1);
            if (parked is not null && CanPark(gone))
            {
                parked.RemoveAll(s => s.Key == gone.Key);
                gone.IsVisible = false;
                parked.Add(gone);
            }
        }
        if (parked is not null && parked.Count > MaxParked)
            parked.RemoveRange(0, parked.Count - MaxParked);
        return replaced;
    }

    /// <summary>Only sections that have editors, none of them a ChoicesEditor, are
    /// parked.</summary>
    private static bool CanPark(PropertySection s)
        => s.Editors.Count > 0 && !s.Editors.Any(e => e is ChoicesEditor);

    /// <summary>
    /// Makes <paramref name="panel"/> hold the <paramref name="shown"/> sections in order,
    /// plus the <paramref name="parked"/> ones wherever they already are; everything else
    /// is removed. A shown section is only moved when another shown section lies between
    /// its current place and its target.
    /// </summary>
    public static void SyncPanel(
        ObservableCollection<PropertySection> panel,
        IReadOnlyList<PropertySection> shown,
        IReadOnlyList<PropertySection> parked)
    {
        var visible = new HashSet<PropertySection>(shown, ReferenceEqualityComparer.Instance);
        var keep = new HashSet<PropertySection>(visible, ReferenceEqualityComparer.Instance);
        keep.UnionWith(parked);

        for (int i = panel.Count - 1; i >= 0; i--)
            if (!keep.Contains(panel[i]))
                panel.RemoveAt(i);

        int next = 0;
        foreach (var section in shown)
        {
            int at = IndexOf(panel, section, next);
            if (at < 0)
            {
                panel.Insert(next++, section);
            }
            else
            {
                bool onlyParkedBetween = true;
                for (int k = next; k < at && onlyParkedBetween; k++)
                    onlyParkedBetween = !visible.Contains(panel[k]);
                if (onlyParkedBetween)
                    next = at + 1;
                else
                    panel.Move(at, next++);
            }
        }
    }

    private static int IndexOf(IList<PropertySection> list, PropertySection item, int from)
    {
        for (int i = from; i < list.Count; i++)
            if (ReferenceEquals(list[i], item))
                return i;
        return -1;
    }

    /// <summary>Copies every field of <paramref name="source"/> below
    /// <see cref="ObservableObject"/> into <paramref name="target"/> and raises change
    /// notification for all of them.</summary>
    public static void Retarget(PropertyEditor target, PropertyEditor source)
    {
        foreach (var field in Fields(target.GetType()))
            field.SetValue(target, field.GetValue(source));
        target.NotifyAllChanged();
    }

    private static FieldInfo[] Fields(Type type) => s_fields.GetOrAdd(type, t =>
    {
        var fields = new List<FieldInfo>();
        for (var b = t; b is not null && b != typeof(ObservableObject); b = b.BaseType)
            fields.AddRange(b.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance
                | BindingFlags.Public | BindingFlags.NonPublic));
        return fields.ToArray();
    });

    private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new();
}
