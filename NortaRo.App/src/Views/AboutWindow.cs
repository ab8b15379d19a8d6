/*
 * Builds the about dialog entirely in code: the constructor stacks a bordered developer card
 * (round photo, name, role, location, bio, two pill-shaped contact buttons and a portfolio link)
 * above a read-only project description and a Close button. Colors come from dynamic resource
 * references such as the accent and pane brushes, so a change to those resources restyles the open
 * window. Small static helpers tint secondary text, make resource-bound icons and build the pill
 * buttons, each of which opens its address through the external link service when clicked. The
 * main parts stay reachable afterwards through read-only properties.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace NortaRo.App.Views;

/// <summary>About dialog: developer card (photo, contacts, portfolio) above
/// the project description.</summary>
public sealed class AboutWindow : Window
{
    /// <summary>Wires the developer photo and outbound contact links.</summary>
    public AboutWindow(string projectText)
    {
        Title = "About NortaRo";
        Width = 520;
        // Only the width is fixed, so the height follows the content and stops growing at
        // MaxHeight 760.
        SizeToContent = SizeToContent.Height;
        MaxHeight = 760;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // CenterOwner centers over the Owner window, which the caller sets before showing the
        // dialog.
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextPrimaryBrush");

        Photo = new Ellipse { Width = 112, Height = 112, StrokeThickness = 3, HorizontalAlignment = HorizontalAlignment.Center };
        Photo.SetResourceReference(Shape.StrokeProperty, "AccentBrush");
        // OnLoad decodes the embedded image during EndInit, so a missing or bad resource fails
        // inside this try; Freeze makes the bitmap immutable before the brush wraps it.
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri("pack://application:,,,/NortaRo;component/Assets/Developer.jpg");
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            bmp.Freeze();
            Photo.Fill = new ImageBrush(bmp) { Stretch = Stretch.UniformToFill };
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException)
        {
            Photo.Fill = Brushes.LightGray;
        }
        // The ellipse carries no text of its own, so screen readers need this explicit name.
        AutomationProperties.SetName(Photo, "Photo of Jordan Reyes");

        var name = new TextBlock { Text = "Jordan Reyes", FontSize = 22, FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) };
        // Secondary returns the element it was given, which lets it wrap an object initializer
        // inline.
        var role = Secondary(new TextBlock { Text = "Software Engineer", FontSize = 14, HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0) });
        var locRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 6, 0, 0) };
        locRow.Children.Add(IconImage("Icon.LocationPin", 16));
        locRow.Children.Add(Secondary(new TextBlock { Text = "Riverbend Hills, Exampleland", FontSize = 13,
            Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center }));
        var intro = new TextBlock
        {
            Text = "Proud developer of NortaRo and founder of Example Journal and the Example Learning Community. "
                 + "A creative e-learning developer, passionate about bringing new technology into learning.",
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            FontSize = 13,
            Margin = new Thickness(8, 12, 8, 0),
            LineHeight = 19
        };
        IntroText = intro;

        // The first contact button is filled dark and the second is outlined in the accent brush;
        // the filled flag in PillButton chooses between them.
        WhatsAppButton = PillButton("WhatsApp", "Icon.ChatMessage", filled: true, url: "https://chat.example/contact");
        LinkedInButton = PillButton("LinkedIn", "Icon.ProfileCard", filled: false, url: "https://profile.example/jordan-reyes");
        // The left margin of 10 separates the second button from the first in the horizontal row.
        LinkedInButton.Margin = new Thickness(10, 0, 0, 0);
        var contacts = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };
        contacts.Children.Add(WhatsAppButton);
        contacts.Children.Add(LinkedInButton);

        // The hyperlink has no NavigateUri, so the Click handler does the opening; the tooltip
        // shows the target address.
        PortfolioLink = new Hyperlink(new Run("Visit my Portfolio")) { ToolTip = "https://portfolio.example/" };
        PortfolioLink.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
        PortfolioLink.Click += (_, _) => Services.ExternalLinks.Open("https://portfolio.example/");
        AutomationProperties.SetName(PortfolioLink, "Visit my Portfolio");
        var portfolioRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 14, 0, 0) };
        portfolioRow.Children.Add(IconImage("Icon.Globe", 16));
        // Hyperlink is an inline element, so it needs a TextBlock to host it in the panel.
        portfolioRow.Children.Add(new TextBlock(PortfolioLink) { FontSize = 13, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });

        // Child order here is the top-to-bottom order of the card.
        var card = new StackPanel
        {
            Children = { Photo, name, role, locRow, intro, contacts, portfolioRow }
        };
        DeveloperCard = new Border
        {
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(20, 22, 20, 20),
            Child = card,
            Margin = new Thickness(16, 16, 16, 0)
        };
        DeveloperCard.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
        DeveloperCard.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        AutomationProperties.SetName(DeveloperCard, "Developer");

        // A TextBox, unlike a TextBlock, lets the reader select the description; MaxHeight 180
        // with an automatic scrollbar makes long text scroll instead of stretching the window.
        ProjectText = new TextBox
        {
            Text = projectText,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 180,
            Margin = new Thickness(18, 12, 18, 0),
            FontSize = 12
        };
        ProjectText.SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        AutomationProperties.SetName(ProjectText, "About NortaRo");

        // IsDefault makes Enter press this button; IsCancel makes Escape press it and closes the
        // window when it is shown as a dialog.
        var ok = new Button { Content = "Close", IsCancel = true, IsDefault = true, MinWidth = 80, Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(16, 12, 16, 16), HorizontalAlignment = HorizontalAlignment.Right };
        Content = new StackPanel { Children = { DeveloperCard, ProjectText, ok } };
    }

    /// <summary>The developer photo control.</summary>
    public Ellipse Photo { get; }
    /// <summary>The developer info card above the description.</summary>
    public Border DeveloperCard { get; }
    /// <summary>The developer bio.</summary>
    public TextBlock IntroText { get; }
    /// <summary>WhatsApp contact button.</summary>
    public Button WhatsAppButton { get; }
    /// <summary>LinkedIn contact button.</summary>
    public Button LinkedInButton { get; }
    /// <summary>The portfolio hyperlink.</summary>
    public Hyperlink PortfolioLink { get; }
    /// <summary>The read-only, selectable project description.</summary>
    public TextBox ProjectText { get; }

    /// <summary>Tints an element with the secondary text brush.</summary>
    private static T Secondary<T>(T e) where T : FrameworkElement
    {
        // The foreground set here is inherited by text inside the element, so it also works on
        // panels that contain text blocks.
        e.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return e;
    }

    /// <summary>Builds a sized icon image bound to a resource key.</summary>
    private static Image IconImage(string key, double size)
    {
        // The image is a fixed square, and its source follows the resource key, so replacing the
        // resource swaps the icon.
        var img = new Image { Width = size, Height = size, VerticalAlignment = VerticalAlignment.Center };
        img.SetResourceReference(Image.SourceProperty, key);
        return img;
    }

    /// <summary>
    /// Each access parses the XAML again, so every button gets its own template instance. The
    /// template rounds the border to radius 18 and passes through the button's background, border
    /// and padding. Hover drops opacity to 0.86, pressing drops it to 0.72, and keyboard focus
    /// widens the border to 2.
    /// </summary>
    private static ControlTemplate PillTemplate => (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
        @"<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'><Border x:Name='Bd' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' CornerRadius='18' Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' Padding='{TemplateBinding Padding}'><ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center' /></Border><ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='Bd' Property='Opacity' Value='0.86' /></Trigger><Trigger Property='IsPressed' Value='True'><Setter TargetName='Bd' Property='Opacity' Value='0.72' /></Trigger><Trigger Property='IsKeyboardFocused' Value='True'><Setter TargetName='Bd' Property='BorderThickness' Value='2' /></Trigger></ControlTemplate.Triggers></ControlTemplate>");

    /// <summary>
    /// Builds an icon-and-label button and sets its colors by the filled flag. The button opens the
    /// given address when clicked, and the address also appears as its tooltip.
    /// </summary>
    private static Button PillButton(string text, string iconKey, bool filled, string url)
    {
        var body = new StackPanel { Orientation = Orientation.Horizontal };
        body.Children.Add(IconImage(iconKey, 18));
        body.Children.Add(new TextBlock { Text = text, FontSize = 14, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(7, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });

        var b = new Button
        {
            Content = body,
            Template = PillTemplate,
            MinWidth = 140,
            Padding = new Thickness(18, 8, 20, 8),
            BorderThickness = new Thickness(1.5),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = url
        };
        // Filled buttons share one frozen dark brush for background and border and use white text;
        // outlined buttons are transparent and take both border and text color from the accent
        // brush.
        if (filled)
        {
            var dark = new SolidColorBrush(Color.FromRgb(31, 41, 55));
            dark.Freeze();
            b.Background = dark;
            b.BorderBrush = dark;
            b.Foreground = Brushes.White;
        }
        else
        {
            b.Background = Brushes.Transparent;
            b.SetResourceReference(Control.BorderBrushProperty, "AccentBrush");
            b.SetResourceReference(Control.ForegroundProperty, "AccentBrush");
        }
        // The visible label doubles as the accessible name, because the content is a panel and not
        // a string.
        AutomationProperties.SetName(b, text);
        b.Click += (_, _) => Services.ExternalLinks.Open(url);
        return b;
    }
}
