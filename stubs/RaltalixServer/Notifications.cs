/*
 * Stand-in for the app's API server: the signed-in person's notification routes, through the
 * stand-in's NotificationService. A page is limit notifications (50 unless told) older than
 * before, newest first.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public static class Notifications
{
    public static void MapNotifications(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("notifications", (DateTime? before, int? limit, INotificationService notifications) =>
            notifications.GetAsync(before, limit ?? 50));
        v1.MapGet("notifications/unread-count", async (INotificationService notifications) =>
            new CountResponse(await notifications.GetUnreadCountAsync()));
        v1.MapPost("notifications/{id:guid}/read", (Guid id, INotificationService notifications) => notifications.MarkReadAsync(id));
        v1.MapPost("notifications/read-all", (INotificationService notifications) => notifications.MarkAllReadAsync());
        v1.MapDelete("notifications", (INotificationService notifications) => notifications.ClearAllAsync());
        v1.MapGet("notifications/preferences", (INotificationService notifications) => notifications.GetPreferencesAsync());
        v1.MapPut("notifications/preferences", (List<NotificationPreference> body, INotificationService notifications) =>
            notifications.SavePreferencesAsync(body));
    }
}
