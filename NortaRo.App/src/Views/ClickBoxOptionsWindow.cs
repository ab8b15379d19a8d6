/*
 * A modal dialog for editing a click box's options. The constructor builds the controls, hooks
 * their check events to Refresh, and loads the starting values through Set. OK calls Read, which
 * checks the input and returns a ClickBoxOptions or null. Pick builds the slide list from the
 * project, shows the dialog, and hands back Result, or null if the user cancels.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>
/// The behaviour of a click box slide object: how many tries the learner gets on it, what it shows for
/// a right and a wrong click, and what happens when they run out. The captions, variable and triggers
/// stay editable in Layers and Triggers.
/// </summary>
public sealed class ClickBoxOptionsWindow : Window
{
    readonly CheckBox _limit;
    readonly TextBox _tries, _success, _failure;
    readonly CheckBox _successNext;
    readonly RadioButton _stay, _next, _jump;
    readonly ComboBox _slide;
    readonly StackPanel _afterLast;

    /// <summary>
    /// Set only when OK gets a valid Read, so it stays null if the dialog is cancelled or closed.
    /// </summary>
    public ClickBoxOptions? Result { get; private set; }

    public ClickBoxOptionsWindow(ClickBoxOptions initial, IEnumerable<SlideChoice> slides, bool editing)
    {
        _limit = new CheckBox { Content = "Limit tries to", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };
        _tries = new TextBox { Width = 50 };
        _success = new TextBox { Width = 320 };
        _failure = new TextBox { Width = 320 };
        _successNext = new CheckBox { Content = "Go to the next slide after the success caption", Margin = new Thickness(0, 6, 0, 0) };
        _stay = new RadioButton { Content = "Stay on the slide (the box stops reacting)", GroupName = "last", Margin = new Thickness(0, 2, 0, 2) };
        _next = new RadioButton { Content = "Go to the next slide", GroupName = "last", Margin = new Thickness(0, 2, 0, 2) };
        _jump = new RadioButton { Content = "Jump to slide", GroupName = "last", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 6, 2) };
        _slide = new ComboBox { MinWidth = 200, DisplayMemberPath = "Name" };
        _afterLast = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };

        Title = editing ? "Click Box Options" : "Insert Click Box";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        // The slides must be added before Set runs, because Set finds the selected slide among
        // these items by Id.
        foreach (var s in slides) _slide.Items.Add(s);
        AutomationProperties.SetName(_tries, "Number of tries");
        AutomationProperties.SetName(_success, "Success caption");
        AutomationProperties.SetName(_failure, "Failure caption");
        AutomationProperties.SetName(_slide, "Slide to jump to after the last try");
        // Only the Checked event is hooked on the radio buttons. Checking one unchecks the others
        // in the "last" group, so the newly checked one always fires Refresh.
        _limit.Checked += (_, _) => Refresh();
        _limit.Unchecked += (_, _) => Refresh();
        _jump.Checked += (_, _) => Refresh();
        _stay.Checked += (_, _) => Refresh();
        _next.Checked += (_, _) => Refresh();

        Set(initial);

        var tryRow = Row(_limit, _tries, Label(" tries (unchecked: unlimited)"));
        var msgs = new Grid { Margin = new Thickness(0, 12, 0, 0) };
        msgs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        msgs.ColumnDefinitions.Add(new ColumnDefinition());
        msgs.RowDefinitions.Add(new RowDefinition());
        msgs.RowDefinitions.Add(new RowDefinition());
        Put(msgs, Label("Success caption"), 0, 0);
        Put(msgs, _success, 0, 1);
        Put(msgs, Label("Failure caption"), 1, 0);
        Put(msgs, _failure, 1, 1);

        _afterLast.Children.Add(new TextBlock { Text = "After the last try", FontWeight = FontWeights.SemiBold });
        _afterLast.Children.Add(_stay);
        _afterLast.Children.Add(_next);
        _afterLast.Children.Add(Row(_jump, _slide));

        var note = new TextBlock
        {
            Text = "Clicks on the player bar and sidebar never count as misses. The captions, variable and triggers stay editable in Layers and Triggers.",
            TextWrapping = TextWrapping.Wrap, MaxWidth = 440, Margin = new Thickness(0, 12, 0, 0), Opacity = 0.75,
        };

        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            var o = Read();
            // Read returns null for either problem, so the message names both conditions.
            if (o is null) { MessageBox.Show(this, "Enter a number of tries from 1 to 99, and pick a slide to jump to.", Title); return; }
            Result = o; DialogResult = true;
        };
        var buttons = Row(ok, cancel);
        buttons.HorizontalAlignment = HorizontalAlignment.Right;
        buttons.Margin = new Thickness(0, 16, 0, 0);

        var root = new StackPanel { Margin = new Thickness(16) };
        foreach (var x in new UIElement[] { tryRow, msgs, _successNext, _afterLast, note, buttons }) root.Children.Add(x);
        Content = root;
        // Focus is given on Loaded because the text box has to be in the visual tree before it can
        // take focus.
        Loaded += (_, _) => _success.Focus();
    }

    public static ClickBoxOptions? Pick(Window owner, ClickBoxOptions initial, Project project, bool editing)
    {
        // Labels are numbered from one in project order, so the third slide shows as "3. "
        // followed by its name.
        var slides = project.AllSlides().Select((s, i) => new SlideChoice(s.Id, $"{i + 1}. {s.Name}"));
        var dlg = new ClickBoxOptionsWindow(initial, slides, editing) { Owner = owner };
        // ShowDialog returns a nullable bool. Any result other than true, such as Cancel or
        // closing the window, gives null.
        return dlg.ShowDialog() != true ? null : dlg.Result;
    }

    public void Set(ClickBoxOptions o)
    {
        // An Attempts value of zero or less means unlimited tries. The box then shows 3 as a
        // starting value; for example, Attempts 0 leaves the box unchecked with "3" in it.
        _limit.IsChecked = o.Attempts > 0;
        _tries.Text = (o.Attempts > 0 ? o.Attempts : 3).ToString(CultureInfo.InvariantCulture);
        _success.Text = o.SuccessText;
        _failure.Text = o.FailureText;
        _successNext.IsChecked = o.SuccessGoesNext;
        (o.AfterLastTry switch { ClickBoxAfterLastTry.NextSlide => _next, ClickBoxAfterLastTry.JumpToSlide => _jump, _ => _stay }).IsChecked = true;
        // If no slide has a matching Id, nothing is selected.
        _slide.SelectedItem = _slide.Items.OfType<SlideChoice>().FirstOrDefault(s => s.Id == o.LastTrySlideId);
        Refresh();
    }

    public ClickBoxOptions? Read()
    {
        var tries = 0;
        // When the limit is unchecked, tries stays 0. When it is checked, the text must parse as
        // an invariant-culture integer from 1 to 99; "0", "100" or "abc" all return null.
        if (_limit.IsChecked == true && (!int.TryParse(_tries.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out tries) || tries < 1 || tries > 99)) return null;
        var mode = _jump.IsChecked == true ? ClickBoxAfterLastTry.JumpToSlide : _next.IsChecked == true ? ClickBoxAfterLastTry.NextSlide : ClickBoxAfterLastTry.StayOnSlide;
        var slide = (_slide.SelectedItem as SlideChoice)?.Id;
        // A jump target is only required when tries are limited. With unlimited tries, jump mode
        // with no slide still passes.
        if (tries > 0 && mode == ClickBoxAfterLastTry.JumpToSlide && slide is null) return null;
        // The slide Id is kept only in jump mode; the other modes store null.
        return new ClickBoxOptions { Attempts = tries, SuccessText = _success.Text, FailureText = _failure.Text, SuccessGoesNext = _successNext.IsChecked == true, AfterLastTry = mode, LastTrySlideId = mode == ClickBoxAfterLastTry.JumpToSlide ? slide : null };
    }

    void Refresh()
    {
        var limited = _limit.IsChecked == true;
        _tries.IsEnabled = limited;
        // The after-last-try options only matter when tries are limited, so the whole panel
        // follows the checkbox.
        _afterLast.IsEnabled = limited;
        // The slide list follows only the jump option. While the panel holding it is disabled, it
        // is disabled too.
        _slide.IsEnabled = _jump.IsChecked == true;
    }

    static TextBlock Label(string text) => new()
    { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 8, 2) };

    static StackPanel Row(params UIElement[] items)
    {
        var r = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var x in items) r.Children.Add(x);
        return r;
    }

    static void Put(Grid g, FrameworkElement e, int row, int col)
    {
        // Put replaces any margin the element already had, so both caption labels and both text
        // boxes get the same spacing.
        e.Margin = new Thickness(0, 2, 8, 2);
        Grid.SetRow(e, row); Grid.SetColumn(e, col);
        g.Children.Add(e);
    }
    /// <summary>One slide offered as a jump target.</summary>
    public sealed record SlideChoice(string Id, string Name);
}
