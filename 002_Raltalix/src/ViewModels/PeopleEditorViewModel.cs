/*
 * The people of one task or one board, over IPeopleService: who has access (with their avatar and
 * access), the colleagues one may share with, an invitation by e-mail, the invitations nobody took
 * up yet (which can be cancelled), and removing someone. Every change reloads the lists and raises
 * Changed, so the screen around it (the task's assignee picker) can follow. The task sheet and the
 * board settings both show it through PeopleEditorView.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class PeopleEditorViewModel : ObservableObject
{
    private readonly IPeopleService _people;
    private readonly IDialogService _dialogs;
    private readonly UserPhotos _photos;
    private readonly Guid _userId;
    /// <summary>The task whose people these are; null for a board's.</summary>
    private readonly Guid? _taskId;
    private readonly Guid _boardId;

    private PeopleEditorViewModel(IPeopleService people, IDialogService dialogs, UserPhotos photos, Guid userId, Guid? taskId, Guid boardId)
    {
        _people = people;
        _dialogs = dialogs;
        _photos = photos;
        _userId = userId;
        _taskId = taskId;
        _boardId = boardId;
    }

    public static PeopleEditorViewModel ForTask(IPeopleService people, IDialogService dialogs, UserPhotos photos, Guid userId, Guid taskId) =>
        new(people, dialogs, photos, userId, taskId, Guid.Empty);

    /// <summary>A board's people, from its settings.</summary>
    public static PeopleEditorViewModel ForBoard(IPeopleService people, IDialogService dialogs, Guid userId, Guid boardId, string boardName) =>
        new(people, dialogs, new UserPhotos(), userId, null, boardId);

    /// <summary>Raised after a share, an invitation, a cancel or a removal has been made.</summary>
    public event EventHandler? Changed;

    /// <summary>Everyone with access, the owner first.</summary>
    public ObservableCollection<PersonItemViewModel> People { get; } = [];

    /// <summary>The invitations by e-mail nobody has taken up yet.</summary>
    public ObservableCollection<PendingShare> Invitations { get; } = [];

    /// <summary>Colleagues who have no access yet, to share with in one step.</summary>
    public ObservableCollection<Person> Colleagues { get; } = [];

    [ObservableProperty] private Person? _selectedColleague;

    /// <summary>The e-mail to invite.</summary>
    [ObservableProperty] private string _email = string.Empty;

    /// <summary>Whether whoever is added may change things (edit) or only look (view).</summary>
    [ObservableProperty] private bool _canEditShare = true;

    [ObservableProperty] private string? _error;

    /// <summary>What the last invitation did: shared at once, or an e-mail sent.</summary>
    [ObservableProperty] private string? _notice;

    public bool HasInvitations => Invitations.Count > 0;
    public bool HasColleagues => Colleagues.Count > 0;

    /// <summary>Sharing and removing: whoever owns it or may edit it; not someone who may only look.</summary>
    public bool CanManage => Manages(People.Select(p => p.Person));

    private bool Manages(IEnumerable<TaskPerson> people) => people.FirstOrDefault(p => p.UserId == _userId) is not { Access: AccessLevel.View };

    private SharePermission Permission => CanEditShare ? SharePermission.Edit : SharePermission.View;

    /// <summary>The people, the pending invitations and the colleagues not yet in.</summary>
    public async Task LoadAsync()
    {
        var people = _taskId is { } taskId ? _people.GetTaskPeopleAsync(taskId) : _people.GetBoardPeopleAsync(_boardId);
        var invites = _taskId is { } id ? _people.GetTaskInvitesAsync(id) : _people.GetBoardInvitesAsync(_boardId);
        var colleagues = _people.GetColleaguesAsync();
        await Task.WhenAll(people, invites, colleagues);
        Show(people.Result, invites.Result, colleagues.Result);
    }

    /// <summary>
    /// Shows the people last loaded, without a server call. Online they are those on screen, so
    /// nothing changes; the offline cache is where a kept list would come from.
    /// </summary>
    public void ShowCached()
    {
    }

    private void Show(List<TaskPerson> people, List<PendingShare> invites, List<Person> colleagues)
    {
        // Who may not manage removes nobody but themselves.
        var manages = Manages(people);
        CollectionSync.SyncBy(People, people.OrderBy(p => p.Access != AccessLevel.Owner),
            p => p.Person.UserId, p => p.UserId,
            p => new PersonItemViewModel(p, _photos.Avatar(p.UserId, p.Name, p.PhotoUpdatedAt),
                CanRemove(p) && (manages || p.UserId == _userId)),
            (old, p) => old.Person == p);
        Invitations.Clear();
        foreach (var invite in invites) Invitations.Add(invite);
        Colleagues.Clear();
        foreach (var colleague in colleagues.Where(c => people.All(p => p.UserId != c.UserId)))
            Colleagues.Add(colleague);
        OnPropertyChanged(nameof(HasInvitations));
        OnPropertyChanged(nameof(HasColleagues));
        OnPropertyChanged(nameof(CanManage));
    }

    /// <summary>Nobody removes the owner, nor, from a task, someone who sees it through its board.</summary>
    private static bool CanRemove(TaskPerson person) => person.Access != AccessLevel.Owner && !person.ViaBoard;

    /// <summary>Gives the chosen colleague access.</summary>
    [RelayCommand]
    private Task ShareAsync() => SelectedColleague is { } colleague
        ? RunAsync(() => _taskId is { } taskId
            ? _people.ShareTaskAsync(taskId, colleague.UserId, Permission)
            : _people.ShareBoardAsync(_boardId, colleague.UserId, Permission))
        : Task.CompletedTask;

    /// <summary>
    /// Invites the typed e-mail: someone with an account gets access at once, anyone else an
    /// e-mail, and shows in the pending invitations until they sign up.
    /// </summary>
    [RelayCommand]
    private async Task InviteAsync()
    {
        var email = Email.Trim();
        if (email.Length == 0) return;
        ShareInviteResult result = default;
        if (await RunAsync(async () => result = _taskId is { } taskId
                ? await _people.InviteToTaskAsync(taskId, email, Permission)
                : await _people.InviteToBoardAsync(_boardId, email, Permission)))
        {
            Email = string.Empty;
            Notice = result == ShareInviteResult.Shared
                ? L.T("{0} já tem conta e foi incluída.", email)
                : L.T("Convite enviado para {0}.", email);
        }
    }

    [RelayCommand]
    private Task CancelInviteAsync(PendingShare invite) => RunAsync(() => _taskId is { } taskId
        ? _people.CancelTaskInviteAsync(taskId, invite.Email)
        : _people.CancelBoardInviteAsync(_boardId, invite.Email));

    /// <summary>Takes someone's access away, after confirming.</summary>
    [RelayCommand]
    private async Task RemoveAsync(PersonItemViewModel person)
    {
        var question = _taskId is null
            ? L.T("Tirar {0} do quadro? Deixa de ver as tarefas dele.", person.Person.Name)
            : L.T("Tirar {0} da tarefa?", person.Person.Name);
        if (!await _dialogs.ConfirmAsync(question, L.T("Tirar"), destructive: true)) return;
        await RunAsync(() => _taskId is { } taskId
            ? _people.UnshareTaskAsync(taskId, person.Person.UserId)
            : _people.UnshareBoardAsync(_boardId, person.Person.UserId));
    }

    /// <summary>One change, then the lists again; false, with the reason shown, when it was refused.</summary>
    private async Task<bool> RunAsync(Func<Task> change)
    {
        Error = null;
        Notice = null;
        try
        {
            await change();
            await LoadAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
            return false;
        }
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }
}

/// <summary>Someone with access, as the people list shows them.</summary>
public class PersonItemViewModel
{
    public PersonItemViewModel(TaskPerson person, AvatarViewModel avatar, bool canRemove)
    {
        Person = person;
        Avatar = avatar;
        CanRemove = canRemove;
    }

    public TaskPerson Person { get; }
    public AvatarViewModel Avatar { get; }
    public bool CanRemove { get; }

    public string AccessText => Person.Access switch
    {
        AccessLevel.Owner => L.T("dono"),
        AccessLevel.View => Person.ViaBoard ? L.T("pelo quadro · só vê") : L.T("só vê"),
        _ => Person.ViaBoard ? L.T("pelo quadro · pode editar") : L.T("pode editar"),
    };
}
