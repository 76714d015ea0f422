namespace Raltalix.ViewModels;

/// <summary>
/// Rótulo do <see cref="BoardFormViewModel"/>: identificador simples da tarefa. Diferente de
/// uma coluna (que é fase da trajetória), atribui-se a qualquer número de tarefas de uma vez.
/// </summary>
public class EditableLabel : EditableBoardItem;
