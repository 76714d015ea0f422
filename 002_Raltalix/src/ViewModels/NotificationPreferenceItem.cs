/*
 * One kind of notification on the settings page, with its two switches: in the app and by e-mail.
 * ToPreference gives it back in the shape the server saves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

public partial class NotificationPreferenceItem : ObservableObject
{
    /// <summary>
    /// The toolkit generates the InApp and Email properties from these two fields, and those
    /// properties tell the view when a switch is flipped.
    /// </summary>
    [ObservableProperty] private bool _inApp;
    [ObservableProperty] private bool _email;

    public NotificationPreferenceItem(NotificationPreference preference)
    {
        Type = preference.Type;
        // The constructor sets the fields and not the generated properties, so building the item
        // raises no change notifications.
        _inApp = preference.InApp;
        _email = preference.Email;
    }

    /// <summary>
    /// Type is set once in the constructor, and it is what ties the two switches to one
    /// notification kind when they are saved.
    /// </summary>
    public NotificationType Type { get; }

    /// <summary>
    /// Any notification type without a case here falls back to its enum name, which is not
    /// translated.
    /// </summary>
    public string Label => Type switch
    {
        NotificationType.AddedToTask => T("Incluíram você numa tarefa"),
        NotificationType.AddedToBoard => T("Incluíram você num quadro"),
        NotificationType.Mentioned => T("Mencionaram você"),
        NotificationType.Commented => T("Comentários"),
        NotificationType.TaskCreated => T("Tarefas novas"),
        NotificationType.PriorityChanged => T("Prioridade alterada"),
        NotificationType.DueDateChanged => T("Prazo alterado"),
        NotificationType.TitleChanged => T("Título alterado"),
        NotificationType.Moved => T("Tarefa mudou de coluna"),
        NotificationType.AttachmentAdded => T("Anexos novos"),
        NotificationType.Archived => T("Tarefas arquivadas"),
        NotificationType.DueReminder => T("Lembrete de prazo"),
        NotificationType.CompanyInvitation => T("Convites de empresa"),
        NotificationType.Assigned => T("Tarefas atribuídas a você"),
        NotificationType.Celebration => T("Comemorações"),
        _ => Type.ToString(),
    };

    /// <summary>
    /// Builds the preference from the switches' current values.
    /// </summary>
    public NotificationPreference ToPreference() => new(Type, InApp, Email);
}
