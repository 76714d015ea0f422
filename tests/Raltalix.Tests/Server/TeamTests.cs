/*
 * Covers behaviour between several accounts on one server. The first connection comes from
 * SignedUpAsync and the others from OtherAsync, so every account talks to the same server and
 * data. The tests cover sharing and invitations, assignment notifications and their preferences,
 * automations that depend on the plan, and bulk task actions. Each effect is checked from the
 * affected account's own connection. The automation test reaches into the server's service
 * container for Store to change the tenant's plan directly, holding store.Gate while it writes.
 */
using Microsoft.Extensions.DependencyInjection;
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Server;

namespace Raltalix.Tests.Server;

public class TeamTests
{
    [Fact]
    public async Task BoardIsSharedAtOnceWithAnAccountAndByInvitationWithAnAddressThatRegistersLater()
    {
        await using var ana = await StandInConnection.SignedUpAsync();
        await using var bia = await ana.OtherAsync("Bia", "bia@example.com");
        var board = (await ana.BoardQueries.GetBoardsAsync())[0];

        // The address of an existing account, given in another case, shares the board at once; an
        // unknown address only records an invite and reports an email as sent.
        Assert.Equal(ShareInviteResult.Shared, await ana.People.InviteToBoardAsync(board.Id, "BIA@example.com", SharePermission.Edit));
        Assert.Equal(ShareInviteResult.EmailSent, await ana.People.InviteToBoardAsync(board.Id, "caio@example.com", SharePermission.View));
        Assert.Equal(["caio@example.com"], (await ana.People.GetBoardInvitesAsync(board.Id)).Select(i => i.Email));
        // The people list puts the owner first, followed by the account that was shared with.
        Assert.Equal([("Ana", AccessLevel.Owner), ("Bia", AccessLevel.Edit)],
            (await ana.People.GetBoardPeopleAsync(board.Id)).Select(p => (p.Name, p.Access)));
        Assert.Equal(AccessLevel.Edit, Assert.Single(await bia.BoardQueries.GetBoardsAsync(), b => b.Id == board.Id).Access);

        // Registering the invited address turns the pending invite into View access and removes it
        // from the invite list.
        await using var caio = await ana.OtherAsync("Caio", "caio@example.com");
        Assert.Equal(AccessLevel.View, Assert.Single(await caio.BoardQueries.GetBoardsAsync(), b => b.Id == board.Id).Access);
        Assert.Empty(await ana.People.GetBoardInvitesAsync(board.Id));
        // Colleagues are the two accounts the board was shared with, in the order shown.
        Assert.Equal(["Bia", "Caio"], (await ana.People.GetColleaguesAsync()).Select(p => p.Name));
        // An unknown address gives null rather than an error.
        Assert.Null(await ana.People.FindByEmailAsync("ninguem@example.com"));

        await ana.People.UnshareBoardAsync(board.Id, (await caio.Account.GetMeAsync()).Id);
        Assert.DoesNotContain(await caio.BoardQueries.GetBoardsAsync(), b => b.Id == board.Id);
    }

    [Fact]
    public async Task AssignmentNotifiesTheAssigneeWhoMarksItRead()
    {
        await using var ana = await StandInConnection.SignedUpAsync();
        await using var bia = await ana.OtherAsync("Bia", "bia@example.com");
        var board = (await ana.BoardQueries.GetBoardsAsync())[0];
        var biaId = (await bia.Account.GetMeAsync()).Id;
        await ana.People.ShareBoardAsync(board.Id, biaId, SharePermission.Edit);
        var task = (await ana.TaskQueries.GetTasksAsync(TaskScope.Board(board.Id), TaskListFilter.Active, StandInConnection.Today))[0];

        await ana.Tasks.AssignAsync(task.Id, biaId);

        // The assignee has two unread notifications, and the assignment is the first one returned.
        Assert.Equal(2, await bia.Notifications.GetUnreadCountAsync());
        var assigned = (await bia.Notifications.GetAsync())[0];
        Assert.Equal((NotificationType.Assigned, $"Ana atribuiu {task.Title} a você", task.Id, board.Id, "Ana"),
            (assigned.Type, assigned.Message, assigned.TaskId, assigned.BoardId, assigned.ActorName));
        await bia.Notifications.MarkReadAsync(assigned.Id);
        Assert.Equal(1, await bia.Notifications.GetUnreadCountAsync());
        // The assigner gets nothing for their own action.
        Assert.Equal(0, await ana.Notifications.GetUnreadCountAsync());

        // A type turned off reaches nobody's inbox; the others stay on.
        await bia.Notifications.SavePreferencesAsync([new NotificationPreference(NotificationType.Commented, InApp: false, Email: false)]);
        var preferences = await bia.Notifications.GetPreferencesAsync();
        // Saving a single preference leaves the other types on in-app, so only Commented is off.
        Assert.Equal([NotificationType.Commented], preferences.Where(p => !p.InApp).Select(p => p.Type));
        await ana.Comments.AddAsync(task.Id, "Obrigada!");
        // The count stays at 1 after the comment, so the switched-off type was not delivered.
        Assert.Equal(1, await bia.Notifications.GetUnreadCountAsync());
        await bia.Notifications.MarkAllReadAsync();
        Assert.Equal(0, await bia.Notifications.GetUnreadCountAsync());
        await bia.Notifications.ClearAllAsync();
        Assert.Empty(await bia.Notifications.GetAsync());
    }

