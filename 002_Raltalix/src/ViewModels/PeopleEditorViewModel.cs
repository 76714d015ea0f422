/*
 * PLACEHOLDER for issue 11's branch only: issue 10 writes the real PeopleEditorViewModel (the people
 * of a board or task: share, invite, cancel an invitation, remove). This file only gives the shape
 * the board settings use, so the branch compiles; at the merge issue 10's file replaces it.
 */
using System.Collections.ObjectModel;
using Raltalix.Core.Interfaces;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class PeopleEditorViewModel : SheetViewModel
{
    public static PeopleEditorViewModel ForBoard(IPeopleService people, IDialogService dialogs, Guid boardId, string boardName) => new();

    public ObservableCollection<object> People { get; } = [];

    public Task LoadAsync() => Task.CompletedTask;

    public void ShowCached() { }
}
