using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using Serilog;

namespace NortaRo.App.Services;

/// <summary>
/// The accessibility-cache refresh the list surfaces share — the Quiz bank
/// question list, the banks manager, and the Layers panel. Each exposes its
/// items through an <see cref="ItemsControlAutomationPeer"/> whose cached
/// children go stale after a bulk reload or when items leave the list.
///
/// <para>A refresh resets the peer's children cache twice and, once the list
/// holds no items, empties the peer's item stores so the removed rows — and
/// the handlers their proxies hold — are not kept alive until the next
/// refresh. The stores are reached through reflection; a missing field or a
/// failed reset degrades to the cache-only refresh.
/// </para>
/// </summary>
public static class AutomationPeerCaches
{
    // The item peer stores from the WPF source (ItemsControlAutomationPeer.cs).
    // Resolved once; a missing member (a future WPF rename) just falls back to
    // the cache-only refresh.
    private static readonly FieldInfo?[] ItemPeerStores =
        [.. new[] { "_dataChildren", "_reusablePeers", "_recentlyRealizedPeers" }
            .Select(n => typeof(ItemsControlAutomationPeer).GetField(n,
                BindingFlags.Instance | BindingFlags.NonPublic))];

    /// <summary>Refreshes a list's accessibility cache once the dispatcher is
    /// idle — the list does not always raise CollectionChanged around a bulk
    /// reload (a filter switch), so the rebuild is requested explicitly
    /// rather than from a notification.</summary>
    public static void RefreshItemPeersWhenIdle(ItemsControl list) =>
        list.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            () => RefreshItemPeers(list));

    /// <summary>Refreshes the accessibility cache after item-collection changes
    /// that may take items out of this list — a removal, a replacement, a bulk
    /// clear. The refresh runs deferred to idle, and at most one is queued at
    /// a time.</summary>
    public static void RefreshItemPeersWhenItemsLeave(ItemsControl list)
    {
        // Captured per list, so each list has its own flag; at most one idle refresh is pending
        // for it.
        var queued = false;
        ((INotifyCollectionChanged)list.Items).CollectionChanged += (_, e) =>
        {
            // Add / Move leave no item outside the list.
            if (queued || e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Move)
                return;
            // The peer does not exist until an automation client asks for it;
            // without one there is nothing to refresh.
            if (UIElementAutomationPeer.FromElement(list) is null)
                return;
            // Set before queuing so further removals in the same burst fold into this one refresh.
            queued = true;
            list.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
            {
                // Cleared before refreshing, so a removal raised during or after the refresh
                // queues a new one instead of being lost.
                queued = false;
                RefreshItemPeers(list);
            });
        };
    }

    // Empties the item stores of a peer whose list holds no items any more.
    private static void DropItemPeerStores(ItemsControlAutomationPeer peer)
    {
        // A field that did not resolve is null and is skipped; each store is reset on its own, so
        // one failure does not stop the others.
        foreach (var f in ItemPeerStores)
            if (f is not null)
                try
                {
                    // Generic lists are set to null; every other store is
                    // replaced by a fresh empty instance of its own type.
                    f.SetValue(peer, f.FieldType.IsGenericType &&
                        f.FieldType.Name.StartsWith("List", StringComparison.Ordinal)
                        ? null
                        : Activator.CreateInstance(f.FieldType, true));
                }
                catch (Exception ex) when (ex is MemberAccessException or ArgumentException or TargetInvocationException)
                {
                    // The abandoned store merely keeps its peers alive until
                    // the next refresh — never an accessibility failure.
                    Log.Debug(ex, "Automation item peer store {Field} could not be emptied", f.Name);
                }
    }

    /// <summary>Rebuilds the accessibility cache for the item peers around a
    /// bulk reload of <paramref name="list"/>.</summary>
    public static void RefreshItemPeers(ItemsControl list)
    {
        // No peer means no automation client has asked for one, so there is no cache to refresh.
        if (UIElementAutomationPeer.FromElement(list) is not AutomationPeer peer)
            return;
        try
        {
            // Two passes - see the class remarks.
            peer.ResetChildrenCache();
            peer.ResetChildrenCache();
            // Stores are only emptied once the list holds no items, so peers for rows still shown
            // are never discarded.
            if (list.Items.Count == 0 && peer is ItemsControlAutomationPeer items)
                DropItemPeerStores(items);
        }
        catch (InvalidOperationException ex)
        {
            // A failed reset leaves the cache as it was — never an accessibility
            // failure in its own right.
            Log.Debug(ex, "Automation peer cache of {List} could not be refreshed", list.Name);
        }
    }
}
