/*
 * Builds a profile card in code: a grid whose stretching left column stacks the name and detail
 * lines, and whose auto-sized right column holds the sign-out button. Its bindings have no source,
 * so they read DisplayName, Subtitle and LogoutCommand from the DataContext the card inherits.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;

namespace Raltalix.Views;

/// <summary>
/// Perfil do utilizador em compacto: identificação e terminar sessão.
/// </summary>
public partial class ProfileView : UserControl
{
    private static Control BuildProfileCard(IServiceProvider services)
    {
        var card = new Border
        {
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 8)
        };
        card.Classes.Add("card");

        // The star column takes the leftover width, so a long name gets an ellipsis rather than
        // pushing the button off the card.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        card.Child = grid;

        var identity = new StackPanel { Spacing = 2 };
        grid.Children.Add(identity);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        identity.Children.Add(nameText);

        var detailText = new TextBlock();
        detailText.Classes.Add("meta");
        detailText.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        identity.Children.Add(detailText);

        var logoutButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        // Column 1 is the Auto column, sized to fit the button.
        Grid.SetColumn(logoutButton, 1);
        logoutButton.Classes.Add("danger");
        logoutButton.Bind(Button.CommandProperty, new Binding("LogoutCommand"));
        // The label is the value TExtension produces for this key using the given services.
        logoutButton.Content = new TExtension("Desconectar").ProvideValue(services);
        grid.Children.Add(logoutButton);

        return card;
    }
}
