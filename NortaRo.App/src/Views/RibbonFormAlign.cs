using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>Keeps a group's captioned rows aligned (see <see cref="RibbonRows.Align"/>) as rows
/// are added to it or taken out.</summary>
public static class RibbonFormAlign
{
    private static readonly ConditionalWeakTable<RibbonGroupBox, object> s_installed = new();

    /// <summary>Aligns the group now and after every change of its items; repeat calls add nothing.</summary>
    public static void Install(RibbonGroupBox group)
    {
        RibbonRows.Align(group);
        if (s_installed.TryGetValue(group, out _)) return;
        s_installed.Add(group, new object());
        ((INotifyCollectionChanged)group.Items).CollectionChanged += (_, _) => RibbonRows.Align(group);
    }
}
