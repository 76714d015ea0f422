#pragma warning disable 1591

namespace Raltalix.Views
{
    using global::System;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Data.Converters;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media;
    using global::Raltalix.ViewModels;

    public partial class MainView : global::Avalonia.Controls.UserControl
    {
        private partial class Builders
        {
            public static global::System.Object BuildFieldChip(global::System.IServiceProvider prov)
            {
                var border = new Border();
                border.Classes.Add("chip");
                border.Classes.Add("outline");
                border.Margin = new Thickness(0, 0, 6, 6);
                border.Bind(ToolTip.TipProperty, new Binding("Caption"));

                var stackPanel = new StackPanel();
                border.Child = stackPanel;
                stackPanel.Orientation = Orientation.Horizontal;
                stackPanel.Spacing = 5;

                var ellipse = new Ellipse();
                stackPanel.Children.Add(ellipse);
                ellipse.Width = 7;
                ellipse.Height = 7;
                ellipse.VerticalAlignment = VerticalAlignment.Center;
                ellipse.Bind(Shape.FillProperty, new Binding("Color")
                {
                    Converter = (IValueConverter)new StaticResourceExtension("HexToBrush").ProvideValue(prov)
                });
                ellipse.Bind(Visual.IsVisibleProperty, new Binding("HasColor"));

                var textBlock = new TextBlock();
                stackPanel.Children.Add(textBlock);
                textBlock.Bind(TextBlock.TextProperty, new Binding("Text"));
                textBlock.FontSize = 11;
                textBlock.FontWeight = FontWeight.Medium;
                textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("MutedBrush"));
                textBlock.MaxWidth = 200;
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;

                return border;
            }

            public static global::System.Object BuildBulkChoiceTemplate(global::System.IServiceProvider prov)
            {
                return new FuncDataTemplate<BulkChoice>((_, _) => (Control)BuildBulkChoice(prov));
            }

            public static global::System.Object BuildBulkChoice(global::System.IServiceProvider prov)
            {
                var button = new Button();
                button.Classes.Add("ghost");
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                button.Padding = new Thickness(CardSpacing, 0, CardSpacing, 0);
                button.MinHeight = 36;
                button.Bind(Button.CommandProperty, new Binding("Command"));
                button.Bind(Button.CommandParameterProperty, new Binding("Parameter"));
                var root = (MainView)((IRootObjectProvider)prov.GetService(typeof(IRootObjectProvider))).RootObject;
                button.Click += root.OnBulkChoiceClick;

                var grid = new Grid();
                button.Content = grid;
                grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");
                grid.ColumnSpacing = 8;

                var ellipse = new Ellipse();
                grid.Children.Add(ellipse);
                ellipse.Width = 8;
                ellipse.Height = 8;
                ellipse.VerticalAlignment = VerticalAlignment.Center;
                ellipse.Bind(Visual.IsVisibleProperty, new Binding("HasColor"));
                ellipse.Bind(Shape.FillProperty, new Binding("Color")
                {
                    Converter = (IValueConverter)new StaticResourceExtension("HexToBrush").ProvideValue(prov)
                });

                var labelText = new TextBlock();
                grid.Children.Add(labelText);
                Grid.SetColumn(labelText, 1);
                labelText.Bind(TextBlock.TextProperty, new Binding("Name"));
                labelText.TextTrimming = TextTrimming.CharacterEllipsis;
                labelText.VerticalAlignment = VerticalAlignment.Center;
                labelText.Bind(TextBlock.ForegroundProperty, labelText.GetResourceObservable("TextBrush"));
                labelText.FontWeight = FontWeight.Regular;

                var shortcutText = new TextBlock();
                grid.Children.Add(shortcutText);
                Grid.SetColumn(shortcutText, 2);
                shortcutText.Classes.Add("meta");
                shortcutText.Bind(TextBlock.TextProperty, new Binding("Detail"));
                shortcutText.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));
                shortcutText.VerticalAlignment = VerticalAlignment.Center;

                return button;
            }

            public static global::System.Object BuildTaskCardBodyTemplate(global::System.IServiceProvider prov)
            {
                return new FuncDataTemplate<TaskCardViewModel>((_, _) => (Control)BuildTaskCardBody(prov));
            }

            /// <summary>The panel of a card's member avatars: one row.</summary>
            public static global::System.Object BuildMembersPanel(global::System.IServiceProvider prov)
            {
                return BuildHorizontalItemsPanel();
            }

            /// <summary>One member avatar on a card, stacked over the one before.</summary>
            public static global::System.Object BuildMemberAvatar(global::System.IServiceProvider prov)
            {
                var root = (MainView)((IRootObjectProvider)prov.GetService(typeof(IRootObjectProvider))).RootObject;
                return root.BuildStackedAvatar();
            }
        }
    }
}
