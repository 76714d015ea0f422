/*
 * Wraps a notification for the inbox list, exposing its message, an optional actor avatar and a
 * relative time text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>Um item da caixa de notificações: o aviso (com/sem ator) já marcado como lida/não lida.</summary>
public partial class NotificationItemViewModel : ObservableObject
{
    [ObservableProperty] private bool _isUnread;

    public NotificationItemViewModel(Notification notification, AvatarViewModel? actor)
    {
        Notification = notification;
        Actor = actor;
        // Assigned to the field directly, so construction raises no change notification.
        _isUnread = !notification.IsRead;
    }

    public Notification Notification { get; }
    public AvatarViewModel? Actor { get; }
    public bool HasActor => Actor is not null;
    public string Message => Notification.Message;
    public string When => Relative(Notification.CreatedAt);

    /// <summary>"agora", "há X" em minutos/horas/dias, ou a data longa para mais antigas — só no ecrã (UTC vira local).</summary>
    public static string Relative(DateTime utc)
    {
        // Each unit is truncated, not rounded. For example, 90 minutes gives TotalHours 1.5, which
        // shows as "há 1 h". Ages of 7 days or more fall through to the long local date. A time
        // ahead of now gives a negative span and reads as "agora".
        var elapsed = DateTime.UtcNow - utc;
        return elapsed.TotalMinutes < 1 ? L.T("agora")
            : elapsed.TotalMinutes < 60 ? L.T("há {0} min", (int)elapsed.TotalMinutes)
            : elapsed.TotalHours < 24 ? L.T("há {0} h", (int)elapsed.TotalHours)
            : elapsed.TotalDays < 7 ? L.T("há {0} {1}", (int)elapsed.TotalDays, (int)elapsed.TotalDays == 1 ? L.T("dia") : L.T("dias"))
            : L.LongDate(DateOnly.FromDateTime(utc.ToLocalTime()));
    }
}
