/*
 * Builds the profile screen and wires its text input. The constructor loads the markup and then
 * hooks NewKeyBox: a press focuses the box, and typed text goes to App.Settings.NewKey.
 * Ctrl/Meta+Z and Ctrl/Meta+Shift+Z go through TextEditHistory, keyed by the property name. The
 * feedback form is built in code and bound by path name to the data context. Every visible string
 * is resolved through TExtension.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using Raltalix.Services;
using System.ComponentModel;
using System.Net.Http;

namespace Raltalix.Views;

public partial class ProfileView : UserControl
{
    public ProfileView()
    {
        InitializeComponent();
        // This must run after InitializeComponent, because NewKeyBox is only assigned once the
        // markup is loaded. AttachInput skips a null box.
        WireInput();
    }

    private void WireInput()
    {
        AttachInput(NewKeyBox, s => App.Settings.NewKey = NewKeyBox!.Text = s, nameof(App.Settings.NewKey));
    }

    private void AttachInput(TextBox? box, Action<string> setter, string bindingPath)
    {
        if (box is null) return;
        // The handler is registered for both tunnel and bubble phases, so the box takes focus on a
        // press in either routing phase.
        box.AddHandler(InputElement.PointerPressedEvent, (_, _) => box.Focus(),
            Avalonia.Interactivity.RoutingStrategies.Tunnel | Avalonia.Interactivity.RoutingStrategies.Bubble);
        box.TextChanged += (_, _) =>
        {
            // Every new text is a step Ctrl/Meta+Z can go back to.
            TextEditHistory.Record(bindingPath, new TextEdit(box.Text ?? "", box.SelectionStart, box.SelectionEnd));
            // When the DataContext raises property changes, the text is left to the binding.
            // Otherwise setter pushes the text directly, with null passed on as an empty string.
            if (box.DataContext is not INotifyPropertyChanged) setter(box.Text ?? "");
        };
        box.KeyDown += (_, e) => ApplyShortcut(box, setter, bindingPath, e);
    }

    private static void ApplyShortcut(TextBox box, Action<string> setter, string bindingPath, KeyEventArgs e)
    {
        var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        // Shift chooses Redo and no Shift chooses Undo. For example, Ctrl+Shift+Z gives Redo,
        // while Shift alone does nothing because ctrl is false.
        var command = e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? TextEditCommand.Redo : TextEditCommand.Undo;
        if (ctrl && e.Key == Key.Z)
        {
            // The result goes through setter, which also puts it in the box. Marking the event
            // handled keeps the TextBox from also acting on the keystroke.
            setter(TextEditHistory.Apply(bindingPath, box.Text ?? "", box.SelectionStart, box.SelectionEnd, command));
            e.Handled = true;
        }
    }

    // Feedback form: kind selector, message box, hint, error line and send button.
    private Control BuildFeedbackPanel()
    {
        var panel = new StackPanel { Spacing = 10 };

        var kinds = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        kinds.Children.Add(CreateFeedbackKind("Sugestão", "IsSuggestionSelected"));
        kinds.Children.Add(CreateFeedbackKind("Problema", "IsProblemSelected"));
        kinds.Children.Add(CreateFeedbackKind("Outro", "IsOtherSelected"));

        var segmented = new Border { HorizontalAlignment = HorizontalAlignment.Left, Child = kinds };
        segmented.Classes.Add("segmented");
        panel.Children.Add(segmented);

        var message = new TextBox();
        message.Bind(TextBox.TextProperty, new Binding("FeedbackText"));
        SetLocalized(message, TextBox.PlaceholderTextProperty, "Escreva aqui");
        message.AcceptsReturn = true;
        message.TextWrapping = TextWrapping.Wrap;
        message.MinHeight = 140;
        message.MaxHeight = 320;
        message.Bind(TextBox.MaxLengthProperty, new Binding("FeedbackMaxLength"));
        SetLocalized(message, AutomationProperties.NameProperty, "Enviar feedback");
        panel.Children.Add(message);

        var hint = new TextBlock { TextWrapping = TextWrapping.Wrap };
        hint.Classes.Add("meta");
        SetLocalized(hint, TextBlock.TextProperty, "A mensagem chega ao nosso time, e a resposta vem para o seu e-mail.");
        panel.Children.Add(hint);

        var error = new TextBlock { TextWrapping = TextWrapping.Wrap };
        error.Classes.Add("error");
        error.Bind(TextBlock.TextProperty, new Binding("FeedbackError"));
        // The line shows only while FeedbackError is non-null, so an empty string still shows it.
        error.Bind(Visual.IsVisibleProperty, new Binding("FeedbackError") { Converter = ObjectConverters.IsNotNull });
        panel.Children.Add(error);

        var send = new Button { HorizontalAlignment = HorizontalAlignment.Right };
        send.Classes.Add("primary");
        SetLocalized(send, ContentControl.ContentProperty, "Enviar feedback");
        send.Bind(Button.CommandProperty, new Binding("SendFeedbackCommand"));
        panel.Children.Add(send);

        return panel;
    }

    private static RadioButton CreateFeedbackKind(string labelKey, string isCheckedPath)
    {
        // The shared GroupName makes the three options exclusive, and each checked state binds to
        // its own boolean path.
        var option = new RadioButton { GroupName = "ProfileFeedbackKind" };
        option.Classes.Add("segment");
        SetLocalized(option, ContentControl.ContentProperty, labelKey);
        option.Bind(RadioButton.IsCheckedProperty, new Binding(isCheckedPath));
        return option;
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // No services are offered to ProvideValue. A BindingBase result is bound so it can update
        // later, and any other value is set once as a constant.
        var value = new TExtension(key).ProvideValue(NoServices.Instance);
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    private sealed class NoServices : IServiceProvider
    {
        public static readonly NoServices Instance = new();

        public object? GetService(Type serviceType) => null;
    }
}
