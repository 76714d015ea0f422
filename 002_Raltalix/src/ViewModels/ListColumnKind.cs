/*
 * Lists the kinds of list-view column and the keys a list can sort by, starting with None.
 */
namespace Raltalix.ViewModels;

public enum ListColumnKind { Field, Assignee, Labels, Blockers, Parent, Subtasks, Checklist, Start, Created, Completed }

public enum ListSortKey { None, Title, Board, Column, Owner, People, Priority, Due, Extra }
