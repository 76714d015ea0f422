/*
 * Joins TaskDetailView's code builders to its markup: the templates registered as resources under
 * the keys the markup and the builders look up (registered before the markup loads), the
 * service provider the XAML-style builders (the nested Builders class) resolve resources through, the
 * reaction button's emoji picker, and the sheet's image loader and task opener that the rich
 * text, inline images and attachment previews below it inherit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Raltalix.Core.Models;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView
{
    private IServiceProvider? _services;

    private IServiceProvider Services => _services ??= new BuilderServices(this);

    private void RegisterTemplates()
    {
        Resources["ChecklistItem"] = new FuncDataTemplate<ChecklistItemViewModel>((_, _) => (Control)Builders.BuildChecklistItem(Services));
        Resources["CommentItem"] = new FuncDataTemplate<CommentItemViewModel>((_, _) => (Control)Builders.BuildComment(Services));
        Resources["PinnedComment"] = new FuncDataTemplate<CommentItemViewModel>((_, _) => BuildPinnedCommentCard());
        Resources["LinkedTaskRow"] = new FuncDataTemplate<LinkedTask>((_, _) => BuildLinkedTaskButton());
        Resources["BlockerRow"] = new FuncDataTemplate<LinkedTask>((_, _) => BuildBlockerEntry());
        Resources["TaskTitle"] = new FuncDataTemplate<TaskCardViewModel>((_, _) => BuildTrimmedLabel());
        Resources["OptionText"] = new FuncDataTemplate<object>((_, _) => CreateOptionText());
        Resources["LabelItem"] = new FuncDataTemplate<Raltalix.Core.Models.Label>((_, _) => BuildLabelItem());
        Resources["PendingFileChip"] = new FuncDataTemplate<PendingFile>((_, _) => CreateAttachmentChip());
        Resources["PendingFilesPanel"] = new FuncTemplate<Panel?>(CreateAttachmentPanel);
        Resources["FieldEditorRow"] = new FuncDataTemplate<FieldEditor>((editor, _) => BuildFieldEditorRow(editor));
    }

    /// <summary>
    /// Once the markup is in: its attachment row (its first typed template) also draws a comment's
    /// files, and a comment in the feed is drawn by the comment builder. That template matches
    /// comment items only: the typed form would also take a null content (an empty picker, an
    /// avatar not yet set) and nest comment rows in each other without end.
    /// </summary>
    private void RegisterFeedTemplates()
    {
        Resources["AttachmentRow"] = DataTemplates[0];
        DataTemplates.Add(new FuncDataTemplate(typeof(CommentItemViewModel), (_, _) => (Control)Builders.BuildComment(Services)));
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        var vm = DataContext as TaskDetailViewModel;
        RichTextView.SetImageLoader(this, vm is null ? null : vm.LoadImageAsync);
        RichTextView.SetTaskOpener(this, vm is null ? null : vm.OpenTask);
    }

    /// <summary>The reaction button of a comment: the emoji picker, whose pick reacts with it.</summary>
    private void OnReactClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: CommentItemViewModel item } button
            || DataContext is not TaskDetailViewModel vm)
            return;
        var picker = new EmojiPicker();
        var flyout = new Flyout { Content = picker };
        picker.Picked += emoji =>
        {
            flyout.Hide();
            _ = vm.ReactAsync(item, emoji);
        };
        flyout.ShowAt(button);
        picker.Reset();
    }

    /// <summary>
    /// One custom field's editor: its name, then the one control its type takes (a choice of the
    /// field's options, a person, a checkbox, or the value typed), which sets the editor's Value as
    /// invariant text (a number as typed, which the editor reads back).
    /// </summary>
    private static Control BuildFieldEditorRow(FieldEditor editor)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("120,*"), Margin = new Thickness(0, 0, 0, 6) };
        var name = new TextBlock { Text = editor.Field.Name, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        name.Classes.Add("label");
        grid.Children.Add(name);

        Control input;
        switch (editor.Field.Type)
        {
            case FieldType.Select or FieldType.Person:
                var choices = editor.Field.Type == FieldType.Select
                    ? editor.Field.Options.Select(o => (Id: (Guid?)o.Id, o.Name)).ToList()
                    : editor.People.Select(p => (Id: p.UserId, p.Name)).ToList();
                var box = new ComboBox
                {
                    MinWidth = 200,
                    ItemsSource = choices.Select(c => c.Name).ToList(),
                    SelectedIndex = choices.FindIndex(c => c.Id?.ToString() == editor.Value),
                };
                box.SelectionChanged += (_, _) =>
                    editor.Value = box.SelectedIndex >= 0 ? choices[box.SelectedIndex].Id?.ToString() : null;
                input = box;
                break;
            case FieldType.Checkbox:
                var check = new CheckBox { IsChecked = editor.Value == "true" };
                check.IsCheckedChanged += (_, _) => editor.Value = check.IsChecked == true ? "true" : string.Empty;
                input = check;
                break;
            default:
                var text = new TextBox();
                text.Bind(TextBox.TextProperty, new Binding(nameof(FieldEditor.Value)) { Mode = BindingMode.TwoWay });
                input = text;
                break;
        }
        Grid.SetColumn(input, 1);
        grid.Children.Add(input);
        return grid;
    }

    private partial class Builders
    {
        private static BuilderServices CreateContext(IServiceProvider services) => (BuilderServices)services;

        /// <summary>A comment's reactions flow onto new lines.</summary>
        private static object BuildReactionsPanel(BuilderServices context) => CreateReactionsPanelTemplate().Build()!;

        /// <summary>One reaction chip.</summary>
        private static object BuildReaction(BuilderServices context) => CreateReactionTemplate().Build(null)!;

        /// <summary>One earlier wording of a comment.</summary>
        private static object BuildRevision(BuilderServices context) => CreateEntryTemplate().Build(null)!;
    }

    /// <summary>
    /// What the XAML-style builders ask of their IServiceProvider: this view as the root object
    /// and the target, and this view then the application as the places resources are found.
    /// </summary>
    private sealed class BuilderServices(TaskDetailView view)
        : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget
    {
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        public TaskDetailView RootObject => view;
        object IRootObjectProvider.RootObject => view;
        public object IntermediateRootObject => view;
        public IEnumerable<object> Parents => Application.Current is { } app ? [view, app] : [view];
        public object TargetObject => view;
        public object TargetProperty => null!;
    }
}
