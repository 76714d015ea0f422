/*
 * Builds the item visuals for a task detail view: a label row with a coloured dot and name, and a
 * pinned-comment card with a header, an unpin button and a formatted body. Both methods return new
 * controls whose content comes from bindings against whatever data context they receive, so they
 * keep no state of their own. The unpin button takes its command from the enclosing UserControl's
 * data context and passes the card's own item as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
	private Control BuildLabelItem()
	{
		StackPanel panel = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 8.0
		};

		Ellipse dot = new Ellipse
		{
			Width = 8.0,
			Height = 8.0,
			VerticalAlignment = VerticalAlignment.Center
		};
		// The fill comes from the item's Color through the HexToBrush resource, which is looked up
		// once here; if it is missing or not a converter, the cast yields null and the binding
		// runs without one.
		dot.Bind(Shape.FillProperty, new Binding("Color")
		{
			Converter = this.FindResource("HexToBrush") as IValueConverter
		});
		panel.Children.Add(dot);

		TextBlock name = new TextBlock();
		name.Bind(TextBlock.TextProperty, new Binding("Name"));
		name.VerticalAlignment = VerticalAlignment.Center;
		name.TextTrimming = TextTrimming.CharacterEllipsis;
		panel.Children.Add(name);

		return panel;
	}

	private Control BuildPinnedCommentCard()
	{
		Border card = new Border();
		card.Classes.Add("card");
		card.Padding = new Thickness(12.0, 8.0, 12.0, 8.0);
		card.Margin = new Thickness(0.0, 0.0, 0.0, 8.0);
		// The resource observable keeps the border brush in step with later changes to
		// PrimaryBrush.
		card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("PrimaryBrush"));
		card.BorderThickness = new Thickness(3.0, 0.0, 0.0, 0.0);

		StackPanel content = new StackPanel
		{
			Spacing = 4.0
		};
		card.Child = content;

		// The star column gives the metadata all spare width, and the auto column sizes to the
		// button, keeping unpin at the right edge.
		Grid header = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions
			{
				new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
				new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
			}
		};
		content.Children.Add(header);

		WrapPanel meta = new WrapPanel
		{
			VerticalAlignment = VerticalAlignment.Center
		};
		header.Children.Add(meta);

		meta.Children.Add(new TextBlock
		{
			Text = "📌",
			FontFamily = CjkFonts.ColorEmoji,
			FontSize = 12.0,
			Margin = new Thickness(0.0, 0.0, 6.0, 0.0),
			VerticalAlignment = VerticalAlignment.Center
		});

		TextBlock author = new TextBlock();
		author.Bind(TextBlock.TextProperty, new Binding("AuthorName"));
		author.FontSize = 13.0;
		author.FontWeight = FontWeight.SemiBold;
		author.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
		meta.Children.Add(author);

		TextBlock timestamp = new TextBlock();
		timestamp.Classes.Add("mono");
		timestamp.FontSize = 11.0;
		timestamp.Bind(TextBlock.TextProperty, new Binding("CreatedAtLabel"));
		timestamp.VerticalAlignment = VerticalAlignment.Center;
		meta.Children.Add(timestamp);

		Button unpin = new Button();
		Grid.SetColumn(unpin, 1);
		unpin.Classes.Add("ghost");
		unpin.Bind(ContentControl.ContentProperty, new Binding("PinLabel"));
		unpin.MinHeight = 26.0;
		unpin.Padding = new Thickness(8.0, 0.0, 8.0, 0.0);
		unpin.FontSize = 12.0;
		// The command lives on the view's model rather than the comment, so the binding climbs to
		// the nearest UserControl and reads its DataContext.
		unpin.Bind(Button.CommandProperty, new Binding("DataContext.UnpinCommentCommand")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
			{
				AncestorType = typeof(UserControl)
			}
		});
		// An empty binding passes the card's own DataContext, which is the comment being unpinned.
		unpin.Bind(Button.CommandParameterProperty, new Binding());
		header.Children.Add(unpin);

		RichTextView body = new RichTextView();
		body.Bind(RichTextView.TextProperty, new Binding("Body"));
		body.FontSize = 14.0;
		body.LineHeight = 21.0;
		content.Children.Add(body);

		return card;
	}
}
