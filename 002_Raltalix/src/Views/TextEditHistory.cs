/*
 * Value types for a text snapshot with its selection, and undo/redo commands.
 */
using Avalonia.Threading;
using System.Collections.Concurrent;

namespace Raltalix.Views;

public readonly record struct TextEdit(string Text, int SelectionStart, int SelectionEnd);

public enum TextEditCommand { Undo, Redo }
