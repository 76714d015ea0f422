/*
 * Builds the visual tree for one checklist line: a Panel holding a display grid and an edit grid,
 * where only one grid is visible depending on the item's IsEditing. Data bindings resolve against
 * the item as DataContext. Every command is instead looked up on the DataContext of the enclosing
 * UserControl through ViewModelCommand, and receives the item itself as its parameter. The helper
 * factories build the icon buttons, text buttons and key bindings, and ApplyValue lets each
 * provided value be either bound or set directly.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.VisualTree;
using Raltalix.Localization;
using System;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    private partial class Builders
    {
        public static object BuildChecklistItem(IServiceProvider serviceProvider)
        {
            // Both grids go into one Panel, so they share the same area and the opposite IsVisible
            // bindings swap one for the other.
            var root = new Panel
            {
                Margin = new Thickness(0d, 0d, 0d, 4d)
            };

            var displayGrid = new Grid();
            root.Children.Add(displayGrid);
            // The checkbox goes in column 0 and the text in column 1, which takes the remaining
            // width. The edit and remove buttons go in columns 2 and 3.
            displayGrid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto");
            displayGrid.ColumnSpacing = 4d;
            displayGrid.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));

            var doneCheckBox = new CheckBox();
            displayGrid.Children.Add(doneCheckBox);
            // A click writes IsDone through this two-way binding and also runs ToggleChecklistItemCommand
            // with the item, as set a few lines below.
            doneCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsDone") { Mode = BindingMode.TwoWay });
            doneCheckBox.VerticalAlignment = VerticalAlignment.Top;
            doneCheckBox.Bind(AutomationProperties.NameProperty, new Binding("Text"));
            doneCheckBox.Bind(Button.CommandProperty, SheetCommand("ToggleChecklistItemCommand"));
            // An empty Binding resolves to the DataContext itself, so the command receives the
            // checklist item rather than one of its properties.
            doneCheckBox.Bind(Button.CommandParameterProperty, new Binding());

            var itemText = new TextBlock();
            displayGrid.Children.Add(itemText);
            Grid.SetColumn(itemText, 1);
            itemText.Bind(TextBlock.TextProperty, new Binding("Text"));
            itemText.VerticalAlignment = VerticalAlignment.Center;
            itemText.Margin = new Thickness(0d, 6d, 0d, 0d);
            itemText.Classes.Add("body");
            // Adds the "done" style class while IsDone is true and removes it when IsDone is
            // false.
            itemText.BindClass("done", new Binding("IsDone"), null);

            displayGrid.Children.Add(CreateIconButton(serviceProvider, 2, "Editar item", "EditChecklistItemCommand", "IconEdit"));
            displayGrid.Children.Add(CreateIconButton(serviceProvider, 3, "Remover item", "DeleteChecklistItemCommand", "IconTrash"));

            var editGrid = new Grid();
            root.Children.Add(editGrid);
            // The TextBox fills column 0, and Cancel and Save take columns 1 and 2.
            editGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto");
            editGrid.ColumnSpacing = 8d;
            editGrid.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));

            var editTextBox = new TextBox();
            editGrid.Children.Add(editTextBox);
            editTextBox.Bind(TextBox.TextProperty, new Binding("EditText"));
            editTextBox.TextWrapping = TextWrapping.Wrap;
            // ProvideValue may return either a binding or a plain value, so the result goes
            // through ApplyValue rather than straight to SetValue.
            ApplyValue(editTextBox, AutomationProperties.NameProperty, new TExtension("Texto do item").ProvideValue(serviceProvider));
            // Enter and Escape run the same commands as the Save and Cancel buttons, so the
            // keyboard and the buttons share one view model path.
            editTextBox.KeyBindings.Add(CreateKeyBinding("Enter", "SaveChecklistItemCommand", editTextBox));
            editTextBox.KeyBindings.Add(CreateKeyBinding("Escape", "CancelChecklistEditCommand", editTextBox));

            editGrid.Children.Add(CreateTextButton(serviceProvider, 1, "Cancelar", "CancelChecklistEditCommand", null));
            editGrid.Children.Add(CreateTextButton(serviceProvider, 2, "Salvar", "SaveChecklistItemCommand", "primary"));

            return root;
        }

        private static Binding SheetCommand(string commandName)
        {
            // For "EditChecklistItemCommand" the path becomes "DataContext.EditChecklistItemCommand", resolved on the
            // nearest UserControl ancestor rather than on the item. The binding is OneWay because
            // the command is only read.
            return new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                },
                Mode = BindingMode.OneWay
            };
        }

        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object value)
        {
            // Binding objects are attached with Bind, and any other value, including null, is set
            // directly.
            if (value is BindingBase binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }

        private static Button CreateIconButton(IServiceProvider serviceProvider, int column, string label, string commandName, string iconKey)
        {
            var button = new Button();
            Grid.SetColumn(button, column);
            button.Classes.Add("icon");
            button.Width = 32d;
            button.Height = 32d;
            button.MinHeight = 32d;
            button.VerticalAlignment = VerticalAlignment.Top;
            // The same label is provided twice, once as the tooltip and once as the accessible
            // name.
            ApplyValue(button, ToolTip.TipProperty, new TExtension(label).ProvideValue(serviceProvider));
            ApplyValue(button, AutomationProperties.NameProperty, new TExtension(label).ProvideValue(serviceProvider));
            button.Bind(Button.CommandProperty, SheetCommand(commandName));
            button.Bind(Button.CommandParameterProperty, new Binding());

            var icon = new Path();
            button.Content = icon;
            icon.Classes.Add("icon");
            // The icon geometry comes from the static resource named by iconKey, for example
            // "IconTrash". Uniform stretch scales it into 14 by 14 while keeping its aspect ratio.
            ApplyValue(icon, Path.DataProperty, new StaticResourceExtension(iconKey).ProvideValue(serviceProvider));
            icon.Width = 14d;
            icon.Height = 14d;
            icon.Stretch = Stretch.Uniform;

            return button;
        }

        private static Button CreateTextButton(IServiceProvider serviceProvider, int column, string label, string commandName, string styleClass)
        {
            var button = new Button();
            Grid.SetColumn(button, column);
            // A null styleClass adds no class. Cancel passes null and Save passes "primary".
            if (styleClass != null)
            {
                button.Classes.Add(styleClass);
            }
            ApplyValue(button, ContentControl.ContentProperty, new TExtension(label).ProvideValue(serviceProvider));
            button.Bind(Button.CommandProperty, SheetCommand(commandName));
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        /// <summary>
        /// A key binding is no control and has no ancestors, so its bindings start from the box it
        /// sits on (anchor): the command from the box's UserControl once the box is in the tree.
        /// </summary>
        private static KeyBinding CreateKeyBinding(string gesture, string commandName, Control anchor)
        {
            // KeyGesture.Parse turns gesture text such as "Escape" into a key gesture.
            var keyBinding = new KeyBinding
            {
                Gesture = KeyGesture.Parse(gesture)
            };
            anchor.AttachedToVisualTree += (_, _) => keyBinding.Bind(KeyBinding.CommandProperty,
                new Binding("DataContext." + commandName) { Source = anchor.FindAncestorOfType<UserControl>() });
            // As with the buttons, the command parameter is the item held in DataContext.
            keyBinding.Bind(KeyBinding.CommandParameterProperty, new Binding("DataContext") { Source = anchor });
            return keyBinding;
        }
    }
}
