/*
 * Builds one task-list row entirely in code, as a Button wrapping a bordered eight-column Grid
 * whose cells bind by path to the row's own data context. Row-wide values, namely the open command
 * and the list-column switch, come instead from the nearest ancestor UserControl's DataContext
 * through AncestorViewModel. Chip, avatar and icon templates and geometries are looked up with
 * FindResource while the row is built, so they must already be in scope when BuildListRow runs.
 * Translated text from TExtension goes through SetLocalized, which accepts either a live binding
 * or a fixed value.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using Raltalix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    // One list row: a button that opens the cell, with the card summary laid
    // out in the same columns as the list header.
    private Control BuildListRow(IServiceProvider services)
    {
        // A Button is used so that a click anywhere in the row runs the bound command.
        var row = new Button();
        row.Classes.Add("row");
        // Handling both Direct and Bubble means a right-click on the row itself or on any child
        // inside it reaches OnCardContextRequested.
        row.AddHandler(ContextRequestedEvent, OnCardContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // The row's DataContext is the item, so the command is read from the enclosing
        // UserControl's view model instead.
        row.Bind(Button.CommandProperty, AncestorViewModel("OpenTaskCommand"));
        // A Binding with no path yields the DataContext itself, so the command receives the row's
        // item as its parameter.
        row.Bind(Button.CommandParameterProperty, new Binding());

        var frame = new Border();
        row.Content = frame;
        // Taking the brush from a resource observable keeps it in step when the resource changes,
        // for example on a theme switch.
        frame.Bind(Border.BorderBrushProperty, frame.GetResourceObservable("LineBrush"));
        // Only the bottom edge is drawn, so stacked rows are separated by a single line.
        frame.BorderThickness = new Thickness(0, 0, 0, 1);
        frame.Padding = new Thickness(14, 12, 14, 12);
        frame.BindClass("row-selected", new Binding("IsSelected"), null!);

        var grid = new Grid();
        frame.Child = grid;
        // The order and widths of these eight columns must match the list header. Column 1 is Auto
        // so that it only takes width while listName is visible.
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(150)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(150)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(110)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(SwipeCommitMin)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(110)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        grid.ColumnSpacing = KanbanColumnSpacing;

        // Column 0: title, draft marker, labels, fields, checklist.
        var summary = new StackPanel { Spacing = 6 };
        // No column is set, so the summary stays in column 0, the Star column that takes the
        // remaining width.
        grid.Children.Add(summary);

        // The title sits in a Star column and the chip in an Auto column, so a long title wraps
        // under its own width and never pushes the chip out.
        var titleLine = new Grid { ColumnSpacing = 6 };
        titleLine.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        titleLine.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        summary.Children.Add(titleLine);

        var title = new TextBlock();
        titleLine.Children.Add(title);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.FontWeight = FontWeight.Medium;
        title.TextWrapping = TextWrapping.Wrap;
        // The "done" class follows IsDone so styles can mark finished tasks.
        title.BindClass("done", new Binding("IsDone"), null!);

        var draftChip = new Border();
        titleLine.Children.Add(draftChip);
        Grid.SetColumn(draftChip, 1);
        draftChip.Classes.Add("draft-chip");
        // The chip is shown only while HasDraft is true.
        draftChip.Bind(IsVisibleProperty, new Binding("HasDraft"));
        draftChip.VerticalAlignment = VerticalAlignment.Top;
        // Moves the chip 2 px down from the top of the title line.
        draftChip.Margin = new Thickness(0, 2, 0, 0);
        // ProvideValue may return a binding or a plain value, and SetLocalized handles both.
        SetLocalized(draftChip, ToolTip.TipProperty,
            new TExtension("Comentário ou descrição começados e ainda não enviados, neste aparelho").ProvideValue(services));
        var draftText = new TextBlock();
        draftChip.Child = draftText;
        SetLocalized(draftText, TextBlock.TextProperty, new TExtension("Rascunho").ProvideValue(services));

        var labels = new ItemsControl();
        summary.Children.Add(labels);
        labels.Bind(ItemsControl.ItemsSourceProperty, new Binding("Labels"));
        // The `as` cast gives null if the resource is missing or of another type.
        labels.ItemsPanel = this.FindResource("WrapPanel") as ITemplate<Panel>;
        labels.ItemTemplate = this.FindResource("LabelChip") as IDataTemplate;
        // Visibility follows HasLabels, not the collection's count, so the view model decides when
        // the chip area shows.
        labels.Bind(IsVisibleProperty, new Binding("HasLabels"));

        var fields = new ItemsControl();
        summary.Children.Add(fields);
        fields.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
        fields.ItemsPanel = this.FindResource("WrapPanel") as ITemplate<Panel>;
        fields.ItemTemplate = this.FindResource("FieldChip") as IDataTemplate;
        fields.Bind(IsVisibleProperty, new Binding("HasFields"));

        var checklist = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        summary.Children.Add(checklist);
        checklist.Bind(IsVisibleProperty, new Binding("HasChecklist"));
        SetLocalized(checklist, ToolTip.TipProperty, new TExtension("Checklist").ProvideValue(services));
        checklist.Classes.Add("checklist");
        // The "complete" class follows IsChecklistComplete, so styles can change the look once
        // every item is checked.
        checklist.BindClass("complete", new Binding("IsChecklistComplete"), null!);

        var checklistIcon = new Path();
        checklist.Children.Add(checklistIcon);
        checklistIcon.Classes.Add("icon");
        checklistIcon.Data = this.FindResource("IconChecklist") as Geometry;
        checklistIcon.Width = 14;
        checklistIcon.Height = 14;
        // Uniform stretch scales the geometry to fit 14 by 14 while keeping its aspect ratio.
        checklistIcon.Stretch = Stretch.Uniform;

        var checklistText = new TextBlock();
        checklist.Children.Add(checklistText);
        checklistText.Classes.Add("mono");
        checklistText.Bind(TextBlock.TextProperty, new Binding("ChecklistText"));
        checklistText.VerticalAlignment = VerticalAlignment.Center;

        // Column 1: list name, only when the view shows it.
        var listName = new TextBlock();
        grid.Children.Add(listName);
        Grid.SetColumn(listName, 1);
        listName.Classes.Add("meta");
        listName.VerticalAlignment = VerticalAlignment.Center;
        listName.Bind(TextBlock.TextProperty, new Binding("BoardName"));
        // The fixed width sets the Auto column to 150 while the name is visible. When it is
        // hidden, the column has no content to size to.
        listName.Width = 150;
        // ShowListBoardColumn is read from the ancestor view model, so all rows show or hide this
        // column together.
        listName.Bind(IsVisibleProperty, AncestorViewModel("ShowListBoardColumn"));
        listName.TextTrimming = TextTrimming.CharacterEllipsis;
        // The tooltip repeats the full name, which the ellipsis may have cut.
        listName.Bind(ToolTip.TipProperty, new Binding("BoardName"));

        // Column 2: status dot and name.
        var status = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(status);
        Grid.SetColumn(status, 2);

        var statusDot = new Ellipse { Width = 8, Height = 8, VerticalAlignment = VerticalAlignment.Center };
        status.Children.Add(statusDot);
        // The dot is shown only when ColColor is not null. HexToBrush then turns that value
        // into the fill.
        statusDot.Bind(IsVisibleProperty, new Binding("ColColor") { Converter = ObjectConverters.IsNotNull });
        statusDot.Bind(Shape.FillProperty, new Binding("ColColor") { Converter = this.FindResource("HexToBrush") as IValueConverter });

        var statusName = new TextBlock();
        status.Children.Add(statusName);
        statusName.Classes.Add("meta");
        statusName.Bind(TextBlock.TextProperty, new Binding("ColumnName"));
        statusName.Bind(TextBlock.ForegroundProperty, statusName.GetResourceObservable("TextBrush"));
        statusName.TextTrimming = TextTrimming.CharacterEllipsis;
        // 136 is the 150-wide column minus the 8 px dot and the 6 px spacing, so a trimmed name
        // stays inside its column.
        statusName.MaxWidth = 136;

        // Column 3: owner.
        var owner = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(owner);
        Grid.SetColumn(owner, 3);
        owner.Bind(IsVisibleProperty, new Binding("HasOwner"));

        var ownerAvatar = new Border { Width = 24, Height = 24 };
        owner.Children.Add(ownerAvatar);
        ownerAvatar.Classes.Add("avatar");
        var ownerContent = new ContentControl();
        ownerAvatar.Child = ownerContent;
        ownerContent.Bind(ContentControl.ContentProperty, new Binding("Owner"));
        ownerContent.ContentTemplate = this.FindResource("AvatarContent") as IDataTemplate;

        var ownerName = new TextBlock();
        owner.Children.Add(ownerName);
        ownerName.Classes.Add("meta");
        ownerName.Bind(TextBlock.ForegroundProperty, ownerName.GetResourceObservable("TextBrush"));
        ownerName.VerticalAlignment = VerticalAlignment.Center;
        ownerName.Bind(TextBlock.TextProperty, new Binding("OwnerName"));
        ownerName.TextTrimming = TextTrimming.CharacterEllipsis;
        // The column is 150 wide and the 24 px avatar plus 8 px spacing take 32 of it, so 110
        // leaves the name a small margin.
        ownerName.MaxWidth = 110;

        // Column 4: assignees.
        var assignees = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(assignees);
        Grid.SetColumn(assignees, 4);

        // The column shows, in order: a main assignee avatar, further avatars, a count badge for
        // the rest, and a dash when there is nobody. Each piece has its own visibility flag from
        // the view model.
        var assigneeAvatar = new Border();
        assignees.Children.Add(assigneeAvatar);
        assigneeAvatar.Classes.Add("avatar");
        assigneeAvatar.Classes.Add("assignee");
        assigneeAvatar.Width = 24;
        assigneeAvatar.Height = 24;
        assigneeAvatar.Margin = new Thickness(0, 0, 8, 0);
        assigneeAvatar.Bind(IsVisibleProperty, new Binding("HasAssignee"));
        assigneeAvatar.Bind(ToolTip.TipProperty, new Binding("AssigneeName"));
        var assigneeContent = new ContentControl();
        assigneeAvatar.Child = assigneeContent;
        assigneeContent.Bind(ContentControl.ContentProperty, new Binding("Assignee"));
        assigneeContent.ContentTemplate = this.FindResource("AvatarContent") as IDataTemplate;

        var extraAssignees = new ItemsControl();
        assignees.Children.Add(extraAssignees);
        extraAssignees.Bind(ItemsControl.ItemsSourceProperty, new Binding("Members"));
        extraAssignees.Bind(IsVisibleProperty, new Binding("HasMembers"));
        extraAssignees.Margin = new Thickness(6, 0, 0, 0);
        // FuncTemplate calls BuildAssigneeItemsPanel each time a panel is needed, so every row
        // gets its own panel instance.
        extraAssignees.ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BuildHorizontalItemsPanel());
        // Both template arguments are ignored. The built avatar takes the item as its DataContext
        // from the item container, and its inner bindings resolve against that.
        extraAssignees.ItemTemplate = new FuncDataTemplate<AvatarViewModel>((_, _) => BuildStackedAvatar());

        var hiddenAssignees = new Border();
        assignees.Children.Add(hiddenAssignees);
        hiddenAssignees.Classes.Add("avatar");
        hiddenAssignees.Classes.Add("stacked");
        hiddenAssignees.Width = 24;
        hiddenAssignees.Height = 24;
        // This badge uses the subtle background and shows MoreMembersLabel in place of avatars
        // for the assignees that are not drawn.
        hiddenAssignees.Bind(Border.BackgroundProperty, hiddenAssignees.GetResourceObservable("SubtleBrush"));
        hiddenAssignees.Bind(IsVisibleProperty, new Binding("HasMoreMembers"));
        var hiddenAssigneesText = new TextBlock();
        hiddenAssignees.Child = hiddenAssigneesText;
        hiddenAssigneesText.Bind(TextBlock.TextProperty, new Binding("MoreMembersLabel"));
        hiddenAssigneesText.Bind(TextBlock.ForegroundProperty, hiddenAssigneesText.GetResourceObservable("MutedBrush"));

        var noAssignee = new TextBlock();
        assignees.Children.Add(noAssignee);
        noAssignee.Classes.Add("meta");
        // The dash is fixed text and is not passed through localization.
        noAssignee.Text = "—";
        noAssignee.Bind(IsVisibleProperty, new Binding("HasNoAssignees"));

        // Column 5: priority chip.
        var priority = new Border();
        grid.Children.Add(priority);
        Grid.SetColumn(priority, 5);
        priority.HorizontalAlignment = HorizontalAlignment.Left;
        priority.VerticalAlignment = VerticalAlignment.Center;
        priority.Bind(IsVisibleProperty, new Binding("HasPriority"));
        priority.Classes.Add("chip");
        // Each priority class is bound to its own flag, so the chip's styling depends on which of
        // the three flags the view model sets.
        priority.BindClass("high", new Binding("IsHighPriority"), null!);
        priority.BindClass("medium", new Binding("IsMediumPriority"), null!);
        priority.BindClass("low", new Binding("IsLowPriority"), null!);
        var priorityText = new TextBlock();
        priority.Child = priorityText;
        priorityText.Bind(TextBlock.TextProperty, new Binding("PriorityLabel"));

        // Column 6: repeat marker and due date.
        var due = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(due);
        Grid.SetColumn(due, 6);

        var repeatIcon = new Path();
        due.Children.Add(repeatIcon);
        repeatIcon.Classes.Add("icon");
        repeatIcon.Data = this.FindResource("IconRepeat") as Geometry;
        repeatIcon.Width = 14;
        repeatIcon.Height = 14;
        repeatIcon.Stretch = Stretch.Uniform;
        // The muted brush is taken from resources and follows resource changes.
        repeatIcon.Bind(TextElement.ForegroundProperty, repeatIcon.GetResourceObservable("MutedBrush"));
        repeatIcon.Bind(IsVisibleProperty, new Binding("IsRecurring"));
        // The repeat icon shows only for recurring tasks, and its tooltip gives RecurrenceLabel.
        repeatIcon.Bind(ToolTip.TipProperty, new Binding("RecurrenceLabel"));

        var dueText = new TextBlock();
        due.Children.Add(dueText);
        dueText.Classes.Add("mono");
        // The "danger" class is added while IsOverdue is true, so styles can highlight late due
        // dates.
        dueText.BindClass("danger", new Binding("IsOverdue"), null!);
        dueText.VerticalAlignment = VerticalAlignment.Center;
        dueText.Bind(TextBlock.TextProperty, new Binding("DueDateLabel"));

        // Column 7: stage cells, then room for the row actions.
        var stages = new StackPanel { Orientation = Orientation.Horizontal, Spacing = KanbanColumnSpacing, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(stages);
        Grid.SetColumn(stages, 7);

        var stageCells = new ItemsControl();
        stages.Children.Add(stageCells);
        stageCells.Bind(ItemsControl.ItemsSourceProperty, new Binding("ExtraCells"));
        stageCells.ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BuildSingleRowPanel());
        // This template is typed to ListCell, so it builds a cell with BuildStageCell only for
        // items of that type.
        stageCells.ItemTemplate = new FuncDataTemplate<ListCell>((_, _) => BuildStageCell(services));

        // This empty 32-wide panel after the stage cells keeps that width free at the end of the
        // row.
        stages.Children.Add(new Panel { Width = 32 });

        // The row has no DataContext of its own. All the relative bindings above resolve once the
        // hosting items control gives the row its item.
        return row;
    }

    /// <summary>
    /// Resolves DataContext.path on the nearest ancestor that is a UserControl. If another
    /// UserControl sits between the row and MainView, that control's DataContext is used instead.
    /// </summary>
    private static Binding AncestorViewModel(string path) =>
        new($"DataContext.{path}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };

    // Translated text may come back as a live binding so it follows language changes.
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // Any other value, including a plain string or null, is set once as a fixed value and will
        // not update later.
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