    [Fact]
    public async Task AutomationFiresOnAMoveOnlyOnAPlanWithAutomations()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var board = await c.Boards.CreateBoardAsync("Casa");
        var columns = await c.BoardQueries.GetColumnsAsync(TaskScope.Board(board.Id));
        var rule = new AutomationRequest(AutomationTrigger.MovedToColumn, columns[1].Id, AutomationAction.SetPriority, null, null, TaskPriority.High, null, null);
        // On the starting plan, adding a rule throws PlanLimitException.
        await Assert.ThrowsAsync<PlanLimitException>(() => c.Automations.AddAsync(board.Id, rule));

        // Store is taken from the running server's service container, so the plan change needs no
        // client call.
        var store = c.Server.App.Services.GetRequiredService<Store>();
        var tenant = (await c.Account.GetMeAsync()).TenantId;
        // The write is made while holding store.Gate, the lock object the store exposes, so it
        // does not interleave with request handling.
        lock (store.Gate)
            store.Plans[tenant] = new TenantPlan(PlanKind.Paid, DateTime.UtcNow.AddDays(30));
        var added = (await c.Automations.AddAsync(board.Id, rule))!;
        // The description is built from the trigger, the target column's name and the action.
        Assert.Equal("Quando uma tarefa entrar em Em andamento, mudar a prioridade para Alta", added.Description);

        var paint = await c.Tasks.CreateAsync(new NewTask("Pintar", board.Id, columns[0].Id));
        await c.Tasks.MoveToColumnAsync(paint.Id, columns[1].Id);
        Assert.Equal(TaskPriority.High, (await c.TaskQueries.GetTaskAsync(paint.Id))!.Priority);
        // The automation's run shows in task history with the rule's description.
        Assert.Contains(await c.TaskQueries.GetHistoryAsync(paint.Id), e => e.EventType == "Automation" && e.Description == added.Description);

        await c.Automations.SetEnabledAsync(added.Id, false);
        var fix = await c.Tasks.CreateAsync(new NewTask("Consertar", board.Id, columns[0].Id));
        await c.Tasks.MoveToColumnAsync(fix.Id, columns[1].Id);
        // With the rule disabled, the priority stays Medium, the value a new task has here.
        Assert.Equal(TaskPriority.Medium, (await c.TaskQueries.GetTaskAsync(fix.Id))!.Priority);
        await c.Automations.DeleteAsync(added.Id);
        Assert.Empty(await c.Automations.GetAsync(board.Id));
    }

    [Fact]
    public async Task BulkCompleteAndMoveAreReadBack()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var board = (await c.BoardQueries.GetBoardsAsync())[0];
        var scope = TaskScope.Board(board.Id);
        var columns = await c.BoardQueries.GetColumnsAsync(scope);
        var picked = (await c.TaskQueries.GetTasksAsync(scope, TaskListFilter.Active, StandInConnection.Today))
            .Where(t => t.ColumnId == columns[0].Id).Take(2).Select(t => t.Id).ToList();
        // A random id that matches no task, used to cause exactly one failure.
        var missing = Guid.NewGuid();

        var completed = await c.Bulk.ApplyAsync(new BulkTaskRequest([.. picked, missing], BulkAction.Complete));
        // Each task is applied separately: two succeed and the missing id is reported as a failure
        // without stopping the batch.
        Assert.Equal((2, missing), (completed.Succeeded, Assert.Single(completed.Failures).TaskId));
        async Task<List<TaskItem>> ReadAsync() =>
            [.. (await c.TaskQueries.GetTasksAsync(scope, TaskListFilter.Active, StandInConnection.Today)).Where(t => picked.Contains(t.Id))];
        // Completing moves the tasks to the last column and sets CompletedAt, and the Active
        // filter still returns them.
        Assert.All(await ReadAsync(), t => Assert.Equal((columns[^1].Id, true), (t.ColumnId, t.CompletedAt is not null)));

        await c.Bulk.ApplyAsync(new BulkTaskRequest(picked, BulkAction.Move, ColumnId: columns[1].Id));
        // Moving completed tasks out of the last column clears their completion.
        Assert.All(await ReadAsync(), t => Assert.Equal((columns[1].Id, false), (t.ColumnId, t.CompletedAt is not null)));

        // The copy keeps the source's title and checklist size and lands in the requested column.
        var copy = await c.Bulk.DuplicateAsync(picked[0], columns[0].Id);
        var source = (await c.TaskQueries.GetTaskAsync(picked[0]))!;
        Assert.Equal((source.Title, source.ChecklistTotal, columns[0].Id), (copy.Title, copy.ChecklistTotal, copy.ColumnId));
    }
}
