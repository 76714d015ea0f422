/*
 * Builds the visual tree for one discussion comment in code and returns its root grid. BuildComment
 * lays out an avatar column and a body stack. Each part of the body binds to a member of whatever
 * data context the grid receives, and most parts show or hide themselves through boolean bindings.
 * Action buttons reach commands on an enclosing UserControl's data context through
 * ViewModelCommand, and they pass the comment itself as the parameter. CreateActionButton gives
 * those buttons a shared look, and SetOrBind applies the localized values from TExtension whether
 * they arrive as a binding or as a plain value.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    private partial class Builders
    {
        /// <summary>
        /// Every call builds a new tree, and nothing is cached, so each comment gets its own
        /// controls. Plain bindings below have no source, so their paths name members of the data
        /// context the grid receives.
        /// </summary>
        public static object BuildComment(IServiceProvider serviceProvider)
        {
            // The context is kept because the item templates further down capture it and hand it
            // to BuildReactionsPanel, BuildReaction and BuildRevision each time they create a control.
            var context = CreateContext(serviceProvider);
            // The root view is used here only to look up resources by key.
            TaskDetailView view = context.RootObject;

            // "Auto,*" gives column 0 the avatar's fixed 32-pixel width and gives column 1, the
            // body, all the remaining width, with 10 pixels between them.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                ColumnSpacing = 10,
                Margin = new Thickness(0, 0, 0, 16),
            };
            grid.Classes.Add("comment");
            // Adds the "sending" style class while IsSending is true and removes it when it is
            // false, so styles that select that class apply only during sending.
            grid.BindClass("sending", new Binding("IsSending"), null!);

            var avatar = new Border
            {
                Width = 32,
                Height = 32,
                VerticalAlignment = VerticalAlignment.Top,
            };
            avatar.Classes.Add("avatar");
            // FindResource runs once, at build time. A later change to the AvatarContent resource
            // does not reach this control, unlike the brushes below that are bound through
            // GetResourceObservable.
            var avatarContent = new ContentControl
            {
                ContentTemplate = view.FindResource("AvatarContent") as IDataTemplate,
            };
            avatarContent.Bind(ContentControl.ContentProperty, new Binding("Avatar"));
            avatar.Child = avatarContent;
            grid.Children.Add(avatar);

            var body = new StackPanel { Spacing = 4 };
            // Without this call the body would also sit in column 0 and overlap the avatar.
            Grid.SetColumn(body, 1);
            grid.Children.Add(body);

            var header = new WrapPanel();
            var authorName = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0, 0, 8, 0),
            };
            authorName.Bind(TextBlock.TextProperty, new Binding("AuthorName"));
            header.Children.Add(authorName);

            var timestamp = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            timestamp.Classes.Add("mono");
            timestamp.Bind(TextBlock.TextProperty, new Binding("CreatedAtLabel"));
            header.Children.Add(timestamp);

            var pinned = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            pinned.Classes.Add("mono");
            // The format adds a prefix, so a PinnedLabel of "X" renders as "· 📌 X".
            pinned.Bind(TextBlock.TextProperty, new Binding("PinnedLabel") { StringFormat = "· 📌 {0}" });
            // The brush follows the resource, so a change to PrimaryBrush recolors the marker
            // without rebuilding the tree.
            pinned.Bind(TextBlock.ForegroundProperty, pinned.GetResourceObservable("PrimaryBrush"));
            // The marker takes no space in the header unless IsPinned is true.
            pinned.Bind(Visual.IsVisibleProperty, new Binding("IsPinned"));
            header.Children.Add(pinned);
            body.Children.Add(header);

            var quote = new Border
            {
                BorderThickness = new Thickness(3, 0, 0, 0),
                CornerRadius = new CornerRadius(0, 6, 6, 0),
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 2, 0, 2),
            };
            // The quote block appears only for replies, and its two lines read ReplyToAuthor and
            // ReplyToExcerpt from the same item.
            quote.Bind(Visual.IsVisibleProperty, new Binding("IsReply"));
            quote.Bind(Border.BorderBrushProperty, quote.GetResourceObservable("LineStrongBrush"));
            quote.Bind(Border.BackgroundProperty, quote.GetResourceObservable("SubtleBrush"));
            var quoteLines = new StackPanel { Spacing = 1 };
            var quoteAuthor = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
            };
            quoteAuthor.Bind(TextBlock.TextProperty, new Binding("ReplyToAuthor"));
            quoteLines.Children.Add(quoteAuthor);
            var quoteExcerpt = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
            };
            quoteExcerpt.Bind(TextBlock.TextProperty, new Binding("ReplyToExcerpt"));
            quoteExcerpt.Bind(TextBlock.ForegroundProperty, quoteExcerpt.GetResourceObservable("MutedBrush"));
            quoteLines.Children.Add(quoteExcerpt);
            quote.Child = quoteLines;
            body.Children.Add(quote);

            var text = new RichTextView
            {
                FontSize = 14,
                LineHeight = 21,
            };
            text.Bind(RichTextView.TextProperty, new Binding("Body"));
            // IsRemoved toggles the "removed" class, so a removed comment's body can be styled
            // apart while it still shows the Body text.
            text.BindClass("removed", new Binding("IsRemoved"), null!);
            // The body text and the edit box below are switched by two separate properties,
            // IsNotEditing and IsEditing. Both controls show if both properties are true, and
            // neither shows if both are false.
            text.Bind(Visual.IsVisibleProperty, new Binding("IsNotEditing"));
            body.Children.Add(text);

            var editBox = new ContentControl
            {
                ContentTemplate = view.FindResource("InlineCommentBox") as IDataTemplate,
            };
            // The empty binding passes the whole comment item as content, so the InlineCommentBox
            // template binds against the same object as this row.
            editBox.Bind(ContentControl.ContentProperty, new Binding());
            editBox.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            body.Children.Add(editBox);

            var attachments = new ItemsControl
            {
                ItemTemplate = view.FindResource("AttachmentRow") as IDataTemplate,
                Margin = new Thickness(0, 4, 0, 0),
            };
            attachments.Bind(ItemsControl.ItemsSourceProperty, new Binding("Attachments"));
            // HasAttachments decides whether the list takes any space. The ItemsSource stays bound
            // even while the list is hidden.
            attachments.Bind(Visual.IsVisibleProperty, new Binding("HasAttachments"));
            body.Children.Add(attachments);

            // The panel comes from BuildReactionsPanel and each chip from BuildReaction, both built with the
            // captured context. FuncDataTemplate<ReactionChip> matches only items of type
            // ReactionChip.
            var reactions = new ItemsControl
            {
                Margin = new Thickness(0, 2, 0, 0),
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildReactionsPanel(context)),
                ItemTemplate = new FuncDataTemplate<ReactionChip>((_, _) => (Control)BuildReaction(context)),
            };
            reactions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Reactions"));
            reactions.Bind(Visual.IsVisibleProperty, new Binding("HasReactions"));
            body.Children.Add(reactions);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                Margin = new Thickness(-8, 0, 0, 0),
            };

            var react = new Button
            {
                MinHeight = 28,
                Padding = new Thickness(8, 0, 8, 0),
            };
            react.Classes.Add("ghost");
            react.Bind(Visual.IsVisibleProperty, new Binding("CanInteract"));
            // ProvideValue may yield a binding or a plain value, and SetOrBind handles both. That
            // way the tooltip and the automation name carry the same localized text.
            SetOrBind(react, ToolTip.TipProperty, new TExtension("Reagir").ProvideValue(context));
            SetOrBind(react, AutomationProperties.NameProperty, new TExtension("Reagir").ProvideValue(context));
            // Reacting goes through the view's OnReactClick handler instead of a bound command,
            // unlike every other action here.
            react.Click += view.OnReactClick;
            var reactIcon = new Avalonia.Controls.Shapes.Path
            {
                Width = 16,
                Height = 16,
                Stretch = Stretch.Uniform,
                StrokeThickness = 1.7,
                StrokeLineCap = PenLineCap.Round,
                StrokeJoin = PenLineJoin.Round,
                Data = Geometry.Parse("M11,3.06 A9,9 0 1 0 20.94,13 M8.5,14.5 A4.5,4.5 0 0 0 15.5,14.5 M9,9.5 L9,10 M15,9.5 L15,10 M19,2 L19,8 M16,5 L22,5"),
            };
            reactIcon.Classes.Add("icon");
            reactIcon.Bind(Shape.StrokeProperty, reactIcon.GetResourceObservable("MutedBrush"));
            react.Content = reactIcon;
            actions.Children.Add(react);

            var reply = CreateActionButton();
            SetOrBind(reply, ContentControl.ContentProperty, new TExtension("Responder").ProvideValue(context));
            reply.Bind(Visual.IsVisibleProperty, new Binding("CanInteract"));
            // The command comes from the enclosing UserControl's data context, not from the
            // comment item. The empty parameter binding hands the comment itself to the command,
            // so one command serves every row.
            reply.Bind(Button.CommandProperty, ViewModelCommand("ReplyCommand"));
            reply.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(reply);

            var pin = CreateActionButton();
            pin.Bind(ContentControl.ContentProperty, new Binding("PinLabel"));
            // Pin and edit depend on CanEdit, delete on CanDelete, and react and reply on
            // CanInteract, so the item decides each permission.
            pin.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
            pin.Bind(Button.CommandProperty, ViewModelCommand("TogglePinCommand"));
            pin.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(pin);

            var edit = CreateActionButton();
            SetOrBind(edit, ContentControl.ContentProperty, new TExtension("Editar").ProvideValue(context));
            edit.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
            edit.Bind(Button.CommandProperty, ViewModelCommand("EditCommentCommand"));
            edit.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(edit);

            var delete = CreateActionButton();
            SetOrBind(delete, ContentControl.ContentProperty, new TExtension("Apagar").ProvideValue(context));
            delete.Bind(Button.ForegroundProperty, delete.GetResourceObservable("DangerBrush"));
            delete.Bind(Visual.IsVisibleProperty, new Binding("CanDelete"));
            delete.Bind(Button.CommandProperty, ViewModelCommand("DeleteCommentCommand"));
            delete.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(delete);

            var historyToggle = CreateActionButton();
            // The label is bound rather than localized here, so the button shows whatever
            // HistoryLabel holds on the item.
            historyToggle.Bind(ContentControl.ContentProperty, new Binding("HistoryLabel"));
            historyToggle.Bind(Visual.IsVisibleProperty, new Binding("HasRevisions"));
            historyToggle.Bind(Button.CommandProperty, ViewModelCommand("ToggleHistoryCommand"));
            historyToggle.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(historyToggle);
            body.Children.Add(actions);

            // This is a second InlineCommentBox with the same comment as content. Both boxes exist
            // in the tree at once, and only IsEditing and IsReplying pick which ones show.
            var replyBox = new ContentControl
            {
                ContentTemplate = view.FindResource("InlineCommentBox") as IDataTemplate,
            };
            replyBox.Bind(ContentControl.ContentProperty, new Binding());
            replyBox.Bind(Visual.IsVisibleProperty, new Binding("IsReplying"));
            body.Children.Add(replyBox);

            var history = new Border
            {
                BorderThickness = new Thickness(2, 0, 0, 0),
                Padding = new Thickness(12, 2, 0, 2),
                Margin = new Thickness(0, 4, 0, 0),
            };
            // The whole history panel stays hidden until IsHistoryOpen is true, although Revisions
            // and HistoryError stay bound the whole time.
            history.Bind(Visual.IsVisibleProperty, new Binding("IsHistoryOpen"));
            history.Bind(Border.BorderBrushProperty, history.GetResourceObservable("LineBrush"));
            var historyItems = new StackPanel { Spacing = 10 };
            var historyError = new TextBlock { TextWrapping = TextWrapping.Wrap };
            historyError.Classes.Add("error");
            historyError.Bind(TextBlock.TextProperty, new Binding("HistoryError"));
            // The same property drives both the text and the visibility. IsNotNull shows the error
            // line only while HistoryError holds a value.
            historyError.Bind(Visual.IsVisibleProperty, new Binding("HistoryError") { Converter = ObjectConverters.IsNotNull });
            historyItems.Children.Add(historyError);
            var revisions = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<CommentRevisionItem>((_, _) => (Control)BuildRevision(context)),
            };
            revisions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Revisions"));
            historyItems.Children.Add(revisions);
            history.Child = historyItems;
            body.Children.Add(history);

            return grid;
        }

        /// <summary>
        /// Gives every text action the react button's minimum height, horizontal padding and
        /// "ghost" class, plus a 12-point font. Callers then set the content, the visibility and
        /// the command.
        /// </summary>
        private static Button CreateActionButton()
        {
            var button = new Button
            {
                MinHeight = 28,
                Padding = new Thickness(8, 0, 8, 0),
                FontSize = 12,
            };
            button.Classes.Add("ghost");
            return button;
        }

        private static Binding ViewModelCommand(string commandName)
        {
            // For example, "ReplyCommand" becomes the path "DataContext.ReplyCommand", read from
            // the first UserControl found walking up from the button. If a UserControl sits nearer
            // than TaskDetailView, its data context is the one used.
            return new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl),
                },
            };
        }

        private static void SetOrBind(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // A binding is attached, so it keeps updating the property. Any other value, including
            // null, is set once as a local value.
            if (value is BindingBase binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }
    }
}
