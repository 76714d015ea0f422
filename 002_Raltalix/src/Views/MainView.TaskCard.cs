/*
 * Builds a single task card's visual tree in code and ties each part to properties of the
 * inherited data context through bindings, so the card follows its view model with no event
 * handlers. BuildTaskCardBody assembles a vertical stack: header chips, a title row, a field strip and a
 * row of badges. Most parts bind IsVisible to a Has or Is flag and disappear when their data is
 * absent. Three helpers do the shared work: Resource resolves keyed resources through the given
 * service provider, CreateIcon makes uniformly scaled 14 by 14 path icons, and Assign sends each
 * value either to a binding or to a plain set.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Raltalix.Localization;
using Raltalix.Services;
using Raltalix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private partial class Builders
    {
        /// <summary>
        /// Returns the root panel typed as object, so callers that need the control must cast it.
        /// Every resource and text lookup below passes through services, so it must supply what the
        /// ProvideValue calls need. The bindings carry only a path and resolve against whatever
        /// DataContext the root ends up with.
        /// </summary>
        public static object BuildTaskCardBody(IServiceProvider services)
        {
            // Spacing of 8 separates the header, title row, fields and footer vertically.
            var root = new StackPanel { Spacing = 8 };

            // Priority chip and labels
            var header = new WrapPanel();
            // The priority chip and the label chips share one WrapPanel, so on a narrow card the
            // labels flow onto new lines beside the chip.
            root.Children.Add(header);

            // Right and bottom margins of 6 keep a gap both beside the chip and between wrapped
            // rows.
            var priorityChip = new Border { Margin = new Thickness(0, 0, 6, 6) };
            header.Children.Add(priorityChip);
            priorityChip.Classes.Add("chip");
            // Each BindClass adds its style class only while its flag is true. If several flags
            // were true at once, all of their classes would be set together.
            priorityChip.BindClass("high", new Binding("IsHighPriority"), null);
            priorityChip.BindClass("medium", new Binding("IsMediumPriority"), null);
            priorityChip.BindClass("low", new Binding("IsLowPriority"), null);
            // The chip is hidden entirely when HasPriority is false, so an empty PriorityLabel
            // never shows as a bare chip.
            priorityChip.Bind(Visual.IsVisibleProperty, new Binding("HasPriority"));

            var priorityText = new TextBlock();
            priorityChip.Child = priorityText;
            priorityText.Bind(TextBlock.TextProperty, new Binding("PriorityLabel"));

            var labels = new ItemsControl();
            header.Children.Add(labels);
            labels.Bind(ItemsControl.ItemsSourceProperty, new Binding("Labels"));
            // The panel and item template come from keyed resources, so the look of the labels
            // follows whatever those resources define.
            Assign(labels, ItemsControl.ItemsPanelProperty, Resource(services, "WrapPanel"));
            Assign(labels, ItemsControl.ItemTemplateProperty, Resource(services, "LabelChip"));

            // Title with draft marker
            var titleRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 6
            };
            // The star column gives the title all the width left after the Auto column takes the
            // draft chip's own size.
            root.Children.Add(titleRow);

            var title = new TextBlock
            {
                FontWeight = FontWeight.Medium,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            };
            titleRow.Children.Add(title);
            // The done class is set while IsDone is true.
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.BindClass("done", new Binding("IsDone"), null);

            // Top alignment keeps the chip level with the first line when a long title wraps.
            var draftChip = new Border
            {
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 0, 0)
            };
            titleRow.Children.Add(draftChip);
            // Column 1 is the Auto column, so the chip sits after the title, which stays in column
            // 0 by default.
            Grid.SetColumn(draftChip, 1);
            draftChip.Classes.Add("draft-chip");
            draftChip.Bind(Visual.IsVisibleProperty, new Binding("HasDraft"));
            // Text from TExtension goes through Assign, so it is set correctly whether
            // ProvideValue returns a plain value or a binding.
            Assign(draftChip, ToolTip.TipProperty,
                new TExtension("Comentário ou descrição começados e ainda não enviados, neste aparelho").ProvideValue(services));

            var draftText = new TextBlock();
            draftChip.Child = draftText;
            Assign(draftText, TextBlock.TextProperty, new TExtension("Rascunho").ProvideValue(services));

            // Custom fields
            var fields = new ItemsControl { Margin = new Thickness(0, 0, 0, -6) };
            // A bottom margin of -6 against the root spacing of 8 leaves only 2 units between the
            // fields and the footer.
            root.Children.Add(fields);
            fields.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
            Assign(fields, ItemsControl.ItemsPanelProperty, Resource(services, "WrapPanel"));
            Assign(fields, ItemsControl.ItemTemplateProperty, Resource(services, "FieldChip"));
            // When HasFields is false the whole strip is hidden and takes no layout space.
            fields.Bind(Visual.IsVisibleProperty, new Binding("HasFields"));

            // Badges
            var footer = new DockPanel();
            root.Children.Add(footer);

            var badges = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = CardSpacing,
                VerticalAlignment = VerticalAlignment.Center
            };
            footer.Children.Add(badges);
            DockPanel.SetDock(badges, Dock.Right);

            var assignee = new Border { Width = 24, Height = 24 };
            badges.Children.Add(assignee);
            assignee.Classes.Add("avatar");
            assignee.Classes.Add("assignee");
            // The avatar appears only when HasAssignee is true, and its tooltip is bound to
            // AssigneeName.
            assignee.Bind(Visual.IsVisibleProperty, new Binding("HasAssignee"));
            assignee.Bind(ToolTip.TipProperty, new Binding("AssigneeName"));

            var assigneeContent = new ContentControl();
            assignee.Child = assigneeContent;
            // The content is the Assignee object, and the AvatarContent template decides how it
            // renders inside the 24 by 24 border.
            assigneeContent.Bind(ContentControl.ContentProperty, new Binding("Assignee"));
            Assign(assigneeContent, ContentControl.ContentTemplateProperty, Resource(services, "AvatarContent"));

            var membersPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(6, 0, 0, 0)
            };
            // This panel holds the member avatars followed by the overflow badge. Its left margin
            // of 6 separates it from the assignee avatar.
            badges.Children.Add(membersPanel);
            membersPanel.Bind(Visual.IsVisibleProperty, new Binding("HasMembers"));

            var members = new ItemsControl();
            membersPanel.Children.Add(members);
            members.Bind(ItemsControl.ItemsSourceProperty, new Binding("Members"));
            // These templates are not taken from keyed resources. They are set directly from
            // factories that call BuildMembersPanel and BuildMemberAvatar with the same services each time a panel
            // or item is created.
            members.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel?)BuildMembersPanel(services));
            // This typed data template matches only AvatarViewModel items. Both lambda arguments
            // are discarded, so BuildMemberAvatar receives nothing but services.
            members.ItemTemplate = new FuncDataTemplate<AvatarViewModel>((_, _) => (Control?)BuildMemberAvatar(services));

            var moreMembers = new Border { Width = 24, Height = 24 };
            membersPanel.Children.Add(moreMembers);
            moreMembers.Classes.Add("avatar");
            moreMembers.Classes.Add("stacked");
            // Unlike the static lookups, a DynamicResourceExtension follows later changes to the
            // named brush, such as a theme switch.
            Assign(moreMembers, Border.BackgroundProperty, new DynamicResourceExtension("SubtleBrush").ProvideValue(services));
            moreMembers.Bind(Visual.IsVisibleProperty, new Binding("HasMoreMembers"));

            var moreMembersText = new TextBlock();
            moreMembers.Child = moreMembersText;
            moreMembersText.Bind(TextBlock.TextProperty, new Binding("MoreMembersLabel"));
            Assign(moreMembersText, TextBlock.ForegroundProperty, new DynamicResourceExtension("MutedBrush").ProvideValue(services));

            var descriptionIcon = CreateIcon(services, "IconDescription");
            badges.Children.Add(descriptionIcon);
            Assign(descriptionIcon, TextElement.ForegroundProperty, new DynamicResourceExtension("MutedBrush").ProvideValue(services));
            descriptionIcon.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
            Assign(descriptionIcon, ToolTip.TipProperty, new TExtension("Tem descrição").ProvideValue(services));

            var checklist = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            badges.Children.Add(checklist);
            // The checklist and subtask badges share the checklist class, and each adds complete
            // while its own completion flag is true, so one style serves both.
            checklist.Bind(Visual.IsVisibleProperty, new Binding("HasChecklist"));
            Assign(checklist, ToolTip.TipProperty, new TExtension("Checklist").ProvideValue(services));
            checklist.Classes.Add("checklist");
            checklist.BindClass("complete", new Binding("IsChecklistComplete"), null);
            checklist.Children.Add(CreateIcon(services, "IconChecklist"));

            var checklistText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            checklist.Children.Add(checklistText);
            checklistText.Classes.Add("mono");
            checklistText.Bind(TextBlock.TextProperty, new Binding("ChecklistText"));

            var subtasks = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            badges.Children.Add(subtasks);
            subtasks.Bind(Visual.IsVisibleProperty, new Binding("HasSubtasks"));
            Assign(subtasks, ToolTip.TipProperty, new TExtension("Subtarefas").ProvideValue(services));
            subtasks.Classes.Add("checklist");
            subtasks.BindClass("complete", new Binding("AreSubtasksComplete"), null);
            subtasks.Children.Add(CreateIcon(services, "IconSubtasks"));

            var subtasksText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            subtasks.Children.Add(subtasksText);
            subtasksText.Classes.Add("mono");
            subtasksText.Bind(TextBlock.TextProperty, new Binding("SubtaskText"));

            var lockIcon = CreateIcon(services, "IconLock");
            badges.Children.Add(lockIcon);
            Assign(lockIcon, TextElement.ForegroundProperty, new DynamicResourceExtension("DangerBrush").ProvideValue(services));
            // The lock icon shows only while IsBlocked is true, and its tooltip is BlockedReason.
            lockIcon.Bind(Visual.IsVisibleProperty, new Binding("IsBlocked"));
            lockIcon.Bind(ToolTip.TipProperty, new Binding("BlockedReason"));

            var due = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            badges.Children.Add(due);
            // HasDueDate hides the whole group, so the repeat icon can't appear without a due date
            // even when IsRecurring is true.
            due.Bind(Visual.IsVisibleProperty, new Binding("HasDueDate"));

            var repeatIcon = CreateIcon(services, "IconRepeat");
            due.Children.Add(repeatIcon);
            Assign(repeatIcon, TextElement.ForegroundProperty, new DynamicResourceExtension("MutedBrush").ProvideValue(services));
            repeatIcon.Bind(Visual.IsVisibleProperty, new Binding("IsRecurring"));
            repeatIcon.Bind(ToolTip.TipProperty, new Binding("RecurrenceLabel"));

            var dueText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            due.Children.Add(dueText);
            dueText.Classes.Add("mono");
            // The danger class is set on the date text only while IsOverdue is true.
            dueText.BindClass("danger", new Binding("IsOverdue"), null);
            dueText.Bind(TextBlock.TextProperty, new Binding("DueDateLabel"));

            var activity = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            badges.Children.Add(activity);
            activity.Classes.Add("mono");
            Assign(activity, TextBlock.ForegroundProperty, new DynamicResourceExtension("MutedBrush").ProvideValue(services));
            // The label and its tooltip bind to separate properties, and the whole item hides when
            // HasLastActivity is false.
            activity.Bind(Visual.IsVisibleProperty, new Binding("HasLastActivity"));
            activity.Bind(TextBlock.TextProperty, new Binding("LastActivityLabel"));
            activity.Bind(ToolTip.TipProperty, new Binding("LastActivityTooltip"));

            return root;
        }

        /// <summary>
        /// Stretch.Uniform scales the geometry from the dataKey resource to fit the 14 by 14 box
        /// while keeping its aspect ratio, so icons drawn at any source size line up in the badge
        /// row.
        /// </summary>
        private static Path CreateIcon(IServiceProvider services, string dataKey)
        {
            var icon = new Path { Width = 14, Height = 14, Stretch = Stretch.Uniform };
            icon.Classes.Add("icon");
            Assign(icon, Path.DataProperty, Resource(services, dataKey));
            return icon;
        }

        /// <summary>
        /// Resolves the key once, at build time, through StaticResourceExtension. Later changes to
        /// that resource are not picked up, unlike the DynamicResourceExtension lookups.
        /// </summary>
        private static object? Resource(IServiceProvider services, string key)
        {
            return new StaticResourceExtension(key).ProvideValue(services);
        }

        private static void Assign(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // A BindingBase value is attached with Bind so the property keeps updating. Any other
            // value, including null, is stored once with SetValue.
            if (value is BindingBase binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }
}
