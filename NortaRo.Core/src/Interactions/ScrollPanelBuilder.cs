using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// A scrolling panel's starting children, for when the editor adds one.
///
/// <para>The panel is an ordinary scroll container: whatever is placed inside it becomes the scroll
/// content. A new panel starts with paragraphs rather than an empty box, because an empty box cannot
/// show what it is for.
/// </para></summary>
public static class ScrollPanelBuilder
{
	private const double Padding = 16;
	private const double Gap = 12;
	private const string FrameColor = "#CBD5E1";
	/// <summary>Six is more text than the frame shows, so a new panel scrolls the moment it exists.</summary>
	private const int StarterParagraphs = 6;

	public static ContainerObject Create(bool fixedSlide)
	{
		var panel = new ContainerObject
		{
			Name = "Scrolling Panel",
			Mode = ContainerMode.Flow,
			Direction = LayoutDirection.Column,
			Width = fixedSlide ? ScrollModel.DefaultWidth : 100,
			WidthMode = fixedSlide ? SizeMode.Fixed : SizeMode.Percent,
			Height = ScrollModel.DefaultHeight,
			HeightMode = SizeMode.Fixed,
			Stroke = FrameColor,
			StrokeWidth = 1,
			CornerRadius = 8,
			Fill = "#FFFFFF",
			Padding = Insets.Uniform(Padding),
			Gap = Gap,
			Scroll = new ScrollOptions(),
		};
		panel.Accessibility.AltText = "Scrolling panel";
		for (var i = 1; i <= StarterParagraphs; i++)
		{
			// Created through ObjectKinds so each paragraph gets the same defaults as any other new
			// text box.
			var paragraph = ObjectKinds.Create<TextBoxObject>($"Paragraph {i}");
			paragraph.Text = RichText.FromPlain(
				$"Paragraph {i}. Everything inside this panel scrolls when it is taller than the frame. " +
				"Add text, pictures or any other object.", 18);
			// Fill width lets each paragraph follow the panel's width rather than a fixed size.
			paragraph.WidthMode = SizeMode.Fill;
			panel.Children.Add(paragraph);
		}
		return panel;
	}
}
