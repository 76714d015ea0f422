/*
 * One custom-field value as a card shows it: the field's name as the caption, the value in the
 * field's format (FieldValues.Display) and, for a choice, the chosen option's colour. Of gives null
 * when the task holds no value for the field, or the value shows as nothing.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

public sealed record FieldChip(string Caption, string Text, string? Color)
{
    public bool HasColor => Color is not null;

    public static FieldChip? Of(BoardField field, TaskItem task)
    {
        if (!task.FieldValues.TryGetValue(field.Id, out var raw) || string.IsNullOrEmpty(raw)) return null;
        var text = FieldValues.Display(field, raw);
        if (text.Length == 0) return null;
        var color = field.Type == FieldType.Select && Guid.TryParse(raw, out var optionId)
            ? field.Options.FirstOrDefault(o => o.Id == optionId)?.Color
            : null;
        return new FieldChip(field.Name, text, color);
    }
}
