using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>Keeps each contextual group's header to one line: a header wider than the group's
/// visible tabs is cut short with an ellipsis and shows in full as a tooltip.</summary>
public static class ContextualGroupHeaderFit
{
    public static void Install(Ribbon ribbon)
    {
        foreach (var group in ribbon.ContextualGroups)
        {
            if (group.Header is string text)
            {
                group.Header = new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis, TextWrapping = TextWrapping.NoWrap };
                group.ToolTip = text;
            }
        }
    }
}
