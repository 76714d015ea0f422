/*
 * Builds, in code, the items panel and item templates that the task detail screen uses for its
 * reaction list and entry list. Each reaction becomes a button showing emoji and count. Clicking
 * the button sends its item to the enclosing view's ToggleReactionCommand. Each entry becomes a
 * monospace header stacked over a muted rich-text body. All bindings are by property name against
 * the item, so item types must expose those names.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Raltalix.Localization;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    /// <summary>
    /// A wrap panel lets the reaction buttons flow onto new lines instead of overflowing one row.
    /// </summary>
    private static ITemplate<Panel?> CreateReactionsPanelTemplate() =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    private static IDataTemplate CreateReactionTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button();
            button.Classes.Add("reaction");
            // The "mine" class is added while IsMine is true and removed when it becomes false,
            // which gives styles a hook for highlighting.
            button.BindClass("mine", new Binding("IsMine"), null);
            button.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
            // The tooltip text doubles as the accessible name, so screen readers announce the same
            // label.
            button.Bind(AutomationProperties.NameProperty, new Binding("Tooltip"));
            // The right and bottom margins space the buttons both within a row and between wrapped
            // rows.
            button.Margin = new Thickness(0, 0, 6, 6);
            // The button's DataContext is the reaction item, so the command is looked up on the
            // nearest UserControl's DataContext instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.ToggleReactionCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // An empty-path binding passes the whole reaction item as the command parameter.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5
            };
            button.Content = content;

            var emoji = new TextBlock();
            content.Children.Add(emoji);
            emoji.Bind(TextBlock.TextProperty, new Binding("Emoji"));
            emoji.FontSize = 14;
            emoji.FontFamily = CjkFonts.ColorEmoji;
            emoji.VerticalAlignment = VerticalAlignment.Center;

            var count = new TextBlock();
            content.Children.Add(count);
            count.Bind(TextBlock.TextProperty, new Binding("Count"));
            count.FontSize = 12;
            count.FontWeight = FontWeight.SemiBold;
            count.VerticalAlignment = VerticalAlignment.Center;

            return button;
        });

    private static IDataTemplate CreateEntryTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var panel = new StackPanel
            {
                Spacing = 2,
                Margin = new Thickness(0, 0, 0, 10)
            };

            var header = new TextBlock();
            panel.Children.Add(header);
            header.Classes.Add("mono");
            header.FontSize = 11;
            header.Bind(TextBlock.TextProperty, new Binding("Header"));

            var body = new RichTextView();
            panel.Children.Add(body);
            body.Bind(RichTextView.TextProperty, new Binding("Body"));
            body.FontSize = 13;
            body.LineHeight = 19;
            // A dynamic resource lets the body colour follow theme changes while running.
            body.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("MutedBrush"));

            return panel;
        });
}
