/*
 * Value types for a text snapshot with its selection, and undo/redo commands, and the per-key
 * history that undoes and redoes them.
 */
using Avalonia.Threading;
using System.Collections.Concurrent;

namespace Raltalix.Views;

public readonly record struct TextEdit(string Text, int SelectionStart, int SelectionEnd);

public enum TextEditCommand { Undo, Redo }

/// <summary>
/// Undo and redo for text boxes, one history per key (the name of the property the box edits).
/// Record keeps each new state of the text; Apply steps back or forward from the text the box holds
/// and gives the text to show. A state that matches the current one is not recorded again, so the
/// text Apply gives back does not cut the history when the box reports it.
/// </summary>
public static class TextEditHistory
{
    /// <summary>How many earlier states each key keeps.</summary>
    private const int MaxSteps = 100;

    private static readonly ConcurrentDictionary<string, History> Histories = new();

    public static void Record(string key, TextEdit edit)
    {
        var history = Histories.GetOrAdd(key, _ => new History());
        lock (history) history.Record(edit);
    }

    public static string Apply(string key, string text, int selectionStart, int selectionEnd, TextEditCommand command)
    {
        var history = Histories.GetOrAdd(key, _ => new History());
        lock (history)
        {
            var now = new TextEdit(text, selectionStart, selectionEnd);
            history.Record(now);
            var (from, to) = command == TextEditCommand.Undo ? (history.Undo, history.Redo) : (history.Redo, history.Undo);
            if (from.Count == 0) return text;
            to.Add(now);
            history.Current = from[^1];
            from.RemoveAt(from.Count - 1);
            return history.Current.Value.Text;
        }
    }

    private sealed class History
    {
        public readonly List<TextEdit> Undo = [];
        public readonly List<TextEdit> Redo = [];
        public TextEdit? Current;

        /// <summary>A new text pushes the current one onto the undo list and forgets what could be redone.</summary>
        public void Record(TextEdit edit)
        {
            if (Current is { } current)
            {
                if (current.Text == edit.Text)
                {
                    Current = edit;
                    return;
                }
                Undo.Add(current);
                if (Undo.Count > MaxSteps) Undo.RemoveAt(0);
            }
            Current = edit;
            Redo.Clear();
        }
    }
}
