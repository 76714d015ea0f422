/*
 * Builds one row as a two-column grid, with a fixed slot holding a 6×6 bullet and a stretching
 * column holding a horizontal pair of text blocks. The bullet's fill and the body text's colour
 * follow the MutedBrush resource, so they update if that resource changes. Both texts get their
 * Text from bindings built by BindText against the context created first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    private partial class Builders
    {
        public static object BuildBulletRow(System.IServiceProvider serviceProvider)
        {
            // Every BindText call below receives this context, so it has to exist before any
            // binding is built.
            var context = CreateContext(serviceProvider);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                ColumnSpacing = 10,
                Margin = new Thickness(0, 0, 0, 12)
            };

            var bullet = new Ellipse
            {
                Width = 6,
                Height = 6,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            bullet.Bind(Shape.FillProperty, bullet.GetResourceObservable("MutedBrush"));

            // The 32-wide Border makes the Auto column 32 wide instead of the ellipse's 6, so the
            // text column always starts at the same offset.
            grid.Children.Add(new Border
            {
                Width = 32,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = bullet
            });

            var texts = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            // Column 1 is the star column, so the texts get whatever width is left after the
            // 32-wide slot and the 10 spacing.
            Grid.SetColumn(texts, 1);
            grid.Children.Add(texts);

            var bodyText = new TextBlock
            {
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            };
            bodyText.Classes.Add("body");
            bodyText.Bind(TextBlock.ForegroundProperty, bodyText.GetResourceObservable("MutedBrush"));
            BindText(bodyText, CompiledAvaloniaXaml.XamlIlHelpers.ktv(), context);
            texts.Children.Add(bodyText);

            var monoText = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            monoText.Classes.Add("mono");
            BindText(monoText, CompiledAvaloniaXaml.XamlIlHelpers.ktx(), context);
            texts.Children.Add(monoText);

            return grid;
        }

        private static void BindText(TextBlock textBlock, IPropertyInfo property, System.IServiceProvider serviceProvider)
        {
            // The path is a single property step read through an INotifyPropertyChanged accessor,
            // so the text refreshes when the data object reports that property changed.
            var path = new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build();
            // ProvideValue turns the path into a BindingBase, using the provider passed in.
            BindingBase binding = new CompiledBindingExtension(path).ProvideValue(serviceProvider);
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
    }
}
