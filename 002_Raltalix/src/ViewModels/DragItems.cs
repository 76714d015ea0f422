/*
 * Defines three archivable item kinds and the column-editing contract. Each editing method takes
 * one column view model and returns a task. The change callback receives a list of board columns
 * and an integer.
 */
using System;

namespace Raltalix.ViewModels;

public enum ArchivedKind { Board, Column, Task }

public interface IColumnEditor
{
    System.Threading.Tasks.Task CreateTaskAsync(BoardColumnViewModel column, string title);
    System.Threading.Tasks.Task ChangeColumnAsync(BoardColumnViewModel column, Action<System.Collections.Generic.List<Raltalix.Core.Models.BoardColumn>, int> change);
    System.Threading.Tasks.Task ArchiveColumnAsync(BoardColumnViewModel column);
    System.Threading.Tasks.Task ArchiveCompletedAsync(BoardColumnViewModel column);
}
