/*
 * Stand-in for the app's API server: attachment routes, through the stand-in's AttachmentService,
 * and the storage routes its signed links point at. /storage/{key} takes no bearer token: a PUT
 * keeps the raw bytes sent (no more than the size the link announced) and a GET serves them with
 * the file's name and type, each only with a valid, unexpired signature (403 otherwise).
 */
using System.Globalization;
using Microsoft.AspNetCore.Http.Features;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Server;

public static class Attachments
{
    public static void MapAttachments(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("tasks/{id:guid}/attachments", (Guid id, IAttachmentService attachments) => attachments.GetAsync(id));
        v1.MapGet("tasks/{id:guid}/attachments/limit", (Guid id, IAttachmentService attachments) => attachments.GetMaxSizeAsync(id));
        v1.MapPost("tasks/{id:guid}/attachments", (Guid id, BeginUploadRequest body, IAttachmentService attachments) =>
            attachments.BeginUploadAsync(id, body.FileName, body.SizeBytes, body.CommentId));
        v1.MapPost("attachments/{id:guid}/complete", (Guid id, IAttachmentService attachments) => attachments.CompleteUploadAsync(id));
        v1.MapGet("attachments/{id:guid}/download", async (Guid id, IAttachmentService attachments) =>
            new DownloadResponse(await attachments.GetDownloadUrlAsync(id)));
        v1.MapDelete("attachments/{id:guid}", (Guid id, IAttachmentService attachments) => attachments.DeleteAsync(id));

        app.MapPut("storage/{key}", async (string key, HttpContext context, Store store, IClock clock) =>
        {
            var query = context.Request.Query;
            if (!FileStorage.Verify(store, "PUT", key, query, clock.UtcNow))
                throw new UnauthorizedAccessException(L.T("O link do arquivo não vale mais."));
            context.Features.Get<IHttpMaxRequestBodySizeFeature>()!.MaxRequestBodySize = long.Parse(query["size"]!, CultureInfo.InvariantCulture);
            using var content = new MemoryStream();
            await context.Request.Body.CopyToAsync(content);
            lock (store.Gate)
                store.Files[key] = content.ToArray();
        });

        app.MapGet("storage/{key}", (string key, HttpRequest request, Store store, IClock clock) =>
        {
            if (!FileStorage.Verify(store, "GET", key, request.Query, clock.UtcNow))
                throw new UnauthorizedAccessException(L.T("O link do arquivo não vale mais."));
            lock (store.Gate)
                return Results.File(store.Files.TryGetValue(key, out var content) ? content : throw new NotFoundException(L.T("Arquivo não encontrado.")),
                    request.Query["type"].ToString(), request.Query["name"].ToString());
        });
    }
}
