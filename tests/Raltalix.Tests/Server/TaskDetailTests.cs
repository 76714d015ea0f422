/*
 * Tests the task detail features (checklists, comments, subtask and blocker links, and
 * attachments) against a fresh signed-in server in each test. Each test creates its tasks through
 * NewTaskAsync and acts through one client service. It then reads the results back both from that
 * service and from TaskQueries, so counters and history on the task card are checked along with
 * the service's own data.
 */
using System.Net;
using System.Security.Cryptography;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;

namespace Raltalix.Tests.Server;

public class TaskDetailTests
{
    /// <summary>A new task in the personal board's first column.</summary>
    private static async Task<TaskItem> NewTaskAsync(StandInConnection c, string title)
    {
        // Index 0 relies on the personal board starting with columns; the welcome-board test shows
        // it has four.
        var column = (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null)))[0];
        return await c.Tasks.CreateAsync(new NewTask(title, null, column.Id));
    }

    [Fact]
    public async Task ChecklistItemsAreAddedTickedRenamedAndDeleted()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var task = await NewTaskAsync(c, "Mercado");

        // The padded text is stored trimmed, as the read-back below shows.
        var milk = await c.Checklists.AddAsync(task.Id, " Leite ");
        var bread = await c.Checklists.AddAsync(task.Id, "Pão");
        await c.Checklists.SetDoneAsync(milk.Id, true);
        await c.Checklists.RenameAsync(bread.Id, "Pão integral");

        // The expected order is the reverse of adding and also puts the unticked item before the
        // ticked one.
        Assert.Equal([("Pão integral", false), ("Leite", true)], (await c.Checklists.GetAsync(task.Id)).Select(i => (i.Text, i.IsDone)));
        var card = (await c.TaskQueries.GetTaskAsync(task.Id))!;
        // The card's counters follow the checklist: 2 items, 1 ticked.
        Assert.Equal((2, 1), (card.ChecklistTotal, card.ChecklistDone));
        // Text that is only whitespace is refused.
        await Assert.ThrowsAsync<DomainException>(() => c.Checklists.AddAsync(task.Id, " "));

        await c.Checklists.DeleteAsync(milk.Id);
        Assert.Equal(["Pão integral"], (await c.Checklists.GetAsync(task.Id)).Select(i => i.Text));
        // Ticking writes a ChecklistItemDone history entry, which stays after the item is deleted.
        Assert.Contains(await c.TaskQueries.GetHistoryAsync(task.Id), e => e.EventType == "ChecklistItemDone");
    }

    [Fact]
    public async Task CommentsTakeRepliesReactionsPinsAndKeepTheirEarlierWording()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var task = await NewTaskAsync(c, "Mudança");

        var question = await c.Comments.AddAsync(task.Id, "Quem aluga o caminhão?");
        var answer = await c.Comments.AddAsync(task.Id, "Eu alugo", replyToId: question.Id);
        // This is a reply to a reply, yet it points at the top comment, so replies attach to the
        // thread's root and not to the comment answered.
        var thanks = await c.Comments.AddAsync(task.Id, "Valeu", replyToId: answer.Id);
        Assert.Equal(question.Id, thanks.ReplyToId);

        // After the first toggle, the single reaction has a count of 1 and its flag set to true.
        Assert.Equal(new CommentReaction("👍", 1, true), Assert.Single((await c.Comments.ToggleReactionAsync(question.Id, "👍")).Reactions));
        Assert.True((await c.Comments.SetPinnedAsync(answer.Id, true)).IsPinned);
        Assert.Equal([answer.Id], (await c.Comments.GetPinnedAsync(task.Id)).Select(x => x.Id));

        await c.Comments.EditAsync(answer.Id, "Eu alugo no sábado");
        // Editing keeps the earlier body as one revision.
        Assert.Equal("Eu alugo", Assert.Single(await c.Comments.GetRevisionsAsync(answer.Id)).Body);

        var page = await c.Comments.GetAsync(task.Id);
        // Comments come back newest first, and the edited answer keeps its place.
        Assert.Equal(["Valeu", "Eu alugo no sábado", "Quem aluga o caminhão?"], page.Select(x => x.Body));
        Assert.NotNull(page[1].EditedAt);
        // Using the middle comment's CreatedAt as the bound returns only the older question, so
        // the bound is exclusive.
        Assert.Equal([question.Id], (await c.Comments.GetAsync(task.Id, before: page[1].CreatedAt)).Select(x => x.Id));

        await c.Comments.DeleteAsync(answer.Id);
        // A deleted comment stays at its position with a null body, and its pin is gone.
        Assert.Null((await c.Comments.GetAsync(task.Id))[1].Body);
        Assert.Empty(await c.Comments.GetPinnedAsync(task.Id));
        await Assert.ThrowsAsync<DomainException>(() => c.Comments.AddAsync(task.Id, "  "));
    }

    [Fact]
    public async Task SubtasksAndBlockersAreLinkedWithoutCycles()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var move = await NewTaskAsync(c, "Mudança");
        var boxes = await NewTaskAsync(c, "Caixas");
        var truck = await NewTaskAsync(c, "Caminhão");

        // boxes becomes a subtask of move, and boxes then blocks truck.
        await c.Links.SetParentAsync(boxes.Id, move.Id);
        await c.Links.AddBlockerAsync(truck.Id, boxes.Id);
        Assert.Equal(["Caixas"], (await c.Links.GetAsync(move.Id)).Subtasks.Select(t => t.Title));
        var links = await c.Links.GetAsync(boxes.Id);
        Assert.Equal(("Mudança", "Caminhão"), (links.Parent?.Title, Assert.Single(links.Blocking).Title));
        // truck counts one open blocker while boxes is unfinished.
        Assert.Equal(1, (await c.TaskQueries.GetTaskAsync(truck.Id))!.OpenBlockers);

        // The reverse blocker would close the cycle truck to boxes to truck, and making move a
        // child of its own subtask would close another cycle, so both are refused.
        await Assert.ThrowsAsync<DomainException>(() => c.Links.AddBlockerAsync(boxes.Id, truck.Id));
        await Assert.ThrowsAsync<DomainException>(() => c.Links.SetParentAsync(move.Id, boxes.Id));

        // Completing the blocker drops truck's open-blocker count to 0 and raises move's
        // done-subtask count to 1.
        await c.Tasks.CompleteAsync(boxes.Id);
        Assert.Equal(0, (await c.TaskQueries.GetTaskAsync(truck.Id))!.OpenBlockers);
        Assert.Equal(1, (await c.TaskQueries.GetTaskAsync(move.Id))!.SubtaskDone);

        await c.Links.RemoveBlockerAsync(truck.Id, boxes.Id);
        await c.Links.DetachFromParentAsync(boxes.Id);
        var after = await c.Links.GetAsync(boxes.Id);
        Assert.Null(after.Parent);
        Assert.Empty(after.Blocking);
        Assert.Empty((await c.Links.GetAsync(move.Id)).Subtasks);
    }

    [Fact]
    public async Task AttachmentComesBackWithTheSameBytesAndTheFreePlanCapsItsSize()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var task = await NewTaskAsync(c, "Contrato");
        // Random content, so matching bytes after download shows the content came back intact.
        var bytes = RandomNumberGenerator.GetBytes(3000);
        var ct = TestContext.Current.CancellationToken;

        var attachment = await c.Attachments.UploadAsync(task.Id, null, "contrato.pdf", new MemoryStream(bytes), cancellationToken: ct);
        // The content type application/pdf is expected back for a .pdf name, and the size is the
        // 3000 bytes sent.
        Assert.Equal(("contrato.pdf", 3000L, "application/pdf"), (attachment.FileName, attachment.SizeBytes, attachment.ContentType));
        using var downloaded = new MemoryStream();
        await c.Attachments.DownloadAsync(attachment.Id, downloaded, ct);
        Assert.Equal(bytes, downloaded.ToArray());
        // Storage used equals the one upload's 3000 bytes.
        Assert.Equal(3000, (await c.Account.GetPlanAsync()).StorageUsed);

        // The link's signature is what lets the bytes out.
        var url = await c.Attachments.GetDownloadUrlAsync(attachment.Id);
        // GetLeftPart(UriPartial.Path) keeps scheme, host and path but drops the query, so the
        // same file is requested without its signed parameters and gets 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await c.Http.GetAsync(url.GetLeftPart(UriPartial.Path), ct)).StatusCode);

        var limit = await c.Attachments.GetMaxSizeAsync(task.Id);
        // 10L * 1024 * 1024 is 10,485,760 bytes, marked as a limit set by the plan.
        Assert.Equal(new AttachmentLimit(10L * 1024 * 1024, ByPlan: true), limit);
        // A request one byte over the limit is refused when the upload begins, from the declared
        // size alone.
        await Assert.ThrowsAsync<PlanLimitException>(() => c.Attachments.BeginUploadAsync(task.Id, "video.mp4", limit.MaxBytes + 1));

        await c.Attachments.DeleteAsync(attachment.Id);
        Assert.Empty(await c.Attachments.GetAsync(task.Id));
        // Deleting the attachment brings storage used back to 0.
        Assert.Equal(0, (await c.Account.GetPlanAsync()).StorageUsed);
    }
}
